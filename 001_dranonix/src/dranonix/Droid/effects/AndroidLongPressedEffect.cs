/*
 * A Xamarin.Forms platform effect, exported as Talsaro.LongPressedEffect, that makes the native
 * view long-clickable and passes each long click to the async OnLongPressedClick callback. It
 * hooks the control when there is one and otherwise the container. _attached keeps the handler
 * from being added or removed twice.
 */
using Android.Views;
using es.talsaro.pgamobile.v2.interfaces;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ResolutionGroupName("Talsaro")]
[assembly: ExportEffect(typeof(dranonix.Droid.effects.AndroidLongPressedEffect), "LongPressedEffect")]
namespace dranonix.Droid.effects
{
    public class AndroidLongPressedEffect : PlatformEffect, IEffectLongPressed
    {
        private bool _attached;

        public EventTask OnLongPressedClick
        {
            get;
            set;
        }

        public static void Initialize() { }

        public AndroidLongPressedEffect()
        {
        }

        protected override void OnAttached()
        {
            if (!_attached)
            {
                if (Control != null)
                {
                    Control.LongClickable = true;
                    Control.LongClick += Control_LongClick;
                }
                else
                {
                    Container.LongClickable = true;
                    Container.LongClick += Control_LongClick;
                }
                _attached = true;
            }
        }

        /// <summary>
        /// When no callback is set, this only logs.
        /// </summary>
        async void Control_LongClick(object sender, Android.Views.View.LongClickEventArgs e)
        {
            Console.WriteLine("Invoking long click command");
            if (OnLongPressedClick != null)
                await OnLongPressedClick();
        }

        /// <summary>
        /// The handler is removed from the same view it was added to, chosen again by whether
        /// Control is null.
        /// </summary>
        protected override void OnDetached()
        {
            if (_attached)
            {
                if (Control != null)
                {
                    Control.LongClickable = true;
                    Control.LongClick -= Control_LongClick;
                }
                else
                {
                    Container.LongClickable = true;
                    Container.LongClick -= Control_LongClick;
                }
                _attached = false;
            }
        }
    }
}
