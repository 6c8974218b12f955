/*
 * Maps one resolution catalog entry to the resolutions_catalog table and to its JSON form. The
 * primary key combines provider UID, remote ID and guild remote ID, so the same remote ID can
 * repeat across providers and guilds. UIDProvider has no DataMember, so it is not read from JSON
 * and must be filled in by code before storing. UpdateState is neither stored nor serialized.
 */
using System;
using System.Runtime.Serialization;
using es.talsaro.utils.dataaccess;

namespace es.talsaro.pgamobile.v2.core.dto
{

    [DBTable(Name = "resolutions_catalog")]
    [DataContract]
    public class DTOResolutionCatalog : ISynchronizableRow
    {

        #region Propierties

        [DBForeignKey(Name = "resolutions_catalog_uid_provider_to_providers")]
        [DBField(FieldName = "uid_provider", IsPrimaryKey = true, Type = ParamType.Text)]
        public string UIDProvider
        {
            get;
            set;
        }

        [DBField(FieldName = "id_remote", IsPrimaryKey = true, Type = ParamType.Int)]
        [DataMember(Name = "id")]
        public int IDRemote
        {
            get;
            set;
        }

        [DBField(FieldName = "id_remote_guild", IsPrimaryKey = true, Type = ParamType.Int)]
        [DataMember(Name = "idGuild")]
        public int IDRemoteGuild
        {
            get;
            set;
        }

        /// <summary>
        /// Stored and read from JSON but not part of the key, so a newer version replaces the same
        /// row.
        /// </summary>
        [DBField(FieldName = "version", Type = ParamType.Int)]
        [DataMember(Name = "version")]
        public int Version
        {
            get;
            set;
        }

        /// <summary>
        /// Register status (Normal,Pending to update...)
        /// </summary>
        public string UpdateState
        {
            get;
            set;
        }

        #endregion

    }

}
