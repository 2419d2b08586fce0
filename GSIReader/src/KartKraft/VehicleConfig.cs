// Stands in for the game's generated FlatBuffers table (its schema is not in the project): the
// fields the KartKraft reader reads.
using Google.FlatBuffers;

namespace KartKraft
{
    public struct VehicleConfig
    {
        Table __p;
        internal VehicleConfig(Table p) { __p = p; }
        public float RpmLimit => __p.Float(0);
        public float RpmMax => __p.Float(1);
        public int GearMax => __p.Int(2);
    }
}
