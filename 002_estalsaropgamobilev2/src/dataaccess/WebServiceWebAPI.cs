/*
 * Wraps a remote JSON web API in which every call is an HTTP POST to Endpoint. Each operation
 * builds a DTORequest envelope carrying the token, provider id, debug flag, an action name and its
 * parameters, serialises it, and sends it through the base class's getResponseExtend. The reply is
 * deserialised into a DTOResponse, and checkError turns a non-OK HTTP status or a non-zero API
 * error code into a WSException. Instances come only from create or createAndGetToken, which check
 * connectivity first. Most operations resend once when checkTokenError sees a rejected token and
 * CreateNewTokenEvent supplies a new one; Token and LastCheck are the state shared between calls.
 */
using System;
using System.Collections.Generic;
using System.Net;
using es.talsaro.utils.debug;
using es.talsaro.utils.serialize;
using es.talsaro.pgamobile.v2.core.dto;
using es.talsaro.pgamobile.v2.core.exceptions;
using es.talsaro.pgamobile.v2.core;

using System.Net.Http;
using System.Threading.Tasks;

namespace es.talsaro.pgamobile.v2.dataaccess
{
  /// <summary>
  /// One instance holds the session state for one endpoint and provider: Token travels in every
  /// request, and some replies overwrite it. Calls on the same instance therefore depend on the
  /// order in which they run.
  /// </summary>
  internal class WebServiceWebAPI : WebService
  {

    /// <summary>
    /// Used as the log tag by the factory methods.
    /// </summary>
    private static string TAG = "WebServiceWebAPI";
    /// <summary>
    /// Passed to getResponseExtend as its attempt count. Calls that leave NumberOfAttempts unset
    /// get whatever default WebServiceParameters or the base class applies.
    /// </summary>
    private static readonly int NUMBER_OF_ATTEMPTS_BY_DEFAULT = 3;
    /// <summary>
    /// Limits the extra resends after a token renewal. With 1, an operation posts at most twice:
    /// cont is 1 after the first post and 2 after the second, and 2 &lt;= 1 ends the loop.
    /// </summary>
    private static readonly int NUMBER_OF_ATTEMPTS_TO_GET_TOKEN_WHEN_FAIL = 1;


    #region definitions
    /// <summary>
    /// A callback shape for fetching a new token string asynchronously.
    /// </summary>
    public delegate Task<String> EventTaskString();

    /// <summary>
    /// Called by checkTokenError when the server rejects the token. When this is null, token errors
    /// are not retried and reach checkError as ordinary API errors.
    /// </summary>
    public EventTaskString CreateNewTokenEvent
    {
      set;get;
    }
    #endregion

    #region properties
    public Int32 Id
    {
      get; set;
    }
    /// <summary>
    /// Copied into the debug field of every request this class builds.
    /// </summary>
    public Boolean Debug
    {
      get; set;
    }
    /// <summary>
    /// Read into each request just before it is serialised. It is replaced by the replies of
    /// getToken, refreshToken and getStatus, and by CreateNewTokenEvent when a token error is
    /// detected.
    /// </summary>
    public String Token
    {
      get; set;
    }
    /// <summary>
    /// Sent as the provider field of every request except getAPIStatus, which sends a fixed literal
    /// instead.
    /// </summary>
    public String IdProvider
    {
      get; set;
    }
    public String Endpoint
    {
      get; set;
    }

    /// <summary>
    /// Stamped with local DateTime.Now only after checkError passes, so a call that throws leaves
    /// it unchanged.
    /// </summary>
    public DateTime LastCheck
    {
      get; set;
    }
    #endregion


    #region constructors
    /// <summary>
    /// Private, so callers must go through create or createAndGetToken. The value 300 is passed to
    /// the base class's setTimeOut; its unit is decided there.
    /// </summary>
    private WebServiceWebAPI()
    {
      setTimeOut(300);
    }
    #endregion

    #region private methods

    /// <summary>
    /// Returns false only when a renewed token has been stored, which tells the caller's loop to
    /// post again. Any other reply returns true, including other errors, and is left for checkError
    /// to handle. It reads and deserialises the body on its own, separately from the caller's later
    /// deserialisation.
    /// </summary>
    private async Task<Boolean> checkTokenError(HttpResponseMessage response)
    {
      DTOResponse r = JSon.deserializeJSON<DTOResponse>(await response.Content.ReadAsStringAsync());
      // All four conditions must hold: the error code is 403, the message matches this exact text
      // including its trailing markup, and a renewal callback exists. A 403 with any other message
      // is treated as a normal error.
      if (r.error != null && r.error.Code == 403 && r.error.Message.Equals("Token de identificacion incorrecto<br>") && CreateNewTokenEvent != null)
      {
        // The new token replaces Token right away. The caller's loop copies it into data.token
        // before it posts again.
        String newtoken = await CreateNewTokenEvent();
        Token = newtoken;
        return false;
      }
      return true;
    }
    /// <summary>
    /// The HTTP status is checked before the API error, so a non-200 reply always raises a
    /// WSException with code -1 and the reason phrase, whatever the body says. A 200 reply throws
    /// only when error is present with a code other than 0; error code 0 or a missing error counts
    /// as success.
    /// </summary>
    private void checkError<T>(DTOResponse<T> result, HttpResponseMessage response)
    {

      if (response.StatusCode != HttpStatusCode.OK)
      {
        throw new WSException(new DTOError { Message = response.ReasonPhrase, Code = -1 });
      }

      if (result.error != null && result.error.Code != 0)
      {
        throw new WSException(result.error);
      }
    }

    #endregion

    #region public methods
    /// <summary>
    /// Builds an instance with Debug off. When create_and_test is true (the default), it first
    /// checks the local connection with Utils.doIHaveInternet and then calls isOnline(false) on the
    /// endpoint. Either failure is logged and raised as ExceptionWebServiceNotOnline. With
    /// create_and_test false, no network check is made and Token is left unset.
    /// </summary>
    internal static async Task<WebServiceWebAPI> create(String endpoint, String idprovider, Boolean create_and_test = true)
    {
      WebServiceWebAPI ws = new WebServiceWebAPI { Debug = false, Endpoint = endpoint, IdProvider = idprovider };

      if (create_and_test)
      {
        // Checking the local connection first means an offline device fails without any request to
        // the endpoint.
        Boolean isonline = Utils.doIHaveInternet();
        if (isonline)
        {
          isonline = await ws.isOnline(false);
        }
        else
        {
          await Log.WriteAsync(ETypeLog.ERROR, TAG, "Internet connection is not available", true);
          throw new ExceptionWebServiceNotOnline(new DTOError { Message = "Internet connection is not available" });

        }

        if (!isonline)
        {
          await Log.WriteAsync(ETypeLog.ERROR, TAG, "Endpoint " + ws.Endpoint + " is not on line", true);
          throw new ExceptionWebServiceNotOnline(new DTOError { Message = "Endpoint " + ws.Endpoint + " is not on line" });
        }
      }

      return ws;
    }
    /// <summary>
    /// Reads the provider's endpoint and id from the local database through core.Providers, checks
    /// connectivity the same way create does, then loads the stored token for that provider. It
    /// throws ExceptionWebServiceNotOnline when there is no connection, when the endpoint is
    /// offline, or when the stored token is null or whitespace.
    /// </summary>
    internal static async Task<WebServiceWebAPI> createAndGetToken(DataBase db, String uidprovider)
    {
      core.Providers ps = new core.Providers(db);
      DTOProvider pdata = await ps.getByUID(uidprovider);
      WebServiceWebAPI ws = new WebServiceWebAPI { Debug = false, Endpoint = pdata.Endpoint, IdProvider = pdata.IdProvider };

      bool isonline;
      bool haveinternet = Utils.doIHaveInternet();
      if (haveinternet)
      {
        isonline = await ws.isOnline(false);
      }
      else
      {
        await Log.WriteAsync(ETypeLog.CRITICAL, TAG, "Internet connection is not available", true);
        throw new ExceptionWebServiceNotOnline(new DTOError { Message = "Internet connection is not available" });
      }

      if (isonline)
      {
        // The token comes from the local provider record, not from the server. isOnline only had
        // to succeed before this point.
        ws.Token = await ps.getTokenFromUidProvider(uidprovider);
        await Log.WriteAsync(ETypeLog.ERROR, "WebServiceWebAPI", "Obtain token from " + uidprovider, true);
      }
      else
      {
        await Log.WriteAsync(ETypeLog.CRITICAL, TAG, "Endpoint " + ws.Endpoint + " is not on line", true);
        throw new ExceptionWebServiceNotOnline(new DTOError { Message = "Endpoint " + ws.Endpoint + " is not on line" });
      }

      // Rejects a null, empty or whitespace-only token, so a returned instance always has a
      // non-blank Token.
      if (String.IsNullOrWhiteSpace(ws.Token))
      {
        await Log.WriteAsync(ETypeLog.CRITICAL, TAG, "It has not been possible to obtain a token at " + ws.Endpoint, true);
        throw new ExceptionWebServiceNotOnline(new DTOError { Message = "It has not been possible to obtain a token" });
      }

      return ws;
    }

    /// <summary>
    /// Sends the credentials with action getToken, together with the current Token, which may still
    /// be unset. On success, Token is replaced with the token from the reply. This call has no
    /// token-renewal loop.
    /// </summary>
    public async Task<DTOResponse<DTOEmpty>> getToken(String user, String password)
    {
      DTOResponse<DTOEmpty> result;

      DTORequest<DTOUser> data = new DTORequest<DTOUser>();
      data.token = this.Token;
      data.provider = this.IdProvider;
      data.debug = this.Debug;
      data.action = "getToken";
      data.aktype = "request";
      DTOUser dto = new DTOUser();
      dto.User = user;
      dto.Password = password;

      data.parameters = dto;
      String jsondata = JSon.serializeJSON(data);

      // This call passes its arguments positionally, with no extra headers, instead of through a
      // WebServiceParameters object.
      HttpResponseMessage response = await getResponseExtend(this.Endpoint, METHOD_POST, jsondata, "application/json", null, NUMBER_OF_ATTEMPTS_BY_DEFAULT);
      result = JSon.deserializeJSON<DTOResponse<DTOEmpty>>(response.Content.ReadAsStringAsync().Result);

      this.checkError(result, response);

      // This runs only after checkError, so a failed login leaves the previous Token in place.
      this.Token = result.token;
      this.LastCheck = DateTime.Now;
      return result;
    }

    /// <summary>
    /// Sends the current Token with action refreshToken and no parameters, then stores the token
    /// returned in the reply. Like getToken it is not retried on a token error, so it does not call
    /// CreateNewTokenEvent.
    /// </summary>
    public async Task<DTOResponse<Boolean>> refreshToken()
    {
      DTOResponse<Boolean> result;

      DTORequest<DTOEmpty> data = new DTORequest<DTOEmpty>();
      data.token = this.Token;
      data.provider = this.IdProvider;
      data.debug = this.Debug;
      data.action = "refreshToken";
      data.aktype = "request";
      data.parameters = null;
      var jdata = JSon.serializeJSON(data);

      HttpResponseMessage response = await getResponseExtend(this.Endpoint, METHOD_POST, jdata, "application/json", null, NUMBER_OF_ATTEMPTS_BY_DEFAULT);

      result = JSon.deserializeJSON<DTOResponse<Boolean>>(await response.Content.ReadAsStringAsync());

      this.checkError<Boolean>(result, response);

      this.Token = result.token;
      this.LastCheck = DateTime.Now;
      return result;
    }
    /// <summary>
    /// Asks for the status of a registry entry. The EPGAStatusType value is sent as its integer
    /// value. This call also stores the token from the reply once checkError has passed.
    /// </summary>
    public async Task<DTOResponse<DTOPGAStatus>> getStatus(EPGAStatusType type, Int32 idregistry)
    {
      DTOResponse<DTOPGAStatus> result;
      String dataresponse;
      HttpResponseMessage response;

      DTORequest<DTOPGAStatusRequest> data = new DTORequest<DTOPGAStatusRequest>();
      data.token = this.Token;
      data.provider = this.IdProvider;
      data.debug = this.Debug;
      data.action = "getStatus";
      data.aktype = "request";
      DTOPGAStatusRequest dto = new DTOPGAStatusRequest();
      dto.DocType = (Int32)type;
      dto.IdRegistry = idregistry;

      data.parameters = dto;
      String jsondata;

      //IT  IS A NEW TOKEN OR COMMUNICATION ERROR THEREFORE WE WANT TO REPEAT THE OPERATION
      int cont = 0;
      // The envelope is rebuilt from Token on each pass, so a token renewed by checkTokenError is
      // the one sent on the retry. If the retry is rejected as well, the loop ends and the
      // rejected reply falls through to checkError, which throws because the error code is 403.
      do
      {
        cont += 1;
        data.token = this.Token;
        jsondata = JSon.serializeJSON(data);
        response = await this.getResponseExtend(this.Endpoint, METHOD_POST, jsondata, "application/json", null, NUMBER_OF_ATTEMPTS_BY_DEFAULT);
      } while ((!await checkTokenError(response)) && (cont <= NUMBER_OF_ATTEMPTS_TO_GET_TOKEN_WHEN_FAIL));

      // The body is read again here after checkTokenError has already read it once, and this
      // second read is the one that gets deserialised.
      dataresponse = await response.Content.ReadAsStringAsync();
      result = JSon.deserializeJSON<DTOResponse<DTOPGAStatus>>(dataresponse);

      this.checkError(result, response);

      this.Token = result.token;
      this.LastCheck = DateTime.Now;
      return result;
    }
    /// <summary>
    /// Runs a DTOQuery on the server and deserialises rows of type T. Unlike getStatus, it does not
    /// copy the token from the reply into Token.
    /// </summary>
    public async Task<DTOResponse<DTOResponseGetQuery<T>>> getQuery<T>(DTOQuery q)
    {
      DTOResponse<DTOResponseGetQuery<T>> result;
      String dataresponse;
      HttpResponseMessage response;

      DTORequest<DTOQuery> data = new DTORequest<DTOQuery>();
      data.token = this.Token;
      data.provider = this.IdProvider;
      data.debug = this.Debug;
      data.action = "getQuery";
      data.aktype = "request";
      data.parameters = q;
      String jsondata;

      //IT  IS A NEW TOKEN OR COMMUNICATION ERROR THEREFORE WE WANT TO REPEAT THE OPERATION
      int cont = 0;
      do
      {
        cont += 1;
        data.token = this.Token;
        jsondata = JSon.serializeJSON(data);
        // Same renewal loop as getStatus, but built from a WebServiceParameters object with the
        // default attempt count set explicitly.
        response = await this.getResponseExtend(new WebServiceParameters { ContentType = "application/json", Data = jsondata, Method = METHOD_POST, URL = this.Endpoint, NumberOfAttempts = NUMBER_OF_ATTEMPTS_BY_DEFAULT });
      } while ((!await checkTokenError(response)) && (cont <= NUMBER_OF_ATTEMPTS_TO_GET_TOKEN_WHEN_FAIL));

      dataresponse = await response.Content.ReadAsStringAsync();
      result = JSon.deserializeJSON<DTOResponse<DTOResponseGetQuery<T>>>(dataresponse);

      this.checkError(result, response);

      this.LastCheck = DateTime.Now;
      return result;
    }

    /// <summary>
    /// Checks this instance's Endpoint through the base class's isOnline overload. create and
    /// createAndGetToken pass false for force.
    /// </summary>
    public async Task<Boolean> isOnline(Boolean force = false)
    {
      return await isOnline(Endpoint, force);
    }


    /// <summary>
    /// Posts a work-order state change with action setworkorderstate and returns the server's
    /// Boolean result. The token renewal and resend work as in getStatus.
    /// </summary>
    public async Task<DTOResponse<Boolean>> setWorkOrderState(DTOWorkOrderState s)
    {
      DTOResponse<Boolean> result;
      HttpResponseMessage response;

      DTORequest<DTOWorkOrderState> data = new DTORequest<DTOWorkOrderState>();
      data.token = this.Token;
      data.provider = this.IdProvider;
      data.debug = this.Debug;
      data.action = "setworkorderstate";
      data.aktype = "request";
      data.parameters = s;
      String jsondata;

      //IT  IS A NEW TOKEN OR COMMUNICATION ERROR THEREFORE WE WANT TO REPEAT THE OPERATION
      int cont = 0;
      do
      {
        cont += 1;
        data.token = this.Token;
        jsondata = JSon.serializeJSON(data);
        // NumberOfAttempts is not set here, so the attempt count is whatever WebServiceParameters
        // or getResponseExtend defaults to.
        response = await this.getResponseExtend(new WebServiceParameters { ContentType = "application/json", Data = jsondata, Method = METHOD_POST, URL = this.Endpoint });
      } while ((!await checkTokenError(response)) && (cont <= NUMBER_OF_ATTEMPTS_TO_GET_TOKEN_WHEN_FAIL));
      result = JSon.deserializeJSON<DTOResponse<Boolean>>(response.Content.ReadAsStringAsync().Result);

      this.checkError(result, response);

      this.LastCheck = DateTime.Now;
      return result;
    }

    /// <summary>
    /// Sends one appointment detail as a message with action sendmessage. It uses the same renewal
    /// loop and the default attempt count.
    /// </summary>
    public async Task<DTOResponse<Boolean>> sendMessage(DTOAppointmentDetail m)
    {
      DTOResponse<Boolean> result;
      HttpResponseMessage response;

      DTORequest<DTOAppointmentDetail> data = new DTORequest<DTOAppointmentDetail>();
      data.token = this.Token;
      data.provider = this.IdProvider;
      data.debug = this.Debug;
      data.action = "sendmessage";
      data.aktype = "request";
      data.parameters = m;
      String jsondata;

      //IT  IS A NEW TOKEN OR COMMUNICATION ERROR THEREFORE WE WANT TO REPEAT THE OPERATION
      int cont = 0;
      do
      {
        cont += 1;
        data.token = this.Token;
        jsondata = JSon.serializeJSON(data);
        response = await this.getResponseExtend(new WebServiceParameters { ContentType = "application/json", Data = jsondata, Method = METHOD_POST, URL = this.Endpoint });
      } while ((!await checkTokenError(response)) && (cont <= NUMBER_OF_ATTEMPTS_TO_GET_TOKEN_WHEN_FAIL));

      result = JSon.deserializeJSON<DTOResponse<Boolean>>(response.Content.ReadAsStringAsync().Result);

      this.checkError(result, response);

      this.LastCheck = DateTime.Now;
      return result;
    }

    /// <summary>
    /// Fetches the messages for a remote id. It then sets each message's DeliveryStatus from its
    /// direction, since the reply carries only Direction.
    /// </summary>
    public async Task<DTOResponse<List<DTOAppointmentDetail>>> getMessages(int idremote)
    {
      DTOResponse<List<DTOAppointmentDetail>> result;
      String dataresponse;
      HttpResponseMessage response;


      DTORequest<DTORequestGetMessages> data = new DTORequest<DTORequestGetMessages>();
      data.token = this.Token;
      data.provider = this.IdProvider;
      data.debug = this.Debug;
      data.action = "getmessages";
      data.aktype = "request";
      data.parameters = new DTORequestGetMessages { IdRemote = idremote };
      String jsondata;

      //IT  IS A NEW TOKEN OR COMMUNICATION ERROR THEREFORE WE WANT TO REPEAT THE OPERATION
      int cont = 0;
      do
      {
        cont += 1;
        data.token = this.Token;
        jsondata = JSon.serializeJSON(data);
        response = await this.getResponseExtend(new WebServiceParameters { ContentType = "application/json", Data = jsondata, Method = METHOD_POST, URL = this.Endpoint, NumberOfAttempts = NUMBER_OF_ATTEMPTS_BY_DEFAULT });
      } while ((!await checkTokenError(response)) && (cont <= NUMBER_OF_ATTEMPTS_TO_GET_TOKEN_WHEN_FAIL));

      dataresponse = response.Content.ReadAsStringAsync().Result;
      result = JSon.deserializeJSON<DTOResponse<List<DTOAppointmentDetail>>>(dataresponse);
      // When the response list is null, for example when the server returned an error, the loop is
      // skipped. Outgoing messages become Sent and all others become Stored. This happens before
      // checkError runs.
      if (result.response != null)
      {
        foreach (DTOAppointmentDetail p in result.response)
        {
          if (p.Direction == EAppointmentDetailDirection.Out)
          {
            p.DeliveryStatus = EDeliveryStatus.Sent;
          }
          else
          {
            p.DeliveryStatus = EDeliveryStatus.Stored;
          }
        }
      }
      // If checkError throws here, the statuses set above are not returned to the caller.
      this.checkError(result, response);

      this.LastCheck = DateTime.Now;
      return result;
    }

    /// <summary>
    /// Uploads a document with action adddocument. It returns the Int32 from the reply and uses the
    /// standard renewal loop.
    /// </summary>
    internal async Task<DTOResponse<Int32>> addDocument(DTORequestAddDocument d)
    {
      DTOResponse<Int32> result;
      HttpResponseMessage response;

      DTORequest<DTORequestAddDocument> data = new DTORequest<DTORequestAddDocument>();
      data.token = this.Token;
      data.provider = this.IdProvider;
      data.debug = this.Debug;
      data.action = "adddocument";
      data.aktype = "request";
      data.parameters = d;
      String jsondata;

      //IT  IS A NEW TOKEN OR COMMUNICATION ERROR THEREFORE WE WANT TO REPEAT THE OPERATION
      int cont = 0;
      do
      {
        cont += 1;
        data.token = this.Token;
        jsondata = JSon.serializeJSON(data);
        response = await this.getResponseExtend(new WebServiceParameters { ContentType = "application/json", Data = jsondata, Method = METHOD_POST, URL = this.Endpoint });
      } while ((!await this.checkTokenError(response)) && (cont <= NUMBER_OF_ATTEMPTS_TO_GET_TOKEN_WHEN_FAIL));

      result = JSon.deserializeJSON<DTOResponse<Int32>>(await response.Content.ReadAsStringAsync());

      this.checkError(result, response);

      this.LastCheck = System.DateTime.Now;
      return result;
    }
    /// <summary>
    /// Sends lockMasterDetail for a temporary master-detail id. It shares
    /// DTORequestLockMasterDetail with unlockMasterDetail; only the action name differs.
    /// </summary>
    internal async Task<DTOResponse<Boolean>> lockMasterDetail(Int32 tmpid)
    {
      DTOResponse<Boolean> result;
      HttpResponseMessage response;

      DTORequest<DTORequestLockMasterDetail> data = new DTORequest<DTORequestLockMasterDetail>();
      data.token = this.Token;
      data.provider = this.IdProvider;
      data.debug = this.Debug;
      data.action = "lockMasterDetail";
      data.aktype = "request";
      data.parameters = new DTORequestLockMasterDetail { IDTMPMasterDetail = tmpid };
      String jsondata;

      //IT  IS A NEW TOKEN OR COMMUNICATION ERROR THEREFORE WE WANT TO REPEAT THE OPERATION
      int cont = 0;
      do
      {
        cont += 1;
        data.token = this.Token;
        jsondata = JSon.serializeJSON(data);
        response = await this.getResponseExtend(new WebServiceParameters { ContentType = "application/json", Data = jsondata, Method = METHOD_POST, URL = this.Endpoint });
      } while ((!await this.checkTokenError(response)) && (cont <= NUMBER_OF_ATTEMPTS_TO_GET_TOKEN_WHEN_FAIL));

      result = JSon.deserializeJSON<DTOResponse<Boolean>>(await response.Content.ReadAsStringAsync());

      this.checkError(result, response);

      this.LastCheck = System.DateTime.Now;
      return result;

    }

    /// <summary>
    /// The counterpart of lockMasterDetail. The same parameter object is sent with action
    /// unlockMasterDetail.
    /// </summary>
    internal async Task<DTOResponse<Boolean>> unlockMasterDetail(Int32 tmpid)
    {
      DTOResponse<Boolean> result;
      HttpResponseMessage response;

      DTORequest<DTORequestLockMasterDetail> data = new DTORequest<DTORequestLockMasterDetail>();
      data.token = this.Token;
      data.provider = this.IdProvider;
      data.debug = this.Debug;
      data.action = "unlockMasterDetail";
      data.aktype = "request";
      data.parameters = new DTORequestLockMasterDetail { IDTMPMasterDetail = tmpid };
      String jsondata;

      //IT  IS A NEW TOKEN OR COMMUNICATION ERROR THEREFORE WE WANT TO REPEAT THE OPERATION
      int cont = 0;
      do
      {
        cont += 1;
        data.token = this.Token;
        jsondata = JSon.serializeJSON(data);
        response = await this.getResponseExtend(new WebServiceParameters { ContentType = "application/json", Data = jsondata, Method = METHOD_POST, URL = this.Endpoint });
      } while ((!await this.checkTokenError(response)) && (cont <= NUMBER_OF_ATTEMPTS_TO_GET_TOKEN_WHEN_FAIL));

      result = JSon.deserializeJSON<DTOResponse<Boolean>>(await response.Content.ReadAsStringAsync());

      this.checkError(result, response);

      this.LastCheck = System.DateTime.Now;
      return result;
    }
    /// <summary>
    /// Sends getmasterdetail with the remote id and an integer type. The request has the same shape
    /// as loadMasterDetail; only the action name differs.
    /// </summary>
    internal async Task<DTOResponse<DTOResponseMasterDetail>> getMasterDetail(Int32 idremote, Int32 type)
    {
      DTOResponse<DTOResponseMasterDetail> result;
      HttpResponseMessage response;

      DTORequest<DTORequestLoadMasterDetail> data = new DTORequest<DTORequestLoadMasterDetail>();
      data.token = this.Token;
      data.provider = this.IdProvider;
      data.debug = this.Debug;
      data.action = "getmasterdetail";
      data.aktype = "request";
      data.parameters = new DTORequestLoadMasterDetail { ID = idremote, Type = type };
      String jsondata;

      //IT  IS A NEW TOKEN OR COMMUNICATION ERROR THEREFORE WE WANT TO REPEAT THE OPERATION
      int cont = 0;
      do
      {
        cont += 1;
        data.token = this.Token;
        jsondata = JSon.serializeJSON(data);
        response = await this.getResponseExtend(new WebServiceParameters { ContentType = "application/json", Data = jsondata, Method = METHOD_POST, URL = this.Endpoint, NumberOfAttempts = NUMBER_OF_ATTEMPTS_BY_DEFAULT });
      } while ((!await this.checkTokenError(response)) && (cont <= NUMBER_OF_ATTEMPTS_TO_GET_TOKEN_WHEN_FAIL));

      result = JSon.deserializeJSON<DTOResponse<DTOResponseMasterDetail>>(await response.Content.ReadAsStringAsync());

      this.checkError(result, response);

      this.LastCheck = System.DateTime.Now;
      return result;
    }

    /// <summary>
    /// Sends loadmasterdetail. The parameter object, the reply type and the explicit attempt count
    /// are the same as in getMasterDetail.
    /// </summary>
    internal async Task<DTOResponse<DTOResponseMasterDetail>> loadMasterDetail(Int32 idremote, Int32 type)
    {
      DTOResponse<DTOResponseMasterDetail> result;
      HttpResponseMessage response;

      DTORequest<DTORequestLoadMasterDetail> data = new DTORequest<DTORequestLoadMasterDetail>();
      data.token = this.Token;
      data.provider = this.IdProvider;
      data.debug = this.Debug;
      data.action = "loadmasterdetail";
      data.aktype = "request";
      data.parameters = new DTORequestLoadMasterDetail { ID = idremote, Type = type };
      String jsondata;

      //IT  IS A NEW TOKEN OR COMMUNICATION ERROR THEREFORE WE WANT TO REPEAT THE OPERATION
      int cont = 0;
      do
      {
        cont += 1;
        data.token = this.Token;
        jsondata = JSon.serializeJSON(data);
        response = await this.getResponseExtend(new WebServiceParameters { ContentType = "application/json", Data = jsondata, Method = METHOD_POST, URL = this.Endpoint, NumberOfAttempts = NUMBER_OF_ATTEMPTS_BY_DEFAULT });
      } while ((!await this.checkTokenError(response)) && (cont <= NUMBER_OF_ATTEMPTS_TO_GET_TOKEN_WHEN_FAIL));

      result = JSon.deserializeJSON<DTOResponse<DTOResponseMasterDetail>>(await response.Content.ReadAsStringAsync());

      this.checkError(result, response);

      this.LastCheck = System.DateTime.Now;
      return result;
    }

    /// <summary>
    /// Sends field changes for a temporary master-detail id with action modifymasterdetail, and
    /// returns the updated master-detail from the reply.
    /// </summary>
    internal async Task<DTOResponse<DTOResponseMasterDetail>> modifyMasterDetail(Int32 idremote, params DTORequestValue[] value)
    {
      DTOResponse<DTOResponseMasterDetail> result;
      HttpResponseMessage response;


      DTORequest<DTORequestModifyMasterDetail> data = new DTORequest<DTORequestModifyMasterDetail>();
      data.token = this.Token;
      data.provider = this.IdProvider;
      data.debug = this.Debug;
      data.action = "modifymasterdetail";
      data.aktype = "request";
      // The params array is copied into a new List. Calling with no values sends an empty list,
      // and passing an explicit null array makes the List constructor throw ArgumentNullException.
      data.parameters = new DTORequestModifyMasterDetail { TMPIDMasterDetail = idremote, Values = new List<DTORequestValue>(value) };
      String jsondata;

      //IT  IS A NEW TOKEN OR COMMUNICATION ERROR THEREFORE WE WANT TO REPEAT THE OPERATION
      int cont = 0;
      do
      {
        cont += 1;
        data.token = this.Token;
        jsondata = JSon.serializeJSON(data);
        response = await this.getResponseExtend(new WebServiceParameters { ContentType = "application/json", Data = jsondata, Method = METHOD_POST, URL = this.Endpoint });
      } while ((!await this.checkTokenError(response)) && (cont <= NUMBER_OF_ATTEMPTS_TO_GET_TOKEN_WHEN_FAIL));

      result = JSon.deserializeJSON<DTOResponse<DTOResponseMasterDetail>>(await response.Content.ReadAsStringAsync());

      this.checkError(result, response);

      this.LastCheck = System.DateTime.Now;
      return result;
    }

    /// <summary>
    /// Sends savemasterdetail for a temporary master-detail id and returns the master-detail from
    /// the reply. It uses the standard renewal loop.
    /// </summary>
    internal async Task<DTOResponse<DTOResponseMasterDetail>> saveMasterDetail(Int32 idremote)
    {
      DTOResponse<DTOResponseMasterDetail> result;
      HttpResponseMessage response;


      DTORequest<DTORequestSaveMasterDetail> data = new DTORequest<DTORequestSaveMasterDetail>();
      data.token = this.Token;
      data.provider = this.IdProvider;
      data.debug = this.Debug;
      data.action = "savemasterdetail";
      data.aktype = "request";
      data.parameters = new DTORequestSaveMasterDetail { TMPIDMasterDetail = idremote };
      String jsondata;

      //IT  IS A NEW TOKEN OR COMMUNICATION ERROR THEREFORE WE WANT TO REPEAT THE OPERATION
      int cont = 0;
      do
      {
        cont += 1;
        data.token = this.Token;
        jsondata = JSon.serializeJSON(data);
        response = await this.getResponseExtend(new WebServiceParameters { ContentType = "application/json", Data = jsondata, Method = METHOD_POST, URL = this.Endpoint });
      } while ((!await this.checkTokenError(response)) && (cont <= NUMBER_OF_ATTEMPTS_TO_GET_TOKEN_WHEN_FAIL));

      result = JSon.deserializeJSON<DTOResponse<DTOResponseMasterDetail>>(await response.Content.ReadAsStringAsync());

      this.checkError(result, response);

      this.LastCheck = System.DateTime.Now;
      return result;
    }

    /// <summary>
    /// Requests employ parameters with action employparameters. Parameters is never assigned, so
    /// the envelope carries its default value for that field.
    /// </summary>
    internal async Task<DTOResponse<DTOResponseParametersEmploy>> getEmployParameters()
    {
      DTOResponse<DTOResponseParametersEmploy> result;
      HttpResponseMessage response;

      DTORequest<DTOEmpty> data = new DTORequest<DTOEmpty>();
      data.token = this.Token;
      data.provider = this.IdProvider;
      data.debug = this.Debug;
      data.action = "employparameters";
      data.aktype = "request";
      String jsondata;

      //IT  IS A NEW TOKEN OR COMMUNICATION ERROR THEREFORE WE WANT TO REPEAT THE OPERATION
      int cont = 0;
      do
      {
        cont += 1;
        data.token = this.Token;
        jsondata = JSon.serializeJSON(data);
        response = await this.getResponseExtend(new WebServiceParameters
        {
          ContentType = "application/json",
          Data = jsondata,
          Method = METHOD_POST,
          URL = this.Endpoint,
          NumberOfAttempts = NUMBER_OF_ATTEMPTS_BY_DEFAULT
        });
      } while ((!await this.checkTokenError(response)) && (cont <= NUMBER_OF_ATTEMPTS_TO_GET_TOKEN_WHEN_FAIL));

      result = JSon.deserializeJSON<DTOResponse<DTOResponseParametersEmploy>>(await response.Content.ReadAsStringAsync());

      this.checkError(result, response);

      this.LastCheck = System.DateTime.Now;
      return result;
    }

    /// <summary>
    /// Queries the API's status with action satshowstatus. It does not use this instance's session:
    /// the token is an empty string and the provider is a fixed literal instead of IdProvider. It
    /// has no token-renewal loop.
    /// </summary>
    internal async Task<DTOResponse<DTOResponseAPIStatus>> getAPIStatus()
    {
      DTOResponse<DTOResponseAPIStatus> result;

      DTORequest<DTOEmpty> data = new DTORequest<DTOEmpty>();
      data.token = "";
      data.provider = "test1998";
      data.debug = this.Debug;
      data.action = "satshowstatus";
      data.aktype = "request";
      String jsondata = JSon.serializeJSON(data);
      HttpResponseMessage response = await getResponseExtend(new WebServiceParameters
      {
        ContentType = "application/json",
        Data = jsondata,
        Method = METHOD_POST,
        URL = this.Endpoint
      });

      result = JSon.deserializeJSON<DTOResponse<DTOResponseAPIStatus>>(await response.Content.ReadAsStringAsync());

      this.checkError(result, response);

      this.LastCheck = System.DateTime.Now;
      return result;
    }

    /// <summary>
    /// Posts a location with action sendlocation in a single pass. A rejected token here goes
    /// straight to checkError, without a call to CreateNewTokenEvent or a resend.
    /// </summary>
    internal async Task<DTOResponse<bool>> SendLocation(DTORequestLocation l)
    {
      DTOResponse<Boolean> result;
      HttpResponseMessage response;
      String jsondata;

      DTORequest<DTORequestLocation> data = new DTORequest<DTORequestLocation>();
      data.token = this.Token;
      data.provider = this.IdProvider;
      data.debug = this.Debug;
      data.action = "sendlocation";
      data.aktype = "request";
      data.parameters = l;
      jsondata = JSon.serializeJSON(data);

      response = await this.getResponseExtend(new WebServiceParameters { ContentType = "application/json", Data = jsondata, Method = METHOD_POST, URL = this.Endpoint });

      result = JSon.deserializeJSON<DTOResponse<Boolean>>(await response.Content.ReadAsStringAsync());

      this.checkError(result, response);

      this.LastCheck = System.DateTime.Now;
      return result;
    }
    #endregion
  }
}
