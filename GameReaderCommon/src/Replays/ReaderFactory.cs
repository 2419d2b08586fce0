/*
 * Picks a replay reader by the file's first four bytes: ReplayReader when they read as the ASCII
 * text FF01, and JsonStreamerReader otherwise.
 */
using System;
using System.Text;

namespace GameReaderCommon.Replays
{
    public class ReaderFactory
    {
        public static IReplayReader<T> GetReader<T>(String fileName)
        {
            var header = new byte[4];
            string headerstring;
            using (var stream = new System.IO.FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
            {
                // A file shorter than four bytes leaves trailing zero bytes, so it goes to the
                // JSON reader. Gzip files start with 0x1F 0x8B, so they also never match.
                stream.Read(header, 0, 4);
                headerstring = Encoding.ASCII.GetString(header);
            }


            if (headerstring == "FF01") return new ReplayReader<T>(fileName);
            else return new JsonStreamerReader<T>(fileName);
        }
    }
}
