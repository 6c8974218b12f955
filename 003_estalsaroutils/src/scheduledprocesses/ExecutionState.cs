/*
 * Shared pause flag: waitForPause returns at once when unpaused, otherwise polls every 500 ms
 * until ForcePause is cleared, which only this assembly can set.
 */
using System.Threading.Tasks;

namespace es.talsaro.utils.scheduledprocesses
{
    public class ExecutionState
    {
        public bool ForcePause { get; internal set; }

        public async Task waitForPause()
        {
            if (ForcePause)
            {
                do
                {
                    await Task.Delay(500);
                }
                while (ForcePause);
            }
        }
    }
}
