/*
 * Describes a business host that is stored in the providers table and received as JSON, with a
 * local autoincrement ID as primary key and the UID as the lookup filter. Name, email, endpoint,
 * IdProvider and the group collaborators flag come through DataMember. The token, its last check
 * time, the TTL, the API version and the enable flags have no DataMember and live only in the
 * database. LastCheck converts to and from LastCheckTicks, so the table stores a 64-bit tick count
 * rather than a date value.
 */
using System;
using System.Runtime.Serialization;
using es.talsaro.utils.dataaccess;

namespace es.talsaro.pgamobile.v2.core.dto
{
    #region Atributes

    // These attributes apply to DTOProvider below; the region directives and doc comment in
    // between do not change that.
    [DataContract]
    [DBTable(Name = "providers")]

    #endregion

    /// <summary>
    /// Provides business host information
    /// </summary>
    public class DTOProvider
    {

        #region Constants

        internal const string TAG = "DTOProvider";

        internal const string FilterUID = "DTOProviderUID";

        #endregion

        #region Properties

        /// <summary>
        /// Internal and without DataMember, so it is assigned on insert by autoincrement and is
        /// never read from or written to JSON.
        /// </summary>
        [DBField(FieldName = "id", AllowNull = false, IsAutoincrement = true, IsPrimaryKey = true, Type = ParamType.Int)]
        internal int ID { get; set; }

        /// <summary>
        /// Queries find providers through this filter name; uid is not part of the key and may be
        /// null.
        /// </summary>
        [DBFilter(Name = FilterUID)]
        [DataMember(Name = "uid")]
        [DBField(FieldName = "uid", AllowNull = true, IsAutoincrement = false, IsPrimaryKey = false, Type = ParamType.Text)]
        public string Uid { get; set; }

        [DataMember(Name = "name")]
        [DBField(FieldName = "name", AllowNull = true, IsAutoincrement = false, IsPrimaryKey = false, Type = ParamType.Text)]
        public string Name { get; set; }

        /// <summary>
        /// The JSON key eMail differs in case from the column email.
        /// </summary>
        [DataMember(Name = "eMail")]
        [DBField(FieldName = "email", AllowNull = true, IsAutoincrement = false, IsPrimaryKey = false, Type = ParamType.Text)]
        public string eMail { get; set; }

        [DataMember(Name = "endpoint")]
        [DBField(FieldName = "endpoint", AllowNull = true, IsAutoincrement = false, IsPrimaryKey = false, Type = ParamType.Text)]
        public string Endpoint { get; set; }

        /// <summary>
        /// The column defaults to an empty string rather than null.
        /// </summary>
        [DataMember(Name = "idProvider")]
        [DBField(FieldName = "idprovider", DefaultValue = "", Type = ParamType.Text)]
        public string IdProvider { get; set; }

        /// <summary>
        /// Last provided token
        /// </summary>
        [DBField(FieldName = "last_token", AllowNull = true, Type = ParamType.Text)]
        public string LastToken { get; set; }

        /// <summary>
        /// Last time token was provided (ticks since 01/01/0001)
        /// </summary>
        [DBField(FieldName = "last_check", AllowNull = true, Type = ParamType.BigInt, DefaultValue = 0)]
        public Int64 LastCheckTicks { get; set; }

        /// <summary>
        /// Token Time to leave
        /// </summary>
        [DBField(FieldName = "token_ttl", AllowNull = true, DefaultValue = 0, Type = ParamType.Int)]
        public Int32 TokenTTL { get; set; }

        /// <summary>
        /// Last time token provided
        /// </summary>
        public DateTime LastCheck
        {
            get
            {
                // Ticks 0, the column default, give DateTime.MinValue (year 1), which is what an
                // unchecked provider returns; the result has Kind Unspecified.
                return new DateTime(LastCheckTicks);
            }
            set
            {
                // Only the tick count is stored, so the DateTimeKind of the assigned value is lost
                // on a round trip through the database.
                LastCheckTicks = value.Ticks;
            }
        }

        /// <summary>
        /// Provider API version
        /// </summary>
        [DBField(FieldName = "api_version", Type = ParamType.Int)]
        public int APIVersion { get; set; }

        /// <summary>
        /// Enable or disable Business Host
        /// </summary>
        [DBField(FieldName = "enabled", DefaultValue = true, AllowNull = false, Type = ParamType.Boolean)]
        public bool Enabled { get; set; }

        /// <summary>
        /// Enable or disable PGAWebColaborative service
        /// </summary>
        [DBField(FieldName = "pgawebcol_enabled", DefaultValue = true, AllowNull = false, Type = ParamType.Boolean)]
        public bool isEnabledPGAWebCol { get; set; }

        /// <summary>
        /// Are provider collaborators
        /// </summary>
        [DataMember(Name = "isGroupCollaborators", IsRequired = false)]
        [DBField(FieldName = "is_group_collaborators", DefaultValue = false, AllowNull = false, Type = ParamType.Boolean)]
        public bool IsGroupCollaborators { get; set; }

        #endregion

        #region Constructor

        #endregion

        #region Methods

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
            // Returns null when Name is unset, because the name column allows null.
            return Name;
        }

        #endregion

    }
}
