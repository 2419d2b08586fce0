namespace FlatBuffers
{
    // All structs in the generated code derive from this class, and add their own accessors.
    public struct Struct
    {
        /// <summary>
        /// Holds only bb_pos and bb; accessors are added elsewhere.
        /// </summary>
        public int bb_pos;
        public ByteBuffer bb;
    };

}
