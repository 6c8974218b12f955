/*
 * Downloads a provider's employee list through the web API and mirrors it into the local database,
 * and reads the stored employees for an appointment's provider. Each database step opens its own
 * connection, accepts its transaction and disposes it, so no connection stays open while pages are
 * fetched. A token-renewal handler attached to the web service rebuilds the provider token from
 * the locally stored user registration. The download collects all pages before writing anything.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using es.talsaro.pgamobile.v2.core.dto;
using es.talsaro.pgamobile.v2.dataaccess;
using es.talsaro.pgamobile.v2.interfaces;
using es.talsaro.utils.dataaccess;

namespace es.talsaro.pgamobile.v2.core
{
    internal class Employees : Base
    {
        public Employees(DataBase database = null) : base(database)
        {
        }
        /// <summary>
        /// Returns true on success; any failure from the token, paging or storage steps propagates
        /// as an exception instead.
        /// </summary>
        internal async Task<bool> downloadFromProviderAsync(string uid)
        {
            DataBase db = null;
            WebServiceWebAPI ws = null;
            List<DTOEmploy> ret = null;
            try
            {
                ws = null;
                db = createDataBaseConnection(true);
                try
                {
                    // The connection here exists only to obtain the token; it is disposed before
                    // paging starts.
                    ws = await WebServiceWebAPI.createAndGetToken(db, uid);
                    Providers providers = new Providers(db);
                    db.acceptTransaction();
                }
                finally
                {
                    db?.Dispose();
                }
                db = null;
                // Uses a fresh connection because the earlier one is already disposed when the
                // service asks for a new token.
                ws.CreateNewTokenEvent = async () =>
                {
                    DataBase dbn = null;
                    try
                    {
                        dbn = createDataBaseConnection(true);
                        Providers providersn = new Providers(dbn);
                        DTOProvider provider = await providersn.getByUID(uid);
                        DTOUserRegistration userRegistration = await (new Users(dbn)).getUserLocalAsync(true);
                        string newtoken = await providersn.forceUpdateTokenFromProvider(provider, userRegistration.Identifier, userRegistration.User, userRegistration.Password);
                        dbn.acceptTransaction();
                        return newtoken;
                    }
                    finally
                    {
                        dbn?.Dispose();
                    }
                };
                ret = new List<DTOEmploy>(100);
                int start = 1;
                DTOResponse<DTOResponseGetQuery<DTOEmploy>> response = null;
                // Requests batches of up to 250, advancing Start by one each time, until a batch
                // comes back empty; a 250-item batch followed by an empty one takes two requests.
                do
                {
                    response = await ws.getQuery<DTOEmploy>(new DTOQuery
                    {
                        Limit = 250,
                        Query = "employees",
                        Start = start
                    });
                    ret.AddRange(response.response.Employees);
                    ++start;
                } while (response.response.Employees.Count > 0);
                // Ties each downloaded employee to the provider whose uid was passed in.
                foreach (DTOEmploy employ in ret)
                    employ.UIDProvider = uid;
                db = createDataBaseConnection(true);
                // With nothing downloaded, every stored employee for this provider is deleted.
                if (ret.Count == 0)
                {
                    await db.Statement.deleteAsync<DTOEmploy>("uid_provider = @uid", new List<StatementParameter> { new StatementParameter("@uid", ParamType.STRING, uid) });
                }
                else
                    await db.Statement.synchronizeListAsync("employees_uid_provider_to_providers", ret, true);
                db.acceptTransaction();
            }
            finally
            {
                db?.Dispose();
            }
            return true;
        }
        /// <summary>
        /// Selects stored employees whose uid_provider equals the appointment's UIDProvider.
        /// </summary>
        internal async Task<List<DTOEmploy>> getFromAppointmentAsync(IDTOAppointment a)
        {
            using (DataBase db = createDataBaseConnection())
            {
                return await db.Statement.selectAsync<DTOEmploy>("uid_provider = @uid", null, new List<StatementParameter>
                {
                    new StatementParameter("@uid",  ParamType.STRING, a.UIDProvider)
                });
            }            
        }
    }
}
