/*
 * Downloads a provider's vehicles from the web API page by page and mirrors them into the local
 * database, and reads stored vehicles back. downloadFromProviderAsync first uses a transactional
 * connection to build an authenticated WebServiceWebAPI client. It then attaches
 * createNewTokenEvent so the client can request a fresh token from the stored provider record and
 * local user registration. The lookup methods read only the local database.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using es.talsaro.pgamobile.v2.core.dto;
using es.talsaro.pgamobile.v2.dataaccess;
using es.talsaro.utils;
using es.talsaro.utils.dataaccess;

namespace es.talsaro.pgamobile.v2.core
{
    class Vehicles : Base
    {
        public Vehicles(dataaccess.DataBase database=null) : base(database)
        {
        }


        internal async Task<bool> downloadFromProviderAsync(String uid)
        {
            try
            {
                WebServiceWebAPI ws = null;
                using (var db = createDataBaseConnection(true))
                {
                    ws = await WebServiceWebAPI.createAndGetToken(db, uid);
                    var pp = new core.Providers(db);
                    db.acceptTransaction();
                }

                // The callback is wired after the setup connection is disposed, so each token
                // refresh opens its own connection inside createNewTokenEvent.
                ws.CreateNewTokenEvent = () => createNewTokenEvent(uid);

                List<core.dto.DTOVehicle> vehicles = new List<core.dto.DTOVehicle>(100);
                int start = 0;
                dto.DTOResponse<dto.DTOResponseGetQuery<dto.DTOVehicle>> resp = null;
                do
                {
                    // Start grows by one per request. The loop stops once a page comes back null
                    // or empty.
                    resp = await ws.getQuery<core.dto.DTOVehicle>(new dto.DTOQuery() { Limit = 10000, Query = "vehicles", Start = (start++) });
                    // The list is never cleared, so after the second page it holds both pages'
                    // vehicles and every synchronize call receives all vehicles fetched so far.
                    vehicles.AddRange(resp.response.Vehicles);

                   foreach (var v in vehicles)
                        v.UIDProvider = uid;

                    using (var db = createDataBaseConnection(true))
                    {
                        // When nothing has been fetched at all, every stored vehicle of this
                        // provider is deleted instead of synchronized.
                        if ((vehicles == null) || (vehicles.Count == 0))
                            await db.Statement.deleteAsync<core.dto.DTOVehicle>("uid_provider = @uid", new List<StatementParameter>() { new StatementParameter("@uid", ParamType.String,uid) });
                        else
                            await db.Statement.synchronizeListAsync("vehicles_uid_provider_to_providers", vehicles, true);
                        db.acceptTransaction();
                    }

                } while ((resp.response.Vehicles != null) && (resp.response.Vehicles.Count > 0));
              

                return true;
            }
            catch (Exception e)
            {
                // Bare throw rethrows with the original stack trace.
                throw;
            }

        }

        /// <summary>
        /// Filters only by the appointment's provider, so it returns all of that provider's
        /// vehicles.
        /// </summary>
        internal async Task<List<core.dto.DTOVehicle>> getFromAppointmentAsync(interfaces.IDTOAppointment a)
        {
            using (var db = createDataBaseConnection())
            {
                return await db.Statement.selectAsync<core.dto.DTOVehicle>("uid_provider = @uid", null, new List<StatementParameter>() { new StatementParameter("@uid", ParamType.String, a.UIDProvider) });
            }
        }

        internal async Task<List<core.dto.DTOVehicle>> getAllVehicles()
        {
            try
            {
                using (var db = createDataBaseConnection())
                {
                    // An empty filter and order select every row, copied into a new list.
                    return new List<core.dto.DTOVehicle>(await db.Statement.selectAsync<core.dto.DTOVehicle>("", "", null));
                }

            }
            catch (Exception e)
            {
                // Any failure yields null rather than an empty list, so callers must tell the two
                // apart.
                return null;
            }
        }

        private async Task<String> createNewTokenEvent (string uid)
        {
            try
            {
                using (var db = createDataBaseConnection(true))
                {
                     core.Providers providers = new Providers(db);
                    core.dto.DTOProvider provider = await providers.getByUID(uid);
                    core.dto.DTOUserRegistration Registration = await (new core.Users(db)).getUserLocalAsync(true);
                    // Uses the locally stored identifier, user and password to force a new token
                    // for this provider and returns it.
                    return await providers.forceUpdateTokenFromProvider(provider, Registration.Identifier, Registration.User, Registration.Password);
                }
            }
            catch (Exception e)
            {
                throw;
            }
        }
    }
}
