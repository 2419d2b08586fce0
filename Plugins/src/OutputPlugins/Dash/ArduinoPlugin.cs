using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using SerialDash;

namespace SimHub.Plugins.OutputPlugins.Dash
{
    /// <summary>
    /// Arduino dashboards on serial ports, as a main menu entry whose page has the "Hardware" tab:
    /// the devices found (scan, add one) and the configured ones with their settings. The work is
    /// done by ArduinoDevices.
    /// </summary>
    [PluginName("Arduino")]
    [PluginDescription("Arduino dashboards on serial ports: displays, LEDs, matrices, gauges and buttons")]
    [AutoEnablebyDefaultPlugin]
    public class ArduinoPlugin : IPlugin, IMainMenu
    {
        public ArduinoDevices Devices { get; private set; }

        public string IconName => null;

        public int Priority => 0;

        public ImageSource PictureIcon => null;

        public void Init(PluginManager pluginManager) => Devices = new ArduinoDevices(pluginManager);

        public void End(PluginManager pluginManager) => Devices.End();

        public Control GetWPFSettingsControl(PluginManager pluginManager)
        {
            var detected = new ListBox { DisplayMemberPath = nameof(DeviceDetails.DeviceName) };
            var configured = new DataGrid { ItemsSource = Devices.Settings, CanUserAddRows = false };
            var scan = new Button { Content = "Scan" };
            var add = new Button { Content = "Add the selected device" };
            var remove = new Button { Content = "Remove the selected dashboard" };
            scan.Click += (s, e) => ComportScanner.RequestFullScan();
            add.Click += (s, e) =>
            {
                if (detected.SelectedItem is DeviceDetails device)
                    Devices.Add(device);
                configured.Items.Refresh();
            };
            remove.Click += (s, e) =>
            {
                if (configured.SelectedItem is DashSettings settings)
                    Devices.Remove(settings);
                configured.Items.Refresh();
            };
            var control = new SettingsControlWPF();
            Devices.Changed += () => control.Dispatcher.BeginInvoke(new Action(() =>
            {
                lock (Devices.Detected)
                    detected.ItemsSource = Devices.Detected.ToList();
                configured.Items.Refresh();
            }));
            control.Tabs.Items.Add(new TabItem { Name = "Hardware", Header = "Hardware", Content = new StackPanel { Children = { scan, detected, add, configured, remove } } });
            return control;
        }
    }
}
