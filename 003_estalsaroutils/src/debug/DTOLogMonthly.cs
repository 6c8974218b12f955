/*
 * Log entry mapped to the logs_monthly table, with every column inherited from DTOLog.
 */
using es.talsaro.utils.dataaccess;

namespace es.talsaro.utils.debug {
    [DBTable(Name="logs_monthly")]
    public class DTOLogMonthly : DTOLog {
    }
}
