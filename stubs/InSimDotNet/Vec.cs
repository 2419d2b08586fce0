// Stand-in for the InSimDotNet library (not served): the game's 3-int position (1 m = 65536).
namespace InSimDotNet
{
    public struct Vec
    {
        public int X, Y, Z;
    }
}
