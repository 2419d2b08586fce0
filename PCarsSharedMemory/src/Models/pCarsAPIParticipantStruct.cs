using System.Runtime.InteropServices;

namespace PCarsSharedMemory.Models
{
    /// <summary>
    /// One participant of the Project CARS shared memory, with the fields the reader reads.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct pCarsAPIParticipantStruct
    {
        [MarshalAs(UnmanagedType.I1)]
        public bool mIsActive;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string mName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public float[] mWorldPosition;
        public float mCurrentLapDistance;
        public uint mRacePosition;
        public uint mCurrentLap;
        public int mCurrentSector;
    }
}
