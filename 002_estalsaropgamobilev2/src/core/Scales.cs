/*
 * Downloads scale records from a provider's web service into the local database, and reads them
 * back as articles for an appointment. downloadFromProviderAsync gets a token in its own short
 * transaction. It then pages through four query kinds and gathers every row in memory. Last, it
 * either deletes the provider's stored scales or synchronizes them with the gathered list.
 * getFromAppointmentAsync builds a SQL filter from the requested scale types, the appointment's
 * provider type and options stored for each provider. It can append rows from an internal scale
 * after the provider's own rows. getAllScales returns every stored scale, or null on any error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using es.talsaro.utils.debug;
using es.talsaro.utils.dataaccess;
using es.talsaro.pgamobile.v2.dataaccess;
using es.talsaro.pgamobile.v2.interfaces;
using es.talsaro.pgamobile.v2.core.dto;

namespace es.talsaro.pgamobile.v2.core
{
    internal class Scales : Base
    {
        internal Scales(DataBase database = null) : base(database)
        {
        }

        internal async Task<bool> downloadFromProviderAsync(string uid, DataReport data_report = null)
        {
            try
            {
                var web_service = default(WebServiceWebAPI);
                using (DataBase c = createDataBaseConnection(true))
                {
                    web_service = await WebServiceWebAPI.createAndGetToken(c, uid);
                    c.acceptTransaction();
                }
                // The token refresh callback opens its own connection because the one used for the
                // first token is already disposed. It commits after reading the provider and the
                // local user.
                web_service.CreateNewTokenEvent = async () =>
                {
                    using (DataBase c = createDataBaseConnection(true))
                    {
                        var p = new Providers(c);
                        var provider = await p.getByUID(uid);
                        var u = await new Users(c).getUserLocalAsync(true);
                        var t = await p.forceUpdateTokenFromProvider(provider, u.Identifier, u.User, u.Password);
                        c.acceptTransaction();
                        return t;
                    }
                };
                // Each query name is matched to one property of the response in the if/else chain
                // below. Any other name would fall into the ScalesAdministrator branch.
                var method_list = new string[] { "scales_company", "scales_repairer", "scales_employ", "scales_administrator" };
                var data = new List<DTOScale>();

                foreach (var method in method_list)
                {
                    // Start begins at 1 and goes up by one per request. The loop ends only when a
                    // request returns an empty list, so each query name costs at least one request
                    // that returns nothing.
                    var id_ini = 1;
                    var response = default(List<DTOScale>);
                    do
                    {                        
                        var ret = await web_service.getQuery<DTOScale>(new DTOQuery() { 
                            Limit = 2500,
                            Query = method,
                            Start = id_ini,
                            Filters = new DTOQueryFilter [] {
                                new DTOQueryFilter<int>() { Filter = "sendpgamobile", Type = "equal", Value = 1}
                            }
                        });

                        if (method == "scales_company") response = ret.response.ScalesCompany;
                        else if (method == "scales_repairer") response = ret.response.ScalesRepairer;
                        else if (method == "scales_employ") response = ret.response.ScalesEmploy;
                        else response = ret.response.ScalesAdministrator;

                        // Stamping the provider uid is what lets later deletes and selects filter
                        // these rows by uid_provider.
                        foreach (var b in response)
                        {
                            b.UIDProvider = uid;
                        }
                        data.AddRange(response);
                        id_ini++;
                    } while (response.Count > 0);
                }
                using (DataBase c = createDataBaseConnection(true))
                {
                    // An empty download removes all stored scales for this provider instead of
                    // synchronizing against an empty list.
                    if (data.Count == 0)
                    {
                        await c.Statement.deleteAsync<DTOScale>("uid_provider = @uid", new List<StatementParameter> {
                            new StatementParameter ("@uid", ParamType.String, uid)
                        });
                    }
                    else
                    {
                        // The synchronization is waited on synchronously so that it finishes
                        // before the transaction is accepted.
                        c.Statement.synchronizeListAsync<DTOScale>("scale_uid_provider_to_providers", data, true, data_report).Wait();
                    }
                    c.acceptTransaction();
                }

                await Log.WriteAsync(ETypeLog.Info, GetType().Name, "Download " + data.Count.ToString() + " scales from provider " + uid);
                return true;
            }
            catch (Exception e)
            {
                // Any failure, including one from the token or paging steps, is logged with its
                // exception and reported as false rather than thrown.
                await Log.WriteAsync(ETypeLog.Info, GetType().Name, "Error downloading scales from provider " + uid, true, e);
                return false;
            }
        }

        internal async Task<List<IDTOArticle>> getFromAppointmentAsync(IDTOAppointment a, ScalesType scalesType = null)
        {
            // An appointment without a provider uid gets an empty list without touching the
            // database.
            if (string.IsNullOrWhiteSpace(a.UIDProvider)) return new List<IDTOArticle>();

            if (scalesType == null)
            {
                // A null scalesType means all three types are requested.
                scalesType = new ScalesType() { Material = true, LabourCost = true, Waste = true };
            }
            var sql = "uid_provider = @uid ";
            var types = new List<string>();
            // Each flag adds its code to the id_type IN clause: LabourCost is 1, Material is 2 and
            // Waste is 5. For example, Material plus Waste gives the codes 2 and 5.
            if (scalesType.LabourCost) types.Add("1");
            if (scalesType.Material) types.Add("2");
            if (scalesType.Waste) types.Add("5");
            // With all three flags false there would be no IN list, so the method throws instead.
            if (types.Count == 0) throw new FormatException("Scale type must be setted");

            var id_internal_scale = 0;
            var only_internal_scale = false;
            var filter_by_guild = false;
            var idremoteguilds = new List<int>();
            using (var o = new Options())
            {
                // Option keys carry the provider uid as a suffix, so each provider keeps its own
                // settings.
                id_internal_scale = (await o.getOptionAsync(Options.INTERNAL_SCALE + "_" + a.UIDProvider)).ValueInt;
                only_internal_scale = (await o.getOptionAsync(Options.EMPLOY_ONLY_USE_INTERNAL_SCALE + "_" + a.UIDProvider)).ValueBool;
                filter_by_guild = (await o.getOptionAsync(Options.FILTER_SCALE_BY_GUILD + "_" + a.UIDProvider)).ValueBool;
                idremoteguilds = await o.GetIdRemoteGuilds(a.UIDProvider);
            }
            // A null guild list is treated as empty, which falls back to the appointment's single
            // guild below.
            if (idremoteguilds == null) idremoteguilds = new List<int>();
            var type_sql = " AND id_type IN (" + es.talsaro.utils.dataaccess.Utils.buildInString(types.ToArray(), false) + ")";

            var list = default(List<IDTOArticle>);
            // When only the internal scale may be used, provider scales are skipped and the list
            // starts empty.
            if (!only_internal_scale)
            {
                sql += type_sql;

                // The provider type decides which column is matched. SubCompany matches either the
                // sub-provider or the assistance id. Any other provider type adds no provider
                // condition.
                switch (a.ProviderType)
                {
                    case EProviderType.SubCompany: sql += " AND (id_sub_provider = " + a.IDRemoteProvider.ToString() + " OR id_provider = " + a.IDRemoteAssistance.ToString() + ")"; break;
                    case EProviderType.Company: sql += " AND id_provider = " + a.IDRemoteProvider.ToString(); break;
                    case EProviderType.Repairer: sql += " AND id_repairer = " + a.IDRemoteProvider.ToString(); break;
                }

                // Positive guild ids from the options take priority. For example, [0, 4, 7] gives
                // an id_guild IN clause with 4 and 7. If there are none, an appointment guild
                // above 0 is used; otherwise no guild condition is added.
                if (filter_by_guild)
                {
                    var regs = idremoteguilds.Where(reg => reg > 0);
                    if (regs.Count() > 0) sql += " AND id_guild IN (" + es.talsaro.utils.dataaccess.Utils.buildInString(regs.Select(reg => reg.ToString()).ToArray(), false) + ")";
                    else if (a.IDRemoteGuild > 0) sql += " AND id_guild = " + a.IDRemoteGuild.ToString();
                }

                using (var db = createDataBaseConnection(false))
                {
                    var data = await db.Statement.selectAsync<DTOScale>(sql, "", new List<StatementParameter> {
                        new StatementParameter ("@uid", ParamType.String, a.UIDProvider)
                    });
                    list = new List<IDTOArticle>(data);
                }
            }
            else
            {
                list = new List<IDTOArticle>();
            }

            // Rows of the internal scale are appended after the provider rows. They are selected
            // by the provider id stored in the option, with the same type and guild rules.
            if (id_internal_scale > 0)
            {
                using (var db = createDataBaseConnection(false))
                {
                    // type_sql already starts with " AND", so it is joined directly after the
                    // id_provider condition.
                    sql = "uid_provider = @uid AND id_provider = " + id_internal_scale.ToString() + " " + type_sql;
                    if (filter_by_guild)
                    {
                        var regs = idremoteguilds.Where(reg => reg > 0);
                        if (regs.Count() > 0) sql += " AND id_guild IN (" + es.talsaro.utils.dataaccess.Utils.buildInString(regs.Select(reg => reg.ToString()).ToArray(), false) + ")";
                        else if (a.IDRemoteGuild > 0) sql += " AND id_guild = " + a.IDRemoteGuild.ToString();
                    }
                    var data = await db.Statement.selectAsync<DTOScale>(sql, "", new List<StatementParameter> {
                        new StatementParameter ("@uid", ParamType.String, a.UIDProvider)
                    });                    
                    list.AddRange(data);
                }
            }

            return list;
        }

        internal async Task<List<IDTOArticle>> getAllScales()
        {
            try
            {
                using (var db = createDataBaseConnection(false))
                {
                    // An empty filter selects every stored scale, across all providers.
                    return new List<IDTOArticle>(await db.Statement.selectAsync<DTOScale>(""));
                }
            }
            catch
            {
                // Errors give null rather than an empty list, so callers have to check for null.
                return null;
            }
        }
    }
}
