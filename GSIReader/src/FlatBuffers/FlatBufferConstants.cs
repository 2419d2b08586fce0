namespace FlatBuffers
{
    // Holds various constants used throughout the library
    public static class FlatBufferConstants
    {
        /// <summary>
        /// File identifier and size prefix each occupy four bytes.
        /// </summary>
        public const int FileIdentifierLength = 4;
        public const int SizePrefixLength = 4;
    };

}
