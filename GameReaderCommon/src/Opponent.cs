/*
 * Plain data holder with no logic; readers fill one instance per car and consumers only read the
 * properties.
 */
using System;

namespace GameReaderCommon
{
    /// <summary>
    /// One car of the session as a reader reports it; sector times are in seconds, null when
    /// unknown.
    /// </summary>
    public class Opponent
    {
        public string Name { get; set; }
        public string CarName { get; set; }
        public string CarClass { get; set; }
        public string CarNumber { get; set; }
        public int Position { get; set; }
        public int CurrentLap { get; set; }
        public bool IsPlayer { get; set; }
        public bool IsCarInPit { get; set; }
        public bool IsCarInPitLane { get; set; }
        /// <summary>
        /// A new Opponent counts as connected until a reader sets this to false.
        /// </summary>
        public bool IsConnected { get; set; } = true;
        public double TrackPositionPercent { get; set; }
        public double Speed { get; set; }
        public double[] Coordinates { get; set; }
        /// <summary>
        /// Lap times are TimeSpan while the sector fields below are nullable seconds, so comparing
        /// a lap with its sectors needs a conversion.
        /// </summary>
        public TimeSpan BestLapTime { get; set; }
        public TimeSpan LastLapTime { get; set; }
        public double? BestLapSector1 { get; set; }
        public double? BestLapSector2 { get; set; }
        public double? BestLapSector3 { get; set; }
        public double? LastLapSector1 { get; set; }
        public double? LastLapSector2 { get; set; }
        public double? LastLapSector3 { get; set; }
        /// <summary>
        /// GaptoLeader stays null when unknown, but LapsToLeader defaults to 0.
        /// </summary>
        public double? GaptoLeader { get; set; }
        public int LapsToLeader { get; set; }
        public long IRacing_IRating { get; set; }
    }
}
