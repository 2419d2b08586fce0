// Stand-in for the InSimDotNet library (not served): the game's 3-float vector (OutSim angular
// velocity, acceleration, velocity).
namespace InSimDotNet
{
    public struct Vector
    {
        public float X, Y, Z;
    }
}
