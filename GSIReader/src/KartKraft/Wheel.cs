// Stands in for the game's generated FlatBuffers table (its schema is not in the project): the
// fields the KartKraft reader reads.
using Google.FlatBuffers;

namespace KartKraft
{
    public struct Wheel
    {
        Table __p;
        internal Wheel(Table p) { __p = p; }
        public Surface Surface => (Surface)__p.Byte(0);
        public float SlipAngle => __p.Float(1);
    }
}
