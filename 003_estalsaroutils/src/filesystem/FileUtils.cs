/*
 * Reads a whole file into memory asynchronously, copying it chunk by chunk into a new MemoryStream
 * that remains usable after the file stream is closed.
 */
using System.IO;
using System.Threading.Tasks;

namespace es.talsaro.utils.filesystem
{
    public class FileUtils
    {
        public static async Task<Stream> FilepathtoStream(string path, int buffersize = 8)
        {
            using (FileStream fs = new FileStream(path, FileMode.Open))
            {
                // buffersize is in kilobytes, so the default of 8 gives an 8192-byte chunk.
                byte[] buffer = new byte[buffersize * 1024];

                MemoryStream ms = new MemoryStream();

                int read;
                while ((read = await fs.ReadAsync(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, read);
                }

                return ms;
            }
        }
    }
}
