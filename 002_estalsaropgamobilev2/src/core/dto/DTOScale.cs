using es.talsaro.pgamobile.v2.interfaces;
using es.talsaro.utils;
using es.talsaro.utils.dataaccess;
using System;
using System.Runtime.Serialization;

namespace es.talsaro.pgamobile.v2.core.dto
{
    /// <summary>
    /// Clase que estará asociada a la tabla Scale de la BBDD, representando a cada uno de los registros de la misma.
    /// </summary>
    [DataContract]
    [DBTable(Name = "scales")]
    public class DTOScale : ISynchronizableRow, IDTOArticle
    {
        #region Constants
        /// <summary>
        /// The filter name is derived from TAG, so changing TAG also changes the filter key that
        /// callers use.
        /// </summary>
        public const string TAG = "DTOScale";
        public const string FilterUIDProvider = TAG + "UIDProvider";
        #endregion
        #region Properties
        /// <summary>
        /// UID del proveedor al que está asociado el garaje
        /// Apodo en bbdd
        /// Permitimos ser nulo porque puede ser asignado con posterioridad.
        /// Es parte de la clave primaria
        /// </summary>
        [DBField(FieldName = "uid_provider", Type = ParamType.String, IsPrimaryKey = true)]
        [DBIndex(Name = "uid_provider")]
        [DBForeignKey(Name = "scale_uid_provider_to_providers")]
        [DBFilter(Name = DTOScale.FilterUIDProvider)]
        public string UIDProvider { get; set; }

        /// <summary>
        /// Id en bd remota
        /// </summary>
        [DBField(FieldName = "id_remote", Type = ParamType.Int32, IsPrimaryKey = true)]
        [DataMember(Name = "id", IsRequired = true)]
        public int IDRemote { get; set; }

        /// <summary>
        /// Id de la empresa en bd remota
        /// </summary>
        [DBField(FieldName = "id_firm", Type = ParamType.Int32)]
        [DataMember(Name = "idfirm", IsRequired = true)]
        internal int IDFirm { get; set; }

        /// <summary>
        /// Id proveedor bd remota
        /// </summary>
        [DBField(FieldName = "id_provider", Type = ParamType.Int32)]
        [DataMember(Name = "idprovider", IsRequired = true)]
        public int IDRemoteProvider { get; set; }

        /// <summary>
        /// Subproveedor bd remota
        /// </summary>
        [DBField(FieldName = "id_sub_provider", Type = ParamType.Int32)]
        [DataMember(Name = "idsubprovider", IsRequired = true)]
        public int IDRemoteSubProvider { get; set; }

        /// <summary>
        /// Id del id Repairer bd remota
        /// </summary>
        [DBField(FieldName = "id_repairer", Type = ParamType.Int32)]
        [DataMember(Name = "idrepairer", IsRequired = true)]
        public int IDRemoteRepairer { get; set; }

        /// <summary>
        /// Id del gestor remoto
        /// </summary>
        [DBField(FieldName = "id_administrator", Type = ParamType.Int32)]
        [DataMember(Name = "idadministrator", IsRequired = true)]
        public int IDRemoteAdministrator { get; set; }

        /// <summary>
        /// Id del gremio del garaje
        /// </summary>
        [DBField(FieldName = "id_guild", Type = ParamType.Int32)]
        [DataMember(Name = "idguild", IsRequired = true)]
        public int IDRemoteGuild { get; set; }

        /// <summary>
        /// Identificador de tipo de arreglo
        /// </summary>
        [DBField(FieldName = "id_type", Type = ParamType.Int32)]
        [DataMember(Name = "idtype", IsRequired = true)]
        public int IDType { get; set; }

        /// <summary>
        /// Código material (num.parte mecánico)
        /// </summary>
        [DBField(FieldName = "code", Type = ParamType.String)]
        [DataMember(Name = "code")]
        public string Code { get; set; }

        /// <summary>
        /// descripción material (num.parte mecánico)
        /// </summary>
        [DBField(FieldName = "description", Type = ParamType.String)]
        [DataMember(Name = "description")]
        public string Description { get; set; }

        /// <summary>
        /// cantidad de material(num.parte mecánico)
        /// </summary>
        [DBField(FieldName = "default_quantity", Type = ParamType.String)]
        [DataMember(Name = "quantity")]
        public string DefaultQuantity { get; set; }

        /// <summary>
        /// Descripción del gremio de ese garaje
        /// </summary>
        [DBField(FieldName = "guild", Type = ParamType.String)]
        [DataMember(Name = "guild")]
        public string Guild { get; set; }

        /// <summary>
        /// Descripción del tipo de arreglo
        /// </summary>
        [DBField(FieldName = "type", Type = ParamType.String)]
        [DataMember(Name = "type")]
        public string Type { get; set; }

        /// <summary>
        /// Año del garaje
        /// </summary>
        [DBField(FieldName = "year", Type = ParamType.String)]
        [DataMember(Name = "year")]
        public string Year { get; set; }


        /// <summary>
        /// Código + Descripción
        /// </summary>
        public string CodeAndDescription
        {
            // If Code is "A1" and Description is "Gato", this returns "A1 - Gato". A null part
            // becomes an empty string, so a null is never returned.
            get
            {
                return (Code + " - " + Description);
            }
        }

        /// <summary>
        /// Cantidad + Descripción + Código
        /// </summary>
        public string QuantityAndCodeAndDescription
        {
            // With quantity "2", it yields "2 x Gato (A1)".
            get
            {
                return (DefaultQuantity + " x " + Description + " (" + Code + ")");
            }
        }

        /// <summary>
        /// Sobreescribimos este método para permitir hacer ordenación de los objetos en listas
        /// </summary>
        public override string ToString() => CodeAndDescription;

        /// <summary>
        /// Sobreescribimos Equals
        /// </summary>
        /// <param name="obj">Artículo a evaluar</param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            // Only Code, Description, UIDProvider and IDRemote are compared; any other field may
            // differ. GetHashCode is not overridden, so hashed collections do not follow this
            // equality.
            DTOScale localObject = obj as DTOScale;
            if (localObject == null) return false;

            // Code, Description and UIDProvider are compared with string.Equals, so two nulls are
            // equal and a null against a value is not.
            return ((string.Equals(Code, localObject.Code)) && (string.Equals(Description, localObject.Description))
                    && (string.Equals(UIDProvider, localObject.UIDProvider)) && (IDRemote.Equals(localObject.IDRemote)));
        }

        /// <summary>
        /// Propiendadad que obtiene/establece el tipo de actualización de la fila
        /// Valores posibles null, "Update", "Insert","Delete"
        /// </summary>
        public string UpdateState { get; set; }
        #endregion

    }
}
