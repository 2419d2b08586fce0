/*
 * Feeds CSGO game state into the shared game manager pipeline. The constructor starts a
 * GameStateListener whose callback only stamps the time of the latest update. That stamp decides
 * whether the game counts as running. GetNewRawData copies the listener's current nodes into a
 * fresh GameStateEx. PreParseData then derives the bomb countdown from the plant time, and the
 * feedback and gear overrides compare or read the NewData and OldData samples. Exit stops the
 * listener.
 */
using CSGSI;
using CSGSI.Nodes;
using GameReaderCommon;
using GameReaderCommon.Feedback;
using System;

namespace GSIReader.CSGO
{
    [GamePakInstallManager(@"_Addons\GamePlugins\CSGO\install.pak")]
    public class CSGOManager : SimpleGameManagerBase<GameStateEx, GameStateListener>
    {
        /// <summary>
        /// Set on every incoming state. Until the first state arrives it keeps its default, so
        /// IsGameRunning stays false.
        /// </summary>
        DateTime lastDataTime;
        /// <summary>
        /// The moment the round's bomb was first seen as planted. It is reused for every sample
        /// while the bomb stays planted.
        /// </summary>
        DateTime lastBombStart;

        /// <summary>
        /// Orientation is not provided by this source, so all three axes return 0.
        /// </summary>
        [NotAvailable]
        public override double GD_OrientationPitch()
        {
            return 0;
        }

        [NotAvailable]
        public override double GD_OrientationRoll()
        {
            return 0;
        }
        [NotAvailable]
        public override double GD_OrientationYaw()
        {
            return 0;
        }

        public CSGOManager()
        {
            // The handler is attached before Start, so it is in place before the listener begins
            // receiving.
            datareader = new GameStateListener(3051);
            datareader.NewGameState += Datareader_NewGameState;
            datareader.Start();
        }

        /// <summary>
        /// Menus are never detected; the game counts as in play whenever data is fresh.
        /// </summary>
        protected override bool IsGameInMenus()
        {
            return false;
        }

        /// <summary>
        /// Only the arrival time is kept here; the state itself is read later from
        /// datareader.CurrentGameState.
        /// </summary>
        private void Datareader_NewGameState(GameState gamestate)
        {
            lastDataTime = DateTime.Now;
        }

        /// <summary>
        /// AmmoShot is true only when the same weapon name is held and its clip dropped. For
        /// example, the same rifle going from 30 to 29 gives true, while a weapon swap gives false
        /// even if the count fell. With no OldData the clip comparison involves null and yields
        /// false.
        /// </summary>
        protected override FeedbackData GD_FeedbackData() {
            return new FeedbackData {
                AmmoShot = NewData.Raw.CurrentWeapon?.Name == OldData?.Raw.CurrentWeapon?.Name && NewData.Raw.CurrentWeapon?.AmmoClip < OldData?.Raw.CurrentWeapon?.AmmoClip
            };
        }

        /// <summary>
        /// Only the AmmoShot feedback is advertised, matching the single field filled above.
        /// </summary>
        protected override FeedbackCapabilities GD_GetFeedbackCapabilities() {
            return new FeedbackCapabilities() {
                AmmoShot = true
            };
        }

        /// <summary>
        /// Reports the player's kills this round in the gear slot. It falls back to "N" when the
        /// player or its state is missing, because the null-conditional chain then yields null.
        /// </summary>
        protected override string GD_Gear() {
            return NewData.Raw.Player?.State?.RoundKills.ToString() ?? "N";
        }

        /// <summary>
        /// Data older than 5 seconds means not running. For example, a last state 4 s ago gives
        /// running, and one 6 s ago does not.
        /// </summary>
        protected override bool IsGameRunning()
        {
            return (DateTime.Now - lastDataTime).TotalSeconds < 5;
        }

        protected override bool IsGamePaused()
        {
            return false;
        }

        /// <summary>
        /// Always reports in a race, so data is processed whenever the game is running.
        /// </summary>
        public override bool IsGameInRace()
        {
            return true;
        }

        public override void Exit()
        {
            datareader.Stop();
        }

        /// <summary>
        /// Returns a sample with every node constructed and ten weapon nodes in the player's list,
        /// so members can be enumerated without nulls.
        /// </summary>
        public override GameStateEx GetDataSample()
        {
            var sample = new GameStateEx {
                Round = new RoundNode(""),
                Provider = new ProviderNode(""),
                Player = new PlayerNode(""),
                Map = new MapNode(""),
                Auth = new AuthNode(""),
                AllPlayers = new AllPlayersNode(""),
                PhaseCountdowns = new PhaseCountdownsNode(""),
                CurrentWeapon = new WeaponNode(""),
                BombRemainingTime = -1
            };
            for (int i = 0; i < 10; i++)
            {
                sample.Player.Weapons._weapons.Add(new WeaponNode(""));
            }
            return sample;
        }

        /// <summary>
        /// Each call builds a new object from the listener's latest nodes. CurrentWeapon is null
        /// when the player or its weapons are absent. BombRemainingTime starts at -1 and only
        /// PreParseData replaces it while the bomb is planted.
        /// </summary>
        protected override GameStateEx GetNewRawData() {
            return new GameStateEx
            {
                AllPlayers = datareader.CurrentGameState.AllPlayers,
                Auth = datareader.CurrentGameState.Auth,
                Map = datareader.CurrentGameState.Map,
                PhaseCountdowns = datareader.CurrentGameState.PhaseCountdowns,
                Player = datareader.CurrentGameState.Player,
                Provider = datareader.CurrentGameState.Provider,
                Round = datareader.CurrentGameState.Round,
                CurrentWeapon = datareader.CurrentGameState.Player?.Weapons?.ActiveWeapon,
                BombRemainingTime = -1
            };
        }

        /// <summary>
        /// Derives the bomb countdown from the raw round node; with no round node the value stays
        /// -1.
        /// </summary>
        protected override void PreParseData() {
            if(NewData.Raw.Round != null) {
                if (NewData.Raw.Round.Bomb == BombState.Planted) {
                    // Restarts the clock only on the transition into Planted, including when there
                    // is no previous sample.
                    if (OldData?.Raw.Round?.Bomb != BombState.Planted)
                        lastBombStart = DateTime.Now;
                    // Counts down from 40 s since the plant. For example, planted 12.5 s ago gives
                    // 27.5.
                    NewData.Raw.BombRemainingTime = 40 - (DateTime.Now - lastBombStart).TotalSeconds;
                }
            }
        }
    }
}
