using System;
using CrewChiefV4.rFactor2_V2.rFactor2Data;

namespace RfactorReader.RF2
{
    /// <summary>
    /// One rFactor 2 frame: the buffers as read, the scoring info and the player's scoring and
    /// telemetry records picked out of them, and the interpolated lap time.
    /// </summary>
    public class WrapV2
    {
        public rF2ScoringInfo Data;
        public rF2VehicleScoring CurrentPlayer;
        public rF2VehicleTelemetry CurrentPlayerTelemetry;
        public rF2Scoring Scoring;
        public rF2Telemetry telemetry;
        public rF2Rules rules;
        public rF2Extended extended;
        public rF2ForceFeedback forceFeedback;
        public rF2Graphics graphics;
        public TimeSpan TimeInterpolation;
    }
}
