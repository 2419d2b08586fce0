/*
 * Code-behind for a settings panel: the constructor fills the option combo boxes and tracks the
 * DataContext as a MainModel, and click handlers act on that model, the saved user settings or the
 * clicked game entry. License actions store the key in Settings.Default and then call LoadLicense,
 * which pushes it to LicenseManager, copies the holder and validity into Model, and asks the main
 * window to reload. Per-game handlers take a SupportedGameManager from the clicked element's
 * DataContext to reset UDP ports, open help or open a configuration window. Developer handlers
 * write generated action keys and managed thread stacks to files. Handlers that touch Model need a
 * MainModel DataContext first.
 */
using System.Collections.Generic;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using GameReaderCommon;
using MahApps.Metro;
using Microsoft.Diagnostics.Runtime;
using Microsoft.WindowsAPICodePack.Dialogs;
using SimHubWPF.Controls;
using Newtonsoft.Json;
using WoteverCommon;
using SimHub.Plugins;
using SimHubWPF.Properties;
using MahApps.Metro.Controls;
using WelraLix;

namespace SimHubWPF
{
    /// <summary>
    /// Logique d'interaction pour SettingsPanel.xaml
    /// </summary>
    public partial class SettingsPanel : UserControl
    {
        /// <summary>
        /// Reassigned on every DataContext change, and null while the context is not a MainModel.
        /// </summary>
        public MainModel Model { get; private set; }

        /// <summary>
        /// Raised by Button_Click with empty EventArgs; subscribers do the applying.
        /// </summary>
        public event EventHandler ApplySettings;
        
        public SettingsPanel()
        {
            InitializeComponent();
            
            // Each unit combo lists every value of its enum, in declared order.
            cbPressureUnit.ItemsSource = Enum.GetValues(typeof(LocalPressureUnit)).Cast<LocalPressureUnit>();
            cbTemperatureUnit.ItemsSource = Enum.GetValues(typeof(LocalTemperatureUnit)).Cast<LocalTemperatureUnit>();
            cbGapMode.ItemsSource = Enum.GetValues(typeof(LeaderBoardGapMode)).Cast<LeaderBoardGapMode>();
            cbFuelUnit.ItemsSource = Enum.GetValues(typeof(LocalFuelUnit)).Cast<LocalFuelUnit>();
            cbSpeedUnit.ItemsSource = Enum.GetValues(typeof(LocalSpeedUnit)).Cast<LocalSpeedUnit>();

            // Fixed scaling choices in steps of 25, from 100 to 200.
            cbUIScaling.ItemsSource = new List<int> { 100, 125, 150, 175, 200 };


            // Pairs each StartMode with label text from SLoc.GetValue.
            cbStartMode.ItemsSource = new Dictionary<StartMode, string>
            {
                [StartMode.GameList] = SLoc.GetValue("StartMode.GameList", "Game list"),
                [StartMode.RestoreLast] = SLoc.GetValue("StartMode.LastTab", "Last tab"),
                [StartMode.SpecificPlugin] = SLoc.GetValue("StartMode.SpecificPlugin", "Plugin")
            };

            // Keyed by FullName; ToDictionary throws if two main-menu plugins share one.
            cbStartupPlugin.ItemsSource = PluginFinder.GetMainMenuPlugins().ToDictionary(i => i.FullName, i => PluginFinder.GetName(i));

            this.DataContextChanged += SettingsPanel_DataContextChanged;

            // Checked only once, at construction, so attaching a debugger later does not show the
            // devtools section.
            devtools.Visibility = Debugger.IsAttached ? Visibility.Visible : Visibility.Collapsed;
        }

        private void SettingsPanel_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The as-cast leaves Model null when the new context is not a MainModel.
            Model = this.DataContext as MainModel;
        }

        private async void btnLoadLicense_Click(object sender, RoutedEventArgs e)
        {
            ((Application.Current.MainWindow as MainWindow)).LoadLicenseFromfile();
        }

        public void SetSystemInfosContent(Control control)
        {
            SystemInfos.Content = control;
        }

        private void btnClearLicense_Click(object sender, RoutedEventArgs e)
        {
            // The null key is persisted before LoadLicense, so LicenseManager is then reset with a
            // null key.
            Settings.Default.License = null;
            Settings.Default.Save();

            this.LoadLicense();
        }

        private void LoadLicense()
        {
            SimHub.Licensing.LicenseManager.SetKey(Settings.Default.License);
            // Shows "UNLICENSED" when LicenseManager reports no holder.
            Model.LicensedTo = SimHub.Licensing.LicenseManager.LicensedTo ?? "UNLICENSED";
            Model.IsValidLicense = SimHub.Licensing.LicenseManager.IsValid;

            ((Window.GetWindow(this) as MainWindow)).LoadLicense();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            ApplySettings?.Invoke(this, new EventArgs());
        }

        private void openInstructions_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any exception in this block, such as a missing game entry or help file, is
                // ignored and nothing is opened.
                var gameManager = (sender as FrameworkElement).DataContext as SupportedGameManager;
                // FileInfo resolves a relative HelpPath against the current directory before the
                // path is started.
                Process.Start(new FileInfo(gameManager.CurrentReader.HelpPath).FullName);
            }
            catch
            {

            }
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {

        }

        private void restoredefaults(object sender, RoutedEventArgs e)
        {
            var gameManager = (sender as FrameworkElement).DataContext as SupportedGameManager;
            // Only the listening port is reset; the forward port keeps its value.
            gameManager.CurrentReader.CurrentUdpPort = gameManager.CurrentReader.DefaultUdpPort;
        }

        private void toolDumpActionList_Click(object sender, RoutedEventArgs e)
        {
            // One generated action key per line, written to a relative path, so it lands in the
            // current directory and replaces any earlier dump.
            System.IO.File.WriteAllLines("GeneratedActions.txt",
                SimHub.Plugins.PluginManager.Instance.GeneratedActions.Select(i => i.Key).ToList());
        }

        private void restoredefaultsforward(object sender, RoutedEventArgs e)
        {
            var gameManager = (sender as FrameworkElement).DataContext as SupportedGameManager;
            // Only the forward port is reset; the listening port keeps its value.
            gameManager.CurrentReader.CurrentUdpForwardPort = gameManager.CurrentReader.DefaultUdpForwardPort;
        }

        private void pastelicense_Click(object sender, RoutedEventArgs e)
        {
            Model.ShowPasteLicense = !Model.ShowPasteLicense;
        }

        private void loadLicenseFromText_Click(object sender, RoutedEventArgs e)
        {
            // Blank or whitespace-only text is not stored, but the paste box is closed either way.
            if (!string.IsNullOrWhiteSpace(pastedLicense.Text))
            {
                Settings.Default.License = pastedLicense.Text;
                Settings.Default.Save();

                this.LoadLicense();
            }
            this.Model.ShowPasteLicense = false;
        }

        private void dumpThreads_Click(object sender, RoutedEventArgs e)
        {
            var result = new Dictionary<int, string[]>();
            var processId = System.Diagnostics.Process.GetCurrentProcess().Id;
            // Attaches to its own process in passive mode, waiting up to 5000 ms.
            using (var dataTarget = DataTarget.AttachToProcess(processId, 5000, AttachFlag.Passive))
            {
                foreach (var clrVersion in dataTarget.ClrVersions)
                {
                    var runtime = clrVersion.CreateRuntime();
                    foreach (var thread in runtime.Threads)
                    {
                        // Frames with no method become null entries; Add throws if a managed
                        // thread id is reported twice.
                        result.Add(thread.ManagedThreadId, thread.StackTrace.Select(f => f.Method != null ? $"{f.Method.Type.Name}.{f.Method.Name}" : null).ToArray());
                    }
                }
            }

            // Relative path, so the dump goes to the Logs folder under the current directory.
            result.ToJsonFile("Logs\\ThreadsDump.json", false);
        }

        private void pickReplayFolder_Click(object sender, RoutedEventArgs e)
        {
            CommonOpenFileDialog dialog = new CommonOpenFileDialog();
            dialog.IsFolderPicker = true;
            // Model changes only on OK; cancelling keeps the previous folder.
            if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
            {
                Model.CustomReplayFolder = dialog.FileName;
            }
        }

        private void configuregame_Click(object sender, RoutedEventArgs e)
        {
            var gameManager = (sender as FrameworkElement).GetDataContext<SupportedGameManager>();
            var window = new Controls.GameConfigurationManager(gameManager);
            // The callback passed to ShowChildWindow copies the launcher's current settings into
            // the game's GameSettings.
            SimHub.Plugins.OutputPlugins.GraphicalDash.DashboardEditor.ShowChildWindow(Application.Current.MainWindow as MainWindow, window, (a) =>
            {
                gameManager.GameSettings.LauncherSetting = gameManager.Launcher.GetSettings();
            });
        }
    }
}
