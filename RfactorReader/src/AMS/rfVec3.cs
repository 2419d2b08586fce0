/*
 * Three sequential floats for positions, orientations and velocities in the plugin's block.
 */
using System.Runtime.InteropServices;

namespace RfactorReader.AMS
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct rfVec3
    {
        public float x, y, z;
    }
}
