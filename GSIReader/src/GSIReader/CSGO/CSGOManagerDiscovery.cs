/*
 * Registers the CSGO integration under code "CSGO" with Steam id 730 and the sound feature. It
 * names CSGOManager as the reader to instantiate.
 */
namespace GSIReader.CSGO
{
    using GameReaderCommon;
    using System;

    public class CSGOManagerDiscovery : IGameManagerDiscovery
    {
        public string Code => "CSGO";

        public string HelpPath => @"_Addons\GamePlugins\csgo";

        public string Name => "Counter-Strike: Global Offensive";

        public GameFeatures GameFeatures => GameFeatures.Sound;

        public string SteamId => "730";

        public Type ReaderType => typeof(CSGOManager);
    }
}
