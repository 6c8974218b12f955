using System;
using System.Runtime.Serialization;
using es.talsaro.pgamobile.v2.interfaces;
using es.talsaro.utils.dataaccess;

namespace es.talsaro.pgamobile.v2.core.dto
{
    /// <summary>
    /// Provider materials
    /// </summary>
    [DataContract]
    [DBTable(Name = "materials_v2")]
    class DTOMaterial : ISynchronizableRow, IDTOArticle
    {

        #region Constants

        internal const string TAG = "DTOMaterial";

        internal const string FilterUIDProvider = "DTOMaterialUIDProvider";
        internal const string IndexUIDProvider = "DTOMaterialUIDProvider";

        #endregion

        #region Properties

        /// <summary>
        /// Register status (Normal,Pending to update...)
        /// </summary>
        public string UpdateState { get; set; }

        /// <summary>
        /// Together with uid_provider this forms a composite primary key, so a remote id is only
        /// unique within one provider.
        /// </summary>
        [DataMember(Name = "id")]
        [DBField(FieldName = "id_remote", Type = ParamType.Int, IsPrimaryKey = true, IsAutoincrement = false)]
        public int IDRemote { get; set; }

        /// <summary>
        /// The filter and the index share the same name string; the filter selects the materials of
        /// one provider.
        /// </summary>
        [DBFilter(Name = FilterUIDProvider)]
        [DBIndex(Name = IndexUIDProvider)]
        [DataMember(Name = "uid_provider")]
        [DBField(FieldName = "uid_provider", Type = ParamType.Text, IsPrimaryKey = true)]
        [DBForeignKey(Name = "materials_uid_provider_to_providers")]
        public string UIDProvider { get; set; }

        /// <summary>
        /// Article code
        /// </summary>
        [DataMember(Name = "code")]
        [DBField(FieldName = "code", Type = ParamType.Text)]
        public string Code { get; set; }

        /// <summary>
        /// Article description
        /// </summary>
        [DataMember(Name = "description")]
        [DBField(FieldName = "description", Type = ParamType.Text)]
        public string Description { get; set; }

        /// <summary>
        /// Article family
        /// </summary>
        [DataMember(Name = "family")]
        [DBField(FieldName = "family_description", Type = ParamType.Text)]
        public string FamilyDescription { get; set; }

        /// <summary>
        /// Article default quantity
        /// </summary>
        public string DefaultQuantity { get; set; }

        /// <summary>
        /// Unidad en la que se mide el articulo
        /// </summary>
        public int IDType { get; set; }

        /// <summary>
        /// Text composed with code and description
        /// </summary>
        public string CodeAndDescription => Code + " - " + Description;

        #endregion

        #region Constructor

        #endregion

        #region Methods

        //Equals
        //
        /// <summary>
        /// Determines whether the specified <see cref="System.Object" /> is equal to this instance.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="System.Object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {

            // Any non-DTOMaterial argument, including null, fails the cast and compares unequal.
            DTOMaterial Material = obj as DTOMaterial;

            if (Material == null)
            {
                return false;
            }

            // Equality ignores UIDProvider, so the same remote id and texts under two providers
            // compare equal. GetHashCode is not overridden to match, so hashed collections keyed
            // on materials won't honour this Equals.
            return (string.Equals(Code, Material.Code)) &&
                (string.Equals(Description, Material.Description)) &&
                (string.Equals(FamilyDescription, Material.FamilyDescription)) &&
                (IDRemote == Material.IDRemote);
        }

        //ToString
        //
        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // CodeAndDescription never returns null; a null Code gives " - Description".
            return CodeAndDescription;
        }

        #endregion

    }

}
