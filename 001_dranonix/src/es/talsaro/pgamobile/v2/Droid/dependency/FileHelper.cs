using System;
using es.talsaro.pgamobile.v2.interfaces;
using Java.IO;
using AndroidOS = Android.OS;

[assembly: Xamarin.Forms.Dependency(typeof(es.talsaro.pgamobile.v2.Droid.dependency.FileHelper))]
namespace es.talsaro.pgamobile.v2.Droid.dependency
{
    /// <summary>
    /// Android implementation of IFileHelper. It resolves the internal personal folder and the
    /// app's folder on external storage.
    /// </summary>
    class FileHelper : IFileHelper
    {
        public String getDataLocalPath()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        }

        /// <summary>
        /// Returns null when external storage is not mounted, so callers must check the result
        /// before using it as a folder.
        /// </summary>
        public String getDataStoragePath()
        {
            if ( AndroidOS.Environment.ExternalStorageState.Equals(AndroidOS.Environment.MediaMounted) ) 
            {
                // We can read and write the media
                return AndroidOS.Environment.ExternalStorageDirectory.AbsolutePath + "/Android/data/es.talsaro.pgamobile.x2.Android/files";
            }
            return null;
        }

        /// <summary>
        /// Devuelve el PATH a la ruta en la que el usuario debe guardar sus presupuestos.
        /// </summary>
        public String getDataBudgetStoragePath()
        {
            return getDataStoragePath() + "/budgets/";
        }

        /// <summary>
        /// Devuelve el PATH a la ruta antigua en la que se guardaban los datos de la aplicación.
        /// </summary>
        public String getOldDataStoragePath() {
            return AndroidOS.Environment.ExternalStorageDirectory.AbsolutePath + "/Android/data/es.talsaro.pgamobile.x2.Android/files";
        }
        

        /// <summary>
        /// Creates an empty file under a "tmp" subfolder of external or internal storage. If the
        /// file already exists, CreateNewFile leaves it untouched and that existing file is
        /// returned.
        /// </summary>
        public Java.IO.File getTemporalFile(string filename, bool externalstorage)
        {
            string Path = null;
            if (externalstorage)
            {
                Path = getDataStoragePath();
                if (Path == null)
                {
                    // Only external storage can be unavailable; the internal folder path is always
                    // returned.
                    throw new Exception("Storage device is not mounted");
                }
            }
            else
            {
                Path = getDataLocalPath();
            }

            Path += "/tmp/";

            // Mkdirs also creates missing parent folders, so the tmp folder exists before the file
            // is created.
            using (File directory = new File(Path))
            {
                if (!directory.Exists())
                {
                    directory.Mkdirs();
                }
            }
            File file = new File(Path, filename);
            file.CreateNewFile();
            return file;
        }
    }
}
