/*
 * Keeps the local table of service providers in step with the session data from the licensing web
 * service and hands out access tokens per provider. downloadUpdateEndpoints logs in with the
 * locally stored user, disables every stored provider, then re-enables and refreshes the ones the
 * session lists, inserts new ones and commits them together. Token lookups and renewals run one at
 * a time through a static semaphore shared by all instances; a cached token is reused until its
 * TTL minus an offset runs out, and each renewal is written back to the database.
 */
using es.talsaro.pgamobile.v2.core.dto;
using es.talsaro.pgamobile.v2.dataaccess;
using es.talsaro.utils.dataaccess;
using es.talsaro.utils.debug;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace es.talsaro.pgamobile.v2.core
{
    public class Providers : Base
    {
        internal Providers(DataBase database=null) : base(database) { }
        public Providers() : base() { }

        /// <summary>
        /// Count 1 makes this a process-wide mutual-exclusion lock; SemaphoreSlim is not reentrant,
        /// so code already holding it must not call the other guarded method.
        /// </summary>
        private static SemaphoreSlim _semaphore = new SemaphoreSlim(1);


        /// <summary>
        /// Returns false when there is no local user or the session call returns null; changes are
        /// accepted only at the end of the success path.
        /// </summary>
        internal async Task<bool> downloadUpdateEndpoints(DTOProvidersOptions o= null) {
            if (o == null) { o = new DTOProvidersOptions(); }

            using (DataBase db = createDataBaseConnection(true))
            {
                Users u = new Users(db);

                DTOUserRegistration user = await u.getUserLocalAsync(true);
                if (user != null)
                {
                    DTOResponse<DTOSessionExtended> session = await (await WebServiceTalsaro.create()).getSessionParams(user.User, user.Password, user.Identifier);

                    if (session != null)
                    {
                        List<DTOProvider> providers = await db.Statement.selectAsync<DTOProvider>();

                        foreach (DTOProvider item in providers)
                        {
                            // Every stored provider starts disabled; only those present in the
                            // session list are re-enabled below, so providers missing from the
                            // session are kept but stay disabled.
                            item.Enabled = false;
                            if (o.RemoveTokens)
                            {
                                item.LastToken = "";
                                // Clearing the token and moving LastCheck far into the past makes
                                // the freshness check in getTokenFromUidProvider fail, forcing a
                                // new token on next use.
                                item.LastCheck = new DateTime(2018, 1, 1);
                            }
                        }

                        foreach (DTOProvider item in session.response.Providers)
                        {
                            // Matched by Uid; if stored rows share a Uid, only the first one is
                            // refreshed.
                            DTOProvider provider = providers.Where(p => p.Uid == item.Uid).FirstOrDefault();
                            if (provider != null)
                            {
                                provider.eMail = item.eMail;
                                provider.Endpoint = item.Endpoint;
                                provider.Name = item.Name;
                                provider.IdProvider = item.IdProvider;
                                provider.Enabled = true;
                                try
                                {
                                    WebServiceWebAPI ws = await WebServiceWebAPI.create(provider.Endpoint, provider.IdProvider, true);
                                    // The refresh callback captures the session item rather than
                                    // the stored row; both carry the same Uid, which is all
                                    // forceUpdateTokenFromProvider looks up.
                                    ws.CreateNewTokenEvent = async delegate { return await forceUpdateTokenFromProvider(item, user.Identifier, user.User, user.Password); };
                                    provider.APIVersion = (await ws.getAPIStatus()).response.Status.Version;
                                }
                                catch
                                {

                                }
                                // Failures in either lookup are swallowed so one unreachable
                                // provider does not stop the sync; the field keeps its previous
                                // value.
                                try
                                {
                                    WebServiceTalsaro ws = await WebServiceTalsaro.create();
                                    provider.isEnabledPGAWebCol = (await ws.getIfProviderHasApplicationEnabled(user.Identifier, provider.Uid, "WEBCOL_APP_ID_PLACEHOLDER")).response;
                                }
                                catch
                                {

                                }
                                await db.Statement.updateAsync(provider, true);
                            }
                            else
                            {
                                try
                                {
                                    WebServiceWebAPI ws = await WebServiceWebAPI.create(item.Endpoint, item.IdProvider,true);
                                    ws.CreateNewTokenEvent = async delegate { return await forceUpdateTokenFromProvider(item, user.Identifier, user.User, user.Password); };

                                    item.APIVersion = (await ws.getAPIStatus()).response.Status.Version;
                                }
                                catch
                                {
                                }
                                try
                                {
                                    WebServiceTalsaro ws = await WebServiceTalsaro.create();
                                    item.isEnabledPGAWebCol = (await ws.getIfProviderHasApplicationEnabled(user.Identifier, item.Uid, "WEBCOL_APP_ID_PLACEHOLDER")).response;
                                }
                                catch
                                {
                                }
                                // New providers are inserted enabled even when their API version
                                // could not be read, leaving APIVersion at its default.
                                item.Enabled = true;
                                await db.Statement.insertAsync(item);
                            }
                        }

                        // Iterates only the previously stored rows: disabled ones were not written
                        // above, so they are saved here, while enabled ones with APIVersion 0 are
                        // merely logged.
                        foreach (DTOProvider item in providers)
                        {
                            if (item.Enabled == false)
                            {
                                await db.Statement.updateAsync(item, true);
                            }
                            else
                            if (item.APIVersion == 0)
                            {
                                await Log.WriteAsync(ETypeLog.DEBUG, GetType().Name, $"Not get APIVersion from provider: {item.Name}", true);
                            }
                        }
                        db.acceptTransaction();
                        return true;
                    }
                }

                return false;
            }
        }
        internal async Task<List<DTOProvider>> getEndpointsLocal()
        {
            using (DataBase db = createDataBaseConnection())
            {
                return await db.Statement.selectAsync<DTOProvider>();
            }
        }
        public async Task<List<DTOProvider>> getActiveEndpointsLocal()
        {
            using (DataBase db = createDataBaseConnection())
            {
                return await db.Statement.selectAsync<DTOProvider>("enabled = 1");
            }
        }

        internal async Task<DTOProvider> getByUID(string uid)
        {
            using (DataBase db = createDataBaseConnection())
            {
                // Single quotes are doubled so a Uid containing an apostrophe stays inside the SQL
                // literal; a null uid produces uid = ''.
                return await db.Statement.selectFirstIfExistsAsync<DTOProvider>($"uid = '{uid?.Replace("'", "''")}'");
            }

        }

        /// <summary>
        /// Always contacts the licensing service, stores the new token, the current time and the
        /// TTL on the provider, and saves them in a transaction of its own.
        /// </summary>
        private async Task<string> updateTokenFromProvider(DTOProvider provider, string uidsession, string username, string password, bool force = false)
        {
            DTOResponse<DTOResponseToken> dto = await (await WebServiceTalsaro.create()).getTokenAsync(provider.Uid, uidsession, username, password, Parameters.IDAPP, force);

            DTOResponseToken dtoResponseToken = dto.response;
            provider.LastToken = dtoResponseToken.Token;
            provider.LastCheck = DateTime.Now;
            provider.TokenTTL = dtoResponseToken.TTL;

            using (DataBase db = createDataBaseConnection(true))
            {
                await db.Statement.updateAsync(provider, true);
                db.acceptTransaction();
            }
            return dtoResponseToken.Token;
        }
        /// <summary>
        /// Serialized by the semaphore and rereads the stored row by Uid: if a non-empty token was
        /// saved within the last 10 seconds it is returned instead of asking again. Example: one
        /// caller renews at 12:00:00, a second caller waiting on the lock at 12:00:04 receives that
        /// same token.
        /// </summary>
        internal async Task<string> forceUpdateTokenFromProvider(DTOProvider provider, string uidsession, string username, string password)
        {
            await _semaphore.WaitAsync();
            try
            {
                using (DataBase db = createDataBaseConnection(true))
                {
                    DTOProvider p2 = await db.Statement.selectFirstIfExistsAsync<DTOProvider>(new StatementOptions()
                    {
                        Filters = new List<Filter>()
                        {
                            { new Filter() { Name = "DTOProviderUID", ObjectValue = provider.Uid, Type = EFilterType.Equal} }
                        }

                    });

                    if (p2.LastCheck.AddSeconds(10) > DateTime.Now && !String.IsNullOrWhiteSpace(p2.LastToken))
                    {
                        return p2.LastToken;
                    }
                }
                return await updateTokenFromProvider(provider, uidsession, username, password, true);
            }
            finally
            {
                _semaphore.Release();
            }
        }
        /// <summary>
        /// Returns an empty string when the Uid is not stored. A cached token is used while
        /// LastCheck plus (TTL − TOKEN_TTL_OFFSET) minutes is not before now; with LastCheck 09:00
        /// and TTL 60 it stays valid until 09:50.
        /// </summary>
        internal async Task<string> getTokenFromUidProvider(string uidprovider)
        {
            string token = "";
            string Identifier = "";
            string User = "";
            string Password = "";
            await _semaphore.WaitAsync();
            try
            {
                List<DTOProvider> providers = await getEndpointsLocal();
                DTOProvider provider = providers.Where(r => r.Uid.Equals(uidprovider)).FirstOrDefault();
                // Ticks of 0 means LastCheck was never set, so the token is treated as stale.
                if (provider != null && !string.IsNullOrWhiteSpace(provider.LastToken) && provider.LastCheck.Ticks != 0
                    && provider.LastCheck.AddMinutes(provider.TokenTTL - Parameters.TOKEN_TTL_OFFSET) >= DateTime.Now)
                {
                    token = provider.LastToken;
                }
                else
                {
                    using (DataBase db = createDataBaseConnection(false))
                    {
                        Users u = new Users(db);

                        // The stored credentials are needed because renewal logs in again with
                        // user, password and identifier.
                        DTOUserRegistration user = await u.getUserLocalAsync(true);
                        Identifier = user.Identifier;
                        User = user.User;
                        Password = user.Password;
                    }

                    // Credentials are read before this check, so with an unknown Uid they are
                    // loaded but no token is requested and "" is returned.
                    if (provider != null)
                    {
                        token = await updateTokenFromProvider(provider, Identifier, User, Password, false);
                    }
                }
            }
            finally
            {
                _semaphore.Release();
            }
            return token;
        }

        internal async Task<bool> Delete(DTOProvider p)
        {
            using (DataBase db=createDataBaseConnection(true))
            {
                return await db.Statement.deleteAsync(p);
            }
        }
    }
}
