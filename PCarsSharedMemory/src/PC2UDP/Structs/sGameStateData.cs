using System.Runtime.InteropServices;

namespace PCarsSharedMemory.PC2UDP.Structs
{
    /// <summary>
    /// UDP v2 game state (type 4); temperatures in °C.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct sGameStateData
    {
        public PacketBase sBase;
        public ushort mGameState;
        public sbyte sAmbientTemperature;
        public sbyte sTrackTemperature;

        public EGameState GameState => (EGameState)mGameState;
    }
}
