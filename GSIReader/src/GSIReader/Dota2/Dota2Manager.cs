/*
 * Reads Dota 2 game-state data pushed to a local listener and exposes it through the
 * SimpleGameManagerBase hooks. The constructor creates a GameStateListener on port 3050 and starts
 * it at once. Each NewGameState event only records its arrival time, and IsGameRunning treats the
 * game as running while that time is under five seconds old. GetNewRawData copies the seven
 * sections of the listener's CurrentGameState into a new GameStateEx. The orientation, feedback,
 * menu, pause and race hooks return fixed values.
 */
using Dota2GSI;
using GameReaderCommon;
using Dota2GSI.Nodes;
using System;

namespace GSIReader.Dota2
{
    [GamePakInstallManager(@"_Addons\GamePlugins\Dota2\install.pak")]
    public class Dota2Manager : SimpleGameManagerBase<GameStateEx, GameStateListener>
    {
        /// <summary>
        /// Stays DateTime.MinValue until the first event arrives, so IsGameRunning reports false
        /// before any data.
        /// </summary>
        DateTime lastDataTime;

        [NotAvailable]
        public override double GD_OrientationPitch() => 0;

        [NotAvailable]
        public override double GD_OrientationRoll() => 0;

        [NotAvailable]
        public override double GD_OrientationYaw() => 0;

        public Dota2Manager()
        {
            // Listens on port 3050; the handler is attached before Start so that events from the
            // first moment reach it.
            datareader = new GameStateListener(3050);
            datareader.NewGameState += Datareader_NewGameState;
            datareader.Start();
        }

        protected override GameReaderCommon.Feedback.FeedbackCapabilities GD_GetFeedbackCapabilities()
        {
            var result = new GameReaderCommon.Feedback.FeedbackCapabilities();

            return result;
        }

        protected override GameReaderCommon.Feedback.FeedbackData GD_FeedbackData()
        {
            var result = new GameReaderCommon.Feedback.FeedbackData();

            return result;
        }

        protected override bool IsGameInMenus()
        {
            return false;
        }

        private void Datareader_NewGameState(GameState gamestate)
        {
            lastDataTime = DateTime.Now;
        }

        protected override bool IsGameRunning()
        {
            
            // Example: a last event 3.2 s ago gives true, while 5 s or more gives false.
            return (DateTime.Now - lastDataTime).TotalSeconds < 5;
        }

        protected override bool IsGamePaused()
        {
            return false;
        }

        public override bool IsGameInRace()
        {
            return true;
        }

        public override void Exit()
        {
            datareader.Stop();
            datareader.Dispose();
        }

        public override GameStateEx GetDataSample()
        {
            // Default-constructed nodes give the shape of the data without any live values.
            return new GameStateEx
            {
                Provider = new Provider(),
                Abilities = new Abilities(),
                Player = new Player(),
                Map = new Map(),
                Items = new Items(""),
                Hero = new Hero(""),
                Auth = new Auth("")
            };
        }

        protected override GameStateEx GetNewRawData()
        {
            // Builds a new wrapper that holds references to the listener's current sections.
            return new GameStateEx {
                Abilities = datareader.CurrentGameState.Abilities,
                Auth = datareader.CurrentGameState.Auth,
                Hero = datareader.CurrentGameState.Hero,
                Map = datareader.CurrentGameState.Map,
                Items = datareader.CurrentGameState.Items,
                Player = datareader.CurrentGameState.Player,
                Provider = datareader.CurrentGameState.Provider
            };
        }

        protected override void PreParseData()
        {

        }
    }
}
