// Stand-in for the reader of "FF01" replay files: nothing in the program writes that format and
// its layout is not known, so opening such a file reports it as unsupported.
using System;

namespace GameReaderCommon.Replays
{
    public class ReplayReader<T> : IReplayReader<T>
    {
        public ReplayReader(string fileName)
        {
            throw new NotSupportedException("Replay format FF01 is not supported: " + fileName);
        }

        public T Data => default(T);
        public bool Read(bool deserialize = true) => false;
        public void Close() { }
        public void Reset() { }
        public ReplayStatus GetStatus() => null;
    }
}
