/*
 * Collects the counters and the download summary text of a fetch-and-fill run.
 */
namespace es.talsaro.pgamobile.v2.core.dto
{
    public class DTOFetchAndFillStats
    {
        public int NewAppointments { get; set; }
        public int MessagesSent { get; set; }
        public int UnassignedAppointments { get; set; }
        public string DownloadSummary { get; set; } = "";
        public bool Cancelled { get; set; }

        /// <summary>
        /// Resets the counters and the summary but leaves Cancelled unchanged.
        /// </summary>
        public void Restart()
        {
            NewAppointments = 0;
            MessagesSent = 0;
            UnassignedAppointments = 0;
            DownloadSummary = "";
        }
    }
}
