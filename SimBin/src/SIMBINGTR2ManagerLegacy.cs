/*
 * Reads the "$gtr2$" shared-memory mapping with the SimBin manager and uses the GTR2 profile
 * setup.
 */
using GameReaderCommon;
using GameReaderCommon.Feedback;
using SimBin;

namespace SimBin
{
    [GameInstallManager(typeof(GTR2InstallManager))]
    public class SIMBINGTR2ManagerLegacy : SimBinManager
    {
        public SIMBINGTR2ManagerLegacy()
            : base("$gtr2$")
        {
        }
    }
}
