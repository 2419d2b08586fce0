// Stand-in for the InSimDotNet library (not served): one OutGauge packet, decoded from the game's
// layout (Time, Car[4], Flags, Gear, PLID, 7 floats, DashLights, ShowLights, 3 pedals, 2 displays, ID).
using System;
using System.Text;

namespace InSimDotNet.Out
{
    /// <summary>
    /// Text fields are decoded as ASCII, so any byte above 127 becomes '?'; InSimDotNet decodes
    /// strings with its own LFS encoding, which keeps the game's other code pages.
    /// </summary>
    public class OutGaugeEventArgs : EventArgs
    {
        public OutGaugeEventArgs(byte[] b)
        {
            Time = TimeSpan.FromMilliseconds(BitConverter.ToUInt32(b, 0));
            Car = Text(b, 4, 4);
            Flags = (OutGaugeFlags)BitConverter.ToUInt16(b, 8);
            Gear = b[10];
            PLID = b[11];
            Speed = BitConverter.ToSingle(b, 12);
            RPM = BitConverter.ToSingle(b, 16);
            Turbo = BitConverter.ToSingle(b, 20);
            EngTemp = BitConverter.ToSingle(b, 24);
            Fuel = BitConverter.ToSingle(b, 28);
            OilPressure = BitConverter.ToSingle(b, 32);
            OilTemp = BitConverter.ToSingle(b, 36);
            DashLights = (DashLightFlags)BitConverter.ToUInt32(b, 40);
            ShowLights = (DashLightFlags)BitConverter.ToUInt32(b, 44);
            Throttle = BitConverter.ToSingle(b, 48);
            Brake = BitConverter.ToSingle(b, 52);
            Clutch = BitConverter.ToSingle(b, 56);
            Display1 = Text(b, 60, 16);
            Display2 = Text(b, 76, 16);
            if (b.Length >= 96) ID = BitConverter.ToInt32(b, 92);
        }

        /// <summary>
        /// A fixed-size text field, up to its first zero byte.
        /// </summary>
        static string Text(byte[] b, int offset, int length)
        {
            var end = Array.IndexOf(b, (byte)0, offset, length);
            return Encoding.ASCII.GetString(b, offset, (end < 0 ? offset + length : end) - offset);
        }

        public TimeSpan Time { get; }
        public string Car { get; }
        public OutGaugeFlags Flags { get; }
        public byte Gear { get; }
        public byte PLID { get; }
        public float Speed { get; }
        public float RPM { get; }
        public float Turbo { get; }
        public float EngTemp { get; }
        public float Fuel { get; }
        public float OilPressure { get; }
        public float OilTemp { get; }
        public DashLightFlags DashLights { get; }
        public DashLightFlags ShowLights { get; }
        public float Throttle { get; }
        public float Brake { get; }
        public float Clutch { get; }
        public string Display1 { get; }
        public string Display2 { get; }
        public int ID { get; }
    }
}
