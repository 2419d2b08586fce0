using System.IO;

namespace RREReader
{
    /// <summary>
    /// The embedded copy of the game's r3e-data.json.
    /// </summary>
    internal static class ResR3EData
    {
        internal static string data
        {
            get
            {
                using (var reader = new StreamReader(typeof(ResR3EData).Assembly.GetManifestResourceStream("RREReader.r3e-data.json")))
                    return reader.ReadToEnd();
            }
        }
    }
}
