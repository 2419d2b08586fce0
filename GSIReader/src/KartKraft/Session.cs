// Stands in for the game's generated FlatBuffers table (its schema is not in the project): the
// fields the KartKraft reader reads.
using Google.FlatBuffers;

namespace KartKraft
{
    public struct Session
    {
        Table __p;
        internal Session(Table p) { __p = p; }
        public float TotalTime => __p.Float(0);
        public float TimeLeft => __p.Float(1);
        public int TotalLaps => __p.Int(2);
    }
}
