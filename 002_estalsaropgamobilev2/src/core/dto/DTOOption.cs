/*
 * Persists KeyValue entries in the options table without adding any members.
 */
using es.talsaro.utils.app;
using es.talsaro.utils.dataaccess;

namespace es.talsaro.pgamobile.v2.core.dto
{
    [DBTable(Name = "options")]
    public class DTOOption : KeyValue
    {

    }
}
