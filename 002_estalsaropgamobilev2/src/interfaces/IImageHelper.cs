/*
 * Image operations: resize raw bytes to a width and height, pick image file paths, open an image
 * stream, and read the dimensions of image bytes.
 */
namespace es.talsaro.pgamobile.v2.interfaces
{
    using System.Collections.Generic;
    using System.IO;
    using System.Threading.Tasks;
    using media = Plugin.Media;
    using Xamarin.Forms;

    public interface IImageHelper
    {
        /// <summary>
        /// The appointment argument is optional and defaults to null, so callers may resize without
        /// any appointment.
        /// </summary>
        Task<byte[]> ResizeImage(byte[] imageData, float width, float height, IDTOAppointment idto = null);

        /// <summary>
        /// MultiplesImages defaults to false; a list of paths is returned either way.
        /// </summary>
        Task<List<string>> GetListPathImage(bool MultiplesImages = false);

        Task<Stream> GetImageStreamAsync();

        Task<Size> GetDimensions(byte[] bytes);
    }
}
