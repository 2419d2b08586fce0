// Stands in for the game's generated FlatBuffers table (its schema is not in the project): the
// fields the KartKraft reader reads.
using System.Linq;
using Google.FlatBuffers;

namespace KartKraft
{
    public struct Motion
    {
        Table __p;
        internal Motion(Table p) { __p = p; }
        public float Pitch => __p.Float(0);
        public float Roll => __p.Float(1);
        public float Yaw => __p.Float(2);
        public float AccelerationX => __p.Float(3);
        public float AccelerationY => __p.Float(4);
        public float AccelerationZ => __p.Float(5);
        public float TractionLoss => __p.Float(6);
        public float VelocityX => __p.Float(7);
        public float VelocityY => __p.Float(8);
        public float VelocityZ => __p.Float(9);
        public float AngularVelocityX => __p.Float(10);
        public float AngularVelocityY => __p.Float(11);
        public float AngularVelocityZ => __p.Float(12);
        public int WheelsLength { get { int o = __p.__offset(30); return o != 0 ? __p.__vector_len(o) : 0; } }
        public Wheel Wheels(int j) => new Wheel(new Table(__p.__indirect(__p.__vector(__p.__offset(30)) + j * 4), __p.bb));
        /// <summary>
        /// Front left, front right, rear left, rear right: the order of the host's wheel slots.
        /// </summary>
        public Wheel[] WheelsArray => Enumerable.Range(0, WheelsLength).Select(Wheels).ToArray();
        public float WorldVelocityX => __p.Float(14);
        public float WorldVelocityY => __p.Float(15);
        public float WorldVelocityZ => __p.Float(16);
    }
}
