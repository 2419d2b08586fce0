// Field readers shared by the stand-ins of the game's generated FlatBuffers tables; a field absent
// from the frame reads as 0.
using Google.FlatBuffers;

namespace KartKraft
{
    internal static class TableFields
    {
        static int Offset(Table t, int slot) => t.__offset(4 + 2 * slot);
        public static float Float(this Table t, int slot) { int o = Offset(t, slot); return o != 0 ? t.bb.GetFloat(o + t.bb_pos) : 0; }
        public static int Int(this Table t, int slot) { int o = Offset(t, slot); return o != 0 ? t.bb.GetInt(o + t.bb_pos) : 0; }
        public static byte Byte(this Table t, int slot) { int o = Offset(t, slot); return o != 0 ? t.bb.Get(o + t.bb_pos) : (byte)0; }
        public static Table? Child(this Table t, int slot) { int o = Offset(t, slot); return o != 0 ? new Table(t.__indirect(o + t.bb_pos), t.bb) : (Table?)null; }
    }
}
