/*
 * Declares a parameterless async callback type and an interface through which a long-press effect
 * exposes that callback as a settable property.
 */
using Xamarin.Forms;

namespace dranonix
{
    public delegate System.Threading.Tasks.Task EventTask();
}

namespace es.talsaro.pgamobile.v2.interfaces
{
    public interface IEffectLongPressed
    {
        dranonix.EventTask OnLongPressedClick { get; set; }
   }

}
