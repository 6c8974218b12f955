/*
 * Coordinates which of several parallel workers owns a named job by keeping a small JSON file per
 * path and tag. A worker creates a token with a random string and the current ticks. It calls
 * TakeControl to claim the file when its ticks are newer than the stored ones, and polls
 * HaveControl to learn whether it still holds the claim. It calls MarkAsFinished or RemoveControl
 * to give the claim up. A static semaphore serializes every file read and write made through this
 * class within the process, and Renew gives an instance new identity values so it can claim again.
 */
using es.talsaro.utils.crypt;
using es.talsaro.utils.dataaccess.file;
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;

namespace es.talsaro.utils.app
{
    /// <summary>
    /// This class implements a way to transmit orders between parts of a process, running
    /// in parallel.
    /// </summary>
    public class CancelToken
    {
        private const string FileName = "canceltoken";

        private const string Extension = "dat";
        /// <summary>
        /// Creation ticks, stored as "temporaryKey" and compared in TakeControl, where the larger
        /// value wins.
        /// </summary>
        [JsonPropertyName("temporaryKey")]
        public long TemporaryKey { get; set; }
        /// <summary>
        /// Not stored; rebuilt from TemporaryKey each time it is read.
        /// </summary>
        [JsonIgnore]
        public DateTime Date => new DateTime(this.TemporaryKey);
        /// <summary>
        /// True after construction and MarkAsFinished, false after a successful TakeControl or
        /// Renew; kept only in memory.
        /// </summary>
        [JsonIgnore]
        public bool Finished { get; private set; }
        /// <summary>
        /// Caller-supplied value kept only in memory; Duplicate passes on the same object.
        /// </summary>
        [JsonIgnore]
        public object Parameter { get; set; }
        [JsonIgnore]
        public string Path { get; set; } = "";
        /// <summary>
        /// Has no JsonPropertyName, so it is stored under "Tag"; it also selects the file name.
        /// </summary>
        public string Tag { get; set; } = "";
        [JsonPropertyName("token")]
        public string Token { get; set; } = "";

        /// <summary>
        /// Static, so one lock is shared by all instances whatever their Path or Tag.
        /// </summary>
        private static SemaphoreSlim fileLock = new SemaphoreSlim(1);

        /// <summary>
        /// Used by the JSON deserializer and by Duplicate; leaves Token and Tag empty and
        /// TemporaryKey 0.
        /// </summary>
        public CancelToken() { }

        /// <summary>
        /// Token is 20 lowercase letters and digits; TemporaryKey is the current local ticks, so a
        /// later instance normally beats an earlier one in TakeControl.
        /// </summary>
        public CancelToken(string path)
        {
            this.Token = crypt.Token.generate(new ConfigToken
            {
                Length = 20,
                Letters = true,
                Numbers = true,
                UpperCase = false
            });
            this.TemporaryKey = DateTime.Now.Ticks;
            this.Path = path;
            this.Finished = true;
            this.Tag = "";
        }

        /// <summary>
        /// Like the path-only constructor, but the tag gives the token its own file in the same
        /// folder.
        /// </summary>
        public CancelToken(string path, string tag)
        {
            this.Token = crypt.Token.generate(new ConfigToken
            {
                Length = 20,
                Letters = true,
                Numbers = true,
                UpperCase = false
            });
            this.TemporaryKey = DateTime.Now.Ticks;
            this.Path = path;
            this.Finished = true;
            this.Tag = tag;
        }

        /// <summary>
        /// Copies every property, Finished included, so the copy holds the same claim as this
        /// instance.
        /// </summary>
        public CancelToken Duplicate()
        {
            return new CancelToken
            {
                Token = this.Token,
                Tag = this.Tag,
                Path = this.Path,
                Finished = this.Finished,
                TemporaryKey = this.TemporaryKey,
                Parameter = this.Parameter
            };
        }
        /// <summary>
        /// Example: Tag "sync" gives "canceltoken_sync.dat"; an empty Tag gives "canceltoken.dat".
        /// </summary>
        private string BuildFilename()
        {
            string filename = FileName;
            if (!string.IsNullOrEmpty(this.Tag))
            {
                filename += "_" + this.Tag;
            }
            filename += "." + Extension;
            return filename;
        }
        /// <summary>
        /// True only when the file's token and key both equal this instance's; an empty read means
        /// no holder.
        /// </summary>
        public async Task<bool> HaveControl()
        {
            string strjson = "";
            string file = System.IO.Path.Combine(this.Path, BuildFilename());
            await fileLock.WaitAsync();
            strjson = await TextFile.get(file);
            fileLock.Release();
            if (string.IsNullOrEmpty(strjson))
            {
                return false;
            }
            else
            {
                // Deserializing runs the parameterless constructor, so only token, key and tag
                // come from the file.
                var local = JsonSerializer.Deserialize<CancelToken>(strjson);
                if (this.Token == local.Token && this.TemporaryKey == local.TemporaryKey)
                {
                    return true;
                }
                else
                {
                    return false;
                }

            }
        }
        /// <summary>
        /// Only the current holder can finish; for anyone else the call changes nothing.
        /// </summary>
        public async Task MarkAsFinished()
        {
            bool can = await this.HaveControl();
            if (can)
            {
                string file = System.IO.Path.Combine(this.Path, BuildFilename());
                this.Finished = true;
                await fileLock.WaitAsync();
                // Writes key 0 and an empty token, so any new token with a positive key wins the
                // next TakeControl.
                await TextFile.set(JsonSerializer.Serialize(new CancelToken(this.Path) { TemporaryKey = 0, Token = "", Tag = this.Tag }), file);
                fileLock.Release();
            }
        }
        /// <summary>
        /// Read and write are done under one lock hold, so no other caller in this process can
        /// write between them.
        /// </summary>
        public async Task<bool> TakeControl()
        {
            string strjson = "";
            string file = System.IO.Path.Combine(this.Path, BuildFilename());
            await fileLock.WaitAsync();
            try
            {
                strjson = await TextFile.get(file);
                CancelToken local;
                if (string.IsNullOrEmpty(strjson))
                {
                    local = new CancelToken(this.Path) { Token = "", TemporaryKey = 0 };
                }
                else
                {
                    local = JsonSerializer.Deserialize<CancelToken>(strjson);
                }
                // Example: stored key 100 and own key 150 gives control; equal keys or an older
                // own key give false. An empty file acts as key 0.
                if (this.TemporaryKey > local.TemporaryKey)
                {
                    // The whole instance is written, so the file now holds this token and key.
                    await TextFile.set(JsonSerializer.Serialize(this), file);
                    this.Finished = false;
                    return true;
                }
                else
                {
                    return false;
                }
            }
            finally
            {
                fileLock.Release();
            }
        }
        /// <summary>
        /// Like MarkAsFinished, but it reports whether it ran and keeps the stored key.
        /// </summary>
        public async Task<bool> RemoveControl()
        {
            bool can = await this.HaveControl();
            if (can)
            {
                string file = System.IO.Path.Combine(this.Path, BuildFilename());
                await fileLock.WaitAsync();
                // Keeping the old key with an empty token makes HaveControl fail for the former
                // holder, and only a token with a later key can take control.
                await TextFile.set(JsonSerializer.Serialize(new CancelToken(this.Path) { TemporaryKey = this.TemporaryKey, Token = "", Tag = this.Tag }), file);
                fileLock.Release();
                return true;
            }
            else
            {
                return false;
            }

        }

        /// <summary>
        /// New token and key let this instance call TakeControl again and beat the stored key.
        /// </summary>
        public void Renew()
        {
            this.Token = crypt.Token.generate(new ConfigToken
            {
                Length = 20,
                Letters = true,
                Numbers = true,
                UpperCase = false
            });
            this.TemporaryKey = DateTime.Now.Ticks;
            this.Finished = false;
        }

    }
}
