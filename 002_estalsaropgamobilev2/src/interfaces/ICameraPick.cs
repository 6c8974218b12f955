/*
 * Contract to take a photo with given camera options and list available resolutions.
 */
using Xamarin.Forms;

namespace es.talsaro.pgamobile.v2.interfaces
{
    public interface ICameraPick
    {
        void takePhoto(CameraOptions o);
        System.Collections.Generic.List<Resolutions> getListResolutions();
    }
}
