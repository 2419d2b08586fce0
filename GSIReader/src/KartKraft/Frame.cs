// Stands in for the game's generated FlatBuffers table (its schema is not in the project): the
// fields the KartKraft reader reads.
using Google.FlatBuffers;

namespace KartKraft
{
    public struct Frame
    {
        Table __p;
        public static Frame GetRootAsFrame(ByteBuffer _bb) { return new Frame { __p = new Table(_bb.GetInt(_bb.Position) + _bb.Position, _bb) }; }
        public float Timestamp => __p.Float(0);
        public Motion? Motion => __p.Child(1) is Table t ? new Motion(t) : (Motion?)null;
        public Dashboard? Dash => __p.Child(2) is Table t ? new Dashboard(t) : (Dashboard?)null;
        public Session? Session => __p.Child(3) is Table t ? new Session(t) : (Session?)null;
        public VehicleConfig? VehicleConfig => __p.Child(4) is Table t ? new VehicleConfig(t) : (VehicleConfig?)null;
    }
}
