/*
 * Defines two managers that reuse NascarHeat4Manager unchanged, each adding only a constructor
 * that calls the base one.
 */
using GameReaderCommon;

namespace GSIReader.NascarHeat
{
    public class TonyStewartsAllAmericanRacingManager : NascarHeat4Manager
    {
        public TonyStewartsAllAmericanRacingManager() : base()
        {

        }
    }

    public class TonyStewartsSprintCarRacingManager : NascarHeat4Manager
    {
        public TonyStewartsSprintCarRacingManager() : base()
        {

        }
    }
}
