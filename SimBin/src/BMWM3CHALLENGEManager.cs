/*
 * Binds the shared SimBin reader to the "$gtr2$" mapping and uses the BMW install manager for
 * setup.
 */
using GameReaderCommon;
using GameReaderCommon.Feedback;
using SimBin;

namespace SimBin
{
    [GameInstallManager(typeof(BMWM3InstallManager))]
    public class BMWM3CHALLENGEManager : SimBinManager
    {
        public BMWM3CHALLENGEManager()
            : base("$gtr2$")
        {
        }
    }
}
