/*
 * Finds and connects serial dash devices on a single background thread, which the static
 * constructor starts. Every 100 ms the thread checks whether any controller has queued a scan
 * request or a full scan has been asked for. If so, it walks every serial port and lets
 * CanBeScanned handlers veto busy ports, then probes the rest through TestSerialPort. A probe
 * opens the port and reads a one-character model code, retrying with an ArqSerialPort wrapper if
 * the first try fails. For model 'f' and later it queries features, raises DeviceDetected and
 * offers the open connection to the pending controllers. Progress goes out as ScanSarted events,
 * and the ScanRequests list is shared with callers under a lock on the list itself.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using ArqSerialLib;
using Newtonsoft.Json;
using SerialDash.Api;
using SimHub;

namespace SerialDash
{
    public static class ComportScanner
    {
        /// <summary>
        /// Set by RequestFullScan and cleared by the scan thread after a pass that started with it
        /// set. While true, ports are scanned even when no controller has asked.
        /// </summary>
        public static bool FullScan { get; private set; }

        private static readonly object _lockObject;

        /// <summary>
        /// Takes a controller out of the pending list. Once the list is empty and no full scan is
        /// set, a running pass stops before its next port, and a probe still in its opening wait
        /// closes the port.
        /// </summary>
        public static void CancelScan(SerialDashController c)
        {
            if (ScanRequests.Contains(c))
            {
                lock (ScanRequests)
                {
                    ScanRequests.Remove(c);
                    ScanRequests.Any();
                }
            }
        }


        /// <summary>
        /// Raised for each port before probing. A handler that sets PortIsBusy on the args makes
        /// the scanner skip that port and report BusyReason instead.
        /// </summary>
        public static event EventHandler<SerialDashController.ScanArgs> CanBeScanned;


        public delegate void DeviceDetectedDelegate(
            string name,
            IDashSerialPort port,
            DeviceDetails details);

        public static event DeviceDetectedDelegate DeviceDetected;

        /// <summary>
        /// Only the first call creates the thread: once DetectComPortThread is set, later calls
        /// return at once. Both the static constructor and RequestScan call it.
        /// </summary>
        public static void DetectComPortCore()
        {
            if (DetectComPortThread != null)
                return;
            DetectComPortThread = new System.Threading.Thread(() =>
            {
                // The loop never exits, and the outer catch swallows any exception so the thread
                // keeps polling.
                while (true)
                    try
                    {
                        bool scanRequest = false;
                        System.Threading.Thread.Sleep(100);
                        lock (ScanRequests)
                        {
                            // The pending list is read under the lock because callers add and
                            // remove entries from other threads.
                            scanRequest = ScanRequests.Any();
                        }
                        if (scanRequest || FullScan)
                        {
                            // Records whether this pass began as a full scan, so FullScanEnded
                            // fires only for such a pass.
                            var eligibleForEvent = FullScan;
                            string includeOnlyPort = "auto";
                            // Every probe opens its port at 19200 baud.
                            int baudRate = 19200;
                            try
                            {

                                if (includeOnlyPort.Equals("auto",
                                    StringComparison.InvariantCultureIgnoreCase))
                                {
                                    // Ports are tested in the reverse of the order GetPortNames
                                    // returns them.
                                    var comports = SerialPortHelper.GetPortNames()
                                        .Reverse()
                                        .ToList();
                                    // With no ports, one status entry reports this, the loop does
                                    // nothing and the 1 s pause still follows.
                                    if (comports.Count == 0)
                                    {
                                        ScanSarted?.Invoke(null, new ScanStatus()
                                        {
                                            PortName = "No serial ports found"
                                        });
                                    }
                                    foreach (string comport in comports)
                                    {
                                        // Checked again before each port so a cancellation takes
                                        // effect in the middle of a pass.
                                        lock (ScanRequests)
                                        {
                                            if (!ScanRequests.Any() && !FullScan)
                                                break;
                                        }


                                        // Any exception from one port is swallowed so the
                                        // remaining ports are still tried.
                                        try
                                        {
                                            var args = new SerialDashController.ScanArgs(comport);
                                            CanBeScanned?.Invoke(null, args);
                                            if (args.PortIsBusy)
                                            {
                                                var p = new ScanStatus()
                                                {
                                                    PortName = comport
                                                };
                                                p.SetStatus(
                                                        "Unusable port (configured for " + args.BusyReason +
                                                        ")");
                                                ScanSarted?.Invoke(null, p);
                                            }
                                            else
                                            {
                                                TestSerialPort(comport, baudRate);
                                            }
                                        }
                                        catch (Exception)
                                        {
                                        }
                                    }
                                }
                                else
                                {
                                    TestSerialPort(includeOnlyPort, baudRate);
                                }
                            }
                            catch
                            {
                            }
                            finally
                            {
                                // The 1 s pause runs after every pass, including one that threw.
                                System.Threading.Thread.Sleep(1000);
                            }


                            // FullScanEnded is raised with a null sender and null args, and only
                            // then is the flag cleared.
                            if (eligibleForEvent)
                            {
                                FullScanEnded?.Invoke(null, null);
                                FullScan = false;
                            }
                        }
                    }
                    catch
                    {
                    }
            });

            DetectComPortThread.IsBackground = true;
            DetectComPortThread.Start();
        }

        public static event EventHandler FullScanEnded;

        /// <summary>
        /// Only sets the flag; the scan thread notices it on its next 100 ms poll.
        /// </summary>
        public static void RequestFullScan()
        {
            FullScan = true;
        }

        /// <summary>
        /// Makes sure the thread is running, then queues the controller once. A controller already
        /// in the list is not added again.
        /// </summary>
        public static void RequestScan(SerialDashController c)
        {
            DetectComPortCore();
            if (ScanRequests.Contains(c)) return;

            lock (ScanRequests)
            {
                ScanRequests.Add(c);
            }
        }

        /// <summary>
        /// Locks on an interned string built from the port name. string.Intern returns one shared
        /// instance per distinct text, so two probes of the same port run one after the other while
        /// probes of different ports do not block each other.
        /// </summary>
        private static void TestSerialPort(string port, int baudRate)
        {
            lock (string.Intern("TestSerialPort" + port))
            {
                ScanStatus scanStatus = new ScanStatus();
                scanStatus.PortName = port;
                scanStatus.SetStatus("Connecting");
                ScanSarted?.Invoke(null, scanStatus);
                IDashSerialPort serialConnection =
                    new FlowSerialPort(port, baudRate, SerialPortProvider.MS, true);
                DeviceDetails device = new DeviceDetails();
                try
                {
                    // Short timeouts during the handshake keep an unresponsive port from stalling
                    // the pass for long.
                    serialConnection.WriteTimeout = 100;
                    serialConnection.ReadTimeout = 500;
                    serialConnection.RtsEnable = true;
                    serialConnection.DtrEnable = true;
                    serialConnection.Open();
                    char versionReceived = '\0';
                    // Waits about 4 s after opening (200 × 20 ms) before the handshake. If every
                    // request is cancelled and no full scan is set during that time, it waits a
                    // further 200 ms, closes the port and returns.
                    for (int i = 0;i<200;i++)
                    {
                        
                        System.Threading.Thread.Sleep(20);
                        if (ScanRequests.Count == 0 && !FullScan)
                        {
                            System.Threading.Tasks.Task.Delay(200).Wait();
                            serialConnection.Close();
                            serialConnection = null;
                            return;
                        }
                    }
                                   


                    scanStatus.SetStatus("Hello");

                   
  
               
                    // Any exception, or a reply outside 'a'..'j', counts as a failed first try.
                    bool firstAttemptOk = true;
                    try
                    {
                        serialConnection.Write(new byte[] { 0x03, (byte)'1', 0x10 });
                        serialConnection.Sync();
                        SetAcqTriggers(serialConnection);
                        versionReceived = serialConnection.ReadChar();
                    }
                    catch
                    {
                        firstAttemptOk = false;
                    }
                    firstAttemptOk = firstAttemptOk && versionReceived >= 'a' && versionReceived <= 'j';
                    if (!firstAttemptOk)
                    {
                        // Second try: the underlying SerialPort of the FlowSerialPort is wrapped
                        // in an ArqSerialPort and the same bytes are sent again. SetAcqTriggers
                        // has no effect here because the wrapper is not a FlowSerialPort. A
                        // failure at this stage reaches the outer catch.
                        serialConnection = new ArqSerialPort(
                            ((serialConnection as FlowSerialPort).serialPort as SerialPort), 16, 1);
                        serialConnection.Open();

                        serialConnection.Write(new byte[] { 0x03, (byte)'1', 0x10 });
                        serialConnection.Sync();
                        SetAcqTriggers(serialConnection);

                        versionReceived = serialConnection.ReadChar();
                    }

                    // Only the ten model letters 'a' through 'j' are accepted; for example, a
                    // reply of 'g' gives the status "Model g".
                    if (versionReceived >= 'a' && versionReceived <= 'j')
                    {
                        scanStatus.SetStatus("Model " + versionReceived + "");
                        Logging.Current.Debug(String.Format("Arduino response on {0} version {1}", port,
                            versionReceived));

                        serialConnection.WriteTimeout = 100;
                        // The longer read timeout applies to the feature queries that follow.
                        serialConnection.ReadTimeout = 1000;


                        device.ConnectedModel = versionReceived;
                        device.PortName = serialConnection.PortName;

                        // Models below 'f' skip all queries and are neither announced through
                        // DeviceDetected nor offered to controllers: their port is closed.
                        if (device.ConnectedModel >= 'f')
                        {
                            Logging.Current.Debug(String.Format("{0} : Get features", port));
                            serialConnection.Write(new[] { (byte)0x03, (byte)'0' });

                            // The feature string read here is what every later ContainsFeature
                            // test checks.
                            device.Features = serialConnection.ReadLine();

                            Logging.Current.Debug(String.Format("{0} : Get rgb led count", port));
                            serialConnection.Write(new[] { (byte)0x03, (byte)'4' });

                            // Each count in this group is a single byte read right after its
                            // request.
                            device.RGBLedsCount = serialConnection.ReadByte();

                            Logging.Current.Debug(String.Format("{0} : Get module count", port));
                            serialConnection.Write(new[] { (byte)0x03, (byte)'2' });

                            device.TM1638ModulesCount = serialConnection.ReadByte();

                            Logging.Current.Debug(String.Format("{0} : Get simple module count", port));
                            serialConnection.Write(new[] { (byte)0x03, (byte)'B' });
                            device.SimpleModuleCount = serialConnection.ReadByte();



                            if (device.ContainsFeature((byte)'X'))
                            {
                                Logging.Current.Debug(String.Format("{0} : Get expanded features list", port));
                                // Reads one name per line until the first empty line, and the list
                                // it builds replaces ExpandedFeatures.
                                serialConnection.Write(new byte[] { 3, 3, 3, (byte)'X' });
                                serialConnection.WriteLine("list");
                                var feature = serialConnection.ReadLine();
                                var expandedFeatures = new List<String>();
                                while (!string.IsNullOrEmpty(feature))
                                {
                                    expandedFeatures.Add(feature);
                                    feature = serialConnection.ReadLine();
                                }
                                device.ExpandedFeatures = expandedFeatures;

                            }
                            if (device.ContainsFeature((byte)'N'))
                            {
                                Logging.Current.Debug(string.Format("{0} : Get Device name", port));
                                serialConnection.Write(new[] { (byte)0x03, (byte)'N' });
                                device.DeviceName = serialConnection.ReadLine();
                                // A "|LEONARDO" suffix sets IsLeonardo and is then removed, so
                                // "Dash|LEONARDO" becomes the name "Dash".
                                if (device.DeviceName.EndsWith("|LEONARDO"))
                                {
                                    device.IsLeonardo = true;
                                }
                                device.DeviceName = device.DeviceName.Replace("|LEONARDO", "");
                            }
                            if (device.ContainsFeature((byte)'I'))
                            {
                                Logging.Current.Debug(String.Format("{0} : Get Device unique id", port));
                                serialConnection.Write(new[] { (byte)0x03, (byte)'I' });
                                device.UniqueId = serialConnection.ReadLine();

                            }
                            if (device.ContainsFeature((byte)'K'))
                            {
                                Logging.Current.Debug(String.Format("{0} : Get nokia lcd count", port));
                                serialConnection.Write(new[] { (byte)0x03, (byte)'K', (byte)0x00, (byte)'N' });
                                device.GLCDCount = serialConnection.ReadByte();
                                // The OLED count is requested only from models 'h' and later;
                                // earlier models report only the first count.
                                if (versionReceived >= 'h')
                                {
                                    serialConnection.Write(new[] { (byte)0x03, (byte)'K', (byte)0x00, (byte)'O' });
                                    device.OLEDCount = serialConnection.ReadByte();
                                }
                            }
                            if (device.ContainsFeature((byte)'V'))
                            {
                                Logging.Current.Debug(String.Format("{0} : Get motors count", port));
                                serialConnection.Write(new[] { (byte)0x03, (byte)'V', (byte)'C' });
                                var rep = serialConnection.ReadByte();
                                // A reply of 255 is followed by a count byte and a
                                // semicolon-separated line, which is rejoined with "; " so "A;B;"
                                // becomes "A; B". Any other reply is taken as a board count, so 2
                                // gives 8 motors.
                                if (rep == 255)
                                {
                                    device.MotorsCount = serialConnection.ReadByte();
                                    var details = serialConnection.ReadLine();
                                    device.MotorsBoard = String.Join("; ",
                                        details.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
                                }
                                else
                                {
                                    device.MotorsCount = rep * 4;
                                }
                            }

                            if (device.ContainsFeature((byte)'J'))
                            {
                                Logging.Current.Debug(String.Format("{0} : Get buttons count", port));
                                serialConnection.Write(new[] { (byte)0x03, (byte)'J' });
                                device.AdditionalButtonsCount = serialConnection.ReadByte();
                            }
                            else
                            {
                                // Set explicitly to 0 when the device does not report the 'J'
                                // feature.
                                device.AdditionalButtonsCount = 0;
                            }

                            // These single-letter flags add readable names to ExpandedFeatures, so
                            // later code can test either form.
                            if (device.ContainsFeature((byte)'U'))
                            {
                                device.ExpandedFeatures.Add("Boost");
                            }

                            if (device.ContainsFeature((byte)'T'))
                            {
                                device.ExpandedFeatures.Add("Tachometer");
                            }

                            if (device.ContainsFeature('G'))
                            {
                                device.ExpandedFeatures.Add("Gear");
                            }
                            if (device.ContainsFeature((byte)'V'))
                            {
                                device.ExpandedFeatures.Add("Motors");
                            }
                            if (device.ContainsFeature((byte)'M'))
                            {
                                device.ExpandedFeatures.Add("GearMatrix");
                            }

                            if (device.ContainsFeature("bluetooth"))
                            {
                                // Only an ArqSerialPort gets the smaller datagram limits; a
                                // FlowSerialPort connection is left as it is.
                                var asp = serialConnection as ArqSerialPort;
                                if (asp != null)
                                {
                                    asp.MaxAheadDatagrams = 2;
                                    asp.DatagramMaxLength = 16;
                                }
                            }

                            if (device.ContainsFeature("mcutype"))
                            {
                                Logging.Current.Debug(String.Format("{0} : Get mcu type", port));
                                serialConnection.Write(new byte[] { 3, 3, 3, (byte)'X' });
                                serialConnection.WriteLine("mcutype");
                                // The three bytes are stored in the order they arrive.
                                device.MCUSignature = new[] { serialConnection.ReadByte(), serialConnection.ReadByte(), serialConnection.ReadByte() };
                            }

                            if (device.ContainsFeature("encoders"))
                            {
                                Logging.Current.Debug(String.Format("{0} : Get encoders count", port));
                                serialConnection.Write(new byte[] { 3, 3, 3, (byte)'X' });
                                serialConnection.WriteLine("encoderscount");
                                device.RotaryEncodersCount = serialConnection.ReadByte();
                            }

                            var asp2 = serialConnection as ArqSerialPort;
                            if (asp2 != null)
                            {
                                asp2.NACQArrived += Asp_NACQArrived;
                                // Device debug text is logged with trailing carriage returns and
                                // line feeds trimmed.
                                asp2.DebugMessageArrived += (string d) =>
                                {
                                    Logging.Current.Info("Arduino debug message :" + d.Trim('\r', '\n'));
                                };
                            }
                            Logging.Current.InfoFormat("Found one device on {0} named {1}", port,
                                JsonConvert.SerializeObject(device, Formatting.Indented));
                            // DeviceDetected is raised before any pending controller is offered
                            // the connection.
                            DeviceDetected?.Invoke(device.DeviceName, serialConnection, device);
                                lock (ScanRequests)
                                {
                                    // The loop runs over a copy of the list so the claiming
                                    // controller can be removed during it. The first controller
                                    // that sets device.InUse takes the open connection and is
                                    // removed, and no later controller is offered it.
                                    foreach (var scan in ScanRequests.ToList())
                                    {
                                        scan.SerialDashController_DeviceDetected(device.DeviceName, serialConnection, device);
                                        if (device.InUse)
                                        {
                                            ScanRequests.Remove(scan);
                                            break;
                                        }
                                    }
                                }
                                
                                // An unclaimed device has its port closed. A claimed one keeps its
                                // port open with longer timeouts for ongoing use.
                                if (!device.InUse) {
                                    scanStatus.SetStatus("Disconnected, device not configured");
                                    serialConnection.Close();
                                }
                                else
                                {
                                    serialConnection.WriteTimeout =  500;
                                    serialConnection.ReadTimeout = 1500;
                                    scanStatus.SetStatus("Connected");
                                    Logging.Current.InfoFormat("Connected to device on {0} named {1}", port, device.DeviceName);
                                }
                        
                        }
                        else
                        {
                            scanStatus.SetStatus("Unrecognised, Invalid version");
                            serialConnection.Close();
                        }
                    }
                    else
                    {
                        scanStatus.SetStatus("Unrecognised, Invalid version");
                        serialConnection.Close();
                    }
                }
                catch (UnauthorizedAccessException)
                {
                    // The port is not closed on this path; only the status changes.
                    scanStatus.SetStatus("Already in use");
                }
                catch (Exception)
                {
                    // If Close itself throws, the status is left unchanged and the error is
                    // swallowed.
                    try
                    {
                        serialConnection.Close();
                        scanStatus.SetStatus("Unrecognised");
                    }
                    catch
                    {
                    }
                }
            }
        }

        private static void Asp_NACQArrived(int lastValidPacketId, int reason, int infos)
        {
        }

        /// <summary>
        /// Only a FlowSerialPort gets the acquisition trigger settings; any other port type is left
        /// unchanged.
        /// </summary>
        private static void SetAcqTriggers(IDashSerialPort com)
        {
            FlowSerialPort fsp = com as FlowSerialPort;
            if (fsp != null)
            {
                fsp.AcqTrigger = DashProtocol.AutoAcqTrigger;
                fsp.AutoAcqLateMessages = 1;
            }
        }
        /// <summary>
        /// Pending controllers, shared between callers and the scan thread. Writers lock on the
        /// list itself.
        /// </summary>
        static System.Collections.Generic.List<SerialDashController> ScanRequests =
            new System.Collections.Generic.List<SerialDashController>();

        /// <summary>
        /// Non-null once the scan thread has been created.
        /// </summary>
        static System.Threading.Thread DetectComPortThread;
        public static event EventHandler<ScanStatus> ScanSarted;

        /// <summary>
        /// Runs on first use of the class, so the scan thread exists before any request is made.
        /// </summary>
        static ComportScanner()
        {
            _lockObject = new Object();
            DetectComPortCore();
        }
    }
}
