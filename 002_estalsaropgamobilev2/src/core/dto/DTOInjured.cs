/*
 * Maps an injured person to the JSON keys name, identitycard, address, phone, mobile and mail, and
 * also to the injureds table. It builds two display strings from these fields. UIDProvider,
 * UpdateState and Locked have no DataMember, so they stay unset after deserialization.
 */
using System;
using System.Runtime.Serialization;
using es.talsaro.utils.dataaccess;

namespace es.talsaro.pgamobile.v2.core.dto
{
    [DataContract]
    [DBTable(Name = "injureds")]
    internal class DTOInjured : ISynchronizableRow
    {
        internal const string TAG = "DTOInjured";
        internal const string FilterUIDProvider = "DTOInjuredUIDProvider";
        internal const string IndexUIDProvider = "DTOInjuredUIDProvider";

        public string UpdateState { get; set; }

        internal bool Locked { get; set; }

        /// <summary>
        /// uid_provider is the only primary-key column, so the table holds one row per provider
        /// uid. The column is also indexed, usable as a filter and declared as a foreign key.
        /// </summary>
        [DBField(FieldName = "uid_provider", Type = ParamType.Varchar, IsPrimaryKey = true)]
        [DBIndex(Name = "DTOInjuredUIDProvider")]
        [DBFilter(Name = "DTOInjuredUIDProvider")]
        [DBForeignKey(Name = "injured_uid_provider_to_providers")]
        public string UIDProvider { get; set; }


        [DataMember(Name = "name")]
        [DBField(FieldName = "name", Type = ParamType.Varchar)]
        public string Name { get; set; }


        [DataMember(Name = "identitycard")]
        [DBField(FieldName = "identitycard", Type = ParamType.Varchar)]
        public string IdentityCard { get; set; }


        [DataMember(Name = "address")]
        [DBField(FieldName = "address", Type = ParamType.Varchar)]
        public string Address { get; set; }


        [DataMember(Name = "phone")]
        [DBField(FieldName = "phone", Type = ParamType.Varchar)]
        public string Phone { get; set; }


        [DataMember(Name = "mobile")]
        [DBField(FieldName = "mobile", Type = ParamType.Varchar)]
        public string Mobile { get; set; }


        [DataMember(Name = "mail")]
        [DBField(FieldName = "mail", Type = ParamType.Varchar)]
        public string Mail { get; set; }


        public string Info
        {
            // Picks one of two fixed characters, depending on Locked.
            get { return this.Locked ? "\uF502" : "\uE058"; }
        }

        public string DetailInfo
        {
            // Joins four fields with " - ", and null fields become empty text. With only Address
            // "A" and Phone "P" set, the result is " - A - P - ".
            get { return IdentityCard + " - " + Address + " - " + Phone + " - " + Mobile; }
        }

    }
}
