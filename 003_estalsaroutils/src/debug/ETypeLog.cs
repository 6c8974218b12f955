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
        Telemetry = 6
    }
}
