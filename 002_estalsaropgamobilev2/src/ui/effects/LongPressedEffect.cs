/*
 * Declares the attached Command and CommandParameter properties that a long-press platform effect
 * reads from a view. The routing effect class itself is protected-constructed, so it is only
 * created through subclasses. Values are stored on the view through
 * BindableObject.SetValue/GetValue, and both properties default to null.
 */
using System;
using Xamarin.Forms;

namespace es.talsaro.pgamobile.v2.ui.effects
{
    /// <summary>
    /// Routes to the platform effect registered as "Talsaro.LongPressedEffect", which reads the
    /// attached command and parameter.
    /// </summary>
    public class LongPressedEffect : RoutingEffect
    {
        protected LongPressedEffect() : base("Talsaro.LongPressedEffect")
        {
        }

        /// <summary>
        /// The attached property is named "Command" and typed ICommand; with the default null, a
        /// view has no command until SetCommand is called.
        /// </summary>
        public static readonly BindableProperty CommandProperty = BindableProperty.CreateAttached("Command",
            typeof(System.Windows.Input.ICommand),
            typeof(LongPressedEffect),
            default(System.Windows.Input.ICommand));

        public static readonly BindableProperty CommandParameterProperty = BindableProperty.CreateAttached("CommandParameter",
            typeof(object),
            typeof(LongPressedEffect),
            default(object));

        public static System.Windows.Input.ICommand GetCommand(BindableObject view)
        {
            // Writes a console line on every read of the command, whether or not a press happened.
            System.Console.WriteLine($"Long press gesture recognizer has been striked");
            return (System.Windows.Input.ICommand)view.GetValue(CommandProperty);
        }

        public static void SetCommand(BindableObject view, System.Windows.Input.ICommand value)
        {
            view.SetValue(CommandProperty, value);
        }

        /// <summary>
        /// Returns whatever object was attached, or null when none was set.
        /// </summary>
        public static object GetCommandParameter(BindableObject view)
        {
            return view.GetValue(CommandParameterProperty);
        }

        public static void SetCommandParameter(BindableObject view, object value)
        {
            view.SetValue(CommandParameterProperty, value);
        }
    }
}
