using Android.Animation;
using Android.Widget;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportEffect(typeof(es.talsaro.pgamobile.v2.Droid.effects.ShadowButtonEffect), "ButtonShadowEffect")]
namespace es.talsaro.pgamobile.v2.Droid.effects
{
    class ShadowButtonEffect : PlatformEffect {

        /// <summary>
        /// Clearing StateListAnimator removes the elevation and shadow animation Android applies to
        /// pressed buttons. Only native Buttons are touched.
        /// </summary>
        protected override void OnAttached() {
            try
            {
                var view = Control as Button;
                if (view != null)
                {
                    view.StateListAnimator = null;
                }
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine("Cannot set property on attached control. Error: {0}", ex.Message);
            }
        }

        protected override void OnDetached()
        {
        }
    }
}
