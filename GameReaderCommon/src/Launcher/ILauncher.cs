using System.Collections.Generic;
using System.Windows.Controls;

namespace GameReaderCommon.Launcher
{
    /// <summary>
    /// Store and Steam ids can be set; the startup options are read-only and keyed by name.
    /// </summary>
    public interface ILauncherInfos
    {
        string SteamId { get; set; }
        string StoreId { get; set; }
        string SteamArguments { get; }
        Dictionary<string, SteamStartupOption> SteamStartupOptions { get; }
        string DefaultStartupCommand { get; }
    }
    /// <summary>
    /// An autonomous control that can configure some arguments and path to launch games
    /// </summary>
    public interface ILauncher
    {
        /// <summary>
        /// Settings go through a string from GetSettings, and LoadSettings must accept the same
        /// format back.
        /// </summary>
        UserControl EditControl { get; }
        void SetLauncherInfos(ILauncherInfos infos);
        void LoadSettings(string settings);
        string GetSettings();
        /// <summary>
        /// Launches the game
        /// </summary>
        void Launch();
    }
}
