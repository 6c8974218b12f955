/*
 * Stores a guild as a key-value pair in the guilds table, along with the provider uid and the
 * remote id. The index and filter attributes repeat the IndexUIDProvider and FilterUIDProvider
 * values as literals, so changing one means changing both.
 */
using System;
using es.talsaro.utils.dataaccess;

using es.talsaro.utils.app;

namespace es.talsaro.pgamobile.v2.core.dto
{
    /// <summary>
    /// Dto para registrar un gremio
    /// </summary>
    [DBTable(Name = "guilds")]
    internal class DTOGuild : KeyValue
    {
        internal const string TAG = "DTOGuild";
        internal const string FilterUIDProvider = "DTOGuildUIDProvider";
        internal const string IndexUIDProvider = "DTOGuildUIDProvider";

        [DBField(FieldName = "uid_provider", DefaultValue = "", Type=ParamType.Varchar)]
        [DBIndex(Name = "DTOGuildUIDProvider")]
        [DBFilter(Name = "DTOGuildUIDProvider")]
        public string UIDProvider { get; set; }

        /// <summary>
        /// Rows without a remote id store -1.
        /// </summary>
        [DBField(FieldName = "id_remote", DefaultValue = -1, Type = ParamType.Int)]
        public int IDRemote { get; set; }

        /// <summary>
        /// Shows only the key.
        /// </summary>
        public override string ToString()
        {
            return this.Key;
        }
    }
}
