/*
 * Holds an application configuration as named sections of options, loaded from and saved to a JSON
 * file at Path. Read and ReadAsync create the file with an empty section array when it does not
 * exist. Otherwise they deserialize a temporary ConfigFile and copy only its Sections into this
 * instance, which keeps its own Path.
 */
using es.talsaro.utils.dataaccess.file;
using es.talsaro.utils.serialize;
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Threading.Tasks;

namespace es.talsaro.utils.app.config
{
    [DataContract]
    public class ConfigFile
    {
        [DataMember(Name = "sections")]
        public ConfigFileSection[] Sections { get; set; }

        public string Path { get; private set; }

        public ConfigFile(string path)
        {
            Path = path;
        }

        public async Task ReadAsync()
        {
            if (!File.Exists(Path))
            {
                // Writing right away leaves a file with an empty sections list for the next read.
                Sections = new ConfigFileSection[0];
                await WriteAsync();
            }
            else
            {
                ConfigFile raw = JSon.deserializeJSON<ConfigFile>(await TextFile.get(Path));
                Sections = raw.Sections;
            }
        }

        public void Read()
        {
            if (!File.Exists(Path))
            {
                Sections = new ConfigFileSection[0];
                Write();
            }
            else
            {
                ConfigFile raw = JSon.deserializeJSON<ConfigFile>(TextFile.getNoAsync(Path));
                Sections = raw.Sections;
            }
        }

        /// <summary>
        /// True both for a null array, as right after construction, and for an empty one.
        /// </summary>
        public bool IsEmpty()
        {
            return Sections == null || Sections.Length == 0;
        }

        public async Task WriteAsync()
        {
            await TextFile.set(JSon.serializeJSON(this), Path);
        }

        public void Write()
        {
            TextFile.setNotAsync(JSon.serializeJSON(this), Path);
        }
    }
}
