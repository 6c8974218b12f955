/*
 * Sends a token to the web service along with the user returned by Users.getUserLocalAsync. The
 * user lookup runs inside a database connection that is closed before the network call.
 */
using System;
using System.Threading.Tasks;

namespace es.talsaro.pgamobile.v2.dataaccess
{
    public class FirebaseHandler : core.Base
    {
        internal FirebaseHandler(DataBase database = null) : base(database)
        {

        }
        public FirebaseHandler() : base(null) { }

        public async Task<bool> updateToken(string token)
        {
            return await sendToken(token);
        }

        internal async Task<bool> sendToken(string token)
        {
            core.Users users = new core.Users(null);
            core.dto.DTOUserRegistration user;
            using ( createDataBaseConnection(true) )
            {

                user = await users.getUserLocalAsync(true);

            }
            // Without a local user nothing is sent and false is returned; true means the service
            // call finished without throwing.
            if(user != null)
            {

                /*Enviamos al servicio web*/
                WebServiceTalsaro ws = await WebServiceTalsaro.create();
                await ws.setFCMToken(user.User, user.Password, user.Identifier, token);
                return true;
            }
            return false;
        }
    }
}
