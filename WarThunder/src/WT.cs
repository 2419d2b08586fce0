using GameReaderCommon;
using GameReaderCommon.Feedback;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;

namespace WarThunder
{
    #region Indicators

    /// <summary>
    /// Target of the /indicators JSON. Property names match the response keys, so the default
    /// binding fills them, and any key missing from a response leaves its property at 0.
    /// </summary>
    public class Indicators
    {

        #region vars
        public bool valid { get; set; }
        public string type { get; set; } //aircraft type
        public double speed_01 { get; set; }
        public double speed_02 { get; set; }
        public double pedals1 { get; set; }
        public double pedals2 { get; set; }
        public double pedals3 { get; set; }
        public double pedals4 { get; set; }
        public double stick_elevator { get; set; }
        public double stick_ailerons { get; set; }
        public double vario { get; set; }
        public double altitude_hour { get; set; }
        public double altitude_min { get; set; }
        public double altitude_10k { get; set; }
        public double aviahorizon_roll { get; set; }
        public double aviahorizon_pitch { get; set; }
        public double bank { get; set; }
        public double bank1 { get; set; }
        public double turn { get; set; } //turn coordinator
        public double compass1 { get; set; }
        public double compass2 { get; set; }
        public double clock_hour { get; set; }
        public double clock_min { get; set; }
        public double clock_sec { get; set; }
        public double manifold_pressure { get; set; }
        public double rpm { get; set; }
        public double oil_pressure { get; set; }
        public double oil_temperature { get; set; }
        public double head_temperature { get; set; }
        public double mixture1 { get; set; }
        public double carb_temperature { get; set; }
        public double carb_temperature1 { get; set; }
        public double fuel1 { get; set; }
        public double fuel2 { get; set; }
        public double fuel_pressure { get; set; }
        public double gears { get; set; }
        public double flaps { get; set; }
        public double throttle { get; set; }
        public double weapon1 { get; set; }
        public double prop_pitch { get; set; }
        public double ammo_counter1 { get; set; }
        public double ammo_counter2 { get; set; }
        public double ammo_counter3 { get; set; }
        public double ammo_counter4 { get; set; }
        public double ammo_counter5 { get; set; }
        public double ammo_counter6 { get; set; }
        public double blister1 { get; set; }
        #endregion
    }
    #endregion

    /// <summary>
    /// Snapshot handed to the framework on each update. State and Indicators may come from
    /// different moments, because the poll loop fetches them one after another.
    /// </summary>
    public class WTData
    {
        public State State { get; set; }
        public Indicators Indicators { get; set; }
        /// <summary>
        /// Set only by GetNewRawData, from Indicators.altitude_10k.
        /// </summary>
        public double AltitudeMeter { get; internal set; }
    }

    #region State

    public class State
    {
        /// <summary>
        /// Every mapped property below is JsonIgnore, so each key of the /state object lands in
        /// this dictionary instead of binding directly.
        /// </summary>
        [JsonExtensionData]
        private IDictionary<string, JToken> _additionalData;

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            // Hands the collected keys to JsonConverter.Fill together with this instance. The
            // JsonDict attribute on each property carries the raw key, such as "TAS, km/h", whose
            // spaces and commas cannot be C# names.
            JsonConverter.Fill(this, _additionalData);
        }
        #region vars

        [JsonIgnore]
        [JsonDict("valid")]
        public bool Valid { get; set; }

        [JsonIgnore]
        [JsonDict("aileron, %")]
        public double Aileron { get; set; }

        [JsonIgnore]
        [JsonDict("RPM throttle 1, %")]
        public double RPMthrottle1 { get; set; }

        [JsonIgnore]
        [JsonDict("RPM 1")]
        public double RPM1 { get; set; }

        [JsonIgnore]
        [JsonDict("RPM 2")]
        public double RPM2 { get; set; }

        [JsonIgnore]
        [JsonDict("throttle 1, %")]
        public double Throttle1 { get; set; }

        [JsonIgnore]
        [JsonDict("TAS, km/h")]
        public double TAS { get; set; }

        [JsonIgnore]
        [JsonDict("IAS, km/h")]
        public double IAS { get; set; } 
        #endregion

    }
    #endregion
    public class WarThunderInfoHelper
    {

        private const string baseUrl = "http://127.0.0.1:8111/";

        /// <summary>
        /// Port of the game's local web server.
        /// </summary>
        public static int Port { get; set; } = 8111;

        /// <summary>
        /// Each call opens a fresh connection, and network errors propagate to the caller, where
        /// the poll loop counts them.
        /// </summary>
        public static Indicators GetIndicators()
        {
            return JsonConvert.DeserializeObject<Indicators>(GetString("/indicators"));
        }

        public static State GetState()
        {
            return JsonConvert.DeserializeObject<State>(GetString("/state"));
        }

        /// <summary>
        /// Final CRLF sent after the header lines, encoded once in the static constructor.
        /// </summary>
        static byte[] crlf;
        static WarThunderInfoHelper()
        {
            crlf = Encoding.UTF8.GetBytes("\r\n");
        }

        static string GetString(string path)
        {
            // Port can be changed, but the address stays fixed to the local loopback.
            const string ip = "127.0.0.1";
            var endPoint = new IPEndPoint(IPAddress.Parse(ip), Port);
            var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            // Each header line ends in CRLF. The blank line that ends the header block comes from
            // the separate crlf send below, and "Connection: close" is what lets the read to
            // end-of-stream finish.
            string request =
    $"GET {path} HTTP/1.1\r\n" +
    "Host: " + ip + "\r\n" +
    "Content-Length: 0\r\n" +
    "Connection: close\r\n";
            // A refused connection throws from here straight to the caller.
            socket.Connect(endPoint);
            try
            {
                socket.Send(Encoding.UTF8.GetBytes(request));
                socket.Send(crlf);
                using (NetworkStream stream = new NetworkStream(socket))
                using (MemoryStream response = new MemoryStream())
                {
                    // Reads until the server closes the connection; the request asks the server
                    // to close it after sending its response.
                    stream.CopyTo(response);
                    response.Position = 0;
                    // The whole response, headers included, is decoded as ASCII and split at the
                    // first blank line. For example, "HTTP/1.1 200 OK\r\n...\r\n\r\n{...}" yields
                    // the text from "{" on, with the +4 skipping the separator itself.
                    string responseString = Encoding.ASCII.GetString(response.ToArray());
                    int bodyBegins = responseString.IndexOf("\r\n\r\n");
                    if (bodyBegins >= 0)
                    {
                        return responseString.Substring(bodyBegins + 4);
                    }
                }

            }
            finally
            {
                try
                {
                    // A zero timeout closes the socket at once, and any error on close is
                    // swallowed so it cannot replace the result or an earlier exception.
                    socket.Close(0);
                }
                catch { }
            }

            // Reached only when the response has no header separator, so callers then pass null to
            // the deserializer.
            return null;
        }
    }

    #region WarThunderReaderDiscovery

    /// <summary>
    /// Registration data the framework reads to offer this game and to construct WarThunderReader.
    /// </summary>
    public class WarThunderReaderDiscovery : IGameManagerDiscovery
    {

        #region vars
        public Type ReaderType
        {
            get { return typeof(WarThunderReader); }
        }

        public String SteamId
        {
            get { return "236390"; }
        }

        public string HelpPath
        {
            get { return null; }
        }

        public string Name
        {
            get { return "War Thunder (Planes only)"; }
        }

        public string Code
        {
            get { return "WARTHUNDER"; }
        }

        public GameFeatures GameFeatures
        {
            // Matches the capabilities the reader reports in GD_GetFeedbackCapabilities.
            get { return GameFeatures.Speed | GameFeatures.RPM; }
        }

        #endregion
    }
    #endregion

    #region WarThunderReader

    public class WarThunderReader : SimpleGameManagerBase<WTData, IDisposable>
    {
        /// <summary>
        /// Set by Exit and checked by the poll loop once per iteration.
        /// </summary>
        private bool exit = false;
        /// <summary>
        /// Written by the poll task and read by GetNewRawData. Both fields stay null until the
        /// first successful fetch.
        /// </summary>
        private State lastState;
        private Indicators lastIndicators;
        protected override int GD_MaxGears()
        {
            return 0;
        }

        public bool SeemsRunning { get; private set; }
        /// <summary>
        /// Count of consecutive failed fetches. Starting at 10 means the reader counts as not
        /// running and uses the slow retry schedule until the first success.
        /// </summary>
        public int SeemsNotRunning { get; private set; } = 10;
        public Task PollThread { get; }

        /// <summary>
        /// Initialised to construction time, so with SeemsNotRunning at 10 the first fetch waits
        /// about five seconds.
        /// </summary>
        DateTime lasttry = DateTime.Now;
        DateTime lastActivity = DateTime.Now;

        public WarThunderReader()
        {
            // Polling starts as soon as the reader is constructed and runs until Exit sets the
            // flag.
            PollThread = new Task(() => PollLoop(null, null));
            PollThread.Start();
        }

        protected override FeedbackData GD_FeedbackData()
        {
            return new FeedbackData()
            {
                DefaultMaxSpeed = 150,
            };
        }

        protected override FeedbackCapabilities GD_GetFeedbackCapabilities()
        {
            return new FeedbackCapabilities()
            {
                RPM = true,
                Speed = true,
            };
        }

        public override double GD_OrientationPitch()
        {
            return 0;
        }

        [NotAvailable]
        public override double GD_OrientationRoll()
        {
            return 0;
        }

        [NotAvailable]
        public override double GD_OrientationYaw()
        {
            return 0;
        }

        [NotAvailable]
        protected override bool IsGameInMenus()
        {
            return false;
        }
        private void PollLoop(object sender, ElapsedEventArgs e)
        {
            while(!exit)
            {
                Thread.Sleep(2);
                try
                {
                    // After more than five consecutive failures, attempts are skipped until five
                    // seconds have passed since the last one. For example, at SeemsNotRunning 6 a
                    // failure at t=0 allows the next try only at t=5s, while below that threshold
                    // the loop retries about every 2 ms. The continue bypasses the catch, so
                    // skipped rounds do not add to the counter.
                    if (SeemsNotRunning > 5 && DateTime.Now - lasttry < TimeSpan.FromSeconds(5))
                        continue;
                    lasttry = DateTime.Now;
                    // The two fetches are separate requests. If the second throws, lastState is
                    // already updated while lastIndicators keeps its previous value.
                    lastState = WarThunderInfoHelper.GetState();
                    lastIndicators = WarThunderInfoHelper.GetIndicators();
                    lasttry = DateTime.Now;
                    // Any success resets the counter, so IsGameRunning and IsGameInRace turn true
                    // at once.
                    SeemsNotRunning = 0;
                }
                catch
                {
                    SeemsNotRunning++;
                }
            }
        }

        protected override double GD_OilPressure()
        {
            // Read from the latest snapshot built by GetNewRawData.
            return NewData.Raw.Indicators.oil_pressure;
        }

        protected override double GD_OilTemperature()
        {
            return NewData.Raw.Indicators.oil_temperature;
        }

        protected override double GD_Throttle()
        {
            return NewData.Raw.Indicators.throttle;
        }

        protected override double GD_Rpms()
        {
            // Reports the faster of the two engines, e.g. RPM1 2400 and RPM2 2550 give 2550.
            return Math.Max(NewData.Raw.State.RPM1, NewData.Raw.State.RPM2);
        }

        protected override double GD_MaxRpm()
        {
            return 0;
        }

        protected override string GD_CarModel()
        {
            return NewData.Raw.Indicators.type;
        }

        public override void Exit()
        {
            // Only stops the poll loop after its current iteration; the task itself is not
            // awaited.
            exit = true;
        }

        public override WTData GetDataSample()
        {
            // Empty objects give the framework a non-null sample of the data shape.
            return new WTData()
            {
                State = new State(),
                Indicators = new Indicators(),
            };
        }

        public override bool IsGameInRace()
        {
            // Same threshold as IsGameRunning: five or more consecutive failures and the game
            // counts as out of the race.
            return SeemsNotRunning < 5;
        }

        protected override WTData GetNewRawData()
        {
            WTData data = null;
            try
            {
                // The shared fields are taken as they are, so the snapshot holds whatever objects
                // the poll task last stored.
                data = new WTData()
                {
                    State = lastState,
                    Indicators = lastIndicators,
                };
                // Multiplies altitude_10k by 0.3048, e.g. 1000 gives 304.8. If no indicators have
                // arrived yet this line throws, and the catch then returns the snapshot with
                // Indicators null and AltitudeMeter left at 0.
                data.AltitudeMeter = data.Indicators.altitude_10k * 0.3048;
            }
            catch { }
            return data;
        }

        protected override bool IsGamePaused()
        {
            // Missing data, or a state whose valid flag is not true, counts as paused and is
            // returned as such at the end.
            var invalid = NewData?.Raw?.State?.Valid != true;
            if (invalid)
            {
            }
            else if (OldData != null)
            {
                // With valid data, the game counts as paused only when these eight indicator
                // values have all stayed unchanged between samples for more than five seconds. Any
                // change records new activity and reports not paused, and with no previous sample
                // the result is false.
                if (
                    OldData.Raw.Indicators.oil_pressure == NewData.Raw.Indicators.oil_pressure &&
                    OldData.Raw.Indicators.oil_temperature == NewData.Raw.Indicators.oil_temperature &&
                    OldData.Raw.Indicators.manifold_pressure == NewData.Raw.Indicators.manifold_pressure &&
                    OldData.Raw.Indicators.rpm == NewData.Raw.Indicators.rpm &&
                    OldData.Raw.Indicators.head_temperature == NewData.Raw.Indicators.head_temperature &&
                    OldData.Raw.Indicators.altitude_hour == NewData.Raw.Indicators.altitude_hour &&
                    OldData.Raw.Indicators.aviahorizon_roll == NewData.Raw.Indicators.aviahorizon_roll &&
                    OldData.Raw.Indicators.aviahorizon_pitch == NewData.Raw.Indicators.aviahorizon_pitch)
                {
                    // Values frozen since lastActivity 6 s ago return true, while 3 s ago returns
                    // false. lastActivity is not touched here, so the frozen time keeps growing.
                    return DateTime.Now - lastActivity > TimeSpan.FromSeconds(5);
                }
                else
                {
                    lastActivity = DateTime.Now;
                }
            }
            return invalid;
        }

        protected override bool IsGameRunning()
        {
            return SeemsNotRunning < 5;
        }

        protected override void PreParseData()
        {
        }

        protected override double GD_SpeedKmh()
        {
            // True airspeed from /state in km/h, used as the framework's speed.
            return NewData.Raw.State.TAS;
        }
    }
    #endregion
}
