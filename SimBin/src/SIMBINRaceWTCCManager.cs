/*
 * Reads the same "$Race$" mapping as SIMBINRace07Manager and behaves identically.
 */
using GameReaderCommon;
using GameReaderCommon.Feedback;
using SimBin;

namespace SimBin
{
    public class SIMBINRaceWTCCManager : SimBinManager
    {
        public SIMBINRaceWTCCManager()
            : base("$Race$")
        {
        }
    }
}
