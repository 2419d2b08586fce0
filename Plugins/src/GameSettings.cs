using System.Collections.Generic;

namespace SimHub.Plugins
{
    /// <summary>
    /// What the user set for one game (saved by Configuration.SaveSettings, in the games' order);
    /// ports and forwards are kept per reader.
    /// </summary>
    public class GameSettings
    {
        public string Code { get; set; }
        public bool IsHidden { get; set; }
        public string Reader { get; set; }
        public double TyreWearMinimum { get; set; }
        public string LauncherSetting { get; set; }
        public Dictionary<string, int> UdpPorts { get; set; } = new Dictionary<string, int>();
        public Dictionary<string, string> UdpForwards { get; set; } = new Dictionary<string, string>();
    }
}
