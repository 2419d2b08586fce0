using System;
using System.Diagnostics;
using System.Linq;
using System.Security.Principal;

namespace WoteverCommon
{
    /// <summary>
    /// Administrator rights: whether this process has them, and relaunching it with them.
    /// </summary>
    public static class ElevatedRightsManager
    {
        public static bool IsElevated()
        {
            try
            {
                using (var identity = WindowsIdentity.GetCurrent())
                    return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Starts this program again with administrator rights and the same arguments, then ends
        /// this process; throws when the elevated start fails or is declined.
        /// </summary>
        public static void Elevate()
        {
            var args = Environment.GetCommandLineArgs();
            Process.Start(new ProcessStartInfo(Process.GetCurrentProcess().MainModule.FileName)
            {
                UseShellExecute = true,
                Verb = "runas",
                Arguments = string.Join(" ", args.Skip(1).Select(i => "\"" + i + "\""))
            });
            Environment.Exit(0);
        }
    }
}
