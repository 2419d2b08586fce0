/*
 * Sequential layout keeps periodMin before periodMax, two ints in declared order, for interop.
 */
using System.Runtime.InteropServices;

namespace GameReaderCommon
{
    [StructLayout(LayoutKind.Sequential)]
    public struct TimerCaps
    {
        public int periodMin;
        public int periodMax;
    }
}
