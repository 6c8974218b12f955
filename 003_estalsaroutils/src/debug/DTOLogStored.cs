/*
 * Log entry mapped to the logs_stored table, with every column inherited from DTOLog.
 */
using es.talsaro.utils.dataaccess;

namespace es.talsaro.utils.debug {
    [DBTable(Name="logs_stored")]
    public class DTOLogStored : DTOLog {
    }
}
