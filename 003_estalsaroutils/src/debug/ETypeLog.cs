namespace es.talsaro.utils.debug
{
    public enum ETypeLog
    {
        /// <summary>
        /// The numbers do not follow declaration order; compare by value, not by position.
        /// </summary>
        Verbose = 2,
        Debug = 1,
        Warning = 5,
        Error = 10,
        Telemetry = 6,
        /// <summary>
        /// Names used by callers: each is an alias of one of the levels above, except Information
        /// and the ALL sentinel ("every level"), used only in level lists.
        /// </summary>
        Information = 3,
        ALL = -1,
        VERBOSE = Verbose,
        DEBUG = Debug, DEBUG_VERBOSE = Debug,
        Alert = Warning,
        ERROR = Error, A_ERROR = Error, EXCEPTION = Error, Exception = Error, CRITICAL = Error, SERVER_ERROR = Error,
        INFO = Information, Info = Information, INFORMATION = Information, Normal = Information,
        OK = Information, Event = Information, SESSION = Information, EQD = Information
    }
}
