/*
 * Reads a gzip-compressed file of back-to-back JSON records one record at a time, either
 * deserializing each record into Data or skipping it. The file is opened with FileShare.ReadWrite
 * so it can be read while another handle still has it open for writing. Reset starts decoding
 * again from the beginning of the file.
 */
using Newtonsoft.Json;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace GameReaderCommon.Replays
{
    public class JsonStreamerReader<T> : IReplayReader<T>
    {
        FileStream fileStream;
        JsonSerializer serializer;
        JsonTextReader jsonReader;

        public ReplayStatus GetStatus()
        {
            return null;
        }

        public JsonStreamerReader(string fileName)
        {
            fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            var stream = new StreamReader(new GZipStream(fileStream, CompressionMode.Decompress));
            serializer = new Newtonsoft.Json.JsonSerializer { TypeNameHandling = TypeNameHandling.Auto };
            jsonReader = new JsonTextReader(stream);
            // Reads the type names the writer stores, so derived and object-typed members come back
            // as their own types. Needed because the writer puts the records back to back with no
            // enclosing array.
            jsonReader.SupportMultipleContent = true;
        }

        public T Data { get; private set; }

        public bool Read(bool deserialize = true)
        {
            try
            {
                // Moves to the first token of the next record and returns false at the end of the
                // content.
                if (fileStream.CanRead && jsonReader.Read())
                {
                    if (deserialize)
                    {
                        // Data keeps the last deserialized record, so skipping or failing leaves
                        // it unchanged.
                        Data = serializer.Deserialize<T>(jsonReader);
                    }
                    else
                    {
                        jsonReader.Skip();
                    }
                    return true;
                }
            }
            catch { }

            // Any exception, such as one caused by truncated compressed data, ends reading with
            // false instead of propagating.
            return false;
        }

        public void Close()
        {
            fileStream.Close();
        }

        public void Reset()
        {
            // A GZipStream cannot seek, so rewinding the file means building a new decompressor
            // and a new JSON reader over it.
            fileStream.Position = 0;
            var stream = new StreamReader(new GZipStream(fileStream, CompressionMode.Decompress));
            serializer = new Newtonsoft.Json.JsonSerializer { TypeNameHandling = TypeNameHandling.Auto };
            jsonReader = new JsonTextReader(stream);
            jsonReader.SupportMultipleContent = true;
        }

    }
}
