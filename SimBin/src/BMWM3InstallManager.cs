/*
 * Finds the install folder from an InstallDir value in a local-machine registry key, in place of
 * the Steam path the GTR2 install manager uses.
 */
using System.Windows;
using GameReaderCommon;

namespace SimBin
{
    public class BMWM3InstallManager : GTR2InstallManager
    {
        public override string InstallPath
        {
            get
            {
                var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Blimey! Games\BMW");
                // A missing key or value gives null, and the inherited methods then report
                // NotFound and change nothing.
                return key?.GetValue("InstallDir") as string;
            }
        }
    }
}
