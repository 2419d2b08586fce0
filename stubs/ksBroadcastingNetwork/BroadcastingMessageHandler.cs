// Stands in for the message handling of the ACC broadcasting client library (not served): writes
// the requests of the game's broadcasting protocol (version 4) and reads the game's answers and
// updates, as far as the readers use them. Car updates are handed on with their entry-list entry;
// a car not (fully) in the entry list makes it ask for the list again.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using ksBroadcastingNetwork.Structs;

namespace ksBroadcastingNetwork
{
    public class BroadcastingMessageHandler
    {
        const byte ProtocolVersion = 4;
        const byte RegisterApplication = 1, UnregisterApplication = 9, RequestEntryList = 10, RequestTrackData = 11;
        const byte RegistrationResult = 1, RealtimeMessage = 2, RealtimeCarMessage = 3, EntryListMessage = 4, TrackDataMessage = 5, EntryListCarMessage = 6;

        readonly string displayName;
        readonly Action<byte[]> send;
        readonly Dictionary<int, CarInfo> entries = new Dictionary<int, CarInfo>();
        DateTime lastEntryListRequest;

        public BroadcastingMessageHandler(string displayName, Action<byte[]> send)
        {
            this.displayName = displayName;
            this.send = send;
        }

        /// <summary>
        /// The id the game gave at registration, -1 while not connected.
        /// </summary>
        public int ConnectionId { get; private set; } = -1;

        public event Action<int, bool, bool, string> OnConnectionStateChanged;
        public event Action<string, TrackData> OnTrackDataUpdate;
        public event Action<string, RealtimeUpdate> OnRealtimeUpdate;
        public event Action<string, RealtimeCarUpdate> OnRealtimeCarUpdate;

        internal void Register(string connectionPassword, int msUpdateInterval, string commandPassword) =>
            send(Message(RegisterApplication, w => { w.Write(ProtocolVersion); Write(w, displayName); Write(w, connectionPassword); w.Write(msUpdateInterval); Write(w, commandPassword); }));

        internal void Disconnect()
        {
            var id = ConnectionId;
            if (id < 0)
                return;
            Request(UnregisterApplication);
            ConnectionId = -1;
            OnConnectionStateChanged?.Invoke(id, false, false, "Disconnected");
        }

        internal void Process(byte[] message)
        {
            var r = new BinaryReader(new MemoryStream(message));
            switch (r.ReadByte())
            {
                case RegistrationResult:
                    var id = r.ReadInt32();
                    var success = r.ReadByte() > 0;
                    var isReadonly = r.ReadByte() > 0;
                    var error = ReadString(r);
                    if (success)
                        ConnectionId = id;
                    OnConnectionStateChanged?.Invoke(id, success, isReadonly, error);
                    if (success)
                    {
                        AskEntryList();
                        Request(RequestTrackData);
                    }
                    break;
                case RealtimeMessage:
                    var update = new RealtimeUpdate();
                    r.ReadBytes(4); // event and session index
                    update.SessionType = (RaceSessionType)r.ReadByte();
                    r.ReadByte(); // phase
                    var sessionTime = r.ReadSingle();
                    update.RemainingTime = TimeSpan.FromMilliseconds(r.ReadSingle() - sessionTime);
                    r.ReadInt32(); // focused car
                    ReadString(r); ReadString(r); ReadString(r); // camera set, camera, hud page
                    if (r.ReadByte() > 0)
                        r.ReadBytes(8); // replay session time and remaining time
                    r.ReadSingle(); // time of day
                    update.AmbientTemp = r.ReadByte();
                    update.TrackTemp = r.ReadByte();
                    OnRealtimeUpdate?.Invoke(displayName, update);
                    break;
                case RealtimeCarMessage:
                    var car = new RealtimeCarUpdate();
                    car.CarIndex = r.ReadUInt16();
                    car.DriverIndex = r.ReadUInt16();
                    r.ReadBytes(14); // driver count, gear, world position x and y, yaw
                    car.CarLocation = (CarLocationEnum)r.ReadByte();
                    car.Kmh = r.ReadUInt16();
                    car.Position = r.ReadUInt16();
                    r.ReadBytes(4); // cup and track position
                    car.SplinePosition = r.ReadSingle();
                    car.Laps = r.ReadUInt16();
                    r.ReadInt32(); // delta
                    car.BestSessionLap = ReadLap(r);
                    car.LastLap = ReadLap(r);
                    if (entries.TryGetValue(car.CarIndex, out var entry) && car.DriverIndex < entry.Drivers.Count)
                    {
                        car.CarEntry = entry;
                        OnRealtimeCarUpdate?.Invoke(displayName, car);
                    }
                    else
                        AskEntryList();
                    break;
                case EntryListMessage:
                    r.ReadInt32(); // connection id
                    entries.Clear();
                    for (int count = r.ReadUInt16(); count > 0; count--)
                    {
                        var index = r.ReadUInt16();
                        entries[index] = new CarInfo { CarIndex = index };
                    }
                    break;
                case TrackDataMessage:
                    r.ReadInt32(); // connection id
                    var track = new TrackData { TrackName = ReadString(r) };
                    r.ReadInt32(); // track id
                    track.TrackMeters = r.ReadInt32();
                    OnTrackDataUpdate?.Invoke(displayName, track);
                    break;
                case EntryListCarMessage:
                    var carIndex = r.ReadUInt16();
                    var info = new CarInfo { CarIndex = carIndex };
                    r.ReadByte(); // car model
                    ReadString(r); // team
                    info.RaceNumber = r.ReadInt32();
                    r.ReadBytes(4); // cup category, current driver, nationality
                    for (int count = r.ReadByte(); count > 0; count--)
                    {
                        info.Drivers.Add(new DriverInfo { FirstName = ReadString(r), LastName = ReadString(r) });
                        ReadString(r); // short name
                        r.ReadBytes(3); // category, nationality
                    }
                    entries[carIndex] = info;
                    break;
            }
        }

        void AskEntryList()
        {
            if ((DateTime.Now - lastEntryListRequest).TotalSeconds < 1)
                return;
            lastEntryListRequest = DateTime.Now;
            Request(RequestEntryList);
        }

        void Request(byte type) => send(Message(type, w => w.Write(ConnectionId)));

        static byte[] Message(byte type, Action<BinaryWriter> body)
        {
            var stream = new MemoryStream();
            using (var w = new BinaryWriter(stream))
            {
                w.Write(type);
                body(w);
            }
            return stream.ToArray();
        }

        static void Write(BinaryWriter w, string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text ?? "");
            w.Write((ushort)bytes.Length);
            w.Write(bytes);
        }

        static string ReadString(BinaryReader r) => Encoding.UTF8.GetString(r.ReadBytes(r.ReadUInt16()));

        /// <summary>
        /// A lap time of int.MaxValue means no time.
        /// </summary>
        static LapInfo ReadLap(BinaryReader r)
        {
            var time = r.ReadInt32();
            r.ReadBytes(4); // car and driver index
            r.ReadBytes(r.ReadByte() * 4); // split times
            r.ReadBytes(4); // invalid, valid for best, out lap, in lap
            return new LapInfo { LaptimeMS = time == int.MaxValue ? (int?)null : time };
        }
    }
}
