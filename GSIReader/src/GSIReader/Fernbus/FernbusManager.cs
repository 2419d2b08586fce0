/*
 * Adapts the game's HTTP telemetry to SimpleGameManagerBase. FernbusReader polls in the
 * background, and IsGameRunning takes a shallow copy of its latest frame into latestData.
 * GetNewRawData hands that copy on, and the GD_ getters read vehicle fields from NewData.Raw. The
 * getters scale 0..1 pedal values to percent and negate roll and yaw. Feedback data adds per-wheel
 * suspension velocity while the vehicle moves. The reader starts polling only when Start is
 * called, and Exit stops it.
 */
using GameReaderCommon;
using GameReaderCommon.Feedback;
using GSIReader.Fernbus.Models;
using CurrentVehicle = GSIReader.Fernbus.Models.CurrentVehicle;

namespace GSIReader.Fernbus
{
    public class FernbusManager : SimpleGameManagerBase<FernbusWrap, FernbusReader>
    {
        /// <summary>
        /// Assigned only in IsGameRunning; IsGameInRace and GetNewRawData read this copy.
        /// </summary>
        private FernbusWrap latestData;

        public FernbusManager()
        {
            datareader = new FernbusReader();
        }

        public override void Exit()
        {
            datareader.Stop();
        }

        public override void Start()
        {
            base.Start();

            datareader.Start();
        }

        protected override FeedbackCapabilities GD_GetFeedbackCapabilities()
        {
            return new FeedbackCapabilities { Brake = true, Gear = true, GearGrinding = false, RPM = true, WheelsRumble = false, Speed = true, SuspensionVelocity = true, WheelsSlip = false, WheelsRPS = false, WheelsSpeed = false, YawPitchRoll = true, Velocity = false };
        }

        protected override FeedbackData GD_FeedbackData()
        {
            // Feedback is produced only while running, above 1 km/h and with a previous sample.
            // Otherwise an empty FeedbackData with DefaultMaxSpeed 150 is returned.
            bool ingame = data.GameRunning && data.NewData.SpeedKmh > 1 && data.GameOldData != null;
            FeedbackData _feedbackData = new FeedbackData { DefaultMaxSpeed = 150 };
            if (ingame)
            {
                var veh = NewData.Raw.Vehicle;
                
                if (veh.Wheels != null && veh.Wheels.Length == 4)
                {
                    for (int i = 0; i < 4; i++)
                    {
                        // Example: current 0.12 and previous 0.10 give 0.02 for that wheel. Any
                        // wheel count other than four leaves the values unset.
                        _feedbackData.SuspensionVelocity[i] = veh.Wheels[i].CurrentSuspension - veh.Wheels[i].PreviousSuspension;
                    }
                }
            }

            return _feedbackData;
        }

        public override double GD_OrientationPitch() => NewData.Raw.Vehicle.Rotation.Pitch;

        /// <summary>
        /// Roll and yaw are sign-flipped, while pitch passes through unchanged.
        /// </summary>
        public override double GD_OrientationRoll() => -NewData.Raw.Vehicle.Rotation.Roll;

        public override double GD_OrientationYaw() => -NewData.Raw.Vehicle.Rotation.Yaw;

        protected override double GD_SpeedKmh()
        {
            return NewData.Raw.Vehicle.Speed;
        }

        public override int GD_TurnIndicatorLeft()
        {
            // Left is on only when IndicatorState is 0 or below and IndicatorValue is positive.
            // With state 0 and value 1, both sides report on.
            if (NewData.Raw.Vehicle.IndicatorState > 0 || NewData.Raw.Vehicle.IndicatorValue <= 0)
                return 0;
            else return 1;
        }
        public override int GD_TurnIndicatorRight()
        {
            if (NewData.Raw.Vehicle.IndicatorState < 0 || NewData.Raw.Vehicle.IndicatorValue <= 0)
                return 0;
            else return 1;
        }

        protected override string GD_Gear()
        {
            
            // Example: -1 gives "R", 0 gives "N" and 3 gives "3"; other negative values print as
            // numbers.
            switch (NewData.Raw.Vehicle.Gearbox.CurrentGear)
            {
                case -1:
                    return "R";
                case 0:
                    return "N";
                default:
                    return $"{NewData.Raw.Vehicle.Gearbox.CurrentGear}";
            }
        }

        protected override int GD_MaxGears()
        {
            return (int)NewData.Raw.Vehicle.Gearbox.GearCount;
        }
        protected override double GD_MaxRpm()
        {
            return NewData.Raw.Vehicle.MaxRpm;
        }

        protected override double GD_Rpms()
        {
            return NewData.Raw.Vehicle.Rpm;
        }
        protected override double GD_Fuel()
        {
            return NewData.Raw.Vehicle.CurrentFuel;
        }
        protected override double GD_MaxFuel()
        {
            return NewData.Raw.Vehicle.MaxFuel;
        }

        protected override double GD_Throttle()
        {
            // Example: a throttle of 0.35 is reported as 35.
            return NewData.Raw.Vehicle.Throttle * 100;
        }

        protected override string GD_CarModel()
        {
            return NewData.Raw.Vehicle.ActorName;
        }

        protected override double GD_Brake()
        {
            return NewData.Raw.Vehicle.Brake * 100;
        }

        protected override double GD_Clutch()
        {
            return NewData.Raw.Vehicle.Gearbox.Clutch * 100;
        }

        public override FernbusWrap GetDataSample()
        {
            // Stop is a struct, so the ten Stops are default values, while the Wheels and Buttons
            // arrays hold nulls.
            return new FernbusWrap
            {
                Mission = new CurrentVehicle.Mission()
                {
                    Stops = new CurrentVehicle.Stop[10]
                },
                Player = new CurrentVehicle.Player(),
                Vehicle = new CurrentVehicle.Vehicle()
                {
                    Wheels = new CurrentVehicle.Wheel[4],
                    Buttons = new CurrentVehicle.Button[20],
                    Gearbox = new CurrentVehicle.Gearbox()
                },
                World = new CurrentVehicle.World()
            };
        }

        protected override double GD_WaterTemperature()
        {
            return NewData.Raw.Vehicle.EngineTemperature;
        }

        public override bool IsGameInRace()
        {
            // The reader starts with a frame whose sections are all null, so this is false before
            // the first successful poll.
            return latestData.Vehicle != null;
        }

        protected override FernbusWrap GetNewRawData()
        {
            return latestData;
        }

        protected override bool IsGameInMenus()
        {
            return false;
        }

        protected override bool IsGamePaused()
        {
            return false;
        }

        protected override double GD_Handbrake()
        {
            return NewData.Raw.Vehicle.FixingBrake ? 100: 0;
        }

        protected override bool IsGameRunning()
        {
            // The reader sets LatestData to null after a failed poll, which makes this false.
            // Clone copies only the section references; these stay consistent because each poll
            // builds a new frame.
            latestData = datareader.LatestData?.Clone();
            return latestData != null;
        }

        protected override void PreParseData()
        {
        }
    }
}
