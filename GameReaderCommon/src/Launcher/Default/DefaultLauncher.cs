/*
 * Starts a game in one of several ways, chosen from the saved DefaultLauncherSettings and the
 * game's ILauncherInfos, and exposes those settings for editing and for round-tripping as JSON.
 * SetLauncherInfos has to run before LoadSettings. LoadSettings reads LauncherInfos to check the
 * stored Steam startup option and to build the radio-button adapter that Launch reads the
 * selection from. Launch tries the launch sources in a fixed priority and logs a warning instead
 * of throwing when a start fails.
 */
using static SimHub.Logging;
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Controls;
using WoteverCommon;
using WoteverCommon.Shell;

namespace GameReaderCommon.Launcher.Default
{
    public class DefaultLauncher : ILauncher
    {
        public void SetLauncherInfos(ILauncherInfos infos)
        {
            LauncherInfos = infos;
        }


        public DefaultLauncherSettings Settings { get; set; }
        public ILauncherInfos LauncherInfos { get; private set; }

        /// <summary>
        /// Builds a new control on every read. Its DataContext is the live Settings object, so
        /// edits made in it, such as picking a custom path, change Settings directly and show up in
        /// the next GetSettings or Launch.
        /// </summary>
        public UserControl EditControl => new DefaultLauncherControl() { DataContext = Settings };

        public string GetSettings() => Settings.ToJson();

        public void Launch()
        {
            try
            {
                // With UseDefault the first available source wins: a selected Steam startup
                // option, then DefaultStartupCommand, then StoreId, then SteamId. If none is set,
                // nothing starts. Without UseDefault, only CustomPath is used.
                if (Settings.UseDefault)
                {
                    // If game has some startup options and one is selected start with this
                    if (Settings.LaunchOptions != null && Settings.LaunchOptions.Items.FirstOrDefault(i => i.Value.Key == Settings.SelectedSteamStartupOption) is RadioButtonListAdapterItem<System.Collections.Generic.KeyValuePair<string, SteamStartupOption>> selectedSteamOption)
                    {
                        // The pattern match fails when no item's key equals
                        // SelectedSteamStartupOption, because FirstOrDefault then gives null, so
                        // control falls through to the next source.
                        try
                        {
                            SystemUtility.ExecuteProcessUnElevated(selectedSteamOption.Value.Value.Command);
                        }
                        catch (Exception e)
                        {
                            Current.Warn($"Failed to start game process : {e}");
                        }
                    }
                    else if (!string.IsNullOrEmpty(LauncherInfos.DefaultStartupCommand))
                    {
                        try
                        {
                            // Runs the command with no arguments and with the command's own folder
                            // as the working directory.
                            SystemUtility.ExecuteProcessUnElevated(LauncherInfos.DefaultStartupCommand, "", System.IO.Path.GetDirectoryName(LauncherInfos.DefaultStartupCommand));
                        }
                        catch (Exception e)
                        {
                            Current.Warn($"Failed to start game process : {e}");
                        }
                    }
                    else if (!string.IsNullOrEmpty(LauncherInfos.StoreId))
                    {
                        try
                        {
                            WoteverCommon.Shell.UAHelper.RunApplication(LauncherInfos.StoreId);
                        }
                        catch (Exception e)
                        {
                            Current.Warn($"Failed to start game process : {e}");
                        }
                    }
                    else if (!string.IsNullOrEmpty(LauncherInfos.SteamId))
                    {
                        try
                        {
                            WoteverCommon.Shell.SystemUtility.ExecuteProcessUnElevated("steam://rungameid/" + LauncherInfos.SteamId + "//" + (LauncherInfos.SteamArguments ?? string.Empty));
                        }
                        catch (Exception e)
                        {
                            Current.Warn($"Failed to start game process : {e}");
                        }
                    }
                }
                else if (!string.IsNullOrEmpty(Settings.CustomPath))
                {
                    try
                    {
                        // An empty CustomPath skips launching, and a null CustomArguments becomes
                        // an empty argument string. The working directory is the folder that holds
                        // the executable.
                        Process.Start(new ProcessStartInfo(Settings.CustomPath) { WorkingDirectory = System.IO.Path.GetDirectoryName(Settings.CustomPath), Arguments = Settings.CustomArguments ?? "" });
                    }
                    catch (Exception e)
                    {
                        Current.Warn($"Failed to start game process : {e}");
                    }
                }
            }
            catch
            {

            }
        }

        public void LoadSettings(string settings)
        {
            Settings = settings.FromJson<DefaultLauncherSettings>();
            // Needs LauncherInfos to be set first. With zero or one startup option, this method
            // does not assign LaunchOptions.
            if (LauncherInfos.SteamStartupOptions != null && LauncherInfos.SteamStartupOptions.Count > 1)
            {
                if (!LauncherInfos.SteamStartupOptions.Any(i => i.Key == Settings.SelectedSteamStartupOption))
                {
                    // A stored selection that matches no current option is replaced by the first
                    // option's key, so the adapter starts with a checked item.
                    Settings.SelectedSteamStartupOption = LauncherInfos.SteamStartupOptions.First().Key;
                }
                // The callback writes every selection change back into Settings, so the next
                // GetSettings persists it.
                Settings.LaunchOptions = new RadioButtonListAdapter<System.Collections.Generic.KeyValuePair<string, SteamStartupOption>>(LauncherInfos.SteamStartupOptions,
                    i => i.Key,
                    Settings.SelectedSteamStartupOption,
                    newvalue => Settings.SelectedSteamStartupOption = newvalue);

            }
        }

    }

}
