/*
 * Static helpers that read and write whole text files, each in an async and a blocking form.
 * Reading joins the lines with no separator, so line breaks are dropped. A missing file yields an
 * empty string instead of an exception.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace es.talsaro.utils.dataaccess.file
{
    public class TextFile
    {
        public static async Task<string> get(string filepath)
        {
            string line;
            string txt = "";
            if (File.Exists(filepath))
            {
                using (var sr = new StreamReader(filepath))
                {
                    while ((line = await sr.ReadLineAsync()) != null)
                    {
                        // Lines are concatenated directly; for lines "a" and "b" the result is
                        // "ab".
                        txt += line;
                    }
                }
            }
            return txt;
        }

        public static string getNoAsync(string filepath)
        {
            string line;
            string txt = "";
            if (File.Exists(filepath))
            {
                using (var sr = new StreamReader(filepath))
                {
                    while ((line = sr.ReadLine()) != null)
                    {
                        txt += line;
                    }
                }
            }
            return txt;
        }

        public static async Task<bool> set(string data, string filepath)
        {
            // Append is false, so an existing file is overwritten; a failure throws instead of
            // returning false.
            using (var sw = new StreamWriter(filepath, false))
            {
                await sw.WriteAsync(data);
                return true;
            }
        }

        public static bool setNotAsync(string data, string filepath)
        {
            var r = false;
            // FileMode.Create creates the file, or truncates it if it already exists.
            using (var fs = new FileStream(filepath, FileMode.Create))
            {
                using (var writer = new StreamWriter(fs))
                {
                    writer.Write(data);
                    r = true;
                }
            }
            return r;
        }
    }

    
}
