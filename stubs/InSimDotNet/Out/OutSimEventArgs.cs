// Stand-in for the InSimDotNet library (not served): one OutSim packet, decoded from the game's
// layout (Time, AngVel, Heading, Pitch, Roll, Accel, Vel, Pos, ID).
using System;

namespace InSimDotNet.Out
{
    public class OutSimEventArgs : EventArgs
    {
        public OutSimEventArgs(byte[] b)
        {
            Time = TimeSpan.FromMilliseconds(BitConverter.ToUInt32(b, 0));
            AngVel = Floats(b, 4);
            Heading = BitConverter.ToSingle(b, 16);
            Pitch = BitConverter.ToSingle(b, 20);
            Roll = BitConverter.ToSingle(b, 24);
            Accel = Floats(b, 28);
            Vel = Floats(b, 40);
            Pos = new Vec { X = BitConverter.ToInt32(b, 52), Y = BitConverter.ToInt32(b, 56), Z = BitConverter.ToInt32(b, 60) };
            if (b.Length >= 68) ID = BitConverter.ToInt32(b, 64);
        }

        static Vector Floats(byte[] b, int offset) =>
            new Vector { X = BitConverter.ToSingle(b, offset), Y = BitConverter.ToSingle(b, offset + 4), Z = BitConverter.ToSingle(b, offset + 8) };

        public TimeSpan Time { get; }
        public Vector AngVel { get; }
        public float Heading { get; }
        public float Pitch { get; }
        public float Roll { get; }
        public Vector Accel { get; }
        public Vector Vel { get; }
        public Vec Pos { get; }
        public int ID { get; }
    }
}
