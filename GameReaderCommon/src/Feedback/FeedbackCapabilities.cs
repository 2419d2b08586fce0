/*
 * A set of flags that a reader turns on for each FeedbackData channel it fills, plus two integer
 * calibration rates. A new instance has all flags false and both rates 0. The base game manager's
 * GD_GetFeedbackCapabilities returns such an instance unless a reader overrides it.
 */
namespace GameReaderCommon.Feedback
{
    /// <summary>
    /// Which FeedbackData channels a game fills; everything is off until the reader says so.
    /// </summary>
    public class FeedbackCapabilities
    {
        public bool Brake { get; set; }
        public bool Throttle { get; set; }
        public bool Gear { get; set; }
        public bool GearGrinding { get; set; }
        public bool RPM { get; set; }
        public bool Speed { get; set; }
        public bool SuspensionVelocity { get; set; }
        public int SuspensionVelocityCalibrationRate { get; set; }
        public bool SuspensionPosition { get; set; }
        public bool DirectSuspensionFeedback { get; set; }
        public bool WheelsRumble { get; set; }
        public bool WheelsSlip { get; set; }
        public bool WheelsSlipDirectMode { get; set; }
        public bool WheelsRPS { get; set; }
        public bool WheelsSpeed { get; set; }
        public bool YawPitchRoll { get; set; }
        public int YawPitchRollCalibrationRate { get; set; }
        public bool Coordinates { get; set; }
        public bool AngularVelocity { get; set; }
        public bool Velocity { get; set; }
        public bool AmmoShot { get; set; }
        public bool ABSActive { get; set; }
        public bool TCActive { get; set; }
    }
}
