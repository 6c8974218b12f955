namespace es.talsaro.pgamobile.v2.core
{
    using es.talsaro.pgamobile.v2.core.dto;
    using es.talsaro.pgamobile.v2.dataaccess;
    using es.talsaro.utils.app;
    using es.talsaro.utils.serialize;
    using Plugin.LatestVersion;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Xamarin.Essentials;

    /// <summary>
    /// Class to manage the options of the system
    /// </summary>
    public class Options : KeyValueTable<DTOOption>,IDisposable
    {
        //// Use this:
        //// getOption(your_key,optional_default_value)

        //// Mandatory Options:
        //// OPTION_LAST_STROKE_SIZE= "OPTION_LAST_STROKE_SIZE" esto lo guardamos para mostrarlo como la 
        //// ultima vez que se ha usado
        //// OPTION_ACTIVE_GROUP_APPOINTMENT = "OPTION_ACTIVE_GROUP_APPOINTMENT" esto lo guardamos para detectar si tenemos en dispositivo la tabla de grupos visible
        private static readonly string OPTION_LAST_ACCOUNTANT_APPOINTMENTS_FINISHED = "OPTION_LAST_ACCOUNTANT_APPOINTMENTS_FINISHED";
        private static readonly string OPTION_ACTIVEGROUPAPPOINTMENT = "OPTION_ACTIVE_GROUP_APPOINTMENT";
        private static readonly string OPTION_LAST_STROKE_SIZE = "OPTION_LAST_STROKE_SIZE";

        /// <summary>
        /// Last token obsolete
        /// </summary>
        private static readonly string LAST_FCM_TOKEN = "LAST_FCM_TOKEN";
        /// <summary>
        /// Unlike most setters this one calls getOption, so a missing key is inserted once with an
        /// empty value before being modified again; the null check never triggers.
        /// </summary>
        public string LastFCMToken_OBSOLETE { get { return getOption(LAST_FCM_TOKEN, "").Value; } set { var oo = getOption(LAST_FCM_TOKEN, ""); if (oo==null) { oo = new DTOOption() { Key = LAST_FCM_TOKEN }; }; oo.Value = value; modify(oo); } }

        /// <summary>
        /// Ultima vez que se descargaron los registros maestros
        /// </summary>

        private static readonly string LAST_MASTER_REGISTER_DOWNLOAD = "LAST_MASTER_REGISTER_DOWNLOAD";
        /// <summary>
        /// Setters from here on use get, which returns null for a missing key, so the new DTOOption
        /// is built here and modify stores it.
        /// </summary>
        public DateTime LastMasterRegisterDownload { get { return getOption(LAST_MASTER_REGISTER_DOWNLOAD, "").ValueDateTime; } set { var oo = get(LAST_MASTER_REGISTER_DOWNLOAD); if (oo == null) { oo = new DTOOption() { Key = LAST_MASTER_REGISTER_DOWNLOAD }; }; oo.ValueDateTime = value; modify(oo); } }


        private static readonly string LAST_EMPLOY_PARAMETERS_DOWNLOAD = "LAST_EMPLOY_PARAMETERS_DOWNLOAD";
        public DateTime LastEmployParametersDownload { get { return getOption(LAST_EMPLOY_PARAMETERS_DOWNLOAD, "").ValueDateTime; } set { var oo = get(LAST_EMPLOY_PARAMETERS_DOWNLOAD); if (oo == null) { oo = new DTOOption() { Key = LAST_EMPLOY_PARAMETERS_DOWNLOAD }; }; oo.ValueDateTime = value; modify(oo); } }

        /// <summary>
        /// Last time in UTC when the internet connection was lost.
        /// </summary>
        private static readonly string LAST_INTERNET_CONNECTION_LOST = "LAST_INTERNET_CONNECTION_LOST";
        public DateTime LastInternetConnectionLost { get { return getOption(LAST_INTERNET_CONNECTION_LOST, "").ValueDateTime; } set { var oo = get(LAST_INTERNET_CONNECTION_LOST); if (oo == null) { oo = new DTOOption() { Key = LAST_INTERNET_CONNECTION_LOST }; }; oo.ValueDateTime = value; modify(oo); } }

        /// <summary>
        /// Last bool if there is conection to internet to manage this value in the background service.
        /// <code>true</code> then there was an internet conection. <code>false</code> then there were no conection to internet
        /// </summary>
        private static readonly string LAST_INTERNET_CONNECTION_STATE = "LAST_INTERNET_CONNECTION_STATE";
        /// <summary>
        /// A never-written state reads as false, so the first background check behaves as if the
        /// connection was down.
        /// </summary>
        public bool LastInternetConnectionState { get { return getOption(LAST_INTERNET_CONNECTION_STATE, "").ValueBool; } set { var oo = getOption(LAST_INTERNET_CONNECTION_STATE, ""); if (oo == null) { oo = new DTOOption() { Key = LAST_INTERNET_CONNECTION_STATE }; }; oo.ValueBool = value; modify(oo); } }
        
        /// <summary>
        /// value is always <code>false</code>, loading object AppointmentDetail from the DB (Not from the URL) is not supported, since loading AppointmentDetail has too many parameters in DB we would need 3 tables AppointmentDetail, AppointmentFooter and "RemoteDBList" table... So we don't suport this.
        /// </summary>
        private static readonly string LOAD_DETAIL_IN_DB_LIST = "LOAD_DETAIL_IN_DB_LIST";
        /// <summary>
        /// Always returns false and ignores writes; the LOAD_DETAIL_IN_DB_LIST key is never read or
        /// stored.
        /// </summary>
        public bool LoadDetailInDBList { get => false; set { } }



        /// <summary>
        /// Options to see in informe PHP LastStrokeSize
        /// </summary>
        public int LastStrokeSize { get { return getOption(OPTION_LAST_STROKE_SIZE, "").ValueInt == 0 ? (int)StrokeSizes.List[0].Width : getOption(OPTION_LAST_STROKE_SIZE, "").ValueInt; } set { var oo = getOption(OPTION_LAST_STROKE_SIZE, ""); if (oo == null) { oo = new DTOOption() { Key = OPTION_LAST_STROKE_SIZE }; }; oo.ValueInt = value; modify(oo); } }

        /// <summary>
        /// Allow to store value if changelog was done
        /// </summary>
        private static readonly string CURRENT_CHANGELOG_VERSION = "CURRENT_CHANGELOG_VERSION";
        public int CurrentChangelogVersion { get { return getOption(CURRENT_CHANGELOG_VERSION, "").ValueInt; } set { var oo = getOption(CURRENT_CHANGELOG_VERSION, ""); if (oo == null) { oo = new DTOOption() { Key = CURRENT_CHANGELOG_VERSION }; }; oo.ValueInt = value; modify(oo); } }

        /// <summary>
        /// Gets if enhanced telemetry is enabled in fetch and fill
        /// </summary>
        private static readonly string ENHANCED_TELEMETRY_IN_FETCH_AND_FILL = "ENHANCED_TELEMETRY_IN_FETCH_AND_FILL";
        public bool EnhancedTelemetryInFetchAndFill { get { return getOption(ENHANCED_TELEMETRY_IN_FETCH_AND_FILL, "").ValueBool; } set { var oo = get(ENHANCED_TELEMETRY_IN_FETCH_AND_FILL); if (oo == null) { oo = new DTOOption() { Key = ENHANCED_TELEMETRY_IN_FETCH_AND_FILL }; }; oo.ValueBool = value; modify(oo); } }


        private static readonly string NOT_SHOW_MAP_IN_CHECKIN_PAGE = "NOT_SHOW_MAP_IN_CHECKIN_PAGE";
        public bool NotShowMapsInCheckinPage { get { return getOption(NOT_SHOW_MAP_IN_CHECKIN_PAGE, "").ValueBool; } set { var oo = get(NOT_SHOW_MAP_IN_CHECKIN_PAGE); if (oo == null) { oo = new DTOOption() { Key = NOT_SHOW_MAP_IN_CHECKIN_PAGE }; }; oo.ValueBool = value; modify(oo); } }



        /// <summary>
        /// The "_1" suffix is part of the stored key, so changing it makes every device read the
        /// option as never set.
        /// </summary>
        private static readonly string PROMPT_GOOD_PRACTICE_GUIDE_VIEW = "PROMPT_GOOD_PRACTICE_GUIDE_VIEW_1";

        /// <summary>
        /// Allow to store value if good practice guide view was prompted
        /// </summary>
        public bool PromptGoodPracticeGuideView { get { return getOption(PROMPT_GOOD_PRACTICE_GUIDE_VIEW, "").ValueBool; } set { var oo = get(PROMPT_GOOD_PRACTICE_GUIDE_VIEW); if (oo == null) { oo = new DTOOption() { Key = PROMPT_GOOD_PRACTICE_GUIDE_VIEW }; }; oo.ValueBool = value; modify(oo); } }

        /// <summary>
        /// The constant name and stored key differ in wording; the stored key is what existing rows
        /// use. The "true" default means a device with no row checks for remote changes.
        /// </summary>
        private static readonly string CHECK_APPOINTMENT_CHANGES_IN_REMOTE = "CHECK_APPOINTMENTS_CHANGE_IN_REMOTE";
        /// <summary>
        /// If true the system will check and get changes in appointment changes in remote
        /// </summary>
        public bool CheckAppointmentChangesInRemote { get { return getOption(CHECK_APPOINTMENT_CHANGES_IN_REMOTE, "true").ValueBool; } set { var oo = get(CHECK_APPOINTMENT_CHANGES_IN_REMOTE); if (oo == null) { oo = new DTOOption() { Key = CHECK_APPOINTMENT_CHANGES_IN_REMOTE }; }; oo.ValueBool = value; modify(oo); } }

        private static readonly string NEXT_GOOD_PRACTICE_GUIDE_VIEW_PROMPT = "NEXT_GOOD_PRACTICE_GUIDE_VIEW_PROMPT";

        /// <summary>
        /// Allow to store value when will be the next prompt even if NEVER is selected this changes when done
        /// </summary>
        public DateTime NextGoodPracticeGuideViewPrompt { get { var oo = get(NEXT_GOOD_PRACTICE_GUIDE_VIEW_PROMPT); if (oo == null) { oo = new DTOOption() { Key = NEXT_GOOD_PRACTICE_GUIDE_VIEW_PROMPT, ValueDateTime = DateTime.Now.AddHours(-1) }; }; return oo.ValueDateTime; } set { var oo = get(NEXT_GOOD_PRACTICE_GUIDE_VIEW_PROMPT); if (oo == null) { oo = new DTOOption() { Key = NEXT_GOOD_PRACTICE_GUIDE_VIEW_PROMPT }; }; oo.ValueDateTime = value; modify(oo); } }

        /// <summary>
        /// Gets if filter of active appointment is activeted OBSOLETE
        /// </summary>
        public bool ActiveGroupAppointment { get { return getOption(OPTION_ACTIVEGROUPAPPOINTMENT, "").ValueBool; } set { var oo = get(OPTION_ACTIVEGROUPAPPOINTMENT); if (oo == null) { oo = new DTOOption() { Key = OPTION_ACTIVEGROUPAPPOINTMENT }; }; oo.ValueBool = value; modify(oo); } }

        /// <summary>
        /// DB Version number
        /// </summary>
        private static readonly string DB_VERSION = "DB_VERSION";
        /// <summary>
        /// The setter is internal so only this assembly moves the schema version; a first read
        /// stores an empty value and reads as 0.
        /// </summary>
        public int DataBaseVersion { get { return getOption(DB_VERSION, "").ValueInt; } internal set { DTOOption o = get(DB_VERSION); if (o == null) { o = new DTOOption() { Key = DB_VERSION, ValueInt = 0 }; }; o.ValueInt = value; modify(o); } }


        /// <summary>
        /// Deleted logs File 2022 Feb 2022
        /// </summary>
        private static readonly string DELETED_LOGS_FILE = "DELETED_LOGS_FILE_20220218_1";

        /// <summary>
        /// Gets if file logs was deleted
        /// </summary>
        public bool DeletedLogsFile { get { return getOption(DELETED_LOGS_FILE, "").ValueBool; } set { var oo = get(DELETED_LOGS_FILE); if (oo == null) { oo = new DTOOption() { Key = DELETED_LOGS_FILE }; }; oo.ValueBool = value; modify(oo); } }

        /// <summary>
        /// Option no store Logs when the app starts
        /// </summary>
        private static readonly string NOT_STORE_LOGS = "NOT_STORE_LOGS";
        public bool NotStoreLogs { get { return getOption(NOT_STORE_LOGS, "").ValueBool; } set { var oo = get(NOT_STORE_LOGS); if (oo == null) { oo = new DTOOption() { Key = NOT_STORE_LOGS }; }; oo.ValueBool = value; modify(oo); } }


        /// <summary>
        /// Option to update workoder without confirmation
        /// </summary>
        private static readonly string NO_PROMPT_UPDATE_WORKORDER = "NO_PROMPT_UPDATE_WORKORDER";
        public bool NoPromptUpdateWorkorder { get { return getOption(NO_PROMPT_UPDATE_WORKORDER, "").ValueBool; } set { var oo = get(NO_PROMPT_UPDATE_WORKORDER); if (oo == null) { oo = new DTOOption() { Key = NO_PROMPT_UPDATE_WORKORDER }; }; oo.ValueBool = value; modify(oo); } }

        /// <summary>
        /// Has prompt and user choosen no to not prompt again initial settings
        /// </summary>
        internal static readonly string PROMPT_INITIAL_SETTINGS = "PROMPT_INITIAL_SETTINGS_V1";
        public bool PromptInitialSettings { get { return getOption(PROMPT_INITIAL_SETTINGS, "").ValueBool; } set { var oo = get(PROMPT_INITIAL_SETTINGS); if (oo == null) { oo = new DTOOption() { Key = PROMPT_INITIAL_SETTINGS }; }; oo.ValueBool = value; modify(oo); } }

        /// <summary>
        /// Do it Manual Sync if some id sync was inconsistent
        /// </summary>
        private static readonly string PROMPT_DO_MANUAL_SYNC = "PROMPT_DO_MANUAL_SYNC";
        public bool PromptDoManualSync { get { return getOption(PROMPT_DO_MANUAL_SYNC, "").ValueBool; } set { var oo = get(PROMPT_DO_MANUAL_SYNC); if (oo == null) { oo = new DTOOption() { Key = PROMPT_DO_MANUAL_SYNC }; }; oo.ValueBool = value; modify(oo); } }

        /// <summary>
        /// Allow to forze rebuild image path if needed
        /// </summary>
        private static readonly string FORCE_REBUILD_IMAGE_PATH = "FORCE_REBUILD_IMAGE_PATH";
        /// <summary>
        /// An empty stored value, including the row inserted on first read, means true, so the
        /// rebuild happens until false is written explicitly.
        /// </summary>
        public bool ForceRebuildPathImage { get { var oo = getOption(FORCE_REBUILD_IMAGE_PATH, ""); if (string.IsNullOrWhiteSpace(oo.Value)){return true; } return oo.ValueBool; } set { var oo = get(FORCE_REBUILD_IMAGE_PATH); if (oo == null) { oo = new DTOOption() { Key = FORCE_REBUILD_IMAGE_PATH }; }; oo.ValueBool = value; modify(oo); } }

        // AUTHORIZATIONS OPTIONS

        internal static readonly string INTERNAL_SCALE = "INTERNAL_SCALE";

        /// <summary>
        /// EnableAddLinesTypeMO 
        /// </summary>
        internal static readonly string ALLOW_ADD_LINES_TYPE_MO = "ALLOW_ADD_LINES_TYPE_MO";

        /// <summary>
        /// EnableAddLinesTypeMAT 
        /// </summary>
        internal static readonly string ALLOW_ADD_LINES_TYPE_MAT = "ALLOW_ADD_LINES_TYPE_MAT";

        /// <summary>
        /// Enable add employ extends
        /// </summary>
        internal static readonly string ENABLE_ADDEMPLOY_EXTEND = "ENABLE_ADDEMPLOY_EXTEND";

        /// <summary>
        /// Gets if the user is allowed to add employ extends
        /// </summary>
        public bool EnableAddEmployExtend { get { return getOption(ENABLE_ADDEMPLOY_EXTEND, "").ValueBool; } set { var oo = get(ENABLE_ADDEMPLOY_EXTEND); if (oo == null) { oo = new DTOOption() { Key = ENABLE_ADDEMPLOY_EXTEND }; }; oo.ValueBool = value; modify(oo); } }



        internal static readonly string ENABLE_SIGNATURE_EMPLOY = "ENABLE_SIGNATURE_EMPLOY";

        /// <summary>
        /// Gets if the app is allowed or not to ask for signature employ
        /// </summary>
        public bool EnableSignatureEmploy { get { return getOption(ENABLE_SIGNATURE_EMPLOY, "").ValueBool; } set { var oo = get(ENABLE_SIGNATURE_EMPLOY); if (oo == null) { oo = new DTOOption() { Key = ENABLE_SIGNATURE_EMPLOY }; }; oo.ValueBool = value; modify(oo); } }

        /// <summary>
        /// Gets if the app is allowed or not to ask for signature client
        /// </summary>
        internal static readonly string ENABLE_SIGNATURE_CLIENT = "ENABLE_SIGNATURE_CLIENT";
        /// <summary>
        /// A missing row is written with true on first read, so client signature defaults to
        /// enabled, unlike employ signature which defaults to false.
        /// </summary>
        public bool EnableSignatureClient { get { var oo = get(ENABLE_SIGNATURE_CLIENT); if (oo == null) { oo = new DTOOption() { Key = ENABLE_SIGNATURE_CLIENT, ValueBool = true }; modify(oo); }; return oo.ValueBool; } set { var oo = get(ENABLE_SIGNATURE_CLIENT); if (oo == null) { oo = new DTOOption() { Key = ENABLE_SIGNATURE_CLIENT }; }; oo.ValueBool = value; modify(oo); } }

        /// <summary>
        /// Employ need internal scale
        /// </summary>
        internal static readonly string EMPLOY_ONLY_USE_INTERNAL_SCALE = "EMPLOY_ONLY_USE_INTERNAL_SCALE";

        internal static readonly string FILTER_SCALE_BY_GUILD = "FILTER_SCALE_BY_GUILD";
        /// <summary>
        /// Gets if it needs to filter scale by guilds remote codes
        /// </summary>
        public async Task<bool> GetFilterScaleByGuild(string uidprovider) { return (await GetParameterProviderAsync(uidprovider, FILTER_SCALE_BY_GUILD)).ValueBool; }
        /// <summary>
        /// Sets if it needs to filter scale
        /// </summary>
        public async Task SetFilterScaleByGuild(string uidprovider, bool value) { var opt = new DTOOption() { ValueBool = value }; await SetParameterProviderAsync(uidprovider, FILTER_SCALE_BY_GUILD, opt.Value); }


        private static readonly string IDREMOTEGUILDS = "IDREMOTEGUILDS";
        /// <summary>
        /// The list is stored as JSON under the provider key and read back by GetIdRemoteGuilds.
        /// </summary>
        public async Task SetIDRemoteGuilds(string uidprovider, List<int> value) { await SetParameterProviderAsync(uidprovider, IDREMOTEGUILDS, value); }
        public async Task<List<int>> GetIdRemoteGuilds(string uidprovider) { return (await GetParameterProviderAsync(uidprovider, IDREMOTEGUILDS)).getComplexValue<List<int>>(); }

      

        /// <summary>
        /// Gets if SeeNoticeNumber is visible
        /// </summary>
        internal static readonly string SEENOTICENUMBER = "SEENOTICENUMBER";

        /// <summary>
        /// Gets if CreatedSample is visible before appointment sync started
        /// </summary>
        private static readonly string CREATED_SAMPLE = "CREATED_SAMPLE";
        /// <summary>
        /// Defaults to true and is written on first read; the getter then reads the row again
        /// through getOption.
        /// </summary>
        public bool CreatedSample { get { var oo = get(CREATED_SAMPLE); if (oo == null) { oo = new DTOOption() { Key = CREATED_SAMPLE, ValueBool = true }; modify(oo); }; return getOption(CREATED_SAMPLE, "").ValueBool; } set { var oo = get(CREATED_SAMPLE); if (oo == null) { oo = new DTOOption() { Key = CREATED_SAMPLE, ValueBool = true }; }; oo.ValueBool = value; modify(oo); } }

        /// <summary>
        /// Gets if SeeNoticeNumber is visible
        /// </summary>
        public bool SeeNoticeNumber { get { var oo = get(SEENOTICENUMBER); if (oo == null) { oo = new DTOOption() { Key = SEENOTICENUMBER, ValueBool = true }; modify(oo); }; return getOption(SEENOTICENUMBER, "").ValueBool; } set { var oo = get(SEENOTICENUMBER); if (oo == null) { oo = new DTOOption() { Key = SEENOTICENUMBER, ValueBool = true }; }; oo.ValueBool = value; modify(oo); } }

        

        /// <summary>
        /// Gets if delete Closed Appointments when close on this device
        /// </summary>
        internal static readonly string DRANONIXDELETE_CLOSED_APPOINTMENTS = "DRANONIXDELETE_CLOSED_APPOINTMENTS";
        /// <summary>
        /// Stored as literal "true" or "false" text, which the getter's ValueBool reads back.
        /// </summary>
        public async Task SetDeleteClosedAppointments(string uidprovider, bool value) { await SetParameterProviderAsync(uidprovider, DRANONIXDELETE_CLOSED_APPOINTMENTS, value ? "true" : "false"); }
        public async Task<bool> GetDeleteClosedAppointments(string uidprovider) { return (await GetParameterProviderAsync(uidprovider, DRANONIXDELETE_CLOSED_APPOINTMENTS)).ValueBool; }


        #region "GetChangeParameterProvider"

        /// <summary>
        /// Gets if Appointment is forced checkin Will take from parameter on server
        /// </summary>
        internal static readonly string FORCE_CHECKIN = "FORCE_CHECKIN";

        /// <summary>
        /// Gets/sets if Company will sent to device Will take from parameter on server
        /// </summary>
        internal static readonly string DRANONIXDONOTSENDCOMPANY = "DRANONIXDONOTSENDCOMPANY";

        /// <summary>
        /// Gets/sets if Contract will sent to device Will take from parameter on server
        /// </summary>
        internal static readonly string DRANONIXDONOTSENDPOLICY = "DRANONIXDONOTSENDPOLICY";

        /// <summary>
        /// Gets/sets if Notice will sent to device Will take from parameter on server
        /// If set true no send employ information (not show information) with parameter "DRANONIXDONOTSENDNOTICE"
        /// </summary>
        internal static readonly string DRANONIXDONOTSENDNOTICE = "DRANONIXDONOTSENDNOTICE";

        /// <summary>
        /// Gets/sets if Sinister will sent to device Will take from parameter on server
        /// </summary>
        internal static readonly string DRANONIXDONOTSENDSINISTER = "DRANONIXDONOTSENDSINISTER";

        /// <summary>
        /// Gets/sets if ContactInfo will sent to device Will take from parameter on server
        /// </summary>
        internal static readonly string DRANONIXDONOTSENDCONTACTINFO = "DRANONIXDONOTSENDCONTACTINFO";

        #endregion


        /// <summary>
        /// Gets if use of the camera is forced Will take from parameter on server
        /// </summary>
        internal static readonly string DRANONIXFORCE_USE_OF_THE_CAMERA = "DRANONIXFORCE_USE_OF_THE_CAMERA";


        /// <summary>
        /// Gets if three photographs are required Will take from parameter on server
        /// </summary>
        internal static readonly string DRANONIXREQUIRE_THREE_PHOTOGRAPHY = "DRANONIXREQUIRE_THREE_PHOTOGRAPHY";


        /// <summary>
        /// Gets if photography in checkin view was forced (only by flag in system or by option prompt)
        /// </summary>
        private static readonly string FORCE_PHOTOGRAPHY_IN_CHECKIN = "FORCE_PHOTOGRAPHY_IN_CHECKIN";
        public async Task<bool> GetForcePhotographyInCheckin(string uidprovider) { return (await GetParameterProviderAsync(uidprovider, FORCE_PHOTOGRAPHY_IN_CHECKIN)).ValueBool; }
        public async Task SetForcePhotographyInCheckin(string uidprovider, bool value) { var opt = new DTOOption() { ValueBool = value }; await SetParameterProviderAsync(uidprovider, FORCE_PHOTOGRAPHY_IN_CHECKIN, opt.Value); }

        /// <summary>
        /// Gets option foces fetch list online.  This will limit the number of pull for now
        /// </summary>
        internal static readonly string FORCE_FETCHLIST_ONLINE = "FORCE_FETCHLIST_ONLINE";


        /// <summary>
        /// Gets option budgetactivate, this option is only visible when this option is true
        /// </summary>
        internal static readonly string BUDGETACTIVATE = "BUDGETACTIVATE";
        /// <summary>
        /// The false given to a new row is overwritten by value at once; the read default comes
        /// from getOption's empty value, which reads as false.
        /// </summary>
        public bool BudgetActivate { get { return getOption(BUDGETACTIVATE, "").ValueBool; } set { var oo = get(BUDGETACTIVATE); if (oo == null) { oo = new DTOOption() { Key = BUDGETACTIVATE, ValueBool = false }; }; oo.ValueBool = value; modify(oo); } }


        /// <summary>
        /// Gets or sets if make automatic pull in bacgrond
        /// </summary>
        internal static readonly string SYNC_IN_BACKGROUND = "SYNC_IN_BACKGROUND";
        /// <summary>
        /// The true given to a new row only applies in the setter and is replaced by value; a first
        /// read returns false.
        /// </summary>
        public bool SyncInBackground { get { return getOption(SYNC_IN_BACKGROUND, "").ValueBool; } set { var oo = get(SYNC_IN_BACKGROUND); if (oo == null) { oo = new DTOOption() { Key = SYNC_IN_BACKGROUND, ValueBool = true }; }; oo.ValueBool = value; modify(oo); } }

        /// <summary>
        /// Gets if user wants to old page dashboard
        /// </summary>
        /// see also <see cref="es.talsaro.pgamobile.v2.isolation.IDataPath.IconWorkOrder"/>
        internal static readonly string OLD_PAGE_DASHBOARD = "OLD_PAGE_DASHBOARD";
        public bool OldPageDashboard { get { return getOption(OLD_PAGE_DASHBOARD, "").ValueBool; } set { var oo = get(OLD_PAGE_DASHBOARD); if (oo == null) { oo = new DTOOption() { Key = OLD_PAGE_DASHBOARD, ValueBool = false }; }; oo.ValueBool = value; modify(oo); } }

        /// <summary>
        /// Not fetch workorders again in foreground when user closes Sync Dialog.
        /// </summary>
        internal static readonly string NOT_FETCH_IN_FOREGROUND_WHEN_SYNC = "NOT_FETCH_IN_FOREGROUND_WHEN_SYNC";
        public bool NotFetchInForegroundWhenSync { get { return getOption(NOT_FETCH_IN_FOREGROUND_WHEN_SYNC, "").ValueBool; } set { var oo = get(NOT_FETCH_IN_FOREGROUND_WHEN_SYNC); if (oo == null) { oo = new DTOOption() { Key = NOT_FETCH_IN_FOREGROUND_WHEN_SYNC, ValueBool = false }; }; oo.ValueBool = value; modify(oo); } }


        /// <summary>
        /// The system will automaticcly check the store for updates.  And will notify the user if there is an update available.
        /// To activate Value set to true
        /// </summary>
        internal static readonly string PROMPT_CHECK_STORE_FOR_UPDATE = "PROMPT_CHECK_STORE_FOR_UPDATE";
        public bool CheckUpdateAvailableInStore { get { return getOption(PROMPT_CHECK_STORE_FOR_UPDATE, "").ValueBool; } set { var oo = get(PROMPT_CHECK_STORE_FOR_UPDATE); if (oo == null) { oo = new DTOOption() { Key = PROMPT_CHECK_STORE_FOR_UPDATE, ValueBool = false }; }; oo.ValueBool = value; modify(oo); } }


        /// <summary>
        /// Gets if sending debug logs is enabled<br/>
        /// if Enabled we will send debug in case of a fetch has any error<br/>
        /// Default value is <see cref="false"/> do not send
        /// </summary>
        private static readonly string SEND_DEBUG_LOGS = "SEND_DEBUG_LOGS";
        public bool SendDebugLogs { get { return getOption(SEND_DEBUG_LOGS, "").ValueBool; } set { var oo = get(SEND_DEBUG_LOGS); if (oo == null) { oo = new DTOOption() { Key = SEND_DEBUG_LOGS, ValueBool=false }; }; oo.ValueBool = value; modify(oo); } }

        /// <summary>
        /// Gets if sending verbose logs is enabled<br/>
        /// if Enabled we will send verbose in case of a fetch has any error<br/>
        /// Default value is <see cref="false"/> do not send
        /// </summary>
        private static readonly string SEND_VERBOSE_LOGS = "SEND_VERBOSE_LOGS";
        public bool SendVerboseLogs { get { return getOption(SEND_VERBOSE_LOGS, "").ValueBool; } set { var oo = get(SEND_VERBOSE_LOGS); if (oo == null) { oo = new DTOOption() { Key = SEND_VERBOSE_LOGS, ValueBool = false }; }; oo.ValueBool = value; modify(oo); } }

        /// <summary>
        /// Gets if sending ERROR and WARNING logs is enabled<br/>
        /// if Enabled we will NOT send warnings and errors in case of a fetch has any error<br/>
        /// Default value is <see cref="false"/> do not send
        /// </summary>
        private static readonly string NOT_SEND_ERROR_WARNING_LOGS = "NOT_SEND_ERROR_WARNING_LOGS";
        /// <summary>
        /// As with SyncInBackground, the true on a new row is replaced by value, so reading before
        /// any write returns false.
        /// </summary>
        public bool NotSendErrorWarningLogs { get { return getOption(NOT_SEND_ERROR_WARNING_LOGS, "").ValueBool; } set { var oo = get(NOT_SEND_ERROR_WARNING_LOGS); if (oo == null) { oo = new DTOOption() { Key = NOT_SEND_ERROR_WARNING_LOGS, ValueBool = true }; }; oo.ValueBool = value; modify(oo); } }


        /// <summary>
        /// Not perform automatic sync
        /// </summary>
        private static readonly string NOT_PERFORM_AUTOMATIC_SYNC = "NOT_PERFORM_AUTOMATIC_SYNC";
        /// <summary>
        /// Defaults to true and is stored on first read, so automatic sync stays off until it is
        /// set to false.
        /// </summary>
        public bool NotPerformAutomaticSync { get { var oo = get(NOT_PERFORM_AUTOMATIC_SYNC); if (oo == null) { oo = new DTOOption() { Key = NOT_PERFORM_AUTOMATIC_SYNC, ValueBool=true }; modify(oo); }; return oo.ValueBool; } set { var oo = get(NOT_PERFORM_AUTOMATIC_SYNC); if (oo == null) { oo = new DTOOption() { Key = NOT_PERFORM_AUTOMATIC_SYNC, ValueBool = true }; }; oo.ValueBool = value; modify(oo); } }

        /// <summary>
        /// Show workorder by default only Today
        /// </summary>
        private static readonly string SHOW_TODAY_WORKORDERS_BY_DEFAULT = "SHOW_TODAY_WORKORDERS_BY_DEFAULT";
        public bool ShowTodayWorkordersByDefault { get { return getOption(SHOW_TODAY_WORKORDERS_BY_DEFAULT, "").ValueBool; } set { var oo = get(SHOW_TODAY_WORKORDERS_BY_DEFAULT); if (oo == null) { oo = new DTOOption() { Key = SHOW_TODAY_WORKORDERS_BY_DEFAULT, ValueBool=false }; }; oo.ValueBool = value; modify(oo); } }

        /// <summary>
        /// Last time that an automatic sync was done Date in UTC
        /// </summary>
        private static readonly string LAST_AUTOMATIC_SYNC = "LAST_AUTOMATIC_SYNC";
        /// <summary>
        /// The DateTime.Now on a new row is replaced by value; a first read returns what
        /// ValueDateTime makes of an empty value.
        /// </summary>
        public DateTime LastAutomaticSync { get { return getOption(LAST_AUTOMATIC_SYNC, "").ValueDateTime; } set { var oo = get(LAST_AUTOMATIC_SYNC); if (oo == null) { oo = new DTOOption() { Key = LAST_AUTOMATIC_SYNC, ValueDateTime = DateTime.Now }; }; oo.ValueDateTime = value; modify(oo); } }


        /// <summary>
        /// To imform when workorder start lapsed
        /// </summary>
        private static readonly string LAST_SHOW_WARNING_WORKORDERS_LAPSED = "LAST_SHOW_WARNING_WORKORDERS_LAPSED";
        public DateTime LastShowWarningWorkorderLapsed { get { return getOption(LAST_SHOW_WARNING_WORKORDERS_LAPSED, "").ValueDateTime; } set { var oo = get(LAST_SHOW_WARNING_WORKORDERS_LAPSED); if (oo == null) { oo = new DTOOption() { Key = LAST_SHOW_WARNING_WORKORDERS_LAPSED, ValueDateTime = DateTime.Now }; }; oo.ValueDateTime = value; modify(oo); } }



        /// <summary>
        /// pair with workorders pending to done a fetch in background
        /// </summary>
        private static readonly string IF_DOFETCHBACKGROUND_PENDING = "IF_DOFETCHBACKGROUND_PENDING";
        /// <summary>
        /// Stored as JSON through setComplexValue; a first read parses the empty default with
        /// getComplexValue.
        /// </summary>
        internal List<int> AppointmentesIDPendingToDoFetch { get { return getOption(IF_DOFETCHBACKGROUND_PENDING,"").getComplexValue<List<int>>();} set { var oo = get(IF_DOFETCHBACKGROUND_PENDING); if (oo == null) { oo = new DTOOption() { Key = IF_DOFETCHBACKGROUND_PENDING, Value = "" }; } ; oo.setComplexValue(value); modify(oo); } }

        
        /// <summary>
        /// Disable signal quality check in background
        /// </summary>
        private static readonly string DISABLE_SIGNAL_QUALITY_CHECK = "DISABLE_SIGNAL_QUALITY_CHECK";
        public bool DisableSignalQualityCheck { get { return getOption(DISABLE_SIGNAL_QUALITY_CHECK, "").ValueBool; } set { var oo = get(DISABLE_SIGNAL_QUALITY_CHECK); if (oo == null) { oo = new DTOOption() { Key = DISABLE_SIGNAL_QUALITY_CHECK, ValueBool=false }; }; oo.ValueBool = value; modify(oo); } }

        /// <summary>
        /// Use Testing License
        /// </summary>
        private static readonly string USE_TESTING_API_LICENSE = "USE_TESTING_API_LICENSE";
        public bool UseTestingLicense { get { return getOption(USE_TESTING_API_LICENSE, "").ValueBool; } set { var oo = get(USE_TESTING_API_LICENSE); if (oo == null) { oo = new DTOOption() { Key = USE_TESTING_API_LICENSE, ValueBool=false }; }; oo.ValueBool = value; modify(oo); } }

        /// <summary>
        /// Last check before did fetch list when user needed to refresh och check for signal quality to get access to https
        /// </summary>
        private static readonly string LAST_SIGNAL_QUALITY_CHECK = "LAST_SIGNAL_QUALITY_CHECK";
        /// <summary>
        /// The setter's DateTime.Now on a new row is overwritten by value before saving.
        /// </summary>
        public DateTime LastSignalQualityCheck { get { return getOption(LAST_SIGNAL_QUALITY_CHECK, "").ValueDateTime; } set { var oo = get(LAST_SIGNAL_QUALITY_CHECK); if (oo == null) { oo = new DTOOption() { Key = LAST_SIGNAL_QUALITY_CHECK, ValueDateTime = DateTime.Now }; }; oo.ValueDateTime = value; modify(oo); } }

        /// <summary>
        /// Option to keep on smartphone screen
        /// </summary>
        private static readonly string KEEP_SCREEN_ON = "KEEP_SCREEN_ON";

        public bool KeepScreenOn { get { return getOption(KEEP_SCREEN_ON, "").ValueBool; } set { var oo = get(KEEP_SCREEN_ON); if (oo == null) { oo = new DTOOption() { Key = KEEP_SCREEN_ON }; }; oo.ValueBool = value; modify(oo); } }

        /// <summary>
        /// Option get the last accountant appintments finished
        /// </summary>
        public int LastAccountAppointmentsFinished { get { return getOption(OPTION_LAST_ACCOUNTANT_APPOINTMENTS_FINISHED, "").ValueInt; } set { var oo = get(OPTION_LAST_ACCOUNTANT_APPOINTMENTS_FINISHED); if (oo == null) { oo = new DTOOption() { Key = OPTION_LAST_ACCOUNTANT_APPOINTMENTS_FINISHED }; }; oo.ValueInt = value; modify(oo); } }

        #region Constructor

        /// <summary>
        /// Constructor, will build Parameter table if needed
        /// </summary>
        public Options() {
            
            // The parameterless constructor opens its own DataBase and owns it, so Dispose accepts
            // the pending transaction and disposes that connection; callers passing a DataBase
            // keep ownership.
            initializate(new DataBase(true), true);

           
            
        }
        internal Options(DataBase db ) {
            initializate(db, false);
        }

        private void initializate(DataBase db, bool dispose_db) {
            _db = db; _dispose_db = dispose_db;
            setStatement(_db.Statement);
            // Blocks until the schema exists so the first property read finds the table; on a UI
            // thread this waits synchronously on the async call.
            createDBSchema().Wait();
        }
        #endregion

        /// <summary>
        /// Reading a missing key inserts it with default_value, so every getter that goes through
        /// here writes a row on first read. The default is stored only once: later calls with a
        /// different default return the stored row unchanged.
        /// </summary>
        internal DTOOption getOption(string key, string default_value = "") {
            DTOOption o = base.get(key);
            if (o == null) { o = new DTOOption() { Key = key, Value = default_value }; modify(o); }
            return o;
        }

        /// <summary>
        /// Async twin of getOption with the same insert-on-first-read rule, used for the
        /// per-provider parameters.
        /// </summary>
        internal async Task<DTOOption> getOptionAsync(string key, string default_value = "") {
            DTOOption o = await getAsync(key);
            if (o == null) { o = new DTOOption() { Key = key, Value = default_value }; await modifyAsync(o); }
            return o;
        }


        /// <summary>
        /// Provider parameters are stored under the key parameter + "_" + uidprovider, e.g.
        /// FILTER_SCALE_BY_GUILD with provider "A1" becomes "FILTER_SCALE_BY_GUILD_A1". A blank uid
        /// or parameter throws before any row is created.
        /// </summary>
        private async Task<DTOOption> GetParameterProviderAsync(string uidprovider,string parameter) {
            if (string.IsNullOrWhiteSpace(uidprovider)) { throw new Exception("To get parameters from providers is needed a correct uid"); }
            if (string.IsNullOrWhiteSpace(parameter)) { throw new Exception("To get parameters from providers is needed a correct parameter"); }
            // No default is passed, so a provider parameter read before it was set is stored with
            // the empty default and reads as false, 0 or an empty value.
            return await getOptionAsync(parameter + "_" + uidprovider);
        }

        /// <summary>
        /// Goes through getOptionAsync first so an existing row is updated in place rather than a
        /// second row being added for the same key.
        /// </summary>
        private async Task SetParameterProviderAsync(string uidprovider, string parameter, string value) {
            if (string.IsNullOrWhiteSpace(uidprovider)) { throw new Exception("To get parameters from providers is needed a correct uid"); }
            if (string.IsNullOrWhiteSpace(parameter)) { throw new Exception("To get parameters from providers is needed a correct parameter"); }
            var db_parameter = await getOptionAsync(parameter + "_" + uidprovider);
            db_parameter.Value = value;
            await modifyAsync(db_parameter);
        }

        /// <summary>
        /// Class values such as List&lt;int&gt; are stored as JSON in Value; the matching getter
        /// reads them back with getComplexValue, so both sides must use the same type.
        /// </summary>
        private async Task SetParameterProviderAsync<T>(string uidprovider, string parameter, T value) where T : class {
            if (string.IsNullOrWhiteSpace(uidprovider)) { throw new Exception("To get parameters from providers is needed a correct uid"); }
            if (string.IsNullOrWhiteSpace(parameter)) { throw new Exception("To get parameters from providers is needed a correct parameter"); }
            var db_parameter = await getOptionAsync(parameter + "_" + uidprovider);
            db_parameter.Value = JSon.serializeJSON<T>(value);
            await modifyAsync(db_parameter);
        }
           


            #region IDisposable Support

            private DataBase _db;
            private bool _dispose_db;
            private bool disposedValue = false; // To detect redundant calls

            /// <summary>
            /// Only the owned DataBase is committed and disposed; a shared one is left open and
            /// just dereferenced. disposedValue makes repeated Dispose calls do nothing.
            /// </summary>
            protected virtual void Dispose(bool disposing) {
                if (!disposedValue) {
                    if (disposing) {
                        if (_dispose_db) {
                            // The transaction is accepted before disposing so the option writes
                            // made through this instance are kept.
                            _db.acceptTransaction();
                            _db.Dispose();
                        }
                        _db = null;

                    }

                    disposedValue = true;
                }
            }

            public void Dispose() {
                Dispose(true);
            }
            #endregion
        }
}
