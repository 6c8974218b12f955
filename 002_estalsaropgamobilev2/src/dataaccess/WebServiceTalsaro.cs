/*
 * Client for the license server's REST API, covering users, sessions, reports, tokens, password
 * reset and application checks. Instances come only from the static create(), which requires local
 * connectivity and a positive server health check before returning one. The constructor fixes the
 * endpoint once, from the testing-license option or the platform. Every call follows one pattern:
 * optionally set an authorization header on the instance, send a WebServiceParameters request
 * through the inherited getResponseExtend, deserialize the body into a DTOResponse, and turn a
 * non-200 status into a WSException. The header is instance state that a later call may replace,
 * and createUser, the password-reset calls and the two check calls never set it.
 */
using es.talsaro.pgamobile.v2.core;
using es.talsaro.pgamobile.v2.core.dto;
using es.talsaro.pgamobile.v2.core.exceptions;
using es.talsaro.utils.crypt;
using es.talsaro.utils.debug;
using es.talsaro.utils.serialize;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace es.talsaro.pgamobile.v2.dataaccess
{
    internal class WebServiceTalsaro : WebService
    {
        /************************* Fields *************************/

        /************************ Static fields *******************/
        private static string TAG = "WebServiceTalsaro";
        /// <summary>
        /// Only existsUser, getUser, getSessionsByUser, getSessionParams, sendReport,
        /// setEnableSyncBackground, getTokenAsync and setFCMToken pass this; every other call
        /// leaves NumberOfAttempts at whatever WebServiceParameters defaults to.
        /// </summary>
        private static readonly int NUMBER_OF_ATTEMPTS_BY_DEFAULT = 3;

        /************************* Properties *********************/
        private string Endpoint
        { get; set; }

        /************************* Methods ************************/
        private WebServiceTalsaro() : base()
        {
            // Options is opened only to read UseTestingLicense and is disposed as soon as the
            // endpoint has been chosen.
            using (Options wOptions = new Options())
            {
                // On iOS the testing endpoint is used whatever the license option says.
                if (wOptions.UseTestingLicense || Device.RuntimePlatform == Device.iOS)
                {
                    this.Endpoint = Parameters.URL_TESTING_PGALICENSE_SERVICE;
                }
                else
                {
                    this.Endpoint = Parameters.URL_PGALICENSE_SERVICE;
                }
            }
        }

        internal async Task<DTOResponse<bool>> existsUser(string user)
        {
            // Explicitly clears authorization, so the check works before the user has any
            // credentials.
            this.setAuthorizationHeader(AuthorizationType.None);
            var response = await this.getResponseExtend(new WebServiceParameters
            {
                Method = METHOD_GET,
                URL = this.Endpoint + "users/" + user + "/check",
                NumberOfAttempts = NUMBER_OF_ATTEMPTS_BY_DEFAULT
            });

            // The body is deserialized before the status is checked so that, on failure, its error
            // part can be passed into the WSException.
            var result = JSon.deserializeJSON<DTOResponse<bool>>(response.Content.ReadAsStringAsync().Result);
            if (response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                throw new WSException(result.error);
            }
            return result;
        }

        internal async Task<DTOResponse<DTOUserRegistration>> createUser(DTOUserRegistration u)
        {
            // Mutates the caller's DTO: the creation time is set to local device time and UID is
            // always cleared before the object is serialized.
            u.CreationTime = DateTime.Now;
            u.UID = "";

            // The user is sent wrapped as the parameters member of a DTORequest, not as a bare
            // object.
            var request = JSon.serializeJSON(new DTORequest<DTOUserRegistration> { parameters = u });
            var response = await this.getResponseExtend(new WebServiceParameters
            {
                ContentType = "application/json",
                Data = request,
                Method = METHOD_POST,
                URL = this.Endpoint + "users/",
            });


            var result = JSon.deserializeJSON<DTOResponse<DTOUserRegistration>>(response.Content.ReadAsStringAsync().Result);
            if (response.StatusCode != HttpStatusCode.OK)
            {
                throw new WSException(result.error);
            }
            return result;
        }


        internal async Task<DTOResponse<DTOUserRegistration>> getUser(string user, string password)
        {
            // Basic credentials are the Base64 of "user:password", for example of "ana:pw"; the
            // methods below that take user and password build the header the same way.
            this.setAuthorizationHeader(AuthorizationType.Basic, Base64.Encode(user + ":" + password));
            var response = await this.getResponseExtend(new WebServiceParameters
            {
                ContentType = "application/x-www-form-urlencoded",
                Method = METHOD_GET,
                URL = this.Endpoint + "users/" + user,
                NumberOfAttempts = NUMBER_OF_ATTEMPTS_BY_DEFAULT
            });
            var result = JSon.deserializeJSON<DTOResponse<DTOUserRegistration>>(response.Content.ReadAsStringAsync().Result);
            if (response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                throw new WSException(result.error);
            }
            return result;
        }

        internal async Task<DTOResponse<DTOSessionLite>> createSession(string user, string password, string description, string fcm_token, string idDevice)
        {
            this.setAuthorizationHeader(AuthorizationType.Basic, Base64.Encode(user + ":" + password));
            // Each value is URL-encoded in the form body, so a description "My phone" is sent as
            // "My+phone".
            string data = "description=" + WebUtility.UrlEncode(description) + "&" + "firebase_token=" + WebUtility.UrlEncode(fcm_token) + "&" + "id_device=" + WebUtility.UrlEncode(idDevice);

            var response = await getResponseExtend(new WebServiceParameters {
                ContentType = "application/x-www-form-urlencoded",
                Data = data,
                Method = METHOD_POST,
                URL = this.Endpoint + "sessions"
            });
            
            var result = JSon.deserializeJSON<DTOResponse<DTOSessionLite>>(await response.Content.ReadAsStringAsync());
            if (response.StatusCode != HttpStatusCode.OK)
            {
                throw new WSException(result.error);
            }
            return result;
        }

        internal async Task<DTOResponse<bool>> updateSession(string user, string password, string idSession, string idDeviceMD5, string descriptionDevice)
        {
            // The session identifier, the device id and its description travel as a JSON
            // DTORequest, unlike createSession, which posts a form.
            string request = JSon.serializeJSON(new DTORequest<DTOSessionLite> { parameters = 
                new DTOSessionLite()
                {
                    Identifier = idSession, IdDevice = idDeviceMD5, Description = descriptionDevice
                }});

            this.setAuthorizationHeader(AuthorizationType.Basic, Base64.Encode(user + ":" + password));

            var response = await getResponseExtend(new WebServiceParameters
            {
                ContentType = "application/json",
                Data = request,
                Method = METHOD_POST,
                URL = this.Endpoint + "sessions/setIdDevicebySession"
            });
            
            var result = JSon.deserializeJSON<DTOResponse<bool>>(await response.Content.ReadAsStringAsync());
            if (response.StatusCode != HttpStatusCode.OK)
            {
                throw new WSException(result.error);
            }
            return result;

        }

        internal async Task<DTOResponse<List<DTOSessionLite>>> getSessionsByUser(string user, string password, string app)
        {
            this.setAuthorizationHeader(AuthorizationType.Basic, Base64.Encode(user + ":" + password));
            var response = await this.getResponseExtend(new WebServiceParameters { 
                ContentType = "application/x-www-form-urlencoded",
                Method = METHOD_GET,
                URL = this.Endpoint + "sessions?app=" + WebUtility.UrlEncode(Base64.Encode(app)),
                NumberOfAttempts = NUMBER_OF_ATTEMPTS_BY_DEFAULT
            });

            var result = JSon.deserializeJSON<DTOResponse<List<DTOSessionLite>>>(response.Content.ReadAsStringAsync().Result);
            if (response.StatusCode != HttpStatusCode.OK)
            {
                throw new WSException(result.error);
            }
            return result;
        }


        internal async Task<DTOResponse<DTOSessionExtended>> getSessionParams(string user, string password, string identifier)
        {
            this.setAuthorizationHeader(AuthorizationType.Basic, Base64.Encode(user + ":" + password));
            var response = await this.getResponseExtend(new WebServiceParameters
            {
                ContentType = "application/x-www-form-urlencoded",
                Method = METHOD_GET,
                URL = this.Endpoint + "sessions/" + Base64.Encode(identifier) + "?app=" + Base64.Encode(Parameters.IDAPP),
                NumberOfAttempts = NUMBER_OF_ATTEMPTS_BY_DEFAULT
            });

            var result = JSon.deserializeJSON<DTOResponse<DTOSessionExtended>>(response.Content.ReadAsStringAsync().Result);
            if (response.StatusCode != HttpStatusCode.OK)
            {
                throw new WSException(result.error);
            }
            return result;
        }


        
        internal async Task<DTOResponse<bool>> sendReport(string user, string password, string identifier, DTOSentReport report)
        {
            // The report is serialized on its own, without the DTORequest wrapper used by
            // createUser and modifyUser.
            String dataPost = JSon.serializeJSON(report);

            this.setAuthorizationHeader(AuthorizationType.Basic, Base64.Encode(user + ":" + password));

            var response= await getResponseExtend(new WebServiceParameters
            {
                ContentType = "application/json",
                Method = METHOD_POST,
                URL = this.Endpoint + "sessions/reports",
                NumberOfAttempts = NUMBER_OF_ATTEMPTS_BY_DEFAULT,
                Data = dataPost
            });

            var result = JSon.deserializeJSON<DTOResponse<bool>>(response.Content.ReadAsStringAsync().Result);
            if (response.StatusCode != HttpStatusCode.OK)
            {
                throw new WSException(result.error);
            }
            return result;
        }

        internal async Task<DTOResponse<bool>> setEnableSyncBackground(string user, string password, string identifier, bool value)
        {
            this.setAuthorizationHeader(AuthorizationType.Basic, Base64.Encode(user + ":" + password));
            // Literal lowercase strings are used because bool.ToString() would produce "True" or
            // "False".
            string data = "value=" + (value ? "true" : "false");
            var response = await getResponseExtend(new WebServiceParameters
            {
                ContentType = "application/x-www-form-urlencoded",
                Method = METHOD_PUT,
                URL = this.Endpoint + "sessions/" + Base64.Encode(identifier) + "/syncinbackground",
                NumberOfAttempts = NUMBER_OF_ATTEMPTS_BY_DEFAULT,
                Data = data
            });
            
            var result = JSon.deserializeJSON<DTOResponse<bool>>(response.Content.ReadAsStringAsync().Result);
            if (response.StatusCode != HttpStatusCode.OK)
            {
                throw new WSException(result.error);
            }
            return result;
        }

        internal async Task<DTOResponse<DTOUserRegistration>> modifyUser(string user, string password, DTOUserRegistration u)
        {
            // When a stream is supplied, its remaining content is copied into memory and stored as
            // Base64 in ImageProfile, so the image travels inside the JSON body; the stream is
            // neither rewound nor disposed here.
            if(u.ImageProfileStream != null)
            {
                using (var ms = new MemoryStream())
                {
                    await u.ImageProfileStream.CopyToAsync(ms);
                    u.ImageProfile = System.Convert.ToBase64String(ms.ToArray());
                }
            }
            // The request holds a reference to u, so the CreationTime and UID changes below still
            // reach the JSON, which is produced only once they have been applied.
            DTORequest<DTOUserRegistration> request = new DTORequest<DTOUserRegistration>();
            request.parameters = u;
            u.CreationTime = DateTime.Now;
            // An existing UID is kept and only null becomes empty, unlike createUser, which always
            // clears it.
            if(u.UID == null)
            {
                u.UID = "";
            }
            var data = JSon.serializeJSON(request);

            this.setAuthorizationHeader(AuthorizationType.Basic, Base64.Encode(user + ":" + password));

            var response = await this.getResponseExtend(new WebServiceParameters
            {
                ContentType = "application/json",
                Data = data,
                Method = METHOD_PUT,
                URL = this.Endpoint + "users/" + user,
            });
            
            var result = JSon.deserializeJSON<DTOResponse<DTOUserRegistration>>(response.Content.ReadAsStringAsync().Result);
            if (response.StatusCode != HttpStatusCode.OK)
            {
                throw new WSException(result.error);
            }
            return result;
        }

        internal async Task<DTOResponse<bool>> deleteSession(string session, string user, string password)
        {
            this.setAuthorizationHeader(AuthorizationType.Basic, Base64.Encode(user + ":" + password));
            var response = await getResponseExtend(new WebServiceParameters
            {
                ContentType = "application/x-www-form-urlencoded",
                Method = METHOD_DELETE,
                URL = this.Endpoint + "sessions/" + Base64.Encode(session)
            });
            
            DTOResponse<bool> result = JSon.deserializeJSON<DTOResponse<bool>>(response.Content.ReadAsStringAsync().Result);
            if (response.StatusCode != HttpStatusCode.OK)
            {
                throw new WSException(result.error);
            }
            return result;
        }

        internal async Task<DTOResponse<DTOResponseToken>> getTokenAsync(string uidprovider, string session, string user, string password, string appid, bool force)
        {
            this.setAuthorizationHeader(AuthorizationType.Basic, Base64.Encode(user + ":" + password));
            // First attempt: the application identifier is sent as a Base64 header and the force
            // flag as a query value.
            var response = await getResponseExtend(new WebServiceParameters
            {
                ContentType = "application/x-www-form-urlencoded",
                Method = METHOD_GET,
                URL = this.Endpoint + "sessions/" + Base64.Encode(session) + "/" + uidprovider + "/token/extendinfo?force=" + (force ? "true" : "false"),
                NumberOfAttempts = NUMBER_OF_ATTEMPTS_BY_DEFAULT,
                Headers = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("applicationidentifier", Base64.Encode(appid)) }
            });

            DTOResponse<DTOResponseToken> result = JSon.deserializeJSON<DTOResponse<DTOResponseToken>>(await response.Content.ReadAsStringAsync());
            // A failed first attempt is not thrown; a second form is tried with the application id
            // as a Base64 path segment and no force flag or extra header. The Basic header set
            // above is not reset in between.
            if (response.StatusCode != HttpStatusCode.OK)
            {
                response = await getResponseExtend(new WebServiceParameters
                {
                    ContentType = "application/x-www-form-urlencoded",
                    Method = METHOD_GET,
                    URL = this.Endpoint + "sessions/" + Base64.Encode(session) + "/" + uidprovider + "/" + Base64.Encode(appid) + "/token/extendinfo",
                    NumberOfAttempts = NUMBER_OF_ATTEMPTS_BY_DEFAULT
                });
                result = JSon.deserializeJSON<DTOResponse<DTOResponseToken>>(await response.Content.ReadAsStringAsync());
                // Only a failure of the second request throws, and it carries that second reply's
                // error, so the first reply's error is lost.
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    throw new WSException(result.error);
                }
            }
            return result;
        }

        internal async Task<DTOResponse<DTOEmpty>> setFCMToken(string user, string password, string session, string token)
        {
            this.setAuthorizationHeader(AuthorizationType.Basic, Base64.Encode(user + ":" + password));
            var response = await getResponseExtend(new WebServiceParameters
            {
                ContentType = "application/x-www-form-urlencoded",
                Method = METHOD_PUT,
                URL = this.Endpoint + "sessions/" + Base64.Encode(session) + "/fcmtoken",
                Data = "fcmtoken=" + WebUtility.UrlEncode(token),
                NumberOfAttempts = NUMBER_OF_ATTEMPTS_BY_DEFAULT
            });
            
            DTOResponse<DTOEmpty> result = JSon.deserializeJSON<DTOResponse<DTOEmpty>>(await response.Content.ReadAsStringAsync());
            if (response.StatusCode != HttpStatusCode.OK)
            {
                throw new WSException(result.error);
            }
            return result;
        }

        internal async Task<DTOResponse<DTOEmpty>> requestPasswordChangeTokenAsync(string user, string idsecurityquestion, string answersecurityquestion)
        {
            var response = await getResponseExtend(new WebServiceParameters
            {
                ContentType = "application/x-www-form-urlencoded",
                Method = METHOD_POST,
                URL = this.Endpoint + "users/" + user + "/requestpasswordchangetoken",
                Data = "idsecurityquestion=" + WebUtility.UrlEncode(Base64.Encode(idsecurityquestion)) + "&answersecurityquestion=" + WebUtility.UrlEncode(Base64.Encode(answersecurityquestion))
            });
            
            DTOResponse<DTOEmpty> result = JSon.deserializeJSON<DTOResponse<DTOEmpty>>(await response.Content.ReadAsStringAsync());
            if (response.StatusCode != HttpStatusCode.OK)
            {
                throw new WSException(result.error);
            }
            return result;
        }

        internal async Task<DTOResponse<bool>> requestNewPasswordAsync(string user, string token, string newpassword)
        {
            var response = await getResponseExtend(new WebServiceParameters
            {
                ContentType = "application/x-www-form-urlencoded",
                Method = METHOD_POST,
                URL = this.Endpoint + "users/" + user + "/requestnewpassword",
                Data = "token=" + WebUtility.UrlEncode(Base64.Encode(token)) + "&newpassword=" + WebUtility.UrlEncode(Base64.Encode(newpassword))
            });
            
            // The body is read only once: as an empty-payload response for its error on failure,
            // or as a bool response on success.
            if (response.StatusCode != HttpStatusCode.OK)
            {
                DTOResponse<DTOEmpty> error = JSon.deserializeJSON<DTOResponse<DTOEmpty>>(await response.Content.ReadAsStringAsync());
                throw new WSException(error.error);
            }
            return JSon.deserializeJSON<DTOResponse<bool>>(await response.Content.ReadAsStringAsync());
        }

        internal async Task<bool> isOnline()
        {
            // Probes the server's system/isonline route; create() relies on this to decide whether
            // the client is usable.
            return await base.isOnline(this.Endpoint + "system/isonline", false);
        }

        internal async Task<DTOResponse<bool>> getIfProviderHasApplicationEnabled(string session, string uidprovider, string appidentifier)
        {
            var response = await this.getResponseExtend(new WebServiceParameters
            {
                ContentType = "application/x-www-form-urlencoded",
                Method = METHOD_GET,
                URL = this.Endpoint + "applications/isenabled?session=" + WebUtility.UrlEncode(Base64.Encode(session)) + "&applicationkey=" + WebUtility.UrlEncode(Base64.Encode(uidprovider)) + "&applicationidentifier=" + WebUtility.UrlEncode(Base64.Encode(appidentifier))
            });

            if (response.StatusCode != HttpStatusCode.OK)
            {
                var errorWS = JSon.deserializeJSON<DTOResponse<bool>>(await response.Content.ReadAsStringAsync());
                throw new WSException(errorWS.error);
            }
            return JSon.deserializeJSON<DTOResponse<bool>>(await response.Content.ReadAsStringAsync());
        }


        internal async Task<DTOResponse<bool>> checkSessionIdentifier(string session, string appversion, string ostype, string osversion)
        {
            var response = await getResponseExtend(new WebServiceParameters
            {
                ContentType = "application/x-www-form-urlencoded",
                Method = METHOD_POST,
                URL = this.Endpoint + "sessions/checksessionidentifier",
                Data = "session=" + WebUtility.UrlEncode(Base64.Encode(session)) + "&&" + "appversion=" + WebUtility.UrlEncode(Base64.Encode(appversion)) + "&&" + "ostype=" + WebUtility.UrlEncode(Base64.Encode(ostype)) + "&&" + "osversion=" + WebUtility.UrlEncode(Base64.Encode(osversion))
            });

            if (response.StatusCode != HttpStatusCode.OK)
            {
                var errorWS = JSon.deserializeJSON<DTOResponse<bool>>(await response.Content.ReadAsStringAsync());
                throw new WSException(errorWS.error);
            }
            return JSon.deserializeJSON<DTOResponse<bool>>(await response.Content.ReadAsStringAsync());
        }

        /// <summary>
        /// This is the only way to get an instance, since the constructor is private. It either
        /// returns a client whose server answered the health check or throws, and never returns
        /// null.
        /// </summary>
        internal static async Task<WebServiceTalsaro> create()
        {
            WebServiceTalsaro wsa = null;
            // With no local connectivity the constructor is skipped entirely, and the code falls
            // through to the error below.
            if (Utils.doIHaveInternet())
            {
                wsa = new WebServiceTalsaro();
                if (!await wsa.isOnline())
                {
                    wsa = null;
                }
            }
            // Reached both when there is no connection and when the server check fails; the error
            // is logged first, then ExceptionWebServiceNotOnline is thrown with the same message.
            if (wsa == null)
            {
                await Log.WriteAsync(ETypeLog.ERROR, TAG, "It has not been possible connect to license server", true);
                throw new ExceptionWebServiceNotOnline(new DTOError()
                {
                    Message = "It has not been possible connect to license server"
                });
            }
            return wsa;
        }
    }
}
