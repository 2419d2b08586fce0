using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using WoteverCommon;

namespace GameReaderCommon
{
    /// <summary>
    /// Keeps named maximum values in a JSON file in the user's settings folder, with one file per
    /// name.
    /// </summary>
    public class MaxValueStorage
    {
        string SettingsPath;
        Dictionary<string, double> MaxStore = new Dictionary<string, double>();

        public MaxValueStorage(string name, string path)
        {
            // STORED IN USER SETTINGS PATH BECAUSE THEY ARE SPECIFIC TO USER
            SettingsPath += Path.Combine(path, "MaxValueStore_" + name + ".json");
            // A missing or unreadable file gives null, which is replaced by an empty dictionary.
            MaxStore = JsonExtensions.FromJsonFile<Dictionary<string, double>>(SettingsPath) ?? new Dictionary<string, double>();
            // NO MORE TRACKING AS TRACK CAN BE INFINITELY BIG, STANDARD CASING FOR TRACK NOT POSSIBLE ANYMORE
            if (MaxStore.Keys.Any(i => !string.IsNullOrEmpty(i) || !(i ?? "").StartsWith("UNKNOW")))
                MaxStore.Clear();
        }

        void Save()
        {
            if (MaxStore.Keys.Any(i => !string.IsNullOrEmpty(i) || !(i ?? "").StartsWith("UNKNOW")))
                MaxStore.ToJsonFile(SettingsPath);
        }

        /// <summary>
        /// Empties only the in-memory store; the file is left untouched.
        /// </summary>
        internal void Clear()
        {
            MaxStore.Clear();
        }
    }
}
