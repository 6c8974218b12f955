/*
 * Converts a sequence of log type names into an array of ETypeLog values.
 */
namespace es.talsaro.utils.debug {
    public static class TypeLog {

        /// <summary>
        /// Matching is exact and case-sensitive, unknown names are skipped and duplicates are kept,
        /// so {"Error","error","Error"} yields [Error, Error]; a null sequence throws when
        /// enumerated.
        /// </summary>
        public static ETypeLog[] getArray(System.Collections.Generic.IEnumerable<string> array) {
            System.Collections.Generic.List<ETypeLog> list = new System.Collections.Generic.List<ETypeLog>();
            foreach(string s in array) {
                if(s == "Error") {
                    list.Add(ETypeLog.Error);
                } else if(s == "Verbose") {
                    list.Add(ETypeLog.Verbose);
                } else if(s == "Warning") {
                    list.Add(ETypeLog.Warning);
                } else if(s == "Debug") {
                    list.Add(ETypeLog.Debug);
                } else if(s == "Telemetry") {
                    list.Add(ETypeLog.Telemetry);
                }
            }

            return list.ToArray();
        }

    }
}
