// Stand-in for the ACToolsUtilities library's IniFileReader (not served): a thin wrapper over the
// served ini-parser-netstandard, with the members the AC and RBR readers call.
using System.IO;
using System.Text;
using IniParser;
using IniParser.Model;

namespace ACToolsUtilities.Serialisation
{
    public class IniFileReader : FileIniDataParser
    {
        public IniFileReader()
        {
            // Game ini files repeat keys and sections and hold stray lines.
            Parser.Configuration.AllowDuplicateKeys = true;
            Parser.Configuration.OverrideDuplicateKeys = true;
            Parser.Configuration.AllowDuplicateSections = true;
            Parser.Configuration.SkipInvalidLines = true;
        }

        /// <summary>
        /// Reads the file even while the game holds it open.
        /// </summary>
        public IniData SafeReadFile(string path)
        {
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream, Encoding.UTF8))
                return ReadData(reader.ReadToEnd());
        }

        public IniData ReadData(string content) => Parser.Parse(content);

        public void SaveFile(string path, IniData data) => WriteFile(path, data, new UTF8Encoding(false));
    }
}
