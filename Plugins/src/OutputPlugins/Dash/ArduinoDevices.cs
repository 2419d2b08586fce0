using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using GameReaderCommon;
using SerialDash;
using WoteverCommon;

namespace SimHub.Plugins.OutputPlugins.Dash
{
    /// <summary>
    /// The Arduino plugin's work, without its WPF page: the configured dashboards (kept in
    /// PluginsData), one controller for each one enabled, the devices the scanner found, and on
    /// every data update of its plugin manager the game's gear, speed and RPM sent to each dashboard
    /// and its buttons read back as inputs.
    /// </summary>
    public class ArduinoDevices
    {
        const string SettingsPath = "PluginsData\\ArduinoPlugin.json";

        readonly PluginManager pluginManager;

        public ArduinoDevices(PluginManager pluginManager)
        {
            this.pluginManager = pluginManager;
            Settings = SettingsPath.FromJsonFile<List<DashSettings>>() ?? new List<DashSettings>();
            Settings.ForEach(Start);
            ComportScanner.DeviceDetected += OnDeviceDetected;
            PluginManager.SDataUpdated += OnDataUpdated;
        }

        public List<DashSettings> Settings { get; }

        public List<DeviceDetails> Detected { get; } = new List<DeviceDetails>();

        /// <summary>
        /// Raised, from the scanner's thread, when a device is found.
        /// </summary>
        public event Action Changed;

        public DashSettings Add(DeviceDetails device)
        {
            var settings = new DashSettings { deviceName = device.DeviceName, deviceUniqueId = device.UniqueId, displayModules = device.TM1638ModulesCount, RgbLeds = device.RGBLedsCount, Motors = device.MotorsCount, readButtons = true };
            Settings.Add(settings);
            Start(settings);
            Save();
            return settings;
        }

        public void Remove(DashSettings settings)
        {
            settings.Controller?.Dispose();
            Settings.Remove(settings);
            Save();
        }

        public void End()
        {
            PluginManager.SDataUpdated -= OnDataUpdated;
            ComportScanner.DeviceDetected -= OnDeviceDetected;
            Settings.ForEach(i => i.Controller?.Dispose());
            Save();
        }

        void Save() => Settings.ToJsonFile(SettingsPath);

        /// <summary>
        /// Each button of the dashboard is an input, named after the dashboard (its unique id, else
        /// its name) and the button, e.g. "A1B2.Module1.Button3": down presses it, up releases it.
        /// </summary>
        void Start(DashSettings settings)
        {
            if (settings.disabled)
                return;
            var controller = new SerialDashController(settings);
            var modules = new Dictionary<int, Buttons>();
            controller.TM1638_ButtonChanged += (c, module, buttons) =>
            {
                modules.TryGetValue(module, out var was);
                modules[module] = buttons;
                foreach (var button in Enumerable.Range(0, 8).Select(i => (Buttons)(1 << i)).Where(i => (was ^ buttons).HasFlag(i)))
                    Input(c, "Module" + (module + 1) + "." + button, buttons.HasFlag(button));
            };
            controller.AdditionalButtonChanged += (c, index, pressed) => Input(c, "Button" + (index + 1), pressed);
            controller.EncoderButtonChanged += (c, index, pressed) => Input(c, "Encoder" + (index / 8 + 1) + ".Button" + (index % 8 + 1), pressed);
        }

        void Input(SerialDashController controller, string button, bool pressed)
        {
            var input = (string.IsNullOrEmpty(controller.Settings.deviceUniqueId) ? controller.Settings.deviceName : controller.Settings.deviceUniqueId) + "." + button;
            if (pressed)
                pluginManager.TriggerInputPress(input, typeof(ArduinoDevices));
            else
                pluginManager.TriggerInputRelease(input, typeof(ArduinoDevices));
        }

        void OnDeviceDetected(string name, IDashSerialPort port, DeviceDetails details)
        {
            lock (Detected)
            {
                Detected.RemoveAll(i => i.PortName == details.PortName);
                Detected.Add(details);
            }
            Changed?.Invoke();
        }

        void OnDataUpdated(ref GameData data, PluginManager manager)
        {
            if (manager != pluginManager)
                return;
            foreach (var controller in Settings.ToArray().Select(i => i.Controller).Where(i => i?.ConnectedDevices.Any() == true))
                Show(controller, data.GameRunning ? data.NewData : null);
        }

        /// <summary>
        /// Gear and speed on the first display, the RPM on its LEDs and the RGB LEDs (all red past the
        /// redline), the gear on the matrices, RPM, speed, boost, water temperature and consumption on
        /// the gauges; all blank when no game runs.
        /// </summary>
        static void Show(SerialDashController c, StatusDataBase d)
        {
            var percent = d?.CarSettings_CurrentDisplayedRPMPercent ?? 0;
            var redline = d?.CarSettings_RPMRedLineReached > 0;
            c.ClearText();
            c.SetText(0, d == null ? "" : (d.Gear ?? "").PadRight(2) + ((int)d.SpeedKmh).ToString().PadLeft(6));
            for (var m = 0; m < c.GetTM1638ModuleCount(); m++)
                for (var i = 0; i < 8; i++)
                    c.SetLedColor(m, i, i >= Math.Round(percent * 8 / 100) ? LedColor.None : redline || i >= 6 ? LedColor.Red : i >= 4 ? LedColor.Yellow : LedColor.Green);
            var count = c.RgbLedCount;
            for (var i = 0; i < count; i++)
                c.SetRGBLedColor(i, i >= Math.Round(percent * count / 100) ? Color.Black : redline || i >= count * 3 / 4 ? Color.Red : i >= count / 2 ? Color.Yellow : Color.Lime);
            c.MatrixClear();
            c.MatrixPrint(2, 0, d?.Gear);
            c.RGBMatrixClear();
            c.RGBMatrixPrint(2, 0, d?.Gear, Color.White);
            c.Rpm = (int)(d?.Rpms ?? 0);
            c.Speedo = (int)(d?.SpeedKmh ?? 0);
            c.Boost = (int?)d?.TurboPercent;
            c.Temp = (int?)d?.WaterTemperature;
            c.Consumption = (int?)d?.InstantConsumption_L100KM;
            c.Send();
        }
    }
}
