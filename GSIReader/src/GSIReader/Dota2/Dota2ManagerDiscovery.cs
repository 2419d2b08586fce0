/*
 * Registers the Dota 2 integration under code "Dota2" with Steam id 570 and no extra features. It
 * names Dota2Manager as its reader.
 */
namespace GSIReader.Dota2
{
    using GameReaderCommon;
    using System;

    public class Dota2ManagerDiscovery : IGameManagerDiscovery
    {
        public string Code => "Dota2";

        public string HelpPath => @"_Addons\GamePlugins\Dota2";

        public string Name => "Dota 2";

        public GameFeatures GameFeatures => GameFeatures.None;

        public string SteamId => "570";

        public Type ReaderType => typeof(Dota2Manager);
    }
}
