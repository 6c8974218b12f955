/*
 * Downloads a provider's materials from a web API in pages of 500 and mirrors them into the local
 * database, and reads them back either per provider or all at once. The download first sets up the
 * client token inside one transaction, then fetches every page with no database connection held,
 * then writes the result in a second transaction.
 */
using es.talsaro.pgamobile.v2.core.dto;
using es.talsaro.pgamobile.v2.dataaccess;
using es.talsaro.pgamobile.v2.interfaces;
using es.talsaro.utils.dataaccess;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace es.talsaro.pgamobile.v2.core
{
    public class Materials : Base
    {
        public Materials() : base(null) { }
        internal Materials(DataBase database) : base(database) { }

        internal async Task<bool> downloadFromProviderAsync(String uid) 
        {
            WebServiceWebAPI webserviceAPp = null;
            using (DataBase db = createDataBaseConnection(true))
            {
                Providers providers = new Providers(db);
                webserviceAPp = await WebServiceWebAPI.createAndGetToken(db, uid);
                webserviceAPp.Token = await providers.getTokenFromUidProvider(uid);
                db.acceptTransaction();
            }

            // Runs when a new token is needed: it refreshes the token from the provider using the
            // locally stored user's credentials, and commits in finally even if the refresh
            // throws.
            webserviceAPp.CreateNewTokenEvent = async () =>
            {
                using (DataBase db = createDataBaseConnection(true))
                {
                    try
                    {
                        Providers providers = new Providers(db);
                        DTOProvider provider = await providers.getByUID(uid);
                        DTOUserRegistration user = await (new Users(db)).getUserLocalAsync(true);
                        return await providers.forceUpdateTokenFromProvider(provider, user.Identifier, user.User, user.Password);
                    }
                    finally
                    {
                        db.acceptTransaction();
                    }
                }
            };
            List<DTOMaterial> materiales = new List<DTOMaterial>(500);
            // Pages start at 1, and the loop stops only on a page with no materials, so the last
            // request always comes back empty; 1,200 materials take pages 1 to 4.
            int inc = 1;
            DTOResponse<DTOResponseGetQuery<DTOMaterial>> response = null;
            do
            {
                response = await webserviceAPp.getQuery<DTOMaterial>(new DTOQuery() { Query="materials", Start=inc, Limit=500});
                materiales.AddRange(response.response.Materials);
                ++inc;
            } while (response.response.Materials.Count > 0);
            // Tag each material with its provider before saving, so per-provider queries find it.
            foreach (DTOMaterial material in materiales)
                material.UIDProvider = uid;

            using (DataBase db = createDataBaseConnection(true))
            {
                // An empty download is not synchronized; the provider's stored rows are deleted
                // directly instead.
                if (materiales.Count == 0)
                    await db.Statement.deleteAsync<DTOMaterial>("uid_provider = @uid", new List<StatementParameter>() { new StatementParameter("@uid", ParamType.String, uid) });
                else
                   await db.Statement.synchronizeListAsync("materials_uid_provider_to_providers", materiales);
                db.acceptTransaction();
            }
            return true;
        }


        internal async Task<List<DTOMaterial>> getFromAppointmentAsync(IDTOAppointment a)
        {
            using (DataBase db = createDataBaseConnection())
            {
                // Returns only the materials belonging to the appointment's provider.
                return await db.Statement.selectAsync<DTOMaterial>("uid_provider = @uid", null, new List<StatementParameter>() { new StatementParameter("@uid", ParamType.String, a.UIDProvider) });
            }
        }

        internal async Task<List<DTOMaterial>> getAllMaterials() 
        {
            // Any failure, including opening the connection, yields null instead of an exception,
            // so callers must check for null.
            try
            {
                using (DataBase db = createDataBaseConnection())
                {
                    return new List<DTOMaterial>(await db.Statement.selectAsync<DTOMaterial>("", "", null));
                }
            }
            catch 
            {
                return null;
            }
        }
    }
}
