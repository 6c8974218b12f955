/*
 * Lets XAML or code turn a platform shadow effect on and off through the attached DisableShadow
 * property. Changing the property to true adds a routing effect resolved as
 * "Talsaro.ButtonShadowEffect". Changing it back to false removes the first such effect from the
 * view. Bindables that are not Views are ignored.
 */
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace es.talsaro.pgamobile.v2.ui.effects
{
    public static class ShadowEffect
    {
        /// <summary>
        /// The change callback runs only when the value actually changes. Repeating true therefore
        /// adds no duplicate effect, and setting false on a fresh view does nothing, since false is
        /// the default.
        /// </summary>
        public static readonly BindableProperty DisableShadowProperty =
            BindableProperty.CreateAttached(
                "DisableShadow",
                typeof(bool),
                typeof(ShadowEffect),
                false,
                propertyChanged: OnDisableShadowsChanged);

        class ButtonShadowEffect : RoutingEffect
        {
            public ButtonShadowEffect() : base("Talsaro.ButtonShadowEffect")
            {
            }
        }

        public static bool GetDisableShadow(BindableObject view)
        {
            return (bool)view.GetValue(DisableShadowProperty);
        }

        public static void SetDisableShadow(BindableObject view, bool value)
        {
            view.SetValue(DisableShadowProperty, value);
        }

        private static void OnDisableShadowsChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var view = bindable as View;
            if (view != null)
            {
                if ((bool)newValue)
                {
                    view.Effects.Add(new ButtonShadowEffect());
                }
                else
                {
                    // Removes only the first match, which is enough because the property callback
                    // adds at most one per false-to-true change.
                    var toRemove = view.Effects.FirstOrDefault(e => e is ButtonShadowEffect);
                    if (toRemove != null)
                        view.Effects.Remove(toRemove);
                }
            }
        }
    }
}
