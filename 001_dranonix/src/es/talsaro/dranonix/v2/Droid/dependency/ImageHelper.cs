using System;
using es.talsaro.pgamobile.v2.interfaces;
using Android.Graphics;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics.Drawables;
using Xamarin.Forms;
using System.IO;
using AndroidOS = Android.OS;
using dranonix.Droid;
using es.talsaro.utils.images;
using static Android.Provider.MediaStore.Audio;
using Java.IO;
using Android.App;
using es.talsaro.pgamobile.v2.dataaccess;
using System.Collections.Generic;

[assembly: Xamarin.Forms.Dependency(typeof(es.talsaro.dranonix.v2.Droid.dependency.ImageHelper))]
namespace es.talsaro.dranonix.v2.Droid.dependency
{
    /// <summary>
    /// Android implementation of IImageHelper, registered with the Xamarin.Forms DependencyService
    /// by the assembly attribute above.
    /// </summary>
    class ImageHelper : IImageHelper
    {
        public Task OpenGallery(bool MultiplesImages)
        {
            return null;
        }

        /// <summary>
        /// Returns a task that completes with the picked paths. Clearing isOnePhoto marks this as a
        /// list pick, in contrast to GetImageStreamAsync, which sets it.
        /// </summary>
        public Task<List<string>> GetListPathImage(bool MultiplesImages)
        {
            try
            {
                MainActivity.isOnePhoto = false;
                Intent intent;
                if (MultiplesImages)
                {
                    Android.Widget.Toast.MakeText(Forms.Context, "Seleccione como máximo 10 fotos", Android.Widget.ToastLength.Long).Show();
                    intent = new Intent(Intent.ActionPick, Android.Provider.MediaStore.Images.Media.ExternalContentUri);
                    intent.PutExtra(Intent.ExtraAllowMultiple, true);

                    // SetAction replaces ActionPick with ActionGetContent; the MediaStore URI is
                    // kept as the intent data.
                    intent.SetAction(Intent.ActionGetContent);
                }
                else
                {
                    intent = new Intent(Intent.ActionPick, Android.Provider.MediaStore.Images.Media.ExternalContentUri);
                    intent.SetAction(Intent.ActionGetContent);
                }


                var activity = Forms.Context as MainActivity;
                activity.StartActivityForResult(Intent.CreateChooser(intent, "Seleccione una imagen"), MainActivity.PickImageId);

                // A new completion source replaces the old one on every call, so only the latest
                // pick's task can be completed.
                activity.PickListImageTaskCompletionSource = new TaskCompletionSource<List<string>>();
                return activity.PickListImageTaskCompletionSource.Task;

            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Both sides are scaled by the same ratio, so the aspect ratio is kept. For example,
        /// 4000x3000 with a ratio of 0.25 gives 1000x750, re-encoded as JPEG at quality 75. Any
        /// failure is rethrown as a plain Exception with the original message.
        /// </summary>
        public async Task<byte[]> ResizeImage(byte[] imageData, float width, float height, IDTOAppointment idto = null)
        {
            try
            {
                // Load the bitmap
                Bitmap bitmap = BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length);

                double ratio = ImageUtils.getRatio(bitmap.Width, bitmap.Height, (int)width, (int)height);

                // Passing false turns off filtering, giving nearest-neighbour scaling.
                bitmap = Bitmap.CreateScaledBitmap(bitmap, (int)(bitmap.Width * ratio), (int)(bitmap.Height * ratio), false);

                using (var stream = new MemoryStream())
                {
                    bitmap.Compress(Bitmap.CompressFormat.Jpeg, 75, stream);

                    return stream.ToArray();
                }

            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }    
        

        /// <summary>
        /// Writes a PNG copy under dranonix/fotos on the external storage root. With an
        /// appointment, the copy goes into a day folder and then into a folder named from the
        /// address, with spaces turned into underscores and commas removed. All errors are
        /// swallowed.
        /// </summary>
        public void DuplicatePhotoInRootDirectory(Bitmap bitmap, IDTOAppointment idto)
        {
            try
            {
                // Obtenemos el directorio
                Java.IO.File Directory = new Java.IO.File(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath);
                Java.IO.File Directory2 = new Java.IO.File(Directory + "/dranonix");
                Java.IO.File Directory3 = new Java.IO.File(Directory2 + "/fotos");

                if (!Directory2.Exists())
                {
                    Directory2.Mkdirs();
                }

                if (!Directory3.Exists())
                {
                    Directory3.Mkdirs();
                }

                DateTime now = DateTime.Now;

                // The parts are zero-padded, and names have millisecond resolution.
                string filename = now.ToString("yyyyMMdd_HHmmssfff", System.Globalization.CultureInfo.InvariantCulture)
                + ".png";


                Java.IO.File file = null;
                if (idto != null)
                {
                    Java.IO.File DirectoryFotos = new Java.IO.File(Directory3 + "/" + now.Day.ToString() + now.Month.ToString() + now.Year.ToString());
                    Java.IO.File DirectoryTrabajo = new Java.IO.File(DirectoryFotos + "/" + idto.AddressComplete.Replace(" ", "_").Replace(",", "").Trim() );
                    if (!DirectoryFotos.Exists())
                    {
                        DirectoryFotos.Mkdirs();
                    }

                    if (!DirectoryTrabajo.Exists())
                    {
                        DirectoryTrabajo.Mkdirs();
                    }

                    file = new Java.IO.File(DirectoryTrabajo, filename);
                }
                else
                {
                    file = new Java.IO.File(Directory3, filename);
                }

                // CreateNew throws if the file exists, so a second copy in the same folder within
                // the same millisecond fails silently.
                using (var os = new FileStream(file.AbsolutePath, FileMode.CreateNew))
                {
                    bitmap.Compress(Bitmap.CompressFormat.Png, 100, os);
                }
            }
            catch (Exception)
            {

            }

        }

        /// <summary>
        /// Single-image pick of any image MIME type. The result comes back as a Stream through
        /// MainActivity.Instance.PickImageTaskCompletionSource.
        /// </summary>
        public Task<Stream> GetImageStreamAsync()
        {
            MainActivity.isOnePhoto = true;
            var intent = new Intent();
            intent.SetType("image/*");
            intent.SetAction(Intent.ActionGetContent);
            MainActivity.Instance.StartActivityForResult(Intent.CreateChooser(intent, "Seleccione una imagen"), MainActivity.PickImageId);

            MainActivity.Instance.PickImageTaskCompletionSource = new TaskCompletionSource<Stream>();
            return MainActivity.Instance.PickImageTaskCompletionSource.Task;
        }

        /// <summary>
        /// Decodes the whole bitmap only to read its size. Returns null, not a faulted task, when
        /// decoding fails.
        /// </summary>
        public Task<Size> GetDimensions(byte[] bytes)
        {
            try
            {
                TaskCompletionSource<Size> returnSize = new TaskCompletionSource<Size>();
                Bitmap bmp = BitmapFactory.DecodeByteArray(bytes, 0, bytes.Length);
                Size size = new Size(bmp.Width, bmp.Height);
                returnSize.SetResult(size);
                return returnSize.Task;
            }
            catch
            {
                return null;
            }
        }
    }
}
