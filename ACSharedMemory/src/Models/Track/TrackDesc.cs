using System;
using System.Globalization;
using System.IO;
using System.Linq;
using ACSharedMemory.MMFModels;
using ACToolsUtilities.Serialisation;
using Newtonsoft.Json;

namespace ACSharedMemory.Models.Track
{
    /// <summary>
    /// A track layout of the game's content\tracks folder: Track is the folder name, TrackConfig
    /// the layout (null for a track with one layout), TrackInfo its ui_track.json (named after the
    /// folder when missing), MapSettings its map.ini and map.png.
    /// </summary>
    public class TrackDesc
    {
        string ui;

        public TrackInfo TrackInfo { get; set; }
        public MapSettings MapSettings { get; set; }
        public string Track { get; set; }
        public string TrackConfig { get; set; }
        public string TrackCode => string.IsNullOrEmpty(TrackConfig) ? Track : Track + "-" + TrackConfig;
        public string AsReportedTrackCode { get; set; }
        public string AsReportedTrackConfig { get; set; }

        public TrackDesc()
        {
        }

        public TrackDesc(string gamePath, string trackFolder, string config)
        {
            var folder = Path.Combine(gamePath, "content", "tracks", trackFolder);
            var layout = Path.Combine(folder, config ?? "");
            ui = Path.Combine(folder, "ui", config ?? "");
            Track = trackFolder;
            TrackConfig = config;
            var info = Path.Combine(ui, "ui_track.json");
            TrackInfo = File.Exists(info) ? JsonConvert.DeserializeObject<TrackInfo>(File.ReadAllText(info)) : new TrackInfo { name = trackFolder };
            MapSettings = new MapSettings { MapImagePath = Path.Combine(layout, "map.png") };
            var map = Path.Combine(layout, "map.ini");
            if (File.Exists(map))
            {
                var parameters = new IniFileReader().SafeReadFile(map)["PARAMETERS"];
                foreach (var property in typeof(MapSettings).GetProperties().Where(i => i.PropertyType == typeof(double)))
                {
                    if (double.TryParse(parameters?[property.Name], NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
                        property.SetValue(MapSettings, value);
                }
            }
        }

        public byte[] getTrackPreview()
        {
            var preview = ui == null ? null : Path.Combine(ui, "preview.png");
            return preview != null && File.Exists(preview) ? File.ReadAllBytes(preview) : null;
        }

        /// <summary>
        /// The layout the game reports; an empty configuration is a track with one layout.
        /// </summary>
        public static TrackDesc GetFromAPI(StaticInfo info, string acPath) =>
            new TrackDesc(acPath, info.Track, string.IsNullOrEmpty(info.TrackConfiguration) ? null : info.TrackConfiguration);

        /// <summary>
        /// The layout of the last race set up in the game (cfg\race.ini).
        /// </summary>
        public static TrackDesc GetFromGameSettings(string acPath)
        {
            var race = new IniFileReader().SafeReadFile(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Assetto Corsa", "cfg", "race.ini"))["RACE"];
            return new TrackDesc(acPath, race["TRACK"], string.IsNullOrEmpty(race["CONFIG_TRACK"]) ? null : race["CONFIG_TRACK"]);
        }
    }
}
