/*
 * Manages the single locally stored user record and its session with a remote web service. Login,
 * registration and profile changes each call the service first and then, inside a transactional
 * database connection, empty or replace the user table and commit, so these methods leave at most
 * one user row. The profile photo is kept as a file at a fixed path beside that row. Session,
 * provider and password-reset methods read the row with its stored password hash to authenticate
 * their service calls, so they need a prior successful login or registration. Provider parameters
 * fetched from a second web API are saved as options keyed by the provider UID.
 */
using es.talsaro.pgamobile.v2.core.dto;
using es.talsaro.pgamobile.v2.dataaccess;
using es.talsaro.pgamobile.v2.interfaces;
using es.talsaro.utils.crypt;
using es.talsaro.utils.dataaccess;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace es.talsaro.pgamobile.v2.core
{
    public class Users : Base
    {
        /// <summary>
        /// Callers that already hold an open connection pass it here, as the registration code and
        /// the token-renewal callback do with their own db.
        /// </summary>
        internal Users(DataBase database = null) : base(database) {}

        #region LoginWS


        /// <summary>
        /// Asks the service whether a user name already exists; no local data is read or written.
        /// </summary>
        internal async Task<bool> existUserWSAsync(string user)
        {
            WebServiceTalsaro ws = await WebServiceTalsaro.create();

            return (await ws.existsUser(user)).response;
        }
      /// <summary>
      /// Sends profile changes for the stored user and, on success, rewrites the local row and the
      /// photo file. The user name and security-question fields are always copied from the stored
      /// row, so callers cannot change them here; an empty password means keep the current one.
      /// </summary>
      public async Task<bool> modifyUserAsync(DTOUserRegistration u)
        {
            bool result = false;

            string filename = "";

            result = false;

            // Loaded with its password hash because the service call below authenticates with the
            // stored credentials.
            DTOUserRegistration userold = await getUserLocalAsync(true);

            WebServiceTalsaro ws = await WebServiceTalsaro.create();

            u.User = userold.User;
            u.IdSecurityQuestion = userold.IdSecurityQuestion;
            u.AnswerSecurityQuestion = userold.AnswerSecurityQuestion;

            // A non-empty password is hashed before sending; otherwise null marks the password as
            // unchanged for the success branch further down.
            if (!string.IsNullOrEmpty(u.Password))
            {
                u.Password = MD5Utils.getHash(u.Password);
            }
            else
            {
                u.Password = null;
            }

            u.UID = "";

            var info = await ws.modifyUser(userold.User, userold.Password, u);

            // Success means a response body came back; a null wrapper or null body leaves the file
            // and table untouched and returns false.
            result = info != null && info.response != null;

            if (result)
            {
                // The old photo is removed even when the response carries no image, so no stale
                // file remains for a profile without one.
                filename = getPathPhotoUserProfile();

                //delete old profile image
                if (System.IO.File.Exists(filename))
                {
                    System.IO.File.Delete(filename);
                }

                //write new user profile 
                if (info.response.ImageProfile != null)
                {
                    // The service returns the photo Base64-encoded; the decoded bytes go both to
                    // the file and to the caller's object as a stream.
                    byte[] image = Convert.FromBase64String(info.response.ImageProfile);
                    System.IO.File.WriteAllBytes(filename, image);

                    u.ImageProfileStream = new System.IO.MemoryStream(image);
                }
               
            }

            if (result)
            {
                

                // The stored row must hold the hash used to authenticate: the new hash if one was
                // sent, otherwise the previous one; whatever password the response carried is
                // always overwritten.
                if (u.Password != null)
                {
                    info.response.Password = u.Password;
                }
                else
                {
                    info.response.Password = userold.Password;
                }
                
                // The session identifier is carried over from the old row so later session checks
                // still match this device.
                info.response.Identifier = userold.Identifier;


                // Empty-then-insert runs on one transactional connection; acceptTransaction is
                // called whatever the insert returned.
                using (var db = createDataBaseConnection(true))
                {
                    await db.Statement.emptyTableAsync<DTOUserRegistration>();

                    result = await db.Statement.insertAsync(info.response);

                    db.acceptTransaction();
                }
            }

            return result;
        }
        /// <summary>
        /// Returns what selectAsync yields for the user table with empty filter arguments; callers
        /// treat a null result and an empty list alike.
        /// </summary>
        private async Task<List<DTOUserRegistration>> getUsersLocalAsync()
        {
            using (var db = createDataBaseConnection(false))
            {
                return await db.Statement.selectAsync<DTOUserRegistration>("", "", (List<StatementParameter>)null, 0, 0);
            }
        }
        /// <summary>
        /// Returns the first stored user, or null when there is none. The password hash is cleared
        /// unless with_md5password is true, so only callers that authenticate against the service
        /// ask for it.
        /// </summary>
        internal async Task<DTOUserRegistration> getUserLocalAsync(bool with_md5password = false)
        {
            List<DTOUserRegistration> list = await getUsersLocalAsync();

            if (list == null)
            {
                return null;
            }
            else
            {
                if (list.Count == 0)
                {
                    return null;
                }
                else
                {
                    DTOUserRegistration u = list[0];

                    if (with_md5password == false)
                    {
                        u.Password = null;
                    }

                    return u;
                }
            }
        }

        /// <summary>
        /// Sets ImageProfileStream from the photo file, or to null when the path is empty or
        /// reading fails; any exception, including a missing file under FileMode.Open, is
        /// swallowed.
        /// </summary>
        void loadPhotoStreamInUser(DTOUserRegistration u)
        {
            string filename = "";

            {
                filename = getPathPhotoUserProfile();

                if (!string.IsNullOrEmpty(filename))
                {
                    try
                    {

                        using (var source = new System.IO.FileStream(filename, System.IO.FileMode.Open))
                        {
                            using (System.IO.MemoryStream destination = new System.IO.MemoryStream())
                            {
                                source.CopyTo(destination);

                                // A new stream over the copied buffer stays readable after the
                                // using blocks dispose destination and source.
                                u.ImageProfileStream = new System.IO.MemoryStream(destination.GetBuffer());
                            }
                        }
                    }
                    catch
                    {
                        u.ImageProfileStream = null;
                    }
                }
                else
                {
                    u.ImageProfileStream = null;
                }
            }
        }

        /// <summary>
        /// True when at least one user row exists; a null result counts as none.
        /// </summary>
        internal async Task<bool> existUserLocalAsync()
        {
            List<DTOUserRegistration> list = await getUsersLocalAsync();

            if (list == null)
            {
                return false;
            }
            else
            {
                return list.Count > 0;
            }
        }
        /// <summary>
        /// Creates the user on the service and replaces any local user rows with the returned
        /// record, committing only when the insert succeeds.
        /// </summary>
        internal async Task<bool> doRegistrationAndInsertUserAsync(DTOUserRegistration u)
        {
            WebServiceTalsaro ws = await WebServiceTalsaro.create();

            using (DataBase db = createDataBaseConnection(true))
            {

                DTOResponse<DTOUserRegistration> answer = await ws.createUser(u);

                // The caller's password is stored exactly as passed in, with no hashing here,
                // whereas doLoginAsync stores an MD5 hash.
                answer.response.Password = u.Password;

                // A second Users over the same db reads the existing rows inside this transaction.
                Users users = new Users(db);
                List <DTOUserRegistration> lusers  = await users.getUsersLocalAsync();

                bool result;

                if (lusers == null)
                {
                    result = await db.Statement.insertAsync(answer.response);
                }
                else
                {
                    if (lusers.Count == 0)
                    {
                        result = await db.Statement.insertAsync(answer.response);
                    }
                    else
                    {
                        // Each existing row is deleted one by one, so after the insert the table
                        // holds only the new user.
                        foreach (DTOUserRegistration dbu in lusers)
                        {
                            await db.Statement.deleteAsync(dbu);
                        }

                        result = await db.Statement.insertAsync(answer.response);
                    }
                }

                // On a failed insert acceptTransaction is skipped, so the deletes are not
                // committed.
                if (result)
                {
                    db.acceptTransaction();
                }

                return result;
            }
        }
        /// <summary>
        /// Checks the credentials with the service, then stores the returned user with the MD5
        /// password hash as the only local row. With newsession a service session is created and
        /// its identifier stored; otherwise identifierSession is reused and the push token is
        /// refreshed.
        /// </summary>
        internal async Task<bool> doLoginAsync(string user, string password, 
            string description, string fcm_token,
            string idDevice, bool newsession, 
            string identifierSession = null)
        {
            WebServiceTalsaro ws = await WebServiceTalsaro.create();
            DTOUserRegistration u = new DTOUserRegistration();
            DTOResponse<DTOSessionLite> reponse;

            string filename = "";

            // The plain password is replaced by its hash here; every later service call and the
            // stored row use the hash.
            password = MD5Utils.getHash(password);

            
            DTOResponse<DTOUserRegistration> dtour = await ws.getUser(user, password);

            bool resultado = dtour != null && dtour.response != null;

            if (resultado)
            {
                if (newsession)
                {                    
                    reponse = await ws.createSession(user, password, description,fcm_token,idDevice);

                    // If session creation returns no body, Identifier keeps whatever getUser
                    // returned and login continues.
                    if (reponse.response != null)
                    {
                        dtour.response.Identifier = reponse.response.Identifier;
                    }
                }
                else
                {
                    dtour.response.Identifier = identifierSession;
                }

                using (DataBase db = createDataBaseConnection(true))
                {
                    await db.Statement.emptyTableAsync<DTOUserRegistration>();

                    dtour.response.Password = password;

                    filename = getPathPhotoUserProfile();

                    // The photo file is written only when the response includes an image.
                    if (!string.IsNullOrEmpty(dtour.response.ImageProfile))
                    {
                        byte[] image = Convert.FromBase64String(dtour.response.ImageProfile);
                        System.IO.File.WriteAllBytes(filename, image);
                    }

                    resultado = await db.Statement.insertAsync(dtour.response);

                    
                    // When a session is reused, the push token is requested through
                    // MessagingCenter. Send calls subscribers synchronously, so a "gettoken"
                    // subscriber has to set p.Token before updateToken reads it.
                    if (!newsession)
                    {
                        DTOFirebaseParameters p = new DTOFirebaseParameters();

                        MessagingCenter.Send<DTOFirebaseParameters>(p, "gettoken");

                        FirebaseHandler fcm = new FirebaseHandler(db);
                        await fcm.updateToken(p.Token);
                    }

                    // Commits only when the user insert succeeded; the token update above runs on
                    // the same db before this check.
                    if (resultado)
                    {
                        db.acceptTransaction();
                    }
                }
            }

            return resultado;
        }
        /// <summary>
        /// Local logout: empties the user table and commits; nothing is sent to the service and the
        /// result is always true.
        /// </summary>
        internal async Task<bool> closeSessionLocalAsync()
        {
            using (DataBase db = createDataBaseConnection(true))
            {
                await db.Statement.emptyTableAsync<DTOUserRegistration>();

                db.acceptTransaction();

                return true;
            }
        }
        #endregion

        #region Management Sessions
        /// <summary>
        /// No separator is added before "profile.jpg", so ProfilePath has to end with one.
        /// </summary>
        internal string getPathPhotoUserProfile()
        {
            Path p = new Path();
            string path = p.ProfilePath;

            return path + "profile.jpg";
        }
        /// <summary>
        /// Lists the stored user's sessions from the service and flags as IsThisDevice the one
        /// whose Identifier equals the stored row's. Returns null when the service sends no body.
        /// </summary>
        public async Task<List<DTOSessionLite>> getSessionsWSAsync()
        {
            DTOUserRegistration udb = await getUserLocalAsync(true);
            WebServiceTalsaro ws = await WebServiceTalsaro.create();
            DTOResponse<List<DTOSessionLite>> sessions = (await ws.getSessionsByUser(udb.User, udb.Password,""));

            if (sessions.response != null)
            {
                foreach (DTOSessionLite s in sessions.response)
                {
                    s.IsThisDevice = s.Identifier.Equals(udb.Identifier);
                }
            }

            return sessions.response;
        }
        /// <summary>
        /// For callers without a stored user: the credentials are passed as given along with the
        /// app id, and the sessions come back without IsThisDevice marking.
        /// </summary>
        public async Task<List<DTOSessionLite>> getSessionsWSAsync(string user, string password)
        {
            WebServiceTalsaro ws = await WebServiceTalsaro.create();

            return (await ws.getSessionsByUser(user, password, Parameters.IDAPP)).response;
        }
        /// <summary>
        /// Throws instead of deleting the session stored for this device; any other session is
        /// deleted on the service using the stored credentials.
        /// </summary>
        public async Task<bool> deleteSessionWSAsync(DTOSessionLite s)
        {
            DTOUserRegistration udb = await getUserLocalAsync(true);

            if (udb.Identifier.Equals(s.Identifier))
            {
                throw new Exception("It is not possible to delete the session linked with this device");
            }

            WebServiceTalsaro ws = await WebServiceTalsaro.create();

            return (await ws.deleteSession(s.Identifier, udb.User, udb.Password)).response;
        }
        /// <summary>
        /// Asks the service whether the stored session identifier is still valid, sending the app
        /// version plus the device platform and OS version.
        /// </summary>
        public async Task<bool> validateIdentifierWSAsync()
        {
            DTOUserRegistration udb = await getUserLocalAsync(true);

            WebServiceTalsaro ws = await WebServiceTalsaro.create();
            var res= (await ws.checkSessionIdentifier(udb.Identifier, Parameters.StringVersion, Plugin.DeviceInfo.CrossDeviceInfo.Current.Platform.ToString(), Plugin.DeviceInfo.CrossDeviceInfo.Current.Version)).response;
            return res;
        }

        /// <summary>
        /// Updates the session on the service with the given values and returns its answer.
        /// </summary>
        public async Task<bool> validateMD5IdentifierWithIdDeviceWSAsync(string user, string password, string identifier, string idDeviceMD5, string descriptionDevice)
        {
            string now = System.DateTime.Now.ToString("HH:mm");
            string md5 = MD5Utils.getHash(identifier + idDeviceMD5 + now);

            WebServiceTalsaro ws = await WebServiceTalsaro.create();
            return (await ws.updateSession(user, password, identifier, idDeviceMD5, descriptionDevice)).response;

        }
        #endregion
        #region Providers

        /// <summary>
        /// Gets a token for the provider UID from the web API and commits at once, installs a
        /// callback that renews the token with the stored user's credentials, then downloads employ
        /// parameters and saves each as an option.
        /// </summary>
        internal async Task downloadParametersFromProviderAsync(string uid)
        {
            WebServiceWebAPI c=null;

            using (var db= createDataBaseConnection(true))
            {
                c = await WebServiceWebAPI.createAndGetToken(db, uid);

                db.acceptTransaction();
            }

            // The first connection is already disposed here, so the callback opens its own;
            // finally commits whether the renewal returns or throws.
            c.CreateNewTokenEvent = new WebServiceWebAPI.EventTaskString(
                async () => 
                {
                    using (var db = createDataBaseConnection(true))
                    {
                        try
                        {

                            Providers phelper = new Providers(db);
                            DTOProvider prov = await phelper.getByUID(uid);

                            Users uhelper = new Users(db);
                            // Renewal needs the stored password hash, hence
                            // getUserLocalAsync(true).
                            DTOUserRegistration u = await uhelper.getUserLocalAsync(true);
                            return await phelper.forceUpdateTokenFromProvider(prov, u.Identifier, u.User, u.Password);
                        }
                        finally
                        {
                            db.acceptTransaction();
                        }
                    }
                }
                );

            DTOResponse<DTOResponseParametersEmploy> r = await c.getEmployParameters();

            // Each option is read, set and saved under its name plus "_" plus uid; for example,
            // with uid "P1" the internal scale is stored under Options.INTERNAL_SCALE + "_P1".
            using (Options opt = new Options())
            {
                DTOOption op = await opt.getOptionAsync(Options.INTERNAL_SCALE + "_"+uid, "");
                op.ValueInt = r.response.InternalScale;
                await opt.modifyAsync(op);

                op = await opt.getOptionAsync(Options.ALLOW_ADD_LINES_TYPE_MO + "_" + uid, "");
                op.ValueBool = r.response.AllowAddLinesTypeMO;
                await opt.modifyAsync(op);

                op = await opt.getOptionAsync(Options.ALLOW_ADD_LINES_TYPE_MAT + "_" + uid, "");
                op.ValueBool = r.response.AllowAddLinesTypeMAT;
                await opt.modifyAsync(op);

                op = await opt.getOptionAsync(Options.ENABLE_ADDEMPLOY_EXTEND + "_" + uid, "");
                op.ValueBool = r.response.EnableAddemployExtend;
                await opt.modifyAsync(op);

                op = await opt.getOptionAsync(Options.EMPLOY_ONLY_USE_INTERNAL_SCALE + "_" + uid, "");
                op.ValueBool = r.response.ReceiveOnlyInternalScale;
                await opt.modifyAsync(op);

                op = await opt.getOptionAsync(Options.FORCE_CHECKIN + "_" + uid, "");
                op.ValueBool = r.response.ForceCheckin;
                await opt.modifyAsync(op);

                op = await opt.getOptionAsync(Options.DRANONIXDONOTSENDCOMPANY + "_" + uid, "");
                op.ValueBool = r.response.DranonixDoNotSendCompany;
                await opt.modifyAsync(op);

                op = await opt.getOptionAsync(Options.DRANONIXDONOTSENDPOLICY + "_" + uid, "");
                op.ValueBool = r.response.DranonixDoNotSendPolicy;
                await opt.modifyAsync(op);

                op = await opt.getOptionAsync(Options.DRANONIXDONOTSENDNOTICE + "_" + uid, "");
                op.ValueBool = r.response.DranonixDoNotSendNotice;
                await opt.modifyAsync(op);

                op = await opt.getOptionAsync(Options.DRANONIXDONOTSENDSINISTER + "_" + uid, "");
                op.ValueBool = r.response.DranonixDoNotSendSinister;
                await opt.modifyAsync(op);

                op = await opt.getOptionAsync(Options.DRANONIXDONOTSENDCONTACTINFO + "_" + uid, "");
                op.ValueBool = r.response.DranonixDoNotSendContactInfo;
                await opt.modifyAsync(op);

                op = await opt.getOptionAsync(Options.DRANONIXFORCE_USE_OF_THE_CAMERA + "_" + uid, "");
                op.ValueBool = r.response.DranoNixForceUseOfTheCamera;
                await opt.modifyAsync(op);

                op = await opt.getOptionAsync(Options.DRANONIXREQUIRE_THREE_PHOTOGRAPHY + "_" + uid, "");
                op.ValueBool = r.response.DranoNixRequireThreePhotography;
                await opt.modifyAsync(op);

                // The remaining values go through setters that take the uid themselves.
                await opt.SetForcePhotographyInCheckin(uid,r.response.DranoNixRequirePhotographyInCheckin);
                await opt.SetFilterScaleByGuild(uid, r.response.DranoNixFilterScalesByGuild);
                await opt.SetIDRemoteGuilds(uid,r.response.IDRemoteGuilds);
                await opt.SetDeleteClosedAppointments(uid, r.response.DeleteClosedAppointments);
            }



        }
        #endregion

        #region ChangePassword
        /// <summary>
        /// Starts a password reset. The local session is closed first, then the service receives
        /// the user name, a hash of user + ":" + question id, and a hash of the answer; for
        /// example, user "u1" with question 3 hashes "u1:3". The response is neither checked nor
        /// returned.
        /// </summary>
        public async Task requestTokenFromChangePassword(string user, int idsecurityquestion, string answersecurityquestion)
        {
            await closeSessionLocalAsync();

            WebServiceTalsaro ws = await WebServiceTalsaro.create();

            var resp = await ws.requestPasswordChangeTokenAsync(user, MD5Utils.getHash(user + ":" + idsecurityquestion.ToString()), MD5Utils.getHash(answersecurityquestion));
        }

        /// <summary>
        /// Completes a reset with the token from the previous step; the new password is sent as its
        /// MD5 hash, the same form doLoginAsync authenticates with.
        /// </summary>
        public async Task<bool> requestNewPasswordAsync(string user, string token, string newpassword)
        {
            WebServiceTalsaro ws = await WebServiceTalsaro.create();

            return (await ws.requestNewPasswordAsync(user, token, MD5Utils.getHash(newpassword))).response;
        }
        #endregion
    }
}
