/*
 * Log entry mapped to the logs_daily table, with every column inherited from DTOLog.
 */
using es.talsaro.utils.dataaccess;

namespace es.talsaro.utils.debug {
    [DBTable(Name="logs_daily")]
    public class DTOLogDaily : DTOLog {
    }
}
