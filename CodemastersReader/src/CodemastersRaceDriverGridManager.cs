/*
 * The attribute links this manager to RaceDriverGridInstallManager, passes false to its base and
 * reports no car model by returning null.
 */
using GameReaderCommon;

namespace CodemastersReader
{
    [GameInstallManager(typeof(RaceDriverGridInstallManager))]
    public class CodemastersRaceDriverGridManager : CodemastersExtradata1Manager
    {
        public CodemastersRaceDriverGridManager() : base(false) { }
        protected override string GD_CarModel()
        {
            return null;
        }
    }
}
