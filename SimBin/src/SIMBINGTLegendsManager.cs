/*
 * Reads this game's telemetry from the "$gtlegends$" shared-memory mapping through the common
 * SimBin manager.
 */
using GameReaderCommon;
using GameReaderCommon.Feedback;
using SimBin;

namespace SimBin
{
    public class SIMBINGTLegendsManager : SimBinManager
    {
        public SIMBINGTLegendsManager()
            : base("$gtlegends$")
        {
        }
    }
}
