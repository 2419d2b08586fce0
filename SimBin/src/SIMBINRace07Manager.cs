/*
 * Reads telemetry from the "$Race$" shared-memory mapping through the common SimBin manager.
 */
using GameReaderCommon;
using GameReaderCommon.Feedback;
using SimBin;

namespace SimBin
{
    public class SIMBINRace07Manager : SimBinManager
    {
        public SIMBINRace07Manager()
            : base("$Race$")
        {
        }
    }
}
