/*
 * Shows a popup whose two labels get the text from the DTO, and takes its animation and
 * background-click closing from the same DTO. The constructor starts a one-shot timer that lasts
 * the DTO's Duration. When the timer fires, the page removes itself from the popup navigation
 * stack. The timer is held in a static field, so every instance shares it.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using es.talsaro.pgamobile.v2.core.dto;
using Rg.Plugins.Popup.Services;

namespace es.talsaro.pgamobile.v2.ui
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PopupAnimationPage
	{
        private DTOPopUp dtoPopUp;
        /// <summary>
        /// Static, so each new popup replaces the reference held by the previous one.
        /// </summary>
        private static System.Timers.Timer aTimer;

		public PopupAnimationPage (DTOPopUp dtoPopUp)
		{
			InitializeComponent ();
            this.dtoPopUp = dtoPopUp;
            lbTextPopUp.Text = this.dtoPopUp.Text;
            lbTextPopUpWPF.Text = this.dtoPopUp.Text;
            Animation = this.dtoPopUp.Animation;
            CloseWhenBackgroundIsClicked = this.dtoPopUp.CloseWhenBackgroundIsClicked;
            // The countdown starts at construction, not when the page appears, so time spent
            // before pushing counts against Duration.
            ExecuteTimer();
		}
        protected override void OnAppearing()
        {
            base.OnAppearing();
        }


        #region Métodos 
        private void ExecuteTimer()
        {
            try
            {
                aTimer = new System.Timers.Timer();
                // Interval is in milliseconds; a zero or negative Duration makes the setter throw,
                // the catch swallows it, and the popup never closes on its own.
                aTimer.Interval = dtoPopUp.Duration;
                // With AutoReset false, Elapsed fires once.
                aTimer.AutoReset = false;
                aTimer.Enabled = true;
                aTimer.Elapsed += ATimer_Elapsed;
            }
            catch (Exception ex)
            {
            }
        }

        private void ATimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                // Removal is started with animation but not awaited, so this try only covers the
                // call itself.
                PopupNavigation.RemovePageAsync(this, true);
            }
            catch (Exception ex)
            {
            }
        }

        #endregion
    }
}
