/*
 * Contract for a named process run on an interval of minutes, hours and days, with flags for
 * running, enabled and forced. start takes normal and forced parameter arrays and returns an int
 * result.
 */
using System.Threading.Tasks;

namespace es.talsaro.utils.scheduledprocesses
{
    public interface IScheduledProcess
    {
        string Name { get; set; }
        int Minutes { get; set; }
        int Hours { get; set; }
        int Days { get; set; }
        bool Running { get; set; }
        bool Enable { get; set; }
        bool Force { get; set; }
        object[] ParamsAtForce { get; set; }

        Task<int> start(object[] param, object[] paramAtForce);
    }
}
