/*
 * Log entry mapped to the logs_yearly table, with every column inherited from DTOLog.
 */
using es.talsaro.utils.dataaccess;

namespace es.talsaro.utils.debug {
    [DBTable(Name="logs_yearly")]
    public class DTOLogYearly : DTOLog {
    }
}
