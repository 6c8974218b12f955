/*
 * Downloads a provider's resolution tree through the web API, mirrors it into four local tables,
 * and later reads part of it back for an appointment. downloadFromProviderAsync first checks the
 * provider's API version. It then sets up the web client with a stored token and a callback for
 * renewing that token, fetches the "resolution_tree" query, tags every record with the provider
 * uid, and reconciles catalogs, nodes, selective node catalogs and selective nodes.
 * getResolutionTree looks up the catalog for an appointment's provider and remote guild, so it
 * finds data only after a download has stored it.
 */
using es.talsaro.utils.app.resolutiontree;
using es.talsaro.utils.dataaccess;
using es.talsaro.pgamobile.v2.core.dto;
using es.talsaro.pgamobile.v2.dataaccess;
using es.talsaro.pgamobile.v2.interfaces;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;


namespace es.talsaro.pgamobile.v2.core
{
    public class ResolutionTrees : Base
    {
        /// <summary>
        /// The public parameterless form passes null to Base in place of a DataBase, while the
        /// internal overload below lets core code hand in an existing one.
        /// </summary>
        public ResolutionTrees() : base(null)
        {
        }
        internal ResolutionTrees(DataBase database) : base(database) { }

        /// <summary>
        /// Returns false without any network call when the provider's API version is below the
        /// resolution-tree minimum, and returns true once all four tables have been reconciled.
        /// </summary>
        internal async Task<bool> downloadFromProviderAsync(string uid)
        {
            string token = null;
            WebServiceWebAPI wsw = null;

            using (var database = createDataBaseConnection())
            {
                var providers = new Providers(database);
                DTOProvider provider = await providers.getByUID(uid);

                if (provider.APIVersion < Parameters.MINOR_API_VERSION_FOR_USE_RESOLUTION_TREES)
                    return false;

                // The client is created and its token read inside one connection, and
                // acceptTransaction runs before that connection is disposed; wsw and token are
                // declared outside the block so they outlive it.
                wsw = await WebServiceWebAPI.createAndGetToken(database, uid);
                token = await providers.getTokenFromUidProvider(uid);
                wsw.Token = token;
                database.acceptTransaction();
            }

            // Each renewal opens its own connection, because the first one is already disposed. It
            // reloads the provider and the locally stored user registration and returns whatever
            // forceUpdateTokenFromProvider yields for those credentials.
            wsw.CreateNewTokenEvent = async () =>
            {
                using (var database = createDataBaseConnection())
                {
                    var providers = new Providers(database);
                    DTOProvider provider = await providers.getByUID(uid);
                    DTOUserRegistration userRegistration = await (new Users(database)).getUserLocalAsync(true);
                    return await providers.forceUpdateTokenFromProvider(provider, userRegistration.Identifier, userRegistration.User,
                        userRegistration.Password);
                }
            };

            DTOResponse<DTOResponseGetQuery<DTOResponseResolutionTrees>> dtoResolutionTree = await wsw.getQuery<DTOResponseResolutionTrees>(new DTOQuery()
            {
                Query = "resolution_tree"
            });


            // Every downloaded record is stamped with the provider uid before saving, which ties
            // the rows to the provider foreign keys named below and to the uid_provider filters
            // used for deletion and lookup.
            foreach (DTOResolutionCatalog item in dtoResolutionTree.response.ResolutionTree.Catalogs)
                    item.UIDProvider = uid;
            foreach (DTOResolutionNode item in dtoResolutionTree.response.ResolutionTree.Nodes)
                item.UIDProvider = uid;
            foreach (DTOSelectiveNodeCatalog item in dtoResolutionTree.response.ResolutionTree.SelectiveNodeCatalog)
                item.UIDProvider = uid;
            foreach (DTOSelectiveNode item in dtoResolutionTree.response.ResolutionTree.SelectiveNode)
                item.UIDProvider = uid;

            using (var database = createDataBaseConnection())
            {
                // The same rule applies to each of the four lists: an empty list deletes every row
                // of that type for this provider, otherwise the list is synchronized with
                // DeleteIfNotExists set.
                if (dtoResolutionTree.response.ResolutionTree.Catalogs.Count == 0)
                    await database.Statement.deleteAsync<DTOResolutionCatalog>("uid_provider = @uid", new List<StatementParameter>()
                    {
                        new StatementParameter("@uid", ParamType.String, uid)
                    });
                else
                    await database.Statement.synchronizeListAsync(new SynchronizeListOptions<DTOResolutionCatalog>()
                    {
                        ForeignKey = "resolutions_catalog_uid_provider_to_providers",
                        List = dtoResolutionTree.response.ResolutionTree.Catalogs,
                        DeleteIfNotExists = true
                    });

                if (dtoResolutionTree.response.ResolutionTree.Nodes.Count == 0)
                    await database.Statement.deleteAsync<DTOResolutionNode>("uid_provider = @uid", new List<StatementParameter>()
                    {
                        new StatementParameter("@uid", ParamType.String, uid)
                    });
                else
                    await database.Statement.synchronizeListAsync(new SynchronizeListOptions<DTOResolutionNode>()
                    {
                        ForeignKey = "resolutions_node_uid_provider_to_providers",
                        List = dtoResolutionTree.response.ResolutionTree.Nodes,
                        DeleteIfNotExists = true
                    });


                if (dtoResolutionTree.response.ResolutionTree.SelectiveNodeCatalog.Count == 0)
                    await database.Statement.deleteAsync<DTOSelectiveNodeCatalog>("uid_provider = @uid", new List<StatementParameter>()
                    {
                        new StatementParameter("@uid", ParamType.String, uid)
                    });
                else
                    await database.Statement.synchronizeListAsync(new SynchronizeListOptions<DTOSelectiveNodeCatalog>()
                    {
                        ForeignKey = "selective_node_catalog_uid_provider_to_providers",
                        List = dtoResolutionTree.response.ResolutionTree.SelectiveNodeCatalog,
                        DeleteIfNotExists = true
                    });

                if (dtoResolutionTree.response.ResolutionTree.SelectiveNode.Count == 0)
                    await database.Statement.deleteAsync<DTOSelectiveNode>("uid_provider = @uid", new List<StatementParameter>()
                    {
                        new StatementParameter("@uid", ParamType.String, uid)
                    });
                else
                    await database.Statement.synchronizeListAsync(new SynchronizeListOptions<DTOSelectiveNode>()
                    {
                        ForeignKey = "selective_node_uid_provider_to_providers",
                        List = dtoResolutionTree.response.ResolutionTree.SelectiveNode,
                        DeleteIfNotExists = true
                    });
            }
            return true;
        }

        /// <summary>
        /// Returns null when no catalog matches the appointment's provider and remote guild, and
        /// uses the first match if there are several. The catalog's IDRemote then selects nodes by
        /// id_root: for guild 7 with a catalog whose IDRemote is 12, the nodes with id_root 12 for
        /// the same provider are loaded, wrapped as NodeRegistry entries and passed to
        /// NodePosition.buildTree.
        /// </summary>
        async public Task<NodePosition> getResolutionTree(IDTOAppointment appointment)
        {
            using (var db = createDataBaseConnection())
            {
                var catalog = await db.Statement.selectFirstIfExistsAsync<DTOResolutionCatalog>("uid_provider = @uid AND id_remote_guild = " + appointment.IDRemoteGuild.ToString(), null,
                     new List<StatementParameter>() { new StatementParameter("@uid", ParamType.String, appointment.UIDProvider) });

                if (catalog != null)
                {
                    var nodes = await db.Statement.selectAsync<DTOResolutionNode>("uid_provider = @uid AND id_root = " + catalog.IDRemote.ToString(), null,
                        new List<StatementParameter>() { new StatementParameter("@uid", ParamType.Text , appointment.UIDProvider) });

                    return NodePosition.buildTree(new NodePositionBuilder()
                    {
                        Raw = new List<NodeRegistry>(nodes)
                    });
                }
            }

            return null;
        }
    }
}
