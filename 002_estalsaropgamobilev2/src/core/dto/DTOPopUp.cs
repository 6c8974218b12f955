/*
 * Bundles the settings for showing a popup: its text, a duration, a Rg.Plugins.Popup scale
 * animation, and whether tapping the background closes it.
 */
using Rg.Plugins.Popup.Animations;
using Xamarin.Forms;

namespace es.talsaro.pgamobile.v2.core.dto
{
    public class DTOPopUp
    {
        public string Text 
        { 
            get; 
            set; 
        }
        public int Duration 
        { 
            get; 
            set; 
        }
        public ScaleAnimation Animation 
        { 
            get; 
            set; 
        }
        public bool CloseWhenBackgroundIsClicked
        {
            get;
            set;
        }
    }
}
