/*
 * Appends records to a gzip-compressed JSON file that JsonStreamerReader reads back. The file is
 * created on the first Write, and a lock on the instance keeps Write and Close from interleaving
 * across threads.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace GameReaderCommon.Replays
{
    public class JsonStreamerWriter<T>
    {
        FileStream fileStream;
        Newtonsoft.Json.JsonSerializer serializer;
        public T Data;
        StreamWriter writer;
        GZipStream gZip;

        public JsonStreamerWriter(string fileName)
        {
            this.FileName = fileName;
        }

        public string FileName { get; }
        public DateTime? WriteStart { get; private set; }
        public DateTime LastWrite { get; private set; }

        public void Write(T value)
        {
            lock (this)
            {
                if (fileStream == null)
                {
                    // FileMode.Create replaces any existing file with this name.
                    fileStream = new FileStream(this.FileName, FileMode.Create, FileAccess.ReadWrite);
                    gZip = new GZipStream(fileStream, CompressionMode.Compress);
                    writer = new StreamWriter(gZip);
                    serializer = new Newtonsoft.Json.JsonSerializer();
                    // Set only once, at the first write, while LastWrite moves on every call.
                    WriteStart = DateTime.Now;
                }

                LastWrite = DateTime.Now;
                // Each value is written with no separator, which the reader's multiple-content
                // mode handles. Type names are stored for every object, and null members are left
                // out.
                writer.Write(JsonConvert.SerializeObject(value, new Newtonsoft.Json.JsonSerializerSettings { TypeNameHandling = Newtonsoft.Json.TypeNameHandling.All, NullValueHandling = NullValueHandling.Ignore }));
            }
        }

        public void Close()
        {
            lock (this)
            {
                if (fileStream != null)
                {
                    writer.Flush();
                    gZip.Flush();
                    fileStream.Flush();
                    gZip.Flush();
                    writer.Flush();
                    // Closing the StreamWriter also closes the GZipStream under it, which writes
                    // the end of the compressed data, and the file stream.
                    writer.Close();
                    fileStream.Close();
                    fileStream.Dispose();
                }
            }
        }

    }
}
