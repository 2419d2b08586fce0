/*
 * Decodes KartKraft UDP datagrams, each holding a FlatBuffers Frame, into plain KartKraftData
 * objects. Convert parses the frame and keeps the last non-null Motion, Dash and Session tables in
 * public fields. It then copies the frame into the KK classes by serializing it to JSON and
 * deserializing that JSON, so values move across by matching property names. The KK classes
 * therefore mirror the frame's property names, and a section absent from a frame is null in the
 * returned object.
 */
using System;
using GSIReader.UDP;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace GSIReader.KartCraft
{
    public class KartKraftReader : UDPTelemetryReaderBase<KartKraftData>
    {
        public KartKraftReader(int port) : base(port) { }
        
        /// <summary>
        /// Updated only when a frame carries the table, so it can hold data from an earlier frame
        /// than the object Convert returns.
        /// </summary>
        public global::KartKraft.Motion? LastMotion;

        public global::KartKraft.Dashboard? LastDash;

        public global::KartKraft.Session? LastSession;
        
        public override KartKraftData Convert(byte[] data)
        {
            // Wraps the byte array rather than copying it; the frame's accessors read from that
            // array on demand.
            global::KartKraft.Frame message = global::KartKraft.Frame.GetRootAsFrame(new Google.FlatBuffers.ByteBuffer(data));
            if (message.Motion != null)
                this.LastMotion = message.Motion;
            if (message.Dash != null)
                this.LastDash = message.Dash;
            if (message.Session != null)
                this.LastSession = message.Session;
            // The JSON round trip turns the FlatBuffers accessors into ordinary objects;
            // properties with no matching name keep their defaults.
            return JsonConvert.DeserializeObject<KartKraftData>(JsonConvert.SerializeObject(message));
        }
    }

    public class KKMotion
    {
        public float Pitch { get; set; }
        public float Roll { get; set; }
        public float Yaw { get; set; }
        public float AccelerationX { get; set; }
        public float AccelerationY { get; set; }
        public float AccelerationZ { get; set; }
        public float TractionLoss { get; set; }
        public float VelocityX { get; set; }
        public float VelocityY { get; set; }
        public float VelocityZ { get; set; }
        public float AngularVelocityX { get; set; }
        public float AngularVelocityY { get; set; }
        public float AngularVelocityZ { get; set; }
        public int WheelsLength { get; set; }
        public float WorldVelocityX { get; set; }
        public float WorldVelocityY { get; set; }
        public float WorldVelocityZ { get; set; }
        /// <summary>
        /// Indexed 0 to 3 by the manager's wheel rumble loop; wheels past its end get no rumble.
        /// </summary>
        public List<WheelsArray> WheelsArray { get; set; }
    }
    public class WheelsArray
    {
        public global::KartKraft.Surface Surface { get; set; }
        public float SlipAngle { get; set; }
    }
    public class KKDash
    {
        public float Speed { get; set; }
        public float Rpm { get; set; }
        public float Steer { get; set; }
        public float Throttle { get; set; }
        public float Brake { get; set; }
        public int Gear { get; set; }
        public int Pos { get; set; }
        public float BestLap { get; set; }
        public float CurrentLap { get; set; }
        public float LastLap { get; set; }
        public int LapCount { get; set; }
    }
    public class KKVehicleConfig
    {
        public float RpmLimit { get; set; }
        public float RpmMax { get; set; }
        public int GearMax { get; set; }
    }
    /// <summary>
    /// Root object of the conversion. Any section can be null when the frame lacked it, so the
    /// manager reads the sections with null-conditional access.
    /// </summary>
    public class KartKraftData
    {
        public float Timestamp { get; set; }
        public KKMotion Motion { get; set; }
        public KKDash Dash { get; set; }
        public KKSession Session { get; set; }
        public KKVehicleConfig VehicleConfig { get; set; }
    }
    public class KKSession
    {
        public float TotalTime { get; set; }
        public float TimeLeft { get; set; }
        public int TotalLaps { get; set; }
    }
}
