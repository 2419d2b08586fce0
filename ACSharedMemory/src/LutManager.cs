/*
 * Loads lookup tables for car electronics such as ABS from a car's data files and caches them per
 * table type and car. GetLut reads electronics.ini, picks the named section and follows its CURVE
 * entry to a table file, which is parsed into integer keys and double values. Files come from the
 * car's data.acd archive or from a loose data folder. ExtractAcd writes every archive entry into a
 * data_acd folder next to the archive.
 */
using AcTools.AcdFile;
using static SimHub.Logging;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace ACSharedMemory
{
    public static class LutManager
    {


        /// <summary>
        /// The key is "type|car" and leaves out the game path. Empty results are cached too, so
        /// each car is read at most once per table type.
        /// </summary>
        static Dictionary<string, Dictionary<int, double>> Values = new Dictionary<string, Dictionary<int, double>>();

        static LutManager()
        {
            // Set in the static constructor so the ACD reader factory is in place before any
            // archive is opened here.
            Acd.Factory = new AcdFactory();
        }

        public static Dictionary<int, double> GetLut(string lutType, string carname, string gamePath)
        {


            // The key is built before the ABS fallback below changes lutType, so a request for ABS
            // stays cached under ABS.
            var key = lutType + "|" + carname;
            var values = new Dictionary<int, double>();

            if (Values.ContainsKey(key))
            {
                return Values[key];
            }

            try
            {
                var content = ReadDataFile("electronics.ini", carname, gamePath);
                if (content != null)
                {
                    var parser = new ACToolsUtilities.Serialisation.IniFileReader();
                    parser.Parser.Configuration.AssigmentSpacer = "";
                    var data = parser.ReadData(content);
                    if (lutType == "ABS")
                    {
                        // Cars without an ABS section are looked up under ABS_V2 instead.
                        lutType = data.Sections.ContainsSection(lutType) ? lutType : "ABS_V2";
                    }
                    if (data.Sections.ContainsSection(lutType) && data.Sections[lutType].ContainsKey("CURVE") && !string.IsNullOrWhiteSpace(data.Sections[lutType]["CURVE"]))
                    {
                        var lutContent = ReadDataFile(data.Sections[lutType]["CURVE"], carname, gamePath);
                        if (lutContent != null)
                        {
                            values = GetLut(lutContent);
                        }

                    }
                }
            }
            catch (Exception e)
            {
                // Any read or parse failure is logged and leaves values empty, and that empty
                // table is still cached.
                Current.Error(e.ToString());
            }

            Values[key] = values;
            return values;
        }

        public static void ExtractAcd(string ACDPath)
        {
            var directory = Path.Combine(Path.GetDirectoryName(ACDPath), "data_acd");
            Directory.CreateDirectory(directory);
            var root = Path.GetFullPath(directory);
            // The trailing separator keeps a sibling folder such as data_acd2 from passing the
            // prefix test below.
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
            {
                root += Path.DirectorySeparatorChar;
            }
            using (var file = new AcTools.AcdFile.AcdReader(ACDPath))
            {
                while (file.BaseStream.Position < file.BaseStream.Length)
                {
                    var entry = file.ReadEntry();
                    var target = Path.GetFullPath(Path.Combine(root, entry.Name));
                    // Entries whose names resolve outside the extraction folder, for example
                    // through .. segments, are skipped.
                    if (!target.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                    {
                        Current.Error("Skipping ACD entry outside of extraction folder: " + entry.Name);
                        continue;
                    }
                    File.WriteAllText(target, entry.ToString());
                }
            }
        }

        private static string ReadDataFile(string filename, string carname, string gamePath)
        {
            string result = null;

            //find it in acd
            var acdfilename = Path.Combine(gamePath, "content", "cars", carname, "data.acd");
            var filedatapath = Path.Combine(gamePath, "content", "cars", carname, "data", filename);
            if (File.Exists(acdfilename))
            {
                using (var file = new AcTools.AcdFile.AcdReader(acdfilename))
                {
                    while (file.BaseStream.Position < file.BaseStream.Length)
                    {
                        var entry = file.ReadEntry();
                        if (entry.Name.Equals(filename, StringComparison.OrdinalIgnoreCase))
                        {
                            result = entry.ToString();
                            break;
                        }
                    }
                }
            }
            // A loose file in the data folder is read after the archive, so it replaces the
            // archive's result when both exist.
            if (File.Exists(filedatapath))
            {
                try
                {
                    result = File.ReadAllText(filedatapath);
                }
                catch (Exception e)
                {

                    Current.Error(e.ToString());
                }
            }

            return result;
        }

        private static Dictionary<int, double> GetLut(string content)
        {
            var result = new Dictionary<int, double>();

            if (content != null)
            {
                var components = content.Split(new[] { "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries).ToList()
                    .Where(i=>i!=null && i.Contains("|")).ToList()
                    .Select(i => i.Trim().Split('|'));
                ;
                foreach (var component in components)
                {
                    // Add throws on a repeated key and Parse throws on a malformed number; the
                    // exception reaches the catch in the public GetLut, which logs it.
                    result.Add(int.Parse(component[0]), double.Parse(component[1], CultureInfo.InvariantCulture));
                }
            }
            return result;
        }
    }
}
