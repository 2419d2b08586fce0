/*
 * Maps numeric readings through a per-game, per-car correction table kept as a tab-separated file
 * and reloaded by LookupBase whenever it changes. LoadFile parses key/value pairs into a
 * dictionary and, when there are two or more points, builds a linear spline over them.
 * GetValueOrDefault then interpolates, shifts the input by a single offset, or passes it through.
 */
using MathNet.Numerics.Interpolation;
using static SimHub.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;


namespace GameReaderCommon
{
    public class CorrectionLookupTable : LookupBase
    {
        bool debug = false;
        Dictionary<double, double> entries = new Dictionary<double, double>();
        /// <summary>
        /// Rebuilt on each load of an existing file, and null when fewer than two points were
        /// parsed or the spline could not be built.
        /// </summary>
        LinearSpline scaler;
        
        public DateTime LastfileWrite { get; private set; }

        /// <summary>
        /// Creates the LookupTables folder under the working directory and names the file
        /// game.name.car.csv; for game G, name Fuel and car C that is LookupTables/G.Fuel.C.csv.
        /// </summary>
        public static CorrectionLookupTable For(IGameManager game, string name, string carName)
        {
            Directory.CreateDirectory("LookupTables");
            return new CorrectionLookupTable(Path.Combine("LookupTables", game.GameName() + "." + name + "." + carName + ".csv"));
        }
        public CorrectionLookupTable(string filename) : base(filename)
        {
        }

        protected override void LoadFile(string filename)
        {
            // Filled aside and swapped in at the end, so readers never see a half-filled table. A
            // deleted file empties the table, though the previous scaler is kept.
            var loaded = new Dictionary<double, double>();

            if (File.Exists(filename))
            {
                
                foreach (var line in File.ReadAllLines(filename))
                {
                    // Lines without a tab are skipped. On a line with one, the first two
                    // tab-separated fields are parsed with the current culture and any further
                    // fields are ignored.
                    if (line.Contains("\t"))
                    {
                        try
                        {
                            var key = double.Parse(line.Split('\t')[0]);
                            var value = double.Parse(line.Split('\t')[1]);
                            // When a key repeats, the first value wins and the later one is only
                            // logged.
                            if (!loaded.ContainsKey(key))
                            {
                                loaded.Add(key, value);
                            }
                            else
                            {
                                Current.Warn("Duplicate key " + key + " in " + filename);
                            }
                            
                        }
                        catch
                        { 
                        }
                    }
                }
                var ordered = loaded.OrderBy(i => i.Key);
                try
                {
                    // A single point is handled as an offset in GetValueOrDefault, so a spline is
                    // only built from two or more.
                    if (loaded.Count > 1)
                    {
                        scaler = LinearSpline.Interpolate(ordered.Select(i => i.Key), ordered.Select(i => i.Value));
                    }
                    else
                    {
                        scaler = null;
                    }
                }
                catch
                {
                    scaler = null;
                }
            }
            else
            {
                // Creates an empty file under the name and closes it at once, so the table can be
                // filled in later.
                File.Create(filename).Dispose();
            }
            entries = loaded;
        }

        public double GetValueOrDefault(double value)
        {
            // A single point shifts the input by a constant: with entry 10→12, input 15 gives 15 -
            // 10 + 12 = 17.
            if (entries.Count == 1)
            {
                return value - entries.First().Key + entries.First().Value;
            }
            else if (entries.Count > 1 && scaler != null)
            {
                return scaler.Interpolate(value);
            }

            // No entries, or several entries with no spline, return the input unchanged.
            return value;
        }
    }
}
