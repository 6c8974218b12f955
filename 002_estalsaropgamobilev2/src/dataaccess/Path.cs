/*
 * Builds the absolute locations of the main and log database files and of the images, profile,
 * budgets and temporary folders, all under the data storage folder returned through the
 * Xamarin.Forms DependencyService. These locations are cached once per process. Every Path
 * instance reads the same static fields, so constructing a Path after the first one does almost no
 * work. The first construction also creates any missing folder, and clearTemporalFiles empties the
 * temporary folder.
 */
using es.talsaro.pgamobile.v2.interfaces;
using System.IO;
using Xamarin.Forms;

namespace es.talsaro.pgamobile.v2.dataaccess
{
    internal class Path
    {
        /// <summary>
        /// Names combined with the data folder in initialize; changing one points the app at a new
        /// file or folder, and nothing here moves existing data.
        /// </summary>
        private static readonly string DB_FILENAME = "es.talsaro.pgamobile.x2.db";
        private static readonly string DB_LOGS_FILENAME = "es.talsaro.pgamobile.logs.x2.db";
        private static readonly string IMAGES_DIRECTORY = "images";
        private static readonly string BUDGETS_DIRECTORY = "budgets";
        private static readonly string PROFILE_DIRECTORY = "profile";
        private static readonly string TMP_DIRECTORY = "tmp";
        /// <summary>
        /// Static caches shared by all instances, each filled on first construction and kept for
        /// the life of the process.
        /// </summary>
        private static string _data_path = null;
        private static string _database_path = null;
        private static string _database_logs_path = null;
        private static string _images_path = null;
        private static string _imageProfile_path = null;
        private static string _budgets_path = null;
        private static string _tmp_path = null;
        /// <summary>
        /// Set after the first directory pass, so later instances skip the existence checks; a
        /// folder removed after that is not recreated by constructing another Path.
        /// </summary>
        private static bool _directory_created = false;



        public string DataPath
        {
            get
            {
                return _data_path;
            }
        }

        public string ImagePath
        {
            get
            {
                return _images_path;
            }
        }
        public string BudgetPath
        {
            get
            {
                return _budgets_path;
            }
        }
        public string DataBasePath
        {
            get
            {
                return _database_path;
            }
        }

        public string DataBaseLogsPath
        {
            get
            {
                return _database_logs_path;
            }
        }

        public string ProfilePath
        {
            get
            {
                return _imageProfile_path;
            }
        }

        public string TMPPath
        {
            get
            {
                return _tmp_path;
            }
        }

        /// <summary>
        /// Constructor. Initializate the path of db and images
        /// </summary>
        public Path()
        {
            initialize();
        }

        /// <summary>
        /// Initializate the path of db, images and search/create necessary folders
        /// </summary>
        private void initialize()
        {
            if (_data_path == null)
            {
                string data_path = DependencyService.Get<IFileHelper>().getDataStoragePath();
                // A separator is appended so the stored folder ends with one; with a storage path
                // of /data/app and '/' as separator this gives /data/app/.
                _data_path = data_path + System.IO.Path.DirectorySeparatorChar;
            }

            if (_database_path == null)
            {
                _database_path = System.IO.Path.Combine(_data_path, DB_FILENAME);
            }

            if (_database_logs_path == null)
            {
                _database_logs_path = System.IO.Path.Combine(_data_path, DB_LOGS_FILENAME);
            }
            if (_budgets_path == null)
            {
                _budgets_path = System.IO.Path.Combine(_data_path, BUDGETS_DIRECTORY) + System.IO.Path.DirectorySeparatorChar;
            }
            if (_images_path == null)
            {
                _images_path = System.IO.Path.Combine(_data_path, IMAGES_DIRECTORY) + System.IO.Path.DirectorySeparatorChar;
            }
            if (_imageProfile_path == null)
            {
                // The profile folder sits inside the images folder: continuing the example,
                // /data/app/images/profile/.
                _imageProfile_path = System.IO.Path.Combine(_images_path, PROFILE_DIRECTORY) + System.IO.Path.DirectorySeparatorChar;
            }
            if (_tmp_path == null)
            {
                _tmp_path = System.IO.Path.Combine(_data_path, TMP_DIRECTORY) + System.IO.Path.DirectorySeparatorChar;
            }

            if (!_directory_created)
            {
                if (!Directory.Exists(_data_path))
                {
                    Directory.CreateDirectory(_data_path);
                }
                if (!Directory.Exists(_images_path))
                {
                    Directory.CreateDirectory(_images_path);
                }
                if (!Directory.Exists(_imageProfile_path))
                {
                    Directory.CreateDirectory(_imageProfile_path);
                }
                if (!Directory.Exists(_tmp_path))
                {
                    Directory.CreateDirectory(_tmp_path);
                }
                if (!Directory.Exists(_budgets_path))
                {
                    Directory.CreateDirectory(_budgets_path);
                }
                _directory_created = true;
            }
        }
        /// <summary>
        /// Clear cache
        /// </summary>
        public void clearTemporalFiles()
        {

            // Only files directly in the temporary folder are enumerated; subfolders and their
            // contents are left alone.
            foreach (string f in Directory.EnumerateFiles(TMPPath))
            {
                // A file that cannot be deleted is skipped silently, so the remaining files are
                // still removed.
                try
                {
                    File.Delete(f);
                }
                catch
                {

                }

            }
        }
    }
}
