using System;
using System.Runtime.Serialization;
using es.talsaro.utils.dataaccess;

namespace es.talsaro.pgamobile.v2.core.dto
{
    /// <summary>
    /// Clase para mostrar los datos del usuario 
    /// </summary>
    [DataContract]
    public class DTOUser
    {
        #region Properties
        /// <summary>
        /// User is the primary key of the users table, so registering the same user again collides
        /// with the existing row.
        /// </summary>
        [DataMember(Name = "user", IsRequired = true)]
        [DBField(FieldName = "user", Type = ParamType.String, AllowNull = false, IsAutoincrement = false, IsPrimaryKey = true, DefaultValue = "")]
        public string User { get; set; }

        /// <summary>
        /// The password is both serialized to JSON and stored as a column as it is given.
        /// </summary>
        [DataMember(Name = "password", IsRequired = true)]
        [DBField(FieldName = "password", Type = ParamType.String, AllowNull = false, IsAutoincrement = false, IsPrimaryKey = false, DefaultValue = "")]
        public string Password { get; set; }
        #endregion
    }

    /// <summary>
    /// Clase para gestionar el registro del usuario en la BBDD en local
    /// </summary>
    [DataContract]
    [DBTable(Name = "users")]
    public class DTOUserRegistration : DTOUser
    {
        #region Properties
        /// <summary>
        /// Nombre del usuario
        /// Df NOT NULL + Def Remplazado por [DataMember] IsRequired
        /// </summary>
        [DataMember(Name = "name", IsRequired = true)]
        [DBField(FieldName = "name", Type = ParamType.String, AllowNull = false, IsAutoincrement = false, IsPrimaryKey = false, DefaultValue = "")]
        public string Name { get; set; }

        /// <summary>
        /// Apellidos de usuario
        /// Df NOT NULL + Def Remplazado por [DataMember] IsRequired
        /// </summary>
        [DataMember(Name = "surname", IsRequired = true)]
        [DBField(FieldName = "surname", Type = ParamType.String, AllowNull = false, IsAutoincrement = false, IsPrimaryKey = false, DefaultValue = "")]
        public string Surname { get; set; }

        /// <summary>
        /// Telefono móvil de usuario
        /// Df NOT NULL + Def Remplazado por [DataMember] IsRequired
        /// </summary>
        [DataMember(Name = "phone", IsRequired = true)]
        [DBField(FieldName = "phone", Type = ParamType.String, AllowNull = false, IsAutoincrement = false, IsPrimaryKey = false, DefaultValue = "")]
        public string Phone { get; set; }

        /// <summary>
        /// Identificador de pago
        /// Df NOT NULL + Def Remplazado por [DataMember] IsRequired
        /// </summary>
        [DataMember(Name = "uid", IsRequired = true)]
        [DBField(FieldName = "uid", Type = ParamType.String, AllowNull = false, IsAutoincrement = false, IsPrimaryKey = false, DefaultValue = "")]
        public string UID { get; set; }

        /// <summary>
        /// Fecha de creación del usuario
        /// Df NOT NULL + Def Remplazado por [DataMember] IsRequired
        /// </summary>
        [DBField(FieldName = "creationtime", Type = ParamType.Int64, AllowNull = false, IsAutoincrement = false, IsPrimaryKey = false, DefaultValue = 0)]
        public long CreationTimeTick { get; set; }

        /// <summary>
        /// Fecha de creación del usuario en el formato que intercambia las webapis
        /// Df NOT NULL + Def Remplazado por [DataMember] IsRequired
        /// </summary>
        [DataMember(Name = "creationDate", IsRequired = true)]
        public DateTime CreationTime
        {
            // Ticks are converted without a Kind, so any time zone is lost. For example, 0 ticks
            // gives 0001-01-01.
            get
            {
                return new DateTime(CreationTimeTick);
            }
            // Setting this overwrites the stored ticks directly; a round trip keeps the value but
            // not its Kind.
            set
            {
                CreationTimeTick = value.Ticks;
            }
        }

        /// <summary>
        /// Identificador de la pregunta
        /// Df NOT NULL + Def Remplazado por [DataMember] IsRequired
        /// </summary>
        [DataMember(Name = "idSecurityQuestion", IsRequired = true)]
        [DBField(FieldName = "idsecurityquestion", Type = ParamType.String, AllowNull = false, IsAutoincrement = false, IsPrimaryKey = false, DefaultValue = "")]
        internal string IdSecurityQuestion { get; set; }

        /// <summary>
        /// Respuesta del usuario a la pregunta
        /// Df NOT NULL + Def Remplazado por [DataMember] IsRequired
        /// </summary>
        [DataMember(Name = "answerSecurityQuestion", IsRequired = true)]
        [DBField(FieldName = "answersecurityquestion", Type = ParamType.String, AllowNull = false, IsAutoincrement = false, IsPrimaryKey = false, DefaultValue = "")]
        public string AnswerSecurityQuestion { get; set; }

        /// <summary>
        /// Imagen del perfil
        /// </summary>
        [DataMember(Name = "imageprofile", IsRequired = false)]
        public string ImageProfile { get; set; }

        /// <summary>
        /// the identifier
        /// Df NOT NULL + Def Remplazado por [DataMember] IsRequired
        /// </summary>
        [DBField(FieldName = "identifier", Type = ParamType.String, AllowNull = false, IsAutoincrement = false, IsPrimaryKey = false, DefaultValue = "")]
        public string Identifier { get; set; }

        /// <summary>
        /// Stream para la foto del perfil
        /// </summary>
        internal System.IO.Stream ImageProfileStream { get; set; }
        #endregion
    }
}
