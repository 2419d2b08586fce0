/*
 * Feeds telemetry from an RBRReader into the manager base and adds an action that restarts a stage
 * by sending menu keystrokes. IsGameRunning is the only caller of datareader.Read; it stores the
 * snapshot in lastData, and GetNewRawData returns whatever that last call read. PreParseData
 * builds a car-and-track key and updates the last and best times for it. The lap getters read
 * those dictionaries under that key, so PreParseData must run before them. A whole stage counts as
 * one lap: its time is RaceTime, and it is completed once RaceEnded is set.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using InputManager;
using RBR;
using GameReaderCommon;
using System.Windows.Forms;
using GameReaderCommon.Feedback;

namespace LFSReader {

    public class RBRManager : SimpleGameManagerBase<RBRData, RBRReader> {

        /// <summary>
        /// Latest snapshot from the reader; the restart action reads it too.
        /// </summary>
        RBRData lastData;
        string datastoragekey;

        protected override bool IsGameInMenus() => false;

        protected override int GD_MaxGears() => 0;

        /// <summary>
        /// Scales the handbrake fraction to percent, so 0.5 becomes 50.
        /// </summary>
        protected override double GD_Handbrake() =>
            base.NewData.Raw.Handbrake * 100;

        #region Action mapping

        public override IEnumerable<KeyValuePair<string, Action>> GetGameActions() {

            yield return new KeyValuePair<string, Action>(
                "RBR_RestartSession",
                () => {
                    // Keystrokes are sent only while the game is rendering.
                    if (lastData.IsRendering) {

                        // State 2 is first backed out of with Escape, and then the code waits 200
                        // ms before checking again.
                        if (lastData.GameStateId == 2) {
                            VirtualKeyboard.KeyPress(Keys.Escape, 10);
                            Task.Delay(200).Wait();
                        }

                        // Reads lastData afresh, so this branch also runs after the Escape above
                        // if a poll has since stored state 1. The sequence is Escape, Up three
                        // times, Enter, Up, Enter, with 100 ms between keys.
                        if (lastData.GameStateId == 1) {
                            VirtualKeyboard.KeyPress(Keys.Escape, 10); Task.Delay(100).Wait();
                            for (int i = 0; i < 3; i++) { VirtualKeyboard.KeyPress(Keys.Up, 10); Task.Delay(100).Wait(); }

                            VirtualKeyboard.KeyPress(Keys.Enter, 10); Task.Delay(100).Wait();
                            VirtualKeyboard.KeyPress(Keys.Up, 10); Task.Delay(100).Wait();
                            VirtualKeyboard.KeyPress(Keys.Enter, 10); Task.Delay(100).Wait();
                        }
                    }
                }
            );
        }
        #endregion

        #region SimHub UI actions on game events

        /// <summary>
        /// Detect a session restart using car model and track name.
        /// </summary>
        protected override void CheckSessionRestart() {
            // The first frame has no previous data to compare with, so no restart is raised.
            if (data.GameOldData == null)
                return;

            if (
                (data.GameOldData.CarModel != data.GameNewData.CarModel) ||
                (data.GameOldData != null && data.GameOldData.TrackName != data.GameNewData.TrackName)
            ) {
                this.SecureDo(() => { RaiseSessionRestart(); });
            }
        }

        #endregion

        Dictionary<string, TimeSpan> lastlap = new Dictionary<string, TimeSpan>();
        Dictionary<string, TimeSpan> bestlap = new Dictionary<string, TimeSpan>();

        /// <summary>
        /// State 3 appears in both lists, so it counts as paused and not in race at once.
        /// </summary>
        List<int> GamePausedIds = new List<int>() { 0, 2, 3 };
        List<int> GameNotInraceIds = new List<int>() { 3, 5, 6 };

        public RBRManager() {
            datareader = new RBRReader();
        }

        public override void Exit() {
            //noting to do
        }

        public override RBRData GetDataSample() =>
            new RBRData();

        /// <summary>
        /// True for any state id outside 3, 5 and 6, including ids not listed anywhere.
        /// </summary>
        public override bool IsGameInRace() {
            return !GameNotInraceIds.Contains(NewData.Raw.GameStateId);
        }

        protected override RBRData GetNewRawData() =>
            lastData;

        protected override bool IsGamePaused() =>
            GamePausedIds.Contains(NewData.Raw.GameStateId);

        protected override bool IsGameRunning() {
            lastData = datareader.Read();
            return lastData.IsRunning;
        }

        /// <summary>
        /// Shows the running stage time until the stage ends, then drops to zero; the finished time
        /// is kept in lastlap by PreParseData.
        /// </summary>
        protected override TimeSpan GD_CurrentLapTime() {
            if (!NewData.Raw.RaceEnded)
                return TimeSpan.FromSeconds(NewData.Raw.RaceTime);
            else
                return TimeSpan.Zero;
        }

        protected override double GD_SpeedKmh() => NewData.Raw.SpeedKMH;

        /// <summary>
        /// Prefers TrackConfig and falls back to Track only when TrackConfig is null.
        /// </summary>
        protected override string GD_TrackName() => NewData.Raw.TrackConfig ?? NewData.Raw.Track;

        protected override double GD_Turbo() => NewData.Raw.TurboPressureBar;

        protected override string GD_CarModel() => NewData.Raw.CarModel;

        protected override double GD_WaterTemperature() => NewData.Raw.WaterTemperatureCelsius;

        protected override double GD_Rpms() => NewData.Raw.EngineRPM;

        protected override double GD_MaxTurbo() => 0;

        [NotAvailable]
        protected override double GD_MaxRpm() => 0;

        /// <summary>
        /// Counts the splits already passed, plus one: no splits gives 1, first split gives 2, and
        /// both splits give 3.
        /// </summary>
        protected override int GD_CurrentSectorIndex() => (NewData.Raw.Split1Time > 0 ? 1 : 0) + (NewData.Raw.Split2Time > 0 ? 1 : 0) + 1;

        protected override TimeSpan? GD_Sector1Time() {
            if (NewData.Raw.Split1Time > 0)
                return TimeSpan.FromSeconds(NewData.Raw.Split1Time);

            return null;
        }

        protected override TimeSpan? GD_Sector2Time() {
            if (NewData.Raw.Split2Time > 0)
                return TimeSpan.FromSeconds(NewData.Raw.Split2Time);

            return null;
        }

        protected override int GD_CompletedLaps() => NewData.Raw.RaceEnded ? 1 : 0;

        /// <summary>
        /// Throws if the key is missing, so it relies on PreParseData having created the entry for
        /// the current key.
        /// </summary>
        protected override TimeSpan GD_LastLapTime() => lastlap[datastoragekey];

        protected override TimeSpan GD_BestLapTime() => bestlap[datastoragekey];

        protected override double GD_Throttle() => NewData.Raw.Throttle * 100;

        protected override double GD_Brake() => NewData.Raw.Brake * 100;

        protected override double GD_Clutch() => NewData.Raw.Clutch * 100;

        protected override string GD_Gear() => NewData.Raw.Gear;

        /// <summary>
        /// All three coordinates at exactly zero are treated as no position. Otherwise the order is
        /// X, Z, then negated Y, so (1, 2, 3) becomes {1, 3, -2}.
        /// </summary>
        protected override double[] GD_CarCoordinates() {
            if (NewData.Raw.X == 0.0f && NewData.Raw.Z == 0.0f && NewData.Raw.Y == 0.0f)
                return null;

            return new double[] { NewData.Raw.X, NewData.Raw.Z, -NewData.Raw.Y };
        }

        protected override bool GD_MapAllowed() => true;

        /// <summary>
        /// Generates unique keys for each car/track combination used for storing sector/lap time data.
        /// </summary>
        protected override void PreParseData() {
            // Concatenates the two ids as text, so car 12 on track 3 gives "123".
            datastoragekey = NewData.Raw.CarModelId.ToString() + NewData.Raw.TrackId.ToString();
            if (!bestlap.ContainsKey(datastoragekey))
                bestlap[datastoragekey] = TimeSpan.Zero;
            if (!lastlap.ContainsKey(datastoragekey))
                lastlap[datastoragekey] = TimeSpan.Zero;

            // This runs on every frame while RaceEnded stays set, so the same time is rewritten.
            // The comparison keeps the best time correct regardless.
            if (NewData.Raw.RaceEnded) {
                var b = TimeSpan.FromSeconds(NewData.Raw.RaceTime);
                lastlap[datastoragekey] = b;
                // Zero marks no best time yet. A first finish of 95 s stores 95, a later 90 s
                // replaces it, and a later 100 s leaves 90.
                bestlap[datastoragekey] = b < bestlap[datastoragekey] || bestlap[datastoragekey] == TimeSpan.Zero ? b : bestlap[datastoragekey];
            }
        }


        public override double GD_OrientationPitch()
            => data.GameNewData.Raw.Pitch;

        /// <summary>
        /// Roll and yaw are negated while pitch passes through unchanged.
        /// </summary>
        public override double GD_OrientationRoll()
            => -data.GameNewData.Raw.Roll;

        public override double GD_OrientationYaw()
            => -data.GameNewData.Raw.Yaw;

        protected override FeedbackCapabilities GD_GetFeedbackCapabilities() => new FeedbackCapabilities {
            Speed = true,
            Brake = true,
            Gear = true,
            YawPitchRoll = true,
            RPM = true
        };

        /// <summary>
        /// Sets only DefaultMaxSpeed, to 90, and leaves the other feedback fields at their
        /// defaults.
        /// </summary>
        protected override FeedbackData GD_FeedbackData() => new FeedbackData {
            DefaultMaxSpeed = 90
        };
    }
}
