/*
 * Holds the settings for a fetch-and-fill run: two flags, a list of Xamarin.Forms labels and a
 * CancelToken.
 */
using es.talsaro.pgamobile.v2.core;
using es.talsaro.utils.app;
using Xamarin.Forms;

namespace es.talsaro.pgamobile.v2.core.dto
{
    public class DTOFetchAndFillOptions
    {
        public bool NotFetchCompleteSync { get; set; }
        public bool SendPendingMessages { get; set; }
        public System.Collections.Generic.List<Label> StatusLabels { get; set; }
        public CancelToken Cancellation { get; set; }
    }
}
