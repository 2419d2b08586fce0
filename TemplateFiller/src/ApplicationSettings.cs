/*
 * Holds the most recently used preset together with a list of recent presets.
 */
using System.Collections.Generic;

namespace TemplateFiller
{
    public class ApplicationSettings
    {
        public PresetV2 LastPreset { get; set; }
        public List<PresetV2> RecentUploads { get; } = new List<PresetV2>();
    }
}
