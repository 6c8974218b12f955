/*
 * Stores NodeRegistry resolution tree nodes in the resolution_nodes table, adding the provider UID
 * as a key column tied to providers.
 */
using es.talsaro.utils.app.resolutiontree;
using es.talsaro.utils.dataaccess;

namespace es.talsaro.pgamobile.v2.core.dto
{

    [DBTable(Name = "resolution_nodes")]
    public class DTOResolutionNode: NodeRegistry, ISynchronizableRow
    {

        #region Propierties

        [DBForeignKey(Name = "resolutions_node_uid_provider_to_providers")]
        [DBField(FieldName = "uid_provider", IsPrimaryKey = true, Type = ParamType.Text)]
        public string UIDProvider
        {
            get;
            set;
        }

        /// <summary>
        /// Register status (Normal,Pending to update...)
        /// </summary>
        public string UpdateState
        {
            // UpdateState has no DBField, so it stays in memory only and is not saved.
            get;
            set;
        }

        #endregion

    }

}
