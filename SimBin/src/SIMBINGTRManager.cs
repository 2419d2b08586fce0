/*
 * Reads telemetry from the "$simbin$" shared-memory mapping through the common SimBin manager.
 */
using GameReaderCommon;
using GameReaderCommon.Feedback;
using SimBin;
namespace SimBin
{
    public class SIMBINGTRManager : SimBinManager
    {
        public SIMBINGTRManager()
            : base("$simbin$")
        {
        }
    }
}
