// Stands in for the game's generated FlatBuffers table (its schema is not in the project): the
// fields the KartKraft reader reads.
using Google.FlatBuffers;

namespace KartKraft
{
    public struct Dashboard
    {
        Table __p;
        internal Dashboard(Table p) { __p = p; }
        public float Speed => __p.Float(0);
        public float Rpm => __p.Float(1);
        public float Steer => __p.Float(2);
        public float Throttle => __p.Float(3);
        public float Brake => __p.Float(4);
        public int Gear => __p.Int(5);
        public int Pos => __p.Int(6);
        public float BestLap => __p.Float(7);
        public float CurrentLap => __p.Float(8);
        public float LastLap => __p.Float(9);
        public int LapCount => __p.Int(10);
    }
}
