/*
 * Translates strings through a per-game tab-separated file that LookupBase reloads on change.
 * Unknown keys map to themselves and are logged once each.
 */
using static SimHub.Logging;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace GameReaderCommon
{
    public class LookupTable : LookupBase
    {
        bool debug = false;

        Dictionary<string, string> entries = new Dictionary<string, string>();
        HashSet<string> missingentries = new HashSet<string>();
        public System.DateTime LastfileWrite { get; private set; }        

        public static LookupTable For(IGameManager game, string name)
        {
            Directory.CreateDirectory("LookupTables");
            return new LookupTable(Path.Combine("LookupTables", game.GameName() + "." + name + ".csv"));
        }
        public LookupTable(string filename) : base(filename)
        {
        }

        protected override void LoadFile(string filename)
        {
            // A missing file keeps the current entries; unless debug is set, nothing is created.
            if (File.Exists(filename))
            {
                var loaded = new Dictionary<string, string>();
                foreach (var line in File.ReadAllLines(filename))
                {
                    if (line.Contains('\t'))
                    {
                        // The first two tab-separated fields become key and value. Keys match
                        // case-sensitively, and the first of any duplicates wins.
                        var key = line.Split('\t')[0];
                        var value = line.Split('\t')[1];
                        if (!loaded.ContainsKey(key))
                        {
                            loaded.Add(key, value);
                        }
                        else
                        {
                            Current.Warn("Duplicate key " + key + " in " + filename);
                        }
                    }
                }
                entries = loaded;
            }
            else if (debug)
            {
                File.Create(filename).Dispose();
            }
        }


        public string GetValueOrDefault(string key)
        {
            string value = key;
            // On a miss, TryGetValue sets value to null, which is why key, not value, is returned
            // below.
            if (entries.TryGetValue(key, out value))
            {
                return value;
            }
            else
            {
                // missingentries survives reloads, so a key is logged at most once per instance
                // even if the file changes.
                if (!missingentries.Contains(key))
                {
                    Current.Info("Missing key " + key + " in " + Filename + " lookup table");
                    missingentries.Add(key);

                    if (debug)
                    {
                        // In debug mode the missing key is appended as the row key\tkey. The write
                        // also fires the watcher, which reloads the table.
                        var lines = File.ReadAllLines(Filename).ToList();
                        lines.Add($"{key}\t{key}");
                        File.WriteAllLines(Filename, lines);
                    }
                }
                
                return key;
            }
        }
    }
}
