using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace SimHub.Plugins
{
    /// <summary>
    /// Gives memory back after a game switch: a full collection, then on Windows the working set
    /// is trimmed.
    /// </summary>
    public static class MemoryHelper
    {
        [DllImport("kernel32.dll")]
        static extern bool SetProcessWorkingSetSize(IntPtr process, IntPtr minimumSize, IntPtr maximumSize);

        public static void MinimizeMemory()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                SetProcessWorkingSetSize(Process.GetCurrentProcess().Handle, (IntPtr)(-1), (IntPtr)(-1));
        }
    }
}
