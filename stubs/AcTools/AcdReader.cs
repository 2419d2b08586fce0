// Stands in for the AcTools archive reader (see Acd.cs): it finds no entry in any archive, so
// callers read the car's loose data folder instead.
using System;
using System.IO;

namespace AcTools.AcdFile
{
    public class AcdReader : IDisposable
    {
        public AcdReader(string path)
        {
        }

        public Stream BaseStream { get; } = Stream.Null;

        public AcdEntry ReadEntry() => throw new EndOfStreamException("No archive entry");

        public void Dispose()
        {
        }
    }
}
