/*
 * Drives a WPF window that turns an Arduino sketch into an editable form, then saves, compiles and
 * flashes it. LoadSketch reads every line of the .ino file into TemplateContent and turns each
 * line carrying a trailing //{json} comment into a TemplateEntry; these are grouped for display,
 * and their NCalc conditions decide which entries are enabled. SaveSketch writes the lines back,
 * regenerating each entry's code from its current value. The upload handler chains settings save,
 * sketch save, a serial probe, arduino-builder and avrdude, with tool output marshalled back to
 * the UI thread. Presets hold entry values plus board and port choices, for profile files, the
 * last-session prompt and a ten-item upload history.
 */
using Microsoft.Win32;
using MahApps.Metro.Controls.Dialogs;
using Newtonsoft.Json;
using PropertyTools.Wpf;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Printing;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using TemplateFiller.PinoutControls;
using WoteverCommon;
using WoteverCommon.Extensions;

namespace TemplateFiller
{
    public partial class MainWindow
    {
        #region "Public properties"
        /// <summary>
        /// Loaded from the JSON settings file before the window is built and written back by
        /// SaveSettings; MainWindow_Loaded reads its LastPreset and UpdateUploadHistory edits its
        /// RecentUploads list.
        /// </summary>
        public ApplicationSettings Settings { get; private set; }

        /// <summary>
        /// Entries grouped by their Group value, without autodefine and uniqueid entries;
        /// RefreshGroups filters this list into the DataContext, and a group may carry an image
        /// from the sketch's GroupPictures folder.
        /// </summary>
        public List<TemplateItemsGroup> TemplateGroups { get; private set; }

        /// <summary>
        /// Lookup from entry Name to its line, used by Ex_EvaluateParameter to resolve names inside
        /// conditions. It is built with ToDictionary, so two entries sharing a Name make LoadSketch
        /// throw.
        /// </summary>
        public Dictionary<string, FileLine> TemplateContentDict { get; private set; }
        #endregion

        #region "Fields and properties"
        /// <summary>
        /// Path of the sketch being edited; set in the constructor before LoadSketch and reused by
        /// SaveSketch, the compile step and the IDE launch.
        /// </summary>
        string filename = null;
        /// <summary>
        /// Marker files: when one is present the libraries or the IDE count as installed and the
        /// upload panel is enabled; the constructor only checks whether they exist.
        /// </summary>
        string libVersionFlag = ".\\ArduinoIDE\\InstallLibrariesSuccessfull_V1.txt";
        string ideVersionFlag = ".\\ArduinoIDE\\InstallSuccessfull_V3.txt";
        /// <summary>
        /// Port list as last seen by the detection timer; DetectTimer_Tick compares each new scan
        /// against it to decide whether the combo box needs refreshing.
        /// </summary>
        private List<SerialPortDescription> ports;
        private DispatcherTimer detectTimer;
        /// <summary>
        /// While true, Entry_PropertyChanged ignores Value and Condition changes, so bulk edits in
        /// ApplyValues and SaveSketch do not re-run every condition and preview update once per
        /// entry.
        /// </summary>
        private bool suspendUpdates = false;
        /// <summary>
        /// Kept so cancelbutton_Click can kill the running avrdude or arduino-builder process.
        /// </summary>
        private Process uploadProcess;
        private Process buildProcess;
        /// <summary>
        /// Last port scan started by the timer; OnClosing waits on it so a scan does not outlive
        /// the window.
        /// </summary>
        private Task detectTask;
        /// <summary>
        /// Debounce timer for the filter box: each keystroke restarts it, and its tick refreshes
        /// the groups once and stops.
        /// </summary>
        private DispatcherTimer filterTimer;

        /// <summary>
        /// Returns the total size of the Intel HEX data in the file.
        /// </summary>
        static int HexFileSize(IEnumerable<string> hexFileContents)
        {
            // Sum up the total size of Intel HEX data.
            return hexFileContents.Sum(
                // Parse the line as an Intel HEX string and get the byte count.
                i => IntelHexFormatReader.HexFileLineParser.ParseLine(i).ByteCount);
        }

        /// <summary>
        /// Every line of the sketch in file order; plain lines have a null entry, and SaveSketch
        /// relies on this order to rebuild the file line by line.
        /// </summary>
        List<FileLine> TemplateContent { get; set; }
        #endregion

        #region "Microcontroller helper code"
        /// <summary>
        /// Ask for an arduino micro reset by sending the (magic) speed "1200" on the port
        /// This will force the arduino to reset and wait for firmware for a little while
        /// It will in return create a new communication port with an incremented id
        /// searching for this id we'll know where to upload on.
        /// </summary>
        /// <param name="comPort"></param>
        /// <returns>next serial port</returns>
        public string MicroReset(string comPort)
        {
            // Get all com ports
            var actualComports = SerialPort.GetPortNames().OrderBy(i => i);

            // Open serial port at 1200 on given com port to ask for micro reset action
            SerialPort sp = new SerialPort(comPort);
            sp.BaudRate = 1200;
            // Open can throw, for example when the port is already in use; it runs before the try
            // block, so that exception goes straight to the caller, which for uploads is
            // DoAvrDude.
            sp.Open();

            try
            {
                // Wait for a 5 second max
                var now = DateTime.Now;
                // Polls about every 10 ms until 5 seconds have passed; a null return means no new
                // port name showed up, and DoAvrDude then reports that the port cannot be found.
                while ((DateTime.Now - now).TotalSeconds < 5)
                {
                    // Get new com ports
                    var comports = SerialPort.GetPortNames().OrderBy(i => i);

                    // Get first port that was not present before the reset
                    var portStartsWithName = comports.FirstOrDefault(i => !actualComports.Contains(i));
                    if (portStartsWithName != null) return portStartsWithName;

                    Thread.Sleep(10);
                }
                return null;
            }
            finally
            {
                // Always release micro reset
                try
                {
                    // Close failures are swallowed so they cannot replace the port name or null
                    // already being returned.
                    sp.Close();
                }
                catch
                { }
            }
        }
        #endregion

        #region Constructor and load
        /// <summary>
        /// Order matters here: settings are loaded before InitializeComponent so MainWindow_Loaded
        /// can read LastPreset, and TemplateContent is created before any board selection or sketch
        /// load touches it. The constructor then sets up the port list, both timers and the board
        /// table, checks the install markers, and finally locates and loads the sketch.
        /// </summary>
        public MainWindow()
        {
            LoadSettings();
            this.Loaded += MainWindow_Loaded;
            InitializeComponent();
            TemplateContent = new List<FileLine>();

            ports = SerialPortDescription.GetPorts();
            Comport.ItemsSource = ports;

            // Timer to detect com ports present changes
            detectTimer = new DispatcherTimer();
            // Every 0.5 s DetectTimer_Tick rescans serial ports on a background task.
            detectTimer.Interval = TimeSpan.FromSeconds(0.5);
            detectTimer.Tick += DetectTimer_Tick;
            detectTimer.Start();

            // Filter timer
            filterTimer = new DispatcherTimer();
            // Not started here; TextBox_TextChanged starts it, so the filter is applied 0.2 s
            // after the last keystroke.
            filterTimer.Interval = TimeSpan.FromSeconds(0.2);
            filterTimer.Tick += filterTimer_Tick;

            // Boards definition
            Boards.ItemsSource = new List<ArduinoBoard>
            {
                new ArduinoBoard()
                {
                    // MaxSize is the flash limit in bytes that the compiled HEX data is checked
                    // against before upload, e.g. 30720 for the Nano and 32256 for the UNO. Code
                    // is passed to arduino-builder as -fqbn, and the two 32U4 boards use
                    // MicroReset as ComProvider to find the port to flash.
                    Id="nanoold",
                    Code="arduino:avr:nano:cpu=atmega328",
                    Name="Arduino Nano (ATMega328), old bootloader",
                    AvrDudeProtocol="atmega328p",
                    UploadSpeed=57600,
                    PreviewControl=new TemplateFiller.PinoutControls.Nano(),
                    MaxSize=30720
                },
                new ArduinoBoard()
                {
                    Id="nano",
                    Code="arduino:avr:nano:cpu=atmega328",
                    Name="Arduino Nano (ATMega328), new bootloader",
                    AvrDudeProtocol="atmega328p",
                    UploadSpeed=115200,
                    PreviewControl=new TemplateFiller.PinoutControls.Nano(),
                    MaxSize=30720
                },
                new ArduinoBoard()
                {
                    Id="uno",
                    Code="arduino:avr:uno",
                    Name="Arduino UNO (ATMega328p)",
                    AvrDudeProtocol="atmega328p",
                    UploadSpeed=115200,
                    PreviewControl=new TemplateFiller.PinoutControls.Uno(),
                    MaxSize=32256
                },
                new ArduinoBoard()
                {
                    Id="mega2560",
                    Code="arduino:avr:mega:cpu=atmega2560",
                    Name="Arduino MEGA 2560 (ATMega2560)",
                    AvrDudeProtocol="atmega2560",
                    UploadSpeed=115200,
                    AdditionnalAvrDudeArgs = "-cwiring",
                    PreviewControl=new TemplateFiller.PinoutControls.Mega(),
                    MaxSize=253952
                },
                new ArduinoBoard()
                {
                    Id="duemilanove",
                    Code="arduino:avr:diecimila:cpu=atmega328",
                    Name="Arduino Duemilanove (ATMega328)",
                    AvrDudeProtocol="atmega328p",
                    UploadSpeed=57600,
                    PreviewControl=new TemplateFiller.PinoutControls.Uno(),
                    MaxSize=30720
                },
                new ArduinoBoard()
                {
                    Id="promicro",
                    AllowCustomUsbName=true,
                    Code="arduino:avr:micro",
                    Name="Arduino Pro Micro (ATMega32U4)",
                    AvrDudeProtocol="atmega32u4",
                    UploadSpeed=57600,
                    AvrDudeProgrammer="avr109",
                    ComProvider = MicroReset,
                    PreviewControl=new TemplateFiller.PinoutControls.Micro(),
                    MaxSize=28672
                },
                new ArduinoBoard()
                {
                    Id="leonardo",
                    AllowCustomUsbName=true,
                    Code="arduino:avr:leonardo",
                    Name="Arduino Leonardo (ATMega32U4)",
                    AvrDudeProtocol="atmega32u4",
                    UploadSpeed=57600,
                    AvrDudeProgrammer="avr109",
                    ComProvider = MicroReset,
                    PreviewControl=new TemplateFiller.PinoutControls.Leonardo(),
                    MaxSize=28672
                },
            };

            // The first board in the table, the old-bootloader Nano, is the default selection.
            Boards.SelectedIndex = 0;

            // The result panel starts hidden; ResetProcessDisplay shows it when a build, upload or
            // dump begins.
            okbutton.Visibility = Visibility.Collapsed;
            wait.Visibility = Visibility.Collapsed;

            // panUpload stays disabled unless a marker file exists or the install script creates
            // it; either of the two checks can enable it.
            if (!File.Exists(ideVersionFlag))
            {
                if (MessageBox.Show("Arduino is not installed or up to date, do you want to download it now ?", "Arduino install", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    // The window blocks until the install script exits, then re-checks the marker
                    // file to decide success instead of reading the script's exit code.
                    var exec = Process.Start(".\\_Utilities\\InstallArduino.bat");
                    exec.WaitForExit();
                    if (File.Exists(ideVersionFlag))
                    {
                        MessageBox.Show("Install successful");
                        panUpload.IsEnabled = true;
                    }
                    else
                    {
                        MessageBox.Show("Install failed");
                    }
                }
            }
            else panUpload.IsEnabled = true;

            if (!File.Exists(libVersionFlag))
            {
                if (MessageBox.Show("Arduino libraries are not installed or up to date, do you want to update them now ?", "Arduino libraries install", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    // Both prompts run the same install script; success here is judged only by
                    // whether the library marker file exists afterwards.
                    var exec = Process.Start(".\\_Utilities\\InstallArduino.bat");
                    exec.WaitForExit();
                    if (File.Exists(libVersionFlag))
                    {
                        MessageBox.Show("Install successful");
                        panUpload.IsEnabled = true;
                    }
                    else
                    {
                        MessageBox.Show("Install failed");
                    }
                }
            }
            else panUpload.IsEnabled = true;


            // The sketch is looked for in a subfolder, then in the working directory, then through
            // a file dialog; cancelling the dialog shuts the application down since there is
            // nothing to edit.
            if (File.Exists(".\\DisplayClientV2\\DisplayClientV2.ino"))
            {
                filename = ".\\DisplayClientV2\\DisplayClientV2.ino";
                this.LoadSketch();
            }
            else if (File.Exists(".\\DisplayClientV2.ino"))
            {
                filename = ".\\DisplayClientV2.ino";
                this.LoadSketch();
            }
            else
            {
                var ofd = new OpenFileDialog();
                ofd.Filter = "Sketch File (*.ino)|*.ino";
                ofd.InitialDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                if (ofd.ShowDialog() ?? false)
                {
                    filename = ofd.FileName;
                    this.LoadSketch();
                }
                else
                {
                    Application.Current.Shutdown();
                }
            }
        }

        /// <summary>
        /// Stopping after one refresh makes the timer fire once per burst of typing.
        /// </summary>
        private void filterTimer_Tick(object sender, EventArgs e)
        {
            this.RefreshGroups();
            filterTimer.Stop();
        }

        /// <summary>
        /// Runs after the sketch has been loaded with its defaults. If the saved LastPreset differs
        /// in any shared value from the current form, the RestoreLastPreset dialog is shown, and
        /// unless it reports fromScratch the last preset is loaded back.
        /// </summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (Settings.LastPreset != null)
            {
                var currentPreset = this.CurrentSettingsToPreset();
                if (!ArePresetsEquals(Settings.LastPreset, currentPreset))
                {
                    RestoreLastPreset rlp = new RestoreLastPreset();
                    rlp.Owner = this;
                    rlp.ShowDialog();
                    if (!rlp.fromScratch)
                    {
                        this.LoadPreset(Settings.LastPreset);
                    }
                }
            }
        }

        /// <summary>
        /// Compares only entry values matched by Name, and entries missing from targetPreset are
        /// skipped, so the test is one-way: a source with A=1, B=2 against a target holding only
        /// A=1 counts as equal, while A=1 against A=0 does not. Board, port and custom-name
        /// settings are not compared.
        /// </summary>
        public bool ArePresetsEquals(PresetV2 sourcePreset, PresetV2 targetPreset)
        {
            foreach (var item in sourcePreset.Content)
            {
                var target = targetPreset.Content.FirstOrDefault(i => i.Name == item.Name);
                if (target != null && target.Value != item.Value) return false;
            }
            return true;
        }

        #endregion

        #region Load and save settings
        private void LoadSettings()
        {
            try
            {
                // A null result or any exception while reading gives default settings, so a broken
                // settings file never stops start-up.
                Settings = JsonExtensions.FromJsonFile<ApplicationSettings>(GetSettingsPath()) ?? new ApplicationSettings();
            }
            catch (Exception)
            {
                Settings = new ApplicationSettings();
            }
        }

        private void SaveSettings()
        {
            // LastPreset is refreshed on every save, so the settings file always holds the form as
            // it stood at that moment, which MainWindow_Loaded offers back on the next start.
            Settings.LastPreset = CurrentSettingsToPreset();

            try
            {
                Settings.ToJsonFile(GetSettingsPath(), false);
            }
            catch (Exception ex)
            {
                // Save errors are shown, not thrown, so callers such as the upload handler carry
                // on.
                MessageBox.Show("Cound not save settings " + ex.Message);
            }
        }

        private static string GetSettingsPath()
        {
            // The file lives in a fixed subfolder of the user's Personal (Documents) folder, not
            // next to the executable.
            var settingPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "SimHub", "arduinosetupsettings.json");
            return settingPath;
        }
        #endregion

        #region Timers for UI update
        /// <summary>
        /// Saves settings, disables the detection timer so no new scan starts, then waits for a
        /// scan already running before the window closes.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            this.SaveSettings();
            detectTimer.IsEnabled = false;
            detectTask?.Wait();
            base.OnClosing(e);
        }

        /// <summary>
        /// Scans run on a thread pool thread because GetPorts queries WMI. Lists are compared by
        /// port names joined with '|', so 'COM3|COM4' against 'COM3' counts as a change while
        /// description changes alone do not. The combo box and ports are updated on the UI thread.
        /// </summary>
        private void DetectTimer_Tick(object sender, EventArgs e)
        {
            detectTask = Task.Run(() =>
            {
                var newports = SerialPortDescription.GetPorts();
                if (string.Join("|", ports.Select(i => i.SerialPortName)) != string.Join("|", newports.Select(i => i.SerialPortName)))
                {
                    Dispatcher.InvokeAsync(() =>
                    {
                        Comport.ItemsSource = SerialPortDescription.GetPorts();
                        ports = newports;
                    }
                    );
                }
            });
        }
        #endregion

        #region Default button

        private void btnDefaults_Click(object sender, RoutedEventArgs e)
        {
            RestoreDefaults();
        }

        /// <summary>
        /// Resets every entry's Value to its DefaultValue and gives uniqueid entries a fresh Guid,
        /// so the next saved sketch carries a new identifier.
        /// </summary>
        private void RestoreDefaults()
        {
            foreach (var item in TemplateContent)
            {
                if (item.entry != null) item.entry.Value = item.entry.DefaultValue;
                if (item.entry?.Type == "uniqueid") item.entry.UniqueId = Guid.NewGuid();
            }
            Refreshdisplay();
        }
        #endregion

        #region Load and save profiles
        /// <summary>
        /// A file whose text starts with '[' is read as a bare list of TemplateEntry values;
        /// anything else is read as a PresetV2, which also restores port, board and custom-name
        /// settings.
        /// </summary>
        private void btnLoadProfile_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = "Profile Files (*.tfp)|*.tfp";
            if (ofd.ShowDialog() ?? false)
            {
                var data = File.ReadAllText(ofd.FileName);
                if (data.StartsWith("["))
                {
                    var pf = JsonConvert.DeserializeObject<List<TemplateEntry>>(data);
                    ApplyValues(pf);
                }
                else
                {
                    var pf = JsonConvert.DeserializeObject<PresetV2>(data);
                    LoadPreset(pf);
                }
            }
            Refreshdisplay();
        }

        /// <summary>
        /// Port and board are selected only when an item with the stored name or Id is present, so
        /// a preset saved for an unplugged port leaves the current port selection as it is.
        /// </summary>
        private void LoadPreset(PresetV2 preset)
        {
            ApplyValues(preset.Content);

            if (preset.SerialPort != null)
            {
                var sp = Comport.ItemsSource.Cast<SerialPortDescription>().FirstOrDefault(i => i.SerialPortName == preset.SerialPort);
                if (sp != null) this.Comport.SelectedItem = sp;
            }
            if (preset.BoardId != null)
            {
                var ab = Boards.ItemsSource.Cast<ArduinoBoard>().FirstOrDefault(i => i.Id == preset.BoardId);
                if (ab != null) this.Boards.SelectedItem = ab;
            }
            cbUseCustomGamepadName.IsChecked = preset.UseCustomName;
            numPid.Value = preset.CustomPid;

            Refreshdisplay();
        }

        /// <summary>
        /// Detaching the DataContext and setting suspendUpdates keeps each Value change from
        /// refreshing bindings and re-running conditions; UpdateEnabled runs once at the end
        /// instead. Entries are matched by Name, null and unknown names are skipped, and a stored
        /// UniqueId replaces the current one only when it is not Guid.Empty.
        /// </summary>
        private void ApplyValues(List<TemplateEntry> profileValues)
        {
            var dt = this.DataContext;
            this.DataContext = null;
            // Keyed by entry Name; duplicate names make ToDictionary throw.
            var dict = TemplateContent.Where(i => i.entry != null).ToDictionary(i => i.entry.Name);
            suspendUpdates = true;
            foreach (var item in profileValues.Where(i => i.Name != null))
            {
                var t = dict.GetValueOrDefault(item.Name, null);
                if (t != null)
                {
                    t.entry.Value = item.Value;
                    if (item.UniqueId != Guid.Empty) t.entry.UniqueId = item.UniqueId;
                }
            }
            this.UpdateEnabled();
            suspendUpdates = false;
            this.DataContext = dt;
        }

        private void btnSaveProfile_Click(object sender, RoutedEventArgs e)
        {
            // Written as indented JSON of a PresetV2; since that text does not start with '[',
            // btnLoadProfile_Click reads it back through LoadPreset.
            SaveFileDialog ofd = new SaveFileDialog();
            ofd.Filter = "Profile Files (*.tfp)|*.tfp";
            if (ofd.ShowDialog() ?? false)
            {
                var preset = CurrentSettingsToPreset();
                File.WriteAllText(ofd.FileName, JsonConvert.SerializeObject(preset, Formatting.Indented));
            }
        }

        private PresetV2 CurrentSettingsToPreset()
        {
            // autodefine entries are left out because their output comes from conditions rather
            // than stored values.
            // The entries are copies, so a preset kept as a backup does not change with the form.
            var preset = new PresetV2 { Content = TemplateContent.Where(i => i.entry != null && i.entry.Type != "autodefine").Select(i => (TemplateEntry)i.entry.JsonClone()).ToList(), UseCustomName = cbUseCustomGamepadName.IsChecked == true, CustomPid = numPid.Value ?? 0, SerialPort = (Comport.SelectedItem as SerialPortDescription)?.SerialPortName, BoardId = (Boards.SelectedItem as ArduinoBoard)?.Id };
            // Title is the label shown in the backup-profiles menu: date, time, board name and,
            // when a port is selected, '@' plus the port name. It reads the selected board's Name,
            // so a board must be selected.
            preset.Title = DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToString("HH:mm") + " : " + (Boards.SelectedItem as ArduinoBoard).Name + (preset.SerialPort != null ? "@" + preset.SerialPort : string.Empty);
            return preset;
        }
        #endregion

        #region Save and export
        private void btnSaveSketch_Click(object sender, RoutedEventArgs e)
        {
            SaveSketch();
        }

        /// <summary>
        /// Returns false without writing when a required value is empty or when building or writing
        /// fails, which lets the upload handler stop early. Each entry line is regenerated as code,
        /// padding and a JSON descriptor; plain lines are copied with trailing spaces trimmed.
        /// suspendUpdates stays set throughout because the loop clears and restores every Value.
        /// </summary>
        bool SaveSketch()
        {
            suspendUpdates = true;

            string currentEntryGroup = null;
            string currentEntrySubGroup = null;
            // Conditions are evaluated once up front so each IsEnabled matches the current values.
            UpdateEnabled();

            foreach (var line in TemplateContent)
            {
                // autodefine and uniqueid entries produce their output without a user value, so
                // only the other types must be filled in.
                if (line.entry != null && line.entry.Type != "autodefine" && line.entry.Type != "uniqueid" && string.IsNullOrWhiteSpace(line.entry.Value))
                {
                    MessageBox.Show(string.Format("Empty parameters for {0}:{1}", line.entry.Group, line.entry.Title), "Export Error");
                    suspendUpdates = false;
                    return false;
                }
            }
            try
            {
                string file = filename;
                StringBuilder sb = new StringBuilder();
                foreach (var line in TemplateContent)
                {
                    if (line.entry != null)
                    {
                        // Blank conditions become null so the autodefine test and the saved JSON
                        // treat them as absent.
                        if (string.IsNullOrWhiteSpace(line.entry.Condition))
                        {
                            line.entry.Condition = null;
                        }

                        string tpl = null;
                        if (line.entry.Type == "autodefine")
                        {
                            // An autodefine entry with a condition becomes '#define NAME',
                            // prefixed with '//' when the condition is false; without a condition
                            // no define is written and the line holds only padding and its JSON.
                            if (line.entry.Condition != null)
                            {
                                var res = Evaluate(line);

                                if (!res)
                                {
                                    sb.Append("//");
                                }
                                tpl = string.Format("#define {0}", line.entry.Name);
                                sb.Append(tpl);
                            }
                        }
                        else if (line.entry.Type == "uniqueid")
                        {
                            // Writes the entry's Guid as a quoted string, so the sketch gets
                            // '#define NAME "<guid>"'.
                            tpl = string.Format("#define {0} \"{1}\"", line.entry.Name, line.entry.UniqueId);
                            sb.Append(tpl);
                        }
                        else
                        {
                            // Template is a composite format string with the value as {0}; without
                            // one the line defaults to '#define NAME value', so Name X with Value
                            // 5 gives '#define X 5'. Trailing spaces from the template are
                            // trimmed.
                            tpl = !string.IsNullOrWhiteSpace(line.entry.Template) ? line.entry.Template : "#define " + line.entry.Name + " {0}";
                            tpl = string.Format(tpl, line.entry.Value).TrimEnd();
                            sb.Append(tpl);
                        }

                        // Pads the code so the JSON comments of one group line up: m is the
                        // longest Name in the group, and spaces is m + 11 minus the code length,
                        // never below 1. For m = 10 and '#define X 5' (11 characters) that gives
                        // 10 spaces.
                        var m = TemplateContent.Where(i => i.entry != null && i.entry.Group == line.entry.Group).Max(i => i.entry.Name.Length);
                        var spaces = Math.Max(1, m + 11 - (tpl?.Length ?? 0));
                        sb.Append(new string(' ', spaces) + "//");
                        var value = line.entry.Value;

                        // Value is cleared before serializing so the JSON comment never stores the
                        // current value; LoadSketch starts from DefaultValue and the value lives
                        // only in the generated code. The serialize round-trip plus JsonClone
                        // gives a detached copy whose Group and SubGroup can be blanked without
                        // touching the live entry.
                        line.entry.Value = null;
                        var d = (TemplateEntry)(JsonConvert.DeserializeObject(JsonConvert.SerializeObject(line.entry), typeof(TemplateEntry))).JsonClone();
                        // Group is written only on the first entry of a run, and SubGroup only where
                        // it changes within the group. LoadSketch fills both from the previous
                        // entry, so the saved file reloads with the same grouping.
                        if (currentEntryGroup == d.Group)
                        {
                            d.Group = null;
                            if (d.SubGroup == currentEntrySubGroup) d.SubGroup = null;
                            else currentEntrySubGroup = d.SubGroup;
                        }
                        else
                        {
                            currentEntryGroup = d.Group;
                            currentEntrySubGroup = d.SubGroup;
                        }
                        sb.AppendLine(JsonConvert.SerializeObject(d));
                        // Restored right away; PropertyChanged fires for both changes but is
                        // ignored while suspendUpdates is set.
                        line.entry.Value = value;
                    }
                    else
                    {
                        sb.AppendLine(line.Line.TrimEnd());
                    }
                }

                // The sketch file is overwritten only after the whole text is built, so an error
                // while building leaves the old file untouched.
                using (var sw = new StreamWriter(file, false))
                {
                    sw.Write(sb.ToString());
                    sw.Flush();
                    sw.Close();
                }

            }
            catch (Exception ex)
            {
                // The full exception text is shown, and suspendUpdates is reset before returning
                // false so later edits are handled again.
                MessageBox.Show(string.Format("An error occured during sketch export {0}", ex.ToString()), "Export Error");
                suspendUpdates = false;
                return false;
            }
            suspendUpdates = false;

            return true;
        }
        #endregion

        #region Value evaluation
        /// <summary>
        /// Evaluate an ncalc expression
        /// <see cref="Ex_EvaluateParameter(string, NCalc.ParameterArgs)"/>
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        private bool Evaluate(FileLine item)
        {
            // Condition must hold an NCalc expression whose result converts to bool; names in it
            // are resolved by Ex_EvaluateParameter. Parse and conversion errors are thrown to the
            // caller, and UpdateEnabled catches them.
            var exp = new NCalc.Expression(item.entry.Condition);
            exp.EvaluateParameter += Ex_EvaluateParameter;
            var res = Convert.ToBoolean(exp.Evaluate());
            return res;
        }

        /// <summary>
        /// Used by ncalc expression parser to retrieve variable value
        /// by their name
        /// </summary>
        private void Ex_EvaluateParameter(string name, NCalc.ParameterArgs args)
        {
            // Values that parse as numbers with the invariant culture are passed to NCalc as
            // doubles, so '1.5' becomes 1.5 and a condition like X > 1 compares numerically; other
            // values stay strings. A name with no matching entry leaves HasResult unset.
            var f = TemplateContentDict.GetValueOrDefault(name, null);
            if (f != null)
            {
                // Value req
                args.HasResult = true;
                // Test if value is numeric
                if (double.TryParse(f.entry.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out double va))
                {
                    args.Result = va;
                }
                else
                {
                    args.Result = f.entry.Value;
                }
            }
        }
        #endregion

        #region Load template, parse, setup inputs
        /// <summary>
        /// A line whose text after '//' is a JSON object that yields a TemplateEntry with a Name
        /// becomes an editable entry starting at its DefaultValue with a fresh UniqueId; every
        /// other line, including one with broken JSON, stays plain text. Afterwards the name
        /// lookup, the entries list and the display groups are built, and conditions are evaluated
        /// once.
        /// </summary>
        private void LoadSketch()
        {
            // Parse .ino file and create list of elements and associated properties from json comments
            string group = null;
            // group and subGroup carry forward: an entry without Group takes the previous entry's,
            // and an entry without SubGroup takes the previous SubGroup unless the group just
            // changed. Entries with A/S, then nothing, then B give A/S, A/S and B with no
            // SubGroup.
            string subGroup = null;
            var lines = File.ReadAllLines(filename);
            foreach (var ll in lines)
            {
                var entry = new FileLine { Line = ll };
                // The match is greedy, so the JSON runs from the first '//{' to the last '}' on
                // the line.
                var rr = @"//({.*})";
                if (Regex.IsMatch(ll, rr))
                {
                    var json = Regex.Match(ll, rr).Groups[1].Value;
                    try
                    {
                        var t = JsonConvert.DeserializeObject<TemplateEntry>(json);
                        if (t != null && t.Name != null)
                        {
                            // Any UniqueId in the comment is replaced by a new Guid; presets and
                            // profiles can put a stored one back through ApplyValues.
                            t.Value = t.DefaultValue;
                            t.UniqueId = Guid.NewGuid();
                            entry.entry = t;
                            entry.entry.Group = entry.entry.Group ?? group;
                            if (group != entry.entry.Group)
                            {
                                group = entry.entry.Group;
                                subGroup = null;
                            }
                            entry.entry.SubGroup = subGroup = entry.entry.SubGroup ?? subGroup;
                        }
                    }
                    catch
                    { }
                }
                TemplateContent.Add(entry);
                // Only entry lines are watched; edits made through the form then re-run conditions
                // and the board preview via Entry_PropertyChanged.
                if (entry.entry != null) entry.entry.PropertyChanged += Entry_PropertyChanged;
            }

            TemplateContentDict = TemplateContent.Where(i => i.entry != null).ToDictionary(i => i.entry.Name);
            // The entries list gives every entry an Edit button that opens it in the property grid.
            entriesList.Values.ItemsSource = TemplateContent.Where(i => i.entry != null).Select(i => i.entry).ToList();

            // Generate groups
            var groups = TemplateContent
                .Where(i => i.entry != null)
                .Select(i => i.entry)
                .Where(i => i.Type != "autodefine" && i.Type != "uniqueid")
                .GroupBy(i => i.Group)
                .Select(i => new TemplateItemsGroup()
                {
                    Entries = i.ToList(),
                    GroupName = i.Key
                })
                .ToList();

            // Set group image from group's image if it exists
            foreach (var g in groups)
            {
                // Looks for a JPEG named after the group in a GroupPictures folder beside the
                // sketch, e.g. GroupPictures\Buttons.jpg for a group named Buttons; groups without
                // one keep no image.
                var path = new FileInfo(Path.Combine(Path.GetDirectoryName(filename), "GroupPictures", g.GroupName + ".jpg")).FullName;
                if (File.Exists(path))
                {
                    g.Image = new BitmapImage(new Uri(path));
                }
            }

            TemplateGroups = groups;

            // RefreshGroups fills the DataContext; UpdateEnabled then sets IsEnabled from
            // conditions and copies DEVICE_NAME into the custom-name box.
            this.RefreshGroups();
            this.UpdateEnabled();
        }
        #endregion

        #region Sorting and displaying
        /// <summary>
        /// A group is shown when its name or any of its entry names contains the filter text,
        /// ignoring case; a matching group keeps all its entries, and a blank filter shows every
        /// group.
        /// </summary>
        private void RefreshGroups()
        {
            // Groups for display, filer displayed content
            this.DataContext = TemplateGroups.
                Where(i => IsMatch(i.GroupName, txtFilter.Text) || i.Entries.Any(j => IsMatch(j.Name, txtFilter.Text)))
                .ToList();
        }

        private bool IsMatch(string text, string filter)
        {
            // Null text counts as an empty string, so an unnamed group matches only a blank
            // filter.
            return string.IsNullOrWhiteSpace(filter) || (text ?? "").ToLower().Contains(filter.ToLower());
        }

        /// <summary>
        /// Setting DataContext to null and back makes every binding read its source again, which is
        /// how values changed in code reach the form. The preview receives the entry of every line,
        /// with null for plain lines.
        /// </summary>
        public void Refreshdisplay()
        {
            var dt = this.DataContext;
            this.DataContext = null;
            this.DataContext = dt;

            // Update preview of board
            var boardpreview = Boards.SelectedValue as ArduinoBoard;
            if (boardpreview == null) return;
            var ctlpreview = boardpreview.PreviewControl;
            if (ctlpreview == null) return;
            ctlpreview.Update(TemplateContent.Select(i => i.entry).ToList());
        }

        /// <summary>
        /// Only Value and Condition edits trigger work: all conditions are re-evaluated, then the
        /// selected board's preview is redrawn.
        /// </summary>
        private void Entry_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value" || e.PropertyName == "Condition")
            {
                if (!suspendUpdates)
                {
                    // Update binded values with conditions
                    UpdateEnabled();

                    // Update preview of board
                    var boardpreview = Boards.SelectedValue as ArduinoBoard;
                    if (boardpreview == null) return;
                    var ctlpreview = boardpreview.PreviewControl;
                    if (ctlpreview == null) return;
                    ctlpreview.Update(TemplateContent.Select(i => i.entry).ToList());
                }
            }
        }

        /// <summary>
        /// Also copies the DEVICE_NAME entry's value into the custom-name box, which the upload
        /// handler reads. An empty Condition means enabled, and a condition that fails to evaluate
        /// also leaves the entry enabled, so a broken expression never hides an input.
        /// </summary>
        public void UpdateEnabled()
        {
            foreach (var item in TemplateContent)
            {
                // If entry is the device name, set the text box value
                if (item.entry?.Name == "DEVICE_NAME")
                {
                    txtCustomName.Text = item.entry.Value;
                }
                // Force update enabled value depending on the condition's result
                if (item.entry != null)
                {
                    if (string.IsNullOrEmpty(item.entry.Condition))
                    {
                        item.entry.IsEnabled = true;
                    }
                    else
                    {
                        try
                        {
                            item.entry.IsEnabled = this.Evaluate(item);
                        }
                        catch
                        {
                            // In case of error, enable it.
                            item.entry.IsEnabled = true;
                        }
                    }
                }
            }
        }
        #endregion

        #region Open in IDE
        private void btnOpenWithArduino_Click(object sender, RoutedEventArgs e)
        {
            OpenInIDE();
        }

        /// <summary>
        /// Saves first so the IDE opens the current values; launch errors and the save result are
        /// ignored.
        /// </summary>
        private void OpenInIDE()
        {
            try
            {
                SaveSketch();
                Process.Start(".\\ArduinoIDE\\arduino-1.6.13\\arduino.exe", filename);
            }
            catch
            { }
        }
        #endregion

        #region Build and upload

        /// <summary>
        /// Steps run in a fixed order and each failure returns early: settings and sketch are
        /// saved, gamepad support is checked, the custom USB name is applied, the history is
        /// updated, the port is probed, the sketch is compiled into a fresh temp folder, its size
        /// is checked and the HEX file is flashed. The finally block always re-enables the form and
        /// shows the OK button.
        /// </summary>
        private async void btnUpload_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Saving settings first records LastPreset even when the upload stops at a later
                // check.
                SaveSettings();
                if (!CheckSerialAndBoard()) return;
                if (!SaveSketch()) return;

                var selectedBoard = Boards.SelectedItem as ArduinoBoard;
                // Both checks call HasInputsEnabled, which evaluates the condition of every input
                // entry until one is true.
                if (HasInputsEnabled() && !selectedBoard.HasGamepadSupport)
                {
                    MessageBox.Show(selectedBoard.Name + " does not support native gamepad/controller.\r\nGames won't see the inputs, only Simhub", "Controller support", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                
                if (HasInputsEnabled() && selectedBoard.HasGamepadSupport && !IsGamepadEnabled())
                {
                    if (MessageBox.Show("Sketch has been configured to use inputs (buttons, encoders ...), but you haven't enabled gamepad support,\r\nDo you want to enable it now ?", "Controller support", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
                    {
                        EnableGamepad();
                        // The sketch is saved again because EnableGamepad changed a value after
                        // the first save.
                        if (!SaveSketch()) return;
                    }
                }

                var selectedPortDescription = Comport.SelectedItem as SerialPortDescription;
                if (selectedBoard.AllowCustomUsbName && cbUseCustomGamepadName.IsChecked == true && string.IsNullOrWhiteSpace(txtCustomName.Text))
                {
                    MessageBox.Show("Please set a custom device name");
                    return;
                }
                var usecustomName = selectedBoard.AllowCustomUsbName && cbUseCustomGamepadName.IsChecked == true;
                var customName = txtCustomName.Text.Trim();
                // numPid is formatted as four uppercase hex digits, so 26 becomes '0x001A' for
                // boards.txt and '001A' for the registry key. numPid.Value must be set, since
                // reading .Value of a null nullable throws.
                var customPid = "0x" + ((int)numPid.Value.Value).ToString("X").PadLeft(4, '0');
                // With a custom name, boards.txt is regenerated and the build targets
                // arduino:avr:custom32u instead of the selected board's Code.
                if (usecustomName) WriteBoardsFile(usecustomName, customName, customPid);
                if (usecustomName) UpdateRegistryName(customName, ((int)numPid.Value.Value).ToString("X").PadLeft(4, '0'));
                UpdateUploadHistory();

                // Progress status bar change
                ResetProcessDisplay();

                // Checking for existing firmware
                lblStatus.Text = "Some safety check first ...";
                // True means the probe found other firmware or a busy port; the upload stops and
                // the result panel is hidden.
                if (await CheckForKnwonDevices(selectedBoard, selectedPortDescription))
                {
                    wait.Visibility = Visibility.Collapsed;
                    return;
                }

                // Compilation step
                lblStatus.Text = "Compiling ...";
                stepName.Text = "Compiling ...";
                // Each build gets a new folder under the temp path named with a Guid, so old
                // output is never reused. The HEX file is expected there as the sketch file name
                // plus '.hex', e.g. DisplayClientV2.ino.hex.
                string builddir = Path.Combine(Path.GetTempPath(), "SimHub-" + Guid.NewGuid().ToString());
                string hexfile = Path.Combine(builddir, new FileInfo(filename).Name + ".hex");
                Directory.CreateDirectory(builddir);

                StringBuilder sArgsBuild = new StringBuilder();

                // Brace placeholders are filled in by string Replace further down; -logger=machine
                // makes the builder print '|||'-separated lines that
                // BuildProcess_OutputDataReceived parses.
                sArgsBuild.Append("-compile");
                sArgsBuild.Append(" -verbose");
                sArgsBuild.Append(" -logger=machine ");

                // Locate hardware dir
                sArgsBuild.Append(" -hardware \"{arduinobasedir}hardware\" ");
                // Locate tools-builder dir, containing scripts and versions info
                sArgsBuild.Append(" -tools \"{arduinobasedir}\\tools-builder\" ");
                // Locate hardware/tools/avr dir, containing avr-gcc and related
                sArgsBuild.Append(" -tools \"{arduinobasedir}hardware\\tools\\avr\" ");
                // Locate builtin libraries
                sArgsBuild.Append(" -built-in-libraries \"{arduinobasedir}libraries\" ");

                // Define target board and build mode
                sArgsBuild.Append(" -fqbn={board} ");
                sArgsBuild.Append(" -ide-version=10613 ");
                sArgsBuild.Append(" -build-path \"{builddir}\" ");
                // Define warning mode to none and max size for compile success
                sArgsBuild.Append(" -warnings=null ");
                sArgsBuild.Append(" -prefs=build.warn_data_percentage=75 ");
                // Define some paths of tools's scripts, clearly not used
                // But filled-in to avoid some errors from the arduino compiling scripts
                sArgsBuild.Append(" \"-prefs=runtime.tools.avrdude.path={arduinobasedir}hardware\\tools\\avr\" ");
                sArgsBuild.Append(" \"-prefs=runtime.tools.avr-gcc.path={arduinobasedir}hardware\\tools\\avr\" ");

                sArgsBuild.Append(" \"" + new FileInfo(filename).FullName + "\"");
                var buildArgs = sArgsBuild.ToString()
                    .Replace("{arduinobasedir}", GetArduinoBaseDir())
                    .Replace("{builddir}", builddir)
                    .Replace("{board}", usecustomName ? "arduino:avr:custom32u" : selectedBoard.Code);
                ProcessStartInfo buildProcessInfo = new ProcessStartInfo
                {
                    FileName = new FileInfo(".\\ArduinoIDE\\arduino-1.6.13\\arduino-builder.exe").FullName,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    Arguments = buildArgs,
                    CreateNoWindow = true
                };

                // Both output streams go to the same handler, and reading starts only after the
                // handlers are attached.
                buildProcess = Process.Start(buildProcessInfo);
                buildProcess.OutputDataReceived += BuildProcess_OutputDataReceived;
                buildProcess.ErrorDataReceived += BuildProcess_OutputDataReceived;
                buildProcess.BeginOutputReadLine();
                buildProcess.BeginErrorReadLine();

                // Waiting on a pool thread keeps the UI thread free to run the Dispatcher.Invoke
                // calls from the output handler.
                await Task.Run(() =>
                {
                    buildProcess.WaitForExit();
                });


                if (buildProcess.ExitCode != 0)
                {
                    MessageBox.Show("Compilation failed.");
                    stepName.Text = "Compilation failed.";
                    return;
                }

                // HexFileSize parses every line as an Intel HEX record and sums their byte counts,
                // so two 16-byte data records and an end record give 32. The total is compared
                // with MaxSize, e.g. 30720 for a Nano.
                int hexfilesize = HexFileSize(File.ReadAllLines(hexfile));
                if (hexfilesize > selectedBoard.MaxSize)
                {
                    MessageBox.Show("Sketch is too large for the target arduino, please disable some devices.");
                    stepName.Text = "Sketch is too large for the target arduino, please disable some devices.";
                    return;
                }

                // Start upload
                lblStatus.Text = "Uploading ...";
                stepName.Text = "Uploading ...";
                // DoAvrDude with its default action 'w' writes the HEX file to the board's flash.
                int exitCode = await DoAvrDude(selectedBoard, selectedPortDescription, hexfile);

                if (exitCode != 0)
                {
                    MessageBox.Show("Upload failed.");
                    return;
                }

                stepName.Text = "Upload successful";
                lblStatus.Text = "Upload successful";


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                wait.Visibility = Visibility.Collapsed;
                return;
            }
            finally
            {
                FinishProcessDisplay();
            }
        }

        /// <summary>
        /// With DTR and RTS raised, opens the selected port, waits 3 s, switches to 500000 baud,
        /// sends '[ver]' and reads what arrived after 100 ms; a reply starting with '[v' is taken
        /// as third-party motion firmware. Returns true to cancel the upload and false to go on.
        /// </summary>
        private async Task<bool> CheckForKnwonDevices(ArduinoBoard selectedBoard, SerialPortDescription selectedPortDescription)
        {
            stepName.Text = "Testing SMC3 ...";
            var sp = new SerialPort(selectedPortDescription.SerialPortName)
            {
                DtrEnable = true,
                RtsEnable = true
            };
            try
            {
                sp.Open();
                await Task.Delay(3000); //Wait for possible opentx uninit
                sp.BaudRate = 500000;
                sp.Write("[ver]");
                await Task.Delay(100);
                string res = sp.ReadExisting();
                if (res.StartsWith("[v"))
                {
                    MessageBox.Show("The arduino seems to be running with SMC3/DofReality motion firmware\nFor your safety upload will be canceled.", "Existing third party firmware", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                    return true;
                }
            }
            catch (UnauthorizedAccessException)
            {
                // Access refused means another program holds the port, and the upload is
                // cancelled.
                MessageBox.Show("The arduino Serial port is already in use.\nMake sure to close any applications using this serial port first.", "Serial port busy", MessageBoxButton.OK, MessageBoxImage.Stop, MessageBoxResult.OK);
                return true;
            }
            catch
            { }
            finally
            {
                // Any other error, such as a read failure, is ignored and the upload goes on; the
                // port is closed whenever it was opened.
                if (sp.IsOpen)
                {
                    sp.Close();
                }
            }

            return false;
        }

        /// <summary>
        /// Sets ENABLE_MICRO_GAMEPAD to '1' on the first entry with that name; without such an
        /// entry nothing changes.
        /// </summary>
        private void EnableGamepad()
        {
            foreach (var item in TemplateContent)
            {
                if (item.entry != null && item.entry.Name == "ENABLE_MICRO_GAMEPAD")
                {
                    item.entry.Value = "1";
                    break;
                }
            }
            Refreshdisplay();
        }

        /// <summary>
        /// Counts as enabled when the INCLUDE_GAMEPAD entry's condition evaluates true; with no
        /// such entry the result is false. Evaluate errors propagate to the upload handler's catch.
        /// </summary>
        private bool IsGamepadEnabled()
        {
            bool result = false;
            foreach (var item in TemplateContent)
            {
                if (item.entry != null && item.entry.Name == "INCLUDE_GAMEPAD")
                {
                    if (Evaluate(item))
                        result = true;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Returns true as soon as one IsInput entry's condition evaluates true.
        /// </summary>
        private bool HasInputsEnabled()
        {
            bool result = false;
            foreach (var item in TemplateContent)
            {
                if (item.entry != null && item.entry.IsInput && Evaluate(item))
                {
                    result = true;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Only an existing joystick key for vendor 9999 and the given product id is edited,
        /// setting the device name Windows shows; no key is created.
        /// </summary>
        private void UpdateRegistryName(string customName, string customPid)
        {
            var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"System\CurrentControlSet\Control\MediaProperties\PrivateProperties\Joystick\OEM\VID_9999&PID_" + customPid, true);
            if (key != null)
            {
                key.SetValue("OEMName", customName);
            }
        }

        /// <summary>
        /// boards.txt is always regenerated from boards.original.txt, so the placeholder product
        /// name and pid are replaced in a pristine copy each time instead of in an already edited
        /// file.
        /// </summary>
        private static void WriteBoardsFile(bool usecustomName, string customName, string customPid)
        {
            string bf = File.ReadAllText(GetArduinoBaseDir() + @"\hardware\arduino\avr\boards.original.txt");

            if (usecustomName)
            {
                bf = bf.Replace("custom32u.build.usb_product=\"Custom Atmega32U\"", "custom32u.build.usb_product=\"" + customName + "\"");
                bf = bf.Replace("custom32u.build.pid=0x9999", "custom32u.build.pid=" + customPid);
            }
            File.WriteAllText(GetArduinoBaseDir() + @"\hardware\arduino\avr\boards.txt", bf);
        }

        /// <summary>
        /// The returned path ends with a separator, which is why the argument templates append
        /// 'hardware' directly after it.
        /// </summary>
        private static string GetArduinoBaseDir()
        {
            return new FileInfo(".\\ArduinoIDE\\arduino-1.6.13\\").FullName;
        }

        /// <summary>
        /// Re-enables the form and swaps the cancel button for the OK button; the result panel
        /// stays open until okbutton_Click hides it.
        /// </summary>
        private void FinishProcessDisplay()
        {
            wait2.Visibility = Visibility.Hidden;
            mainContent.IsEnabled = true;
            okbutton.Visibility = Visibility.Visible;
            cancelbutton.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Disables the form, clears the log and shows the result panel with its cancel button.
        /// </summary>
        private void ResetProcessDisplay()
        {
            mainContent.IsEnabled = false;
            wait2.Visibility = Visibility.Visible;
            rtb.Document.Blocks.Clear();
            okbutton.Visibility = Visibility.Collapsed;
            cancelbutton.Visibility = Visibility.Visible;
            wait.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Runs avrdude against the port returned by the board's ComProvider. action 'w' writes
        /// hexfile to flash and any other value reads flash into it, both as Intel HEX (':i'); -D
        /// skips the chip erase and -V skips verification. Returns avrdude's exit code, or 255 when
        /// no port was found.
        /// </summary>
        public async Task<int> DoAvrDude(ArduinoBoard selectedBoard, SerialPortDescription selectedPortDescription, string hexfile, string action = "w")
        {
            // Some boards needs an early reset
            var comport = selectedBoard.ComProvider(selectedPortDescription.SerialPortName);
            if (string.IsNullOrEmpty(comport))
            {
                MessageBox.Show("Can't find arduino communication port.");
                return 255;
            }
            int exitCode = 0;

            StringBuilder sArgsUpload = new StringBuilder();

            sArgsUpload.Append("-C\"{arduinobasedir}hardware\\tools\\avr/etc/avrdude.conf\" ");
            if (action == "w")
            {
                sArgsUpload.Append("-v -V -p{protocol} -c{programmer} -P{comport} -b{baudrate} -D -Uflash:w:\"{hexfile}\":i " + selectedBoard.AdditionnalAvrDudeArgs);
            }
            else
            {
                sArgsUpload.Append("-v -V -p{protocol} -c{programmer} -P{comport} -b{baudrate} -D -Uflash:r:\"{hexfile}\":i " + selectedBoard.AdditionnalAvrDudeArgs);
            }

            // The programmer defaults to 'arduino' when the board names none; the 32U4 boards use
            // avr109.
            var uploadArgs = sArgsUpload.ToString()
                .Replace("{programmer}", selectedBoard.AvrDudeProgrammer ?? "arduino")
                .Replace("{protocol}", selectedBoard.AvrDudeProtocol)
                .Replace("{baudrate}", selectedBoard.UploadSpeed.ToString())
                .Replace("{comport}", comport)
                .Replace("{hexfile}", hexfile)
                .Replace("{action}", action)
                .Replace("{arduinobasedir}", GetArduinoBaseDir());

            ProcessStartInfo uploadProcessInfo = new ProcessStartInfo
            {
                FileName = new FileInfo(".\\ArduinoIDE\\arduino-1.6.13\\hardware\\tools\\avr\\bin\\avrdude.exe").FullName,
                WorkingDirectory = new FileInfo(".\\ArduinoIDE\\arduino-1.6.13\\hardware\\tools\\avr\\bin\\avrdude.exe").DirectoryName,
                Arguments = uploadArgs,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                CreateNoWindow = true
            };

            uploadProcess = Process.Start(uploadProcessInfo);
            uploadProcess.OutputDataReceived += uploadProcess_OutputDataReceived;
            uploadProcess.ErrorDataReceived += uploadProcess_OutputDataReceived;
            uploadProcess.BeginOutputReadLine();
            uploadProcess.BeginErrorReadLine();

            await Task.Run(() =>
            {
                uploadProcess.WaitForExit();
            });
            // Both bars are set to full once avrdude exits, whatever its exit code.
            pbProgress2.Value = pbProgress.Value = 100;
            exitCode = uploadProcess.ExitCode;
            return exitCode;
        }

        /// <summary>
        /// Removes every saved preset matching the new one in values, board, port, custom PID and
        /// name flag, puts the new preset first and keeps at most ten, so uploading the same setup
        /// twice leaves one copy at the top.
        /// </summary>
        private void UpdateUploadHistory()
        {
            var preset = CurrentSettingsToPreset();

            // Remove the same presets and more a new one to the top
            foreach (var item in Settings.RecentUploads.ToList())
            {
                if (ArePresetsEquals(preset, item))
                    if (item.BoardId == preset.BoardId
                    && item.SerialPort == preset.SerialPort
                    && item.CustomPid == preset.CustomPid
                    && item.UseCustomName == preset.UseCustomName)
                    {
                        // Remove identical
                        Settings.RecentUploads.Remove(item);
                    }
            }
            // Move or add to the top
            Settings.RecentUploads.Insert(0, preset);

            // Clip off at 10
            while (Settings.RecentUploads.Count > 10)
                Settings.RecentUploads.RemoveAt(Settings.RecentUploads.Count - 1);

            // SaveSettings also refreshes LastPreset before writing the history to disk.
            this.SaveSettings();
        }

        /// <summary>
        /// Blank lines are dropped; the rest are posted to the UI thread without waiting.
        /// </summary>
        private void uploadProcess_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (e.Data != null && !string.IsNullOrWhiteSpace(e.Data))
            {
                Dispatcher.InvokeAsync(() =>
                {
                    rtb.SetValue(Block.LineHeightProperty, 10.0);
                    rtb.AppendText(e.Data + "\r\n");
                    rtb.ScrollToEnd();
                });
            }
        }

        /// <summary>
        /// Each builder line is split on '|||'. A three-part line whose first part is '===info' and
        /// second starts with 'Progress' updates the bars: the trimmed third part loses its first
        /// and last characters and the number is halved, so '[50]' shows as 25, leaving the upper
        /// half for the upload. Parse errors there are ignored.
        /// </summary>
        private void BuildProcess_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (e.Data != null)
            {
                string[] data = e.Data.Split(new string[] { "|||" }, StringSplitOptions.None);

                if (data.Length == 3 && data[0].Trim() == "===info" && data[1].Trim().StartsWith("Progress"))
                {
                    try
                    {
                        Dispatcher.Invoke(
                            () =>
                            {
                                // 50% of max
                                pbProgress.Maximum = 100;
                                pbProgress2.Value = pbProgress.Maximum;
                                pbProgress.Value = double.Parse(data[2].Trim().Substring(1).Substring(0, data[2].Trim().Length - 2), CultureInfo.InvariantCulture) / 2;
                                pbProgress2.Value = pbProgress.Value;

                            },
                            System.Windows.Threading.DispatcherPriority.Render
                            );
                    }
                    catch
                    { }
                }
                else
                {
                    Dispatcher.Invoke(() =>
                    {
                        rtb.SetValue(Block.LineHeightProperty, 10.0);
                        if (data.Length > 2)
                        {
                            // The second part is used as a format string and the third, stripped
                            // of brackets, split on spaces and URL-unescaped, as its arguments;
                            // 'Using {0}' with '[a%20b]' logs 'Using a b'. Lines with fewer parts
                            // are logged as they came.
                            rtb.AppendText(string.Format(data[1].Trim(), data[2].Trim().Trim(new char[] { '[', ']' }).Split(' ').Select(i => Uri.UnescapeDataString(i)).ToArray()) + "\r\n");

                        }
                        else
                        {
                            rtb.AppendText(e.Data + "\r\n");
                        }
                        rtb.ScrollToEnd();
                    });
                }
            }
        }

        private void okbutton_Click(object sender, RoutedEventArgs e)
        {
            wait.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Killing a process lets the awaited WaitForExit return so the waiting handler resumes;
        /// errors such as the process having already exited are ignored.
        /// </summary>
        private void cancelbutton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                buildProcess?.Kill();
            }
            catch { }

            try
            {
                uploadProcess?.Kill();
            }
            catch { }
            wait.Visibility = Visibility.Collapsed;
        }
        #endregion

        #region Handle property-form editing
        /// <summary>
        /// The clicked element's DataContext is shown in the property grid; edits there go straight
        /// to that entry and raise its PropertyChanged.
        /// </summary>
        public void editClick(object sender, RoutedEventArgs e)
        {
            pg.SelectedObject = (sender as FrameworkElement).DataContext;
            pgContainer.Visibility = System.Windows.Visibility.Visible;
        }

        private void closepg(object sender, RoutedEventArgs e)
        {
            pgContainer.Visibility = Visibility.Collapsed;
        }
        #endregion

        #region Other handlers
        /// <summary>
        /// The new board's preview control receives the same full entry list, with null for plain
        /// lines.
        /// </summary>
        private void Boards_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Force update of the preview board
            var boardpreview = Boards.SelectedValue as ArduinoBoard;
            if (boardpreview == null) return;
            var ctlpreview = boardpreview.PreviewControl;
            if (ctlpreview == null) return;
            ctlpreview.Update(TemplateContent.Select(i => i.entry).ToList());
        }

        /// <summary>
        /// Prints a fresh instance of the board's preview control type, created with Activator and
        /// filled with the current entries, so the on-screen control is not moved into the print
        /// grid. The copy is scaled to 75 %, laid out with the width and height of pageSize, and
        /// printed only if the dialog is confirmed.
        /// </summary>
        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.PrintDialog printDialog = new System.Windows.Controls.PrintDialog();

            PageMediaSize pageSize = null;

            pageSize = new PageMediaSize(PageMediaSizeName.ISOA4);


            IBoard dup = (Boards.SelectedValue as ArduinoBoard).PreviewControl;
            dup = (Activator.CreateInstance(dup.GetType()) as IBoard);
            dup.Update(TemplateContent.Select(i => i.entry).ToList());
            var control = dup as UserControl;
            Grid grid = new Grid();
            grid.Children.Add(control);
            control.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            control.Margin = new Thickness(10, 50, 10, 0);
            control.LayoutTransform = new ScaleTransform(.75, .75, .5, .5);
            grid.Measure(new System.Windows.Size(pageSize.Width.GetValueOrDefault(), pageSize.Height.GetValueOrDefault()));
            grid.Arrange(new Rect(5, 5, pageSize.Width.GetValueOrDefault(), pageSize.Height.GetValueOrDefault()));

            printDialog.UserPageRangeEnabled = true;
            printDialog.PrintTicket.PageMediaSize = pageSize;
            bool? ok = printDialog.ShowDialog();
            if (ok == true)
            {
                printDialog.PrintVisual(grid, "Simhub Wiring");
            }
        }

        private void btnRestoreDefaults_Click(object sender, RoutedEventArgs e)
        {
            RestoreDefaults();
        }

        private void btnArduinoIde_Click(object sender, RoutedEventArgs e)
        {
            OpenInIDE();
        }

        private void MenuItem_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
        }

        /// <summary>
        /// The backup menu is rebuilt from RecentUploads each time it opens; each item captures its
        /// own preset, so a click loads that one.
        /// </summary>
        private void MenuItem_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            muAutomaticbackupprofiles.Items.Clear();
            muAutomaticbackupprofiles.IsEnabled = Settings.RecentUploads.Count > 0;
            foreach (var item in Settings.RecentUploads)
            {
                PresetV2 preset = item;
                MenuItem mi = new MenuItem()
                {
                    Header = item.Title
                };
                mi.Click += (object s2, RoutedEventArgs e2) =>
                {
                    LoadPreset(preset);
                };
                muAutomaticbackupprofiles.Items.Add(mi);
            }
        }

        /// <summary>
        /// Restarting the timer on each change postpones filtering until typing pauses for 0.2 s.
        /// </summary>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            filterTimer.Stop();
            filterTimer.Start();
        }

        /// <summary>
        /// Opens the button's context menu on a normal click; marking the event handled stops it
        /// from going further.
        /// </summary>
        private void btnAdvanced_Click(object sender, RoutedEventArgs e)
        {
            var fe = sender as FrameworkElement;
            var cm = fe.ContextMenu;
            cm.PlacementTarget = fe;
            cm.IsOpen = true;

            e.Handled = true;
        }
        #endregion

        #region Dumping and reflashing code
        /// <summary>
        /// Shows a message and returns false when no port or no board is selected.
        /// </summary>
        public bool CheckSerialAndBoard()
        {
            if (Comport.SelectedItem == null)
            {
                MessageBox.Show("Please select a com port");
                return false;
            }
            else if (Boards.SelectedItem == null)
            {
                MessageBox.Show("Please select arduino board");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads the board's flash into a HEX file through DoAvrDude with action 'r'. The suggested
        /// name follows yyyy_MM_dd__HH_mm__&lt;board id&gt;@&lt;port&gt;.hex, and the reported size
        /// is the HEX data byte count, not the file length.
        /// </summary>
        private async void btnDumpfirmware_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SaveSettings();
                if (!CheckSerialAndBoard()) return;

                var selectedBoard = Boards.SelectedItem as ArduinoBoard;
                var selectedPortDescription = Comport.SelectedItem as SerialPortDescription;

                SaveFileDialog filedialog = new SaveFileDialog
                {
                    Filter = "HEX Files (*.hex)|*.hex",
                    FileName = DateTime.Now.ToString("yyyy_MM_dd") + "__"
                    + DateTime.Now.ToString("HH_mm") + "__"
                    + selectedBoard.Id + "@" + selectedPortDescription.SerialPortName
                    + ".hex"
                };
                if (filedialog.ShowDialog() ?? false)
                {
                    // Progress status bar change
                    ResetProcessDisplay();

                    // Start download
                    lblStatus.Text = "Downloading ...";
                    stepName.Text = "Downloading ...";
                    string hexfile = new FileInfo(filedialog.FileName).FullName;
                    int exitCode = await DoAvrDude(selectedBoard, selectedPortDescription, hexfile, "r");

                    if (exitCode != 0)
                    {
                        MessageBox.Show("Download failed.");
                        return;
                    }

                    int hexfilesize = HexFileSize(File.ReadAllLines(hexfile));
                    stepName.Text = string.Format("Download successful : {0} bytes read to {1}", hexfilesize, filedialog.FileName);
                    lblStatus.Text = "Download successful";

                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                wait.Visibility = Visibility.Collapsed;
                return;
            }
            finally
            {
                FinishProcessDisplay();
            }
        }

        /// <summary>
        /// Flashes a user-chosen HEX file as is: after the warning prompt there is no sketch save,
        /// size check or firmware probe.
        /// </summary>
        private async void btnUploadfirmware_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Uploading the wrong firmware to the wrong board could brick it.", "Warning", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation)
                != MessageBoxResult.OK) return;

            try
            {
                this.SaveSettings();
                if (!CheckSerialAndBoard()) return;

                var selectedBoard = Boards.SelectedItem as ArduinoBoard;
                var selectedPortDescription = Comport.SelectedItem as SerialPortDescription;

                OpenFileDialog filedialog = new OpenFileDialog
                {
                    Filter = "HEX Files (*.hex)|*.hex"
                };
                if (filedialog.ShowDialog() ?? false)
                {
                    // Progress status bar change
                    ResetProcessDisplay();

                    // Start upload
                    lblStatus.Text = "Uploading ...";
                    stepName.Text = "Uploading ...";
                    string hexfile = new FileInfo(filedialog.FileName).FullName;
                    int exitCode = await DoAvrDude(selectedBoard, selectedPortDescription, hexfile);

                    if (exitCode != 0)
                    {
                        MessageBox.Show("Upload failed.");
                        return;
                    }

                    int hexfilesize = HexFileSize(File.ReadAllLines(hexfile));
                    stepName.Text = string.Format("Upload successful : {0} bytes wrote.", hexfilesize);
                    lblStatus.Text = "Upload successful.";
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                wait.Visibility = Visibility.Collapsed;
                return;
            }
            finally
            {
                FinishProcessDisplay();
            }
        }
        #endregion

        #region Serial port helper structure and methods
        /// <summary>
        /// Helper structure to get a better description on our com ports
        /// </summary>
        public class SerialPortDescription
        {
            /// <summary>
            /// Port name as returned by SerialPort.GetPortNames, e.g. COM3.
            /// </summary>
            public string SerialPortName { get; set; }

            /// <summary>
            /// Port name, followed by ' - ' and the WMI device text when one is known, e.g. 'COM5 -
            /// USB Serial Device'.
            /// </summary>
            public string Description { get; set; }

            /// <summary>
            /// One item per name from SerialPort.GetPortNames, in that order; ports missing from
            /// the WMI result keep the bare name as description.
            /// </summary>
            public static List<SerialPortDescription> GetPorts()
            {
                var pd = GetPortDescrtiptions();
                List<SerialPortDescription> portList = new List<SerialPortDescription>();

                foreach (var port in SerialPort.GetPortNames())
                {
                    var sd = pd.GetValueOrDefault(port, "");
                    portList.Add(new SerialPortDescription
                    {
                        SerialPortName = port,
                        Description = port + (string.IsNullOrEmpty(sd) ? "" : " - " + sd),
                    });
                }
                return portList;
            }

            /// <summary>
            /// Get description of available com ports
            /// </summary>
            /// <returns></returns>
            private static Dictionary<string, string> GetPortDescrtiptions()
            {
                // Maps 'COMn' to device text taken from WMI Plug and Play entities whose Caption
                // contains '(COM'. For 'USB Serial Device (COM5)' the key is 'COM5' and the value
                // 'USB Serial Device'. A later caption for the same port overwrites an earlier
                // one, and a WMI failure returns whatever was collected, possibly an empty map.
                Dictionary<string, string> pd = new Dictionary<string, string>();

                try
                {
                    // Retrieve available serial ports (WMI)
                    using (ManagementObjectSearcher s = new ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity WHERE Caption like '%(COM%'"))
                    {
                        var ports = SerialPort.GetPortNames();
                        var deviceNames = s.Get().Cast<ManagementBaseObject>().ToList().Select(p => p["Caption"].ToString());

                        foreach (string deviceName in deviceNames)
                        {
                            try
                            {
                                if (Regex.IsMatch(deviceName, @"\((COM[0-9]*)\)"))
                                {
                                    var comp = Regex.Match(deviceName, @"\((COM[0-9]*)\)").Groups[1].Value;
                                    var device = Regex.Replace(deviceName, @"\(COM[0-9]*\)", "").Trim();
                                    pd[comp] = device;
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                }
                catch
                { }
                return pd;
            }
        }
        #endregion
    }
}
