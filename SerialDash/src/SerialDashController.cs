/*
 * Keeps the dashboard state in memory (screens, LEDs, matrices, motors, LCD frames, gauges) and
 * turns it into packets only when Send runs under the sync lock. The scanner offers ports through
 * SerialDashController_DeviceDetected; the first offer that matches the settings gives this
 * controller the port and sizes the input and LCD buffers from the device's counts. Packets yields
 * one keyed packet per output the device has, and lastSent keeps the bytes of each key so an
 * unchanged packet is skipped. Any exception during a send closes the port, frees the device and
 * asks the scanner again.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using SimHub;
using static SerialDash.DashProtocol;

namespace SerialDash
{
    /// <summary>
    /// Drives the dashboard its DashSettings name. The members keep what to show; Send writes each
    /// command (header, command byte, data) whose bytes changed since it was last sent, then reads the
    /// buttons and encoders back. Until the scanner offers a matching device nothing is sent; a lost
    /// device is closed and searched for again.
    /// </summary>
    public class SerialDashController : ISerialDashController
    {
        /// <summary>
        /// Indexed by Settings.speedLevel; for example, level 3 switches the link to 115200. Level
        /// 0 keeps the current rate.
        /// </summary>
        private static readonly int[] Bauds = { 19200, 38400, 57600, 115200, 230400 };
        /// <summary>
        /// Windows-1252 gives one byte per character, so an 8-character text is exactly 8 bytes.
        /// </summary>
        private static readonly Encoding encoding = Encoding.GetEncoding(1252);

        /// <summary>
        /// 5x7 glyphs for gears: a character, then its columns in hex.
        /// </summary>
        private static readonly Dictionary<string, MatrixChar> DefaultFont = "03E5149453E 100427F4000 24261514946 32141454B31 41814127F10 52745454539 63C4A494930 70171090503 83649494936 90649492946 N7F0408107F R7F09192946 P7F09090906 -0808080808"
            .Split(' ').ToDictionary(i => i.Substring(0, 1), i => new MatrixChar { Columns = Enumerable.Range(0, 5).Select(n => Convert.ToByte(i.Substring(1 + n * 2, 2), 16)).ToArray() });

        /// <summary>
        /// Guards port, device, lastSent and the input buffers between Send, device detection and
        /// Close.
        /// </summary>
        private readonly object sync = new object();
        /// <summary>
        /// Grows on demand through S, so any screen index can be written before a device is known.
        /// </summary>
        private readonly List<Screen> screens = new List<Screen>();
        private readonly List<Color> rgbLeds = new List<Color>();
        private readonly List<int> motors = new List<int>();
        /// <summary>
        /// Indexed [x, y]; Points maps each point to its rotated row and bit when the packet is
        /// built.
        /// </summary>
        private readonly bool[,] matrix = new bool[8, 8];
        private readonly Color[,] rgbMatrix = new Color[8, 8];
        /// <summary>
        /// Packet key mapped to the bytes last written under it. It is cleared when a device is
        /// taken, so the new device gets every packet once.
        /// </summary>
        private readonly Dictionary<string, byte[]> lastSent = new Dictionary<string, byte[]>();
        private IDashSerialPort port;
        private DeviceDetails device;
        /// <summary>
        /// Empty until a device is taken, so drawing with no device touches nothing.
        /// </summary>
        private LcdData[] lcds = new LcdData[0];
        private byte[][] lcdFrames = new byte[0][];
        private byte[] buttons = new byte[0], encoders = new byte[0];
        private List<TachCalibrationPoint> tachCalibrationPoints = new List<TachCalibrationPoint>();
        /// <summary>
        /// Used as cylinders in TachFrequency until TachCylinders is set.
        /// </summary>
        private double tachCylinders = 4;
        private int rpm;
        private bool disposed;

        /// <summary>
        /// Links the settings back to this controller and subscribes so its port is reported busy
        /// to later scans. It then asks the scanner for a device; nothing is sent until one is
        /// offered.
        /// </summary>
        public SerialDashController(DashSettings settings)
        {
            Settings = settings;
            settings.Controller = this;
            ComportScanner.CanBeScanned += ComportScanner_CanBeScanned;
            ComportScanner.RequestScan(this);
        }

        public delegate void AdditionalButtonsChangedDelegate(SerialDashController sender, int buttonIndex, bool pressed);

        public delegate void ButtonEventDelegate(SerialDashController sender, int moduleIndex, Buttons buttons);

        /// <summary>
        /// The index is the additional button's bit position, counted from the first
        /// additional-button byte.
        /// </summary>
        public event AdditionalButtonsChangedDelegate AdditionalButtonChanged;

        /// <summary>
        /// Each encoder reports a byte of button bits; the index is encoder × 8 + bit.
        /// </summary>
        public event AdditionalButtonsChangedDelegate EncoderButtonChanged;

        /// <summary>
        /// Carries the module index and that module's new button byte.
        /// </summary>
        public event ButtonEventDelegate TM1638_ButtonChanged;

        public event DataSentDelegate DataSent;

        public DashSettings Settings { get; }

        /// <summary>
        /// Sent through the boost packet; null is sent as 0, and each value is clamped to 0-255.
        /// </summary>
        public int? Boost { get; set; }
        public int? Temp { get; set; }
        public int? Consumption { get; set; }
        public IEnumerable<DeviceDetails> ConnectedDevices => device == null ? new DeviceDetails[0] : new[] { device };
        public string ConnectedModel => device?.ConnectedModel.ToString();
        public string Features => device?.Features;
        public int GLCDCount => device?.GLCDCount ?? 0;
        public int OLEDCount => device?.OLEDCount ?? 0;

        /// <summary>
        /// One frame per graphic LCD then OLED, drawn between Capture and End.
        /// </summary>
        public LcdData[] GraphLcdData => lcds;

        /// <summary>
        /// Divides the speed sent to the speedometer output.
        /// </summary>
        public double Linedivisor { get; set; } = 1;

        /// <summary>
        /// Sent as the matrix packet's second data byte.
        /// </summary>
        public int MatrixIntensity { get; set; } = 15;
        /// <summary>
        /// Quarter turns clockwise; only the low two bits count, so 5 turns act like 1.
        /// </summary>
        public int MatrixRotations { get; set; }
        public bool ReadButtons { get => Settings.readButtons; set => Settings.readButtons = value; }

        /// <summary>
        /// In percent, for the RGB LEDs and the RGB matrix.
        /// </summary>
        public int RGBIntensity { get; set; } = 100;

        public int RgbLedCount => device?.RGBLedsCount ?? 0;
        public int RGBMatrixRotations { get; set; }
        /// <summary>
        /// Write-only; read by TachFrequency on the next Send.
        /// </summary>
        public int Rpm { set => rpm = value; }

        /// <summary>
        /// The screen each display module shows (module index → screen index); null shows screen i on module i.
        /// </summary>
        public List<int> ScreenMap { get; set; }

        public int Speedo { get; set; }
        /// <summary>
        /// Null becomes an empty list, which gives a calibration delta of 0.
        /// </summary>
        public List<TachCalibrationPoint> TachCalibrationPoints { set => tachCalibrationPoints = value ?? new List<TachCalibrationPoint>(); }
        public double TachCylinders { set => tachCylinders = value; }

        /// <summary>
        /// Takes the device the scanner found when it is the one the settings name (by unique id, else
        /// by name); the port then stays open and belongs to this controller.
        /// </summary>
        public void SerialDashController_DeviceDetected(string name, IDashSerialPort port, DeviceDetails d)
        {
            lock (sync)
            {
                // An offer is ignored after Dispose, while a port is held, when another controller
                // uses the device or when the settings are disabled. When the settings hold no
                // unique id the scanner's name must equal deviceName; otherwise the unique ids
                // must match.
                if (disposed || this.port != null || d.InUse || Settings.disabled ||
                    !(string.IsNullOrEmpty(Settings.deviceUniqueId) ? Settings.deviceName == name : Settings.deviceUniqueId == d.UniqueId))
                    return;
                this.port = port;
                device = d;
                d.InUse = true;
                Settings.ConnectedDevice = d;
                // Without this, packets equal to those sent to a previous device would be skipped,
                // and the new device would never get them.
                lastSent.Clear();
                // One byte per TM1638 module, then the additional buttons rounded up to whole
                // bytes; for example, 2 modules and 10 buttons give 2 + 17 / 8 = 4 bytes. Both
                // arrays start at zero, so buttons already held raise events on the first read.
                buttons = new byte[d.TM1638ModulesCount + (d.AdditionalButtonsCount + 7) / 8];
                encoders = new byte[d.RotaryEncodersCount];
                // One frame per graphic LCD, then one per OLED, in that order; the index is sent
                // as the LCD number.
                lcds = Enumerable.Range(0, d.GLCDCount + d.OLEDCount).Select(i => new LcdData()).ToArray();
                // Drops any frame ended for the previous device until End runs again.
                lcdFrames = new byte[0][];
                // Level 0 or a level past the table keeps the current rate. The command is written
                // and synced before the local rate changes, so it goes out at the old rate.
                if (Settings.speedLevel > 0 && Settings.speedLevel < Bauds.Length)
                {
                    port.Write(PROTOCOL_COMMAND_HEADER, PROTOCOL_COMMAND_SETBAUDRATE, (byte)Settings.speedLevel);
                    port.Sync();
                    port.BaudRate = Bauds[Settings.speedLevel];
                }
            }
        }

        /// <summary>
        /// With a custom message, only a USERPROTOCOL packet is written: header, command, a length
        /// byte, then the message. For 3 bytes that is header, command, 3 and the 3 bytes, and no
        /// inputs are read.
        /// </summary>
        public void Send(byte[] customMessage = null)
        {
            var lost = false;
            lock (sync)
            {
                if (port == null)
                    return;
                try
                {
                    if (customMessage != null)
                        port.Write(Packet(PROTOCOL_COMMAND_USERPROTOCOL, new[] { (byte)customMessage.Length }.Concat(customMessage)));
                    else
                    {
                        // All packets are built into a list before the first one is written.
                        foreach (var (key, packet) in Packets().ToList())
                        {
                            // A packet is written only when its bytes differ from the last ones
                            // sent under its key. lastSent is updated only after a write returns.
                            if (lastSent.TryGetValue(key, out var last) && last.SequenceEqual(packet))
                                continue;
                            port.Write(packet);
                            lastSent[key] = packet;
                        }
                        // Inputs are read after the outputs are written, in the same locked pass.
                        ReadInputs();
                    }
                    port.Flush();
                }
                catch (Exception e)
                {
                    // Any exception counts as a lost device, whether it comes from a write, a read
                    // timeout or an unexpected acknowledgement byte.
                    Logging.Current.Info("Dashboard lost on " + port.PortName + ": " + e.Message);
                    Close();
                    lost = true;
                }
            }
            // Outside the lock: the scanner offers devices while holding its requests.
            if (!lost)
                DataSent?.Invoke(this);
            else if (!disposed)
                ComportScanner.RequestScan(this);
        }

        public void Close()
        {
            lock (sync)
            {
                // Errors from closing are ignored, so the device is still freed and the settings
                // are still cleared.
                try { port?.Close(); }
                catch { }
                port = null;
                // Clearing InUse lets the device be accepted again when the scanner next offers
                // it.
                if (device != null)
                    device.InUse = false;
                device = null;
                Settings.ConnectedDevice = null;
            }
        }

        public void Dispose()
        {
            // Set first, so a failing Send no longer requests a scan and later offers are refused.
            disposed = true;
            ComportScanner.CancelScan(this);
            ComportScanner.CanBeScanned -= ComportScanner_CanBeScanned;
            Close();
        }

        public int GetBauds() => port?.BaudRate ?? 0;
        /// <summary>
        /// Falls back to the configured number of display modules when no device is connected.
        /// </summary>
        public int GetTM1638ModuleCount() => device?.TM1638ModulesCount ?? Settings.displayModules;
        public int GetSimpleModuleCount() => device?.SimpleModuleCount ?? 0;
        public int GetModuleCount() => GetTM1638ModuleCount() + GetSimpleModuleCount();

        public string GetText(int screenIndex) => S(screenIndex).Text;
        /// <summary>
        /// Null becomes "". TextBytes pads or cuts the text to 8 characters when it is sent.
        /// </summary>
        public void SetText(int screenIndex, string text) => S(screenIndex).Text = text ?? "";
        public void ClearText() => screens.ForEach(i => i.Text = "");
        public LedColor GetLedColor(int screenIndex, int ledNumber) => S(screenIndex).Leds[ledNumber];
        public void SetLedColor(int screenIndex, int ledNumber, LedColor color) => S(screenIndex).Leds[ledNumber] = color;
        /// <summary>
        /// Replaces the whole array with 8 LEDs of one color.
        /// </summary>
        public void SetLedsColor(int screenIndex, LedColor color) => S(screenIndex).Leds = Enumerable.Repeat(color, 8).ToArray();
        /// <summary>
        /// Covers every module the device has, and any extra screen already created.
        /// </summary>
        public void SetLedsColor(LedColor color) => Modules(i => SetLedsColor(i, color));
        public int GetIntensity(int screenIndex) => S(screenIndex).Intensity;
        public void SetIntensity(int screenIndex, int intensity) => S(screenIndex).Intensity = intensity;
        public void SetIntensity(int intensity) => Modules(i => SetIntensity(i, intensity));
        public void SetInvertedLedColors(int screenIndex, bool inverted) => S(screenIndex).InvertedLeds = inverted;
        public void SetInvertedScreen(int screenIndex, bool inverted) => S(screenIndex).InvertedScreen = inverted;

        /// <summary>
        /// An LED never set reads as black.
        /// </summary>
        public Color GetRGBLedColor(int ledNumber) => ledNumber < rgbLeds.Count ? rgbLeds[ledNumber] : Color.Black;

        public void SetRGBLedColor(int ledNumber, Color color)
        {
            // Fills the gap with black, so setting LED 5 on an empty list creates LEDs 0-4 as
            // black.
            while (rgbLeds.Count <= ledNumber)
                rgbLeds.Add(Color.Black);
            rgbLeds[ledNumber] = color;
        }

        public void SetRGBLedColor(Color color)
        {
            // Colors at least every LED of the device; a longer list is colored to its end.
            for (var i = 0; i < Math.Max(RgbLedCount, rgbLeds.Count); i++)
                SetRGBLedColor(i, color);
        }

        public void SetMotorOutput(int motorIdx, int value)
        {
            // Missing motors are filled with 0, which is also what Packets sends for a motor never
            // set.
            while (motors.Count <= motorIdx)
                motors.Add(0);
            motors[motorIdx] = value;
        }

        public void MatrixClear() => Array.Clear(matrix, 0, matrix.Length);

        public void MatrixSetPoint(int x, int y, bool value)
        {
            // Points outside 8×8 are dropped, so text running off the edge is cut rather than
            // failing.
            if (x >= 0 && x < 8 && y >= 0 && y < 8)
                matrix[x, y] = value;
        }

        /// <summary>
        /// Returns the column after the text; a character missing from both fonts is a 3-column space.
        /// </summary>
        public int MatrixPrint(int x, int y, string text, Dictionary<string, MatrixChar> customFont = null) => Print(x, y, text, customFont, (px, py) => MatrixSetPoint(px, py, true));

        /// <summary>
        /// Resets every pixel to the default Color, with all channels 0.
        /// </summary>
        public void RGBMatrixClear() => Array.Clear(rgbMatrix, 0, rgbMatrix.Length);

        public void RGBMatrixSetPoint(int x, int y, Color value)
        {
            if (x >= 0 && x < 8 && y >= 0 && y < 8)
                rgbMatrix[x, y] = value;
        }

        /// <summary>
        /// Same layout as MatrixPrint; each lit point gets color.
        /// </summary>
        public int RGBMatrixPrint(int x, int y, string text, Color color, Dictionary<string, MatrixChar> customFont = null) => Print(x, y, text, customFont, (px, py) => RGBMatrixSetPoint(px, py, color));

        /// <summary>
        /// Starts a graphic LCD frame: every LCD is cleared.
        /// </summary>
        public void Capture()
        {
            // Clear also puts the CLEAR sub-command first in each frame.
            foreach (var lcd in lcds)
                lcd.Clear();
        }

        /// <summary>
        /// Ends the frame: the next Send shows it.
        /// </summary>
        public void End() => lcdFrames = lcds.Select(i => i.Commands.ToArray()).ToArray();

        /// <summary>
        /// Draws on every LCD of the frame the lines joining the first percent (0-100) of the shape's path.
        /// </summary>
        public void DrawShape(List<ShapeStep> shape, float percent, int xoffset, int yoffset)
        {
            // Percent is clamped to 0-100. With 11 points and 50 %, round(10 × 50 / 100) = 5 lines
            // join points 0 to 5. A shape with no points gives a negative count, so nothing is
            // drawn.
            var lines = (int)Math.Round((shape.Count - 1) * Math.Max(0, Math.Min(100, percent)) / 100);
            for (var i = 0; i < lines; i++)
                foreach (var lcd in lcds)
                    lcd.DrawLine(shape[i].X + xoffset, shape[i].Y + yoffset, shape[i + 1].X + xoffset, shape[i + 1].Y + yoffset);
        }

        /// <summary>
        /// Each key names one output. Its packet is compared with lastSent[key], so each output is
        /// resent only when its own bytes change.
        /// </summary>
        private IEnumerable<(string, byte[])> Packets()
        {
            var tm = device.TM1638ModulesCount;
            if (tm > 0)
            {
                // 3 bytes per TM1638 module, from LedBytes for the screen that ScreenMap assigns
                // to it.
                yield return ("leds", Packet(PROTOCOL_COMMAND_SENDDISPLAY, Enumerable.Range(0, tm).SelectMany(i => LedBytes(ModuleScreen(i)))));
                // 8 text bytes per TM1638 module, in module order.
                yield return ("text", Packet(PROTOCOL_COMMAND_SENDTEXT, Enumerable.Range(0, tm).SelectMany(i => TextBytes(ModuleScreen(i).Text))));
            }
            // Simple modules are numbered after the TM1638 ones, starting at index tm. Each sends
            // its intensity byte, then 8 text bytes.
            if (device.SimpleModuleCount > 0)
                yield return ("simple", Packet(PROTOCOL_COMMAND_SENDSIMPLEDISPLAY, Enumerable.Range(tm, device.SimpleModuleCount).SelectMany(i => new[] { (byte)ModuleScreen(i).Intensity }.Concat(TextBytes(ModuleScreen(i).Text)))));
            // 3 bytes per LED, scaled by RGBIntensity.
            if (device.RGBLedsCount > 0)
                yield return ("rgb", Packet(PROTOCOL_COMMAND_SENDRGB, Enumerable.Range(0, device.RGBLedsCount).SelectMany(i => Rgb(GetRGBLedColor(i)))));
            if (device.ContainsFeature(PROTOCOL_COMMAND_SENDLEDMATRIX))
            {
                var rows = new byte[8];
                // Each lit point sets bit rx of row ry after rotation; with one turn, point (0,0)
                // sets bit 7 of row 0.
                Points(MatrixRotations, (x, y, rx, ry) => rows[ry] |= (byte)(matrix[x, y] ? 1 << rx : 0));
                // The command byte is repeated as the first data byte, then the intensity and the
                // 8 rows follow.
                yield return ("matrix", Packet(PROTOCOL_COMMAND_SENDLEDMATRIX, new[] { PROTOCOL_COMMAND_SENDLEDMATRIX, (byte)MatrixIntensity }.Concat(rows)));
            }
            if (device.ContainsFeature("rgbmatrix"))
            {
                var pixels = new Color[64];
                // Rotated pixels are stored row by row, giving 64 × 3 = 192 colour bytes after the
                // sub-command.
                Points(RGBMatrixRotations, (x, y, rx, ry) => pixels[ry * 8 + rx] = rgbMatrix[x, y]);
                yield return ("rgbmatrix", Packet(PROTOCOL_COMMAND_SENDLEDMATRIX, new[] { PROTOCOL_COMMAND_SENDMATRIXRGB }.Concat(pixels.SelectMany(Rgb))));
            }
            // Only frames finished by End are sent: the LCD index, the drawing commands, then
            // DISPLAY.
            for (var i = 0; i < lcdFrames.Length; i++)
                yield return ("lcd" + i, Packet(PROTOCOL_COMMAND_NOKIALCD, new[] { (byte)i }.Concat(lcdFrames[i]).Concat(new[] { PROTOCOL_COMMAND_NOKIALCD_DISPLAY })));
            // One clamped byte per motor the device has.
            if (device.MotorsCount > 0)
                yield return ("motors", Packet(PROTOCOL_COMMAND_MOTORS, new[] { PROTOCOL_COMMAND_MOTORS_SENDDATA }.Concat(Enumerable.Range(0, device.MotorsCount).Select(i => Clamp(i < motors.Count ? motors[i] : 0)))));
            if (device.ContainsFeature(PROTOCOL_COMMAND_TACHIMETER))
            {
                // Both values are clamped to 16 bits. Speedo 200 with Linedivisor 2 sends speed
                // 100.
                int hz = TachFrequency(), speed = (int)Math.Max(0, Math.Min(65535, Speedo / Linedivisor));
                // High byte first: 300 Hz becomes bytes 1 and 44.
                yield return ("tach", Packet(PROTOCOL_COMMAND_TACHIMETER, (byte)(hz >> 8), (byte)hz, (byte)(speed >> 8), (byte)speed));
            }
            if (device.ContainsFeature(PROTOCOL_COMMAND_BOOST))
                yield return ("boost", Packet(PROTOCOL_COMMAND_BOOST, Clamp(Boost ?? 0), Clamp(Temp ?? 0), Clamp(Consumption ?? 0)));
        }

        /// <summary>
        /// The device answers GETBUTTONS with a byte per TM1638 module then a bit per additional button,
        /// and ROTARYENCODER READ with a byte per encoder; each change raises its event.
        /// </summary>
        private void ReadInputs()
        {
            // When ReadButtons is off, nothing is written or read, and the stored states stay as
            // they were.
            if (!ReadButtons)
                return;
            var tm = device.TM1638ModulesCount;
            if (buttons.Length > 0)
            {
                port.Write(PROTOCOL_COMMAND_HEADER, PROTOCOL_COMMAND_GETBUTTONS);
                // Each byte waits on the port's ReadByte. A timeout throws up to Send, which
                // treats the device as lost.
                var read = Read(buttons.Length);
                // A module's event is raised only when its whole byte differs, and it carries the
                // new byte.
                for (var m = 0; m < tm; m++)
                    if (read[m] != buttons[m])
                        TM1638_ButtonChanged?.Invoke(this, m, (Buttons)read[m]);
                // Additional buttons start at byte tm; button 9 is bit 1 of byte tm + 1.
                RaiseBits(buttons, read, tm, device.AdditionalButtonsCount, AdditionalButtonChanged);
                // Stored after the events, so the next read is compared with this one.
                buttons = read;
            }
            if (encoders.Length > 0)
            {
                port.Write(PROTOCOL_COMMAND_HEADER, PROTOCOL_COMMAND_ROTARYENCODER, PROTOCOL_COMMAND_ROTARYENCODER_READ);
                var read = Read(encoders.Length);
                // Every bit of every encoder byte is compared; the index is byte × 8 + bit.
                RaiseBits(encoders, read, 0, read.Length * 8, EncoderButtonChanged);
                encoders = read;
            }
        }

        private byte[] Read(int count) => Enumerable.Range(0, count).Select(i => port.ReadByte()).ToArray();

        /// <summary>
        /// Bit i is read from byte from + i / 8 at position i % 8 of both arrays.
        /// </summary>
        private void RaiseBits(byte[] old, byte[] now, int from, int bits, AdditionalButtonsChangedDelegate raise)
        {
            for (var i = 0; i < bits; i++)
            {
                bool was = (old[from + i / 8] >> (i % 8) & 1) != 0, pressed = (now[from + i / 8] >> (i % 8) & 1) != 0;
                if (was != pressed)
                    raise?.Invoke(this, i, pressed);
            }
        }

        /// <summary>
        /// Sparks per second of a four-stroke engine, the RPM corrected by the calibration delta
        /// interpolated between the points around it.
        /// </summary>
        private int TachFrequency()
        {
            // Sorted by RPM so the nearest point below and above the current RPM can be picked.
            var points = tachCalibrationPoints.OrderBy(i => i.RPM).ToList();
            var below = points.LastOrDefault(i => i.RPM <= rpm);
            var above = points.FirstOrDefault(i => i.RPM > rpm);
            // Below the first point, that point's delta is used; above the last, the last point's
            // delta. With points (1000, +50) and (3000, +150) at 2000 RPM: 50 + 100 × 1000 / 2000
            // = 100.
            double delta = below == null ? above?.Delta ?? 0 : above == null ? below.Delta : below.Delta + (above.Delta - below.Delta) * (rpm - below.RPM) / (double)(above.RPM - below.RPM);
            // Continuing the example with 4 cylinders: (2000 + 100) × 4 / 120 = 70 Hz, clamped to
            // 0-65535.
            return (int)Math.Max(0, Math.Min(65535, (rpm + delta) * tachCylinders / 120));
        }

        private void ComportScanner_CanBeScanned(object sender, ScanArgs e)
        {
            // Read once, so the null check and the PortName read use the same port even if Close
            // clears the field.
            var p = port;
            if (p != null && p.PortName == e.PortName)
            {
                e.PortIsBusy = true;
                // The configured device name is given as the reason the port is busy.
                e.BusyReason = Settings.deviceName;
            }
        }

        private Screen S(int index)
        {
            // Creates blank screens up to the index, so reads and writes never fail on a new
            // index.
            while (screens.Count <= index)
                screens.Add(new Screen());
            return screens[index];
        }

        /// <summary>
        /// Entries past the end of ScreenMap fall back to screen i on module i.
        /// </summary>
        private Screen ModuleScreen(int module) => S(ScreenMap != null && module < ScreenMap.Count ? ScreenMap[module] : module);

        private void Modules(Action<int> action)
        {
            for (var i = 0; i < Math.Max(GetModuleCount(), screens.Count); i++)
                action(i);
        }

        /// <summary>
        /// Each channel is scaled in integers; 200 at 50 % becomes 100.
        /// </summary>
        private IEnumerable<byte> Rgb(Color c) => new[] { c.R, c.G, c.B }.Select(i => (byte)(i * RGBIntensity / 100));

        /// <summary>
        /// 300 becomes 255 and -5 becomes 0.
        /// </summary>
        private static byte Clamp(double value) => (byte)Math.Max(0, Math.Min(255, value));

        /// <summary>
        /// Every packet starts with the header, then its command byte.
        /// </summary>
        private static byte[] Packet(byte command, IEnumerable<byte> data) => new[] { PROTOCOL_COMMAND_HEADER, command }.Concat(data).ToArray();

        private static byte[] Packet(byte command, params byte[] data) => Packet(command, (IEnumerable<byte>)data);

        /// <summary>
        /// Pads or cuts to 8 characters; "GEAR 3" is sent as "GEAR 3" followed by two spaces.
        /// </summary>
        private static IEnumerable<byte> TextBytes(string text) => encoding.GetBytes(text.PadRight(8).Substring(0, 8));

        /// <summary>
        /// Intensity (bit 7: screen upside down), then the red and the green LED of each position as bits.
        /// </summary>
        private static byte[] LedBytes(Screen s)
        {
            byte red = 0, green = 0;
            for (var i = 0; i < 8; i++)
            {
                // With InvertedLeds, the low bit of every colour but Yellow and None is flipped.
                var c = s.InvertedLeds && s.Leds[i] != LedColor.Yellow && s.Leds[i] != LedColor.None ? (LedColor)((int)s.Leds[i] ^ 1) : s.Leds[i];
                // LED i sets bit i; Red at 0 and Yellow at 1 give red 0b11 and green 0b10.
                if (c == LedColor.Red || c == LedColor.Yellow) red |= (byte)(1 << i);
                if (c == LedColor.Green || c == LedColor.Yellow) green |= (byte)(1 << i);
            }
            // Intensity 7 on an upside-down screen is sent as 0x87.
            return new[] { (byte)(s.Intensity | (s.InvertedScreen ? 0x80 : 0)), red, green };
        }

        /// <summary>
        /// Each point of the 8×8 matrix with where it lands after turns quarter turns clockwise.
        /// </summary>
        private static void Points(int turns, Action<int, int, int, int> action)
        {
            for (var x = 0; x < 8; x++)
                for (var y = 0; y < 8; y++)
                {
                    int rx = x, ry = y;
                    // Each quarter turn maps (rx, ry) to (7 - ry, rx), so (0,0) goes to (7,0),
                    // (7,7), then (0,7). Because of & 3, -1 turn acts like 3.
                    for (var t = 0; t < (turns & 3); t++)
                    {
                        var old = rx;
                        rx = 7 - ry;
                        ry = old;
                    }
                    action(x, y, rx, ry);
                }
        }

        private static int Print(int x, int y, string text, Dictionary<string, MatrixChar> font, Action<int, int> set)
        {
            foreach (var c in text ?? "")
            {
                var key = c.ToString();
                // The custom font is checked first, then DefaultFont. A missing character becomes
                // 3 blank columns.
                var glyph = font != null && font.ContainsKey(key) ? font[key] : DefaultFont.TryGetValue(key, out var g) ? g : new MatrixChar { Columns = new byte[3] };
                // Bit row of each column lights (x + col, y + row), so a glyph is 8 rows tall at
                // most.
                for (var col = 0; col < glyph.Columns.Length; col++)
                    for (var row = 0; row < 8; row++)
                        if ((glyph.Columns[col] >> row & 1) != 0)
                            set(x + col, y + row);
                // One blank column separates characters, so a 5-column glyph moves x by 6.
                x += glyph.Columns.Length + 1;
            }
            return x;
        }

        private class Screen
        {
            public string Text = "";
            public LedColor[] Leds = Enumerable.Repeat(LedColor.None, 8).ToArray();
            /// <summary>
            /// Every new screen starts with this intensity, no text and all 8 LEDs off.
            /// </summary>
            public int Intensity = 7;
            public bool InvertedScreen, InvertedLeds;
        }

        /// <summary>
        /// Raised by the scanner for each port before it opens it; a controller using the port marks it busy.
        /// </summary>
        public class ScanArgs : EventArgs
        {
            /// <summary>
            /// The scanner creates one per port; PortIsBusy starts false until a controller claims
            /// the port.
            /// </summary>
            public ScanArgs(string portName)
            {
                PortName = portName;
            }

            public string PortName { get; }

            public bool PortIsBusy { get; set; }

            public string BusyReason { get; set; }
        }
    }
}
