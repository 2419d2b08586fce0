/*
 * Holds mutable per-session telemetry state: session and lap identifiers, sector times, tyre wear,
 * split deltas, acceleration samples and a fuel snapshot. ResetSessionId starts a new session id
 * and start time. ResetLapSectors clears lap and sector data but leaves the identifiers, fake
 * names, acceleration queue and fuel snapshot untouched.
 */
using System;
using System.Collections.Generic;

namespace GameReaderCommon
{
    public class GameStatusPersistance
    {
        /// <summary>
        /// Set at construction, so each new instance starts with its own session id and the current
        /// local time.
        /// </summary>
        public Guid SessionId = Guid.NewGuid();
        public DateTime SessionStartDate { get; set; } = DateTime.Now;
        /// <summary>
        /// Neither reset method changes this.
        /// </summary>
        public Guid LapId = Guid.NewGuid();

        public string FakeCarName;
        public string FakeTrackName;

        public double MaxSpeed;
        public TimeSpan? LastLapSector1;
        public TimeSpan? LastLapSector2;
        public TimeSpan? LastLapSector3;
        public TimeSpan? BestLapSector1;
        public TimeSpan? BestLapSector2;
        public TimeSpan? BestLapSector3;
        public TimeSpan? BestSector1;
        public TimeSpan? BestSector2;
        public TimeSpan? BestSector3;
        /// <summary>
        /// The tyre-wear, delta and fuel members have internal setters, so only this assembly
        /// writes them.
        /// </summary>
        public double LastLapTyreWearFrontLeft2 { get; internal set; }
        public double LastLapTyreWearFrontRight2 { get; internal set; }
        public double LastLapTyreWearRearLeft2 { get; internal set; }
        public double LastLapTyreWearRearRight2 { get; internal set; }
        public double LastLapTyreWearFrontLeft { get; internal set; }
        public double LastLapTyreWearFrontRight { get; internal set; }
        public double LastLapTyreWearRearLeft { get; internal set; }
        public double LastLapTyreWearRearRight { get; internal set; }
        public double? SelfSplitDelta { get; internal set; }
        public double? BestSplitDelta { get; internal set; }

        /// <summary>
        /// Starts as null; nothing here creates the queue.
        /// </summary>
        public Queue<KeyValuePair<DateTime, double>> Acceleration { get; set; }
        public double Fuel_SnapValue { get; internal set; }
        public DateTime Fuel_Snaptime { get; internal set; }
        public double[] Fuel_SnapPosition { get; internal set; }

        public void ResetSessionId()
        {
            SessionId = Guid.NewGuid();
            SessionStartDate = DateTime.Now;
        }

        /// <summary>
        /// Nullable timing values are set to null, while speed and the numeric tyre-wear values are
        /// set to 0.
        /// </summary>
        public void ResetLapSectors()
        {
            LastLapSector1 =
            LastLapSector2 =
            LastLapSector3 =
            BestLapSector1 =
            BestLapSector2 =
            BestLapSector3 =
            BestSector1 =
            BestSector2 =
            BestSector3 = null;

            SelfSplitDelta = BestSplitDelta = null;
            MaxSpeed = 0;

            LastLapTyreWearFrontLeft2 = LastLapTyreWearFrontLeft = 0;
            LastLapTyreWearFrontRight2 = LastLapTyreWearFrontRight = 0;
            LastLapTyreWearRearLeft2 = LastLapTyreWearRearLeft = 0;
            LastLapTyreWearRearRight2 = LastLapTyreWearRearRight = 0;
        }
    }
}
