/*
 * Declares one participant's record as it is laid out in shared memory so it can be marshalled
 * field by field: a fixed 64-byte name buffer, a three-float world position, and lap, position and
 * sector counters.
 */
using System.Runtime.InteropServices;

namespace PCarsSharedMemory.PC2.Models
{
    public struct pCarsAPIParticipantStruct
    {
        /// <summary>
        /// Marshalled as a single byte rather than the default four-byte Windows BOOL.
        /// </summary>
        [MarshalAsAttribute(UnmanagedType.I1)]
        public bool mIsActive;
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] mName;
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 3)]
        public float[] mWorldPosition;
        public float mCurrentLapDistance;
        public uint mRacePosition;
        public uint mLapsCompleted;
        public uint mCurrentLap;
        public int mCurrentSector;
        public string GetName()
        {
            return PCarsSharedMemory.PC2.Models.PC2Helper.getNameFromBytes( mName);
        }
    }
}
