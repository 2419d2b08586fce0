/*
 * Reads Forza telemetry sent over UDP and exposes it to the game-data layer through two concrete
 * managers that differ only in their packet type and the names they pass to the base constructor.
 * Forzareader<T> turns each datagram into a T by copying its bytes straight into the packet's
 * memory layout. ForzaManager<T> reads the latest T through GetCommon and GetDash and converts
 * units on the way out: raw 0–255 values to percent, Fahrenheit to Celsius, m/s to km/h, and
 * radians to degrees. Feedback values use both the newest and the previous sample, so suspension
 * velocity needs two packets. Construction also tries to turn on the loopback setting for the
 * game's app container.
 */
using GameReaderCommon;
using Feedback = GameReaderCommon.Feedback;
using GSIReader.UDP;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using WoteverCommon;
using WoteverCommon.Loopback;

namespace GSIReader.ForzaMotorsport7 {
    /// <summary>
    /// Binds the generic manager to the FM7 packet layout; the first name passed is the one matched
    /// against app container display names.
    /// </summary>
    public class FM7Manager : ForzaManager<FM7Packet> {
        public FM7Manager() : base("Forza Motorsport 7", "FM7") {

        }
    }
    /// <summary>
    /// Binds the generic manager to the FH4 packet layout; the first name passed is the one matched
    /// against app container display names.
    /// </summary>
    public class FH4Manager : ForzaManager<FH4Packet> {
        public FH4Manager() : base("Forza Horizon 4", "FH4") {

        }
    }
    /// <summary>
    /// The new() constraint lets GetDataSample build an empty packet. The GD_ members that read
    /// telemetry take it from NewData.Raw, which is split into a common part and a dash part.
    /// </summary>
    public abstract class ForzaManager<T> : SimpleGameManagerBase<T, Forzareader<T>>, IUDPGame where T : IForzaPacket, new() {
        protected override int GD_MaxGears() {
            return 0;
        }

        protected override double GD_Handbrake() {
            // Scales the raw 0–255 handbrake value to a percentage: 255 gives 100, and 128 gives
            // about 50.2.
            return (100/255.0)*NewData.Raw.GetDash().HandBrake;
        }
        [NotAvailable]
        public override int GD_TurnIndicatorLeft() {
            return 0;
        }

        [NotAvailable]
        public override int GD_TurnIndicatorRight() {
            return 0;
        }

        /// <summary>
        /// Returns a new reader on the given port without storing it in datareader, so the caller
        /// owns it and must dispose it.
        /// </summary>
        public IDisposable GetNewReader(int port) {
            return new Forzareader<T>(port);
        }
        /// <summary>
        /// WheelsRumble, WheelsSlip, WheelsRPS and SuspensionVelocity match the four arrays that
        /// GD_FeedbackData fills; GearGrinding and WheelsSpeed are declared off because nothing
        /// here sets them.
        /// </summary>
        protected override Feedback.FeedbackCapabilities GD_GetFeedbackCapabilities() {
            Feedback.FeedbackCapabilities capabilities = new Feedback.FeedbackCapabilities();
            capabilities.Brake = true;
            capabilities.Gear = true;
            capabilities.GearGrinding = false;
            capabilities.RPM = true;
            capabilities.WheelsRumble = true;
            capabilities.Speed = true;
            capabilities.SuspensionVelocity = true;
            capabilities.WheelsSlip = true;
            capabilities.WheelsRPS = true;
            capabilities.WheelsSpeed = false;
            capabilities.YawPitchRoll = true;
            return capabilities;

        }
        protected override Feedback.FeedbackData GD_FeedbackData()
        {
            // Motion effects need the game running, a speed above 1 km/h and a previous sample,
            // because suspension velocity is a difference between two packets; when any of these
            // fails, none of the arrays is written.
            bool hasMotion = data.GameRunning && data.NewData.SpeedKmh > 1 && data.GameOldData != null;
            Feedback.FeedbackData feedback = new Feedback.FeedbackData() { DefaultMaxSpeed = 150 };

            if (hasMotion) {
                // Velocity is the change in normalized travel divided by the seconds between the
                // two packet timestamps, times 1000: a move from 0.40 to 0.42 over 0.02 s gives
                // 0.02 / 0.02 * 1000 = 1000.
                feedback.SuspensionVelocity[0] = (data.GameNewData.Raw.GetCommon().NormalizedSuspensionTravelFrontLeft - data.GameOldData.Raw.GetCommon().NormalizedSuspensionTravelFrontLeft) / (data.NewData.PacketTime - data.OldData.PacketTime).TotalSeconds * 1000;
                feedback.SuspensionVelocity[1] = (data.GameNewData.Raw.GetCommon().NormalizedSuspensionTravelFrontRight - data.GameOldData.Raw.GetCommon().NormalizedSuspensionTravelFrontRight) / (data.NewData.PacketTime - data.OldData.PacketTime).TotalSeconds * 1000;
                feedback.SuspensionVelocity[2] = (data.GameNewData.Raw.GetCommon().NormalizedSuspensionTravelRearLeft - data.GameOldData.Raw.GetCommon().NormalizedSuspensionTravelRearLeft) / (data.NewData.PacketTime - data.OldData.PacketTime).TotalSeconds * 1000;
                feedback.SuspensionVelocity[3] = (data.GameNewData.Raw.GetCommon().NormalizedSuspensionTravelRearRight - data.GameOldData.Raw.GetCommon().NormalizedSuspensionTravelRearRight) / (data.NewData.PacketTime - data.OldData.PacketTime).TotalSeconds * 1000;

                // Combined tyre slip is passed through unscaled.
                feedback.WheelSlip[0] = data.GameNewData.Raw.GetCommon().TireCombinedSlipFrontLeft;
                feedback.WheelSlip[1] = data.GameNewData.Raw.GetCommon().TireCombinedSlipFrontRight;
                feedback.WheelSlip[2] = data.GameNewData.Raw.GetCommon().TireCombinedSlipRearLeft;
                feedback.WheelSlip[3] = data.GameNewData.Raw.GetCommon().TireCombinedSlipRearRight;


                // Rumble takes whichever is larger, the rumble strip value or the puddle depth, so
                // driving through water also produces rumble.
                feedback.WheelRumble[0] = Math.Max(data.GameNewData.Raw.GetCommon().WheelOnRumbleStripFrontLeft, data.GameNewData.Raw.GetCommon().WheelInPuddleDepthFrontLeft);
                feedback.WheelRumble[1] = Math.Max(data.GameNewData.Raw.GetCommon().WheelOnRumbleStripFrontRight, data.GameNewData.Raw.GetCommon().WheelInPuddleDepthFrontRight);
                feedback.WheelRumble[2] = Math.Max(data.GameNewData.Raw.GetCommon().WheelOnRumbleStripRearLeft, data.GameNewData.Raw.GetCommon().WheelInPuddleDepthRearLeft);
                feedback.WheelRumble[3] = Math.Max(data.GameNewData.Raw.GetCommon().WheelOnRumbleStripRearRight, data.GameNewData.Raw.GetCommon().WheelInPuddleDepthRearRight);

                // Wheel rotation speed is divided by 2π to turn radians per second into
                // revolutions per second: 62.83 rad/s gives 10.
                feedback.WheelRPS[0] = data.GameNewData.Raw.GetCommon().WheelRotationSpeedFrontLeft / (2 * Math.PI);
                feedback.WheelRPS[1] = data.GameNewData.Raw.GetCommon().WheelRotationSpeedFrontRight / (2 * Math.PI);
                feedback.WheelRPS[2] = data.GameNewData.Raw.GetCommon().WheelRotationSpeedRearLeft / (2 * Math.PI);
                feedback.WheelRPS[3] = data.GameNewData.Raw.GetCommon().WheelRotationSpeedRearRight / (2 * Math.PI);

            }
            return feedback;
        }
        /// <summary>
        /// Pitch and roll are converted from radians to degrees and have their sign flipped; yaw
        /// keeps the game's sign.
        /// </summary>
        public override double GD_OrientationPitch() {
            return -GeometryUtilities.RadianToDegree(NewData.Raw.GetCommon().Pitch);
        }

        public override double GD_OrientationRoll() {
            return -GeometryUtilities.RadianToDegree(NewData.Raw.GetCommon().Roll);
        }

        public override double GD_OrientationYaw() {
            return GeometryUtilities.RadianToDegree(NewData.Raw.GetCommon().Yaw);
        }

        /// <summary>
        /// Looks up the app container whose display name equals loopbackName and, if its loopback
        /// flag is off, turns it on. The new state is saved only when the process is elevated;
        /// otherwise the user is asked to restart, and nothing is saved here. Any exception,
        /// including one raised while listing the apps, is logged and swallowed, so the manager is
        /// still created.
        /// </summary>
        public ForzaManager(String loopbackName,String gameName) {
            try
            {
                UWPLoopUtil loopbackUtils = new UWPLoopUtil();
                UWPLoopUtil.AppContainer forzaApp = loopbackUtils.Apps.FirstOrDefault(i => i.displayName == loopbackName);
                if (forzaApp != null)
                {
                    if (forzaApp.LoopUtil == false)
                    {
                        forzaApp.LoopUtil = true;
                        if (!ElevatedRightsManager.IsElevated())
                            AskForRestart();
                        else
                            loopbackUtils.SaveLoopbackState();
                    }   
                }
            }catch (Exception e)
            {
                SimHub.Logging.Current.Error("An error occured while opening loopback restrictions : "+e.ToString());
            }

        }

        // Apart from the constructor, so that creating the manager does not need WPF.
        static void AskForRestart() {
            MessageBox.Show("Please restart Simhub as administrator to configure required network authorizations for Forza Motorsport 7");
        }

        /// <summary>
        /// Lap times arrive as seconds and are wrapped in a TimeSpan: 83.5 becomes 1:23.5.
        /// </summary>
        protected override TimeSpan GD_CurrentLapTime() {
            return TimeSpan.FromSeconds(NewData.Raw.GetDash().CurrentLap);
        }

        protected override TimeSpan GD_BestLapTime() {
            return TimeSpan.FromSeconds(NewData.Raw.GetDash().BestLap);
        }

        protected override TimeSpan GD_LastLapTime() {
            return TimeSpan.FromSeconds(NewData.Raw.GetDash().LastLap);
        }

        protected override int GD_Position() {
            return NewData.Raw.GetDash().RacePosition;
        }

        protected override int GD_CompletedLaps() {
            return NewData.Raw.GetDash().LapNumber;
        }
        /// <summary>
        /// Uses the same 0–255 to percent scaling as the handbrake.
        /// </summary>
        protected override double GD_Throttle() {
            return (100/255.0)*NewData.Raw.GetDash().Accel;
        }

        protected override double GD_Brake() {
            return (100 / 255.0) * NewData.Raw.GetDash().Brake;
        }

        protected override double GD_Clutch() {
            return (100 / 255.0) * NewData.Raw.GetDash().Clutch;
        }

        /// <summary>
        /// Tyre temperatures are converted from Fahrenheit to Celsius: 212 gives 100 and 32 gives
        /// 0.
        /// </summary>
        protected override double GD_TyreTemperatureFrontLeft() {
            return (NewData.Raw.GetDash().TireTempFrontLeft - 32.0) * 5.0 / 9.0;
        }

        protected override double GD_TyreTemperatureFrontRight() {
            return (NewData.Raw.GetDash().TireTempFrontRight - 32.0) * 5.0 / 9.0;
        }

        protected override double GD_TyreTemperatureRearLeft() {
            return (NewData.Raw.GetDash().TireTempRearLeft - 32.0) * 5.0 / 9.0;
        }

        protected override double GD_TyreTemperatureRearRight() {
            return (NewData.Raw.GetDash().TireTempRearRight - 32.0) * 5.0 / 9.0;
        }

        /// <summary>
        /// X and Y are passed through unchanged and Z is negated.
        /// </summary>
        protected override double[] GD_CarCoordinates() {
            return new double[] {NewData.Raw.GetDash().PositionX, NewData.Raw.GetDash().PositionY, -NewData.Raw.GetDash().PositionZ};
        }

        protected override double GD_EngineTorque() {
            return NewData.Raw.GetDash().Torque;
        }

        /// <summary>
        /// Raw gear 11 is shown as neutral and 0 as reverse; any other value is printed as its
        /// number, so 3 gives "3".
        /// </summary>
        protected override string GD_Gear() {
            var g = NewData.Raw.GetDash();
            if (g.Gear == 11)
                return "N";
            if (g.Gear == 0)
                return "R";
            return g.Gear.ToString();
        }

        /// <summary>
        /// Disposes the reader the manager polls through GetNewRawData and IsGameRunning.
        /// </summary>
        public override void Exit() {
            datareader.Dispose();
        }
        protected override double GD_MaxRpm() {
            return NewData.Raw.GetCommon().EngineMaxRpm;
        }

        protected override double GD_Rpms() {
            return NewData.Raw.GetCommon().CurrentEngineRpm;
        }


        /// <summary>
        /// Returns a freshly constructed T, made possible by the new() constraint.
        /// </summary>
        public override T GetDataSample() {
            return new T();
        }

        /// <summary>
        /// Speed is in metres per second, and multiplying by 3.6 gives km/h, so 25 m/s shows as 90.
        /// </summary>
        protected override double GD_SpeedKmh() {
            return NewData.Raw.GetDash().Speed * 3.6;
        }

        /// <summary>
        /// Fuel is multiplied by 100 to fit the fixed maximum of 100 returned by GD_MaxFuel, so
        /// 0.35 shows as 35.
        /// </summary>
        protected override double GD_Fuel() {
            return NewData.Raw.GetDash().Fuel * 100;
        }

        protected override bool GD_MapAllowed() {
            return true;
        }

        protected override double GD_MaxFuel() {
            return 100;
        }
        /// <summary>
        /// A race counts as on whenever IsRaceOn is positive. Menus and pauses are never reported,
        /// so this is the only in-race signal.
        /// </summary>
        public override bool IsGameInRace() {
            return NewData.Raw.GetCommon().IsRaceOn > 0;
        }

        /// <summary>
        /// Hands the reader's latest decoded packet to the base class.
        /// </summary>
        protected override T GetNewRawData() {
            return datareader.LatestData;
        }

        protected override bool IsGameInMenus() {
            return false;
        }

        protected override bool IsGamePaused() {
            return false;
        }

        /// <summary>
        /// The running state is taken straight from the reader's IsRunning flag.
        /// </summary>
        protected override bool IsGameRunning() {
            return datareader.IsRunning;
        }

        protected override void PreParseData() {
        }

        [NotAvailable]
        protected override double GD_ERSMax() {
            return 0;
        }

        [NotAvailable]
        protected override double GD_ERSStored() {
            return 0;
        }
    }
    /// <summary>
    /// Struct fields default to sequential layout, and Forzareader copies raw bytes into them, so
    /// field order and sizes define the wire format. The Reserved float and the two Damage floats
    /// sit between Common and Dash, which moves Dash further into the datagram than in FM7Packet.
    /// </summary>
    public struct FH4Packet : IForzaPacket {
        [ExposeName("")]
        public ForzaPacket Common;

        [DoNotExpose]
        public float Reserved;

        public float Damage1;

        public float Damage2;

        [ExposeName("")]
        public Dash Dash;
        public ForzaPacket GetCommon() {
            return Common;
        }
        public Dash GetDash() {
            return Dash;
        }
    }
    /// <summary>
    /// Same as FH4Packet without the three extra floats, so Dash follows Common directly.
    /// </summary>
    public struct FM7Packet : IForzaPacket {
        [ExposeName("")]
        public ForzaPacket Common;

        [ExposeName("")]
        public Dash Dash;

        public ForzaPacket GetCommon() {
            return Common;
        }

        public Dash GetDash() {
            return Dash;
        }
    }
    public class Forzareader<T> : UDPTelemetryReaderBase<T>
    {
        public Forzareader(int port) : base(port)
        {
        }

        public override T Convert(byte[] data)
        {
            // Short datagrams are zero-padded up to the struct size so the copy never reads past
            // the buffer. Fields beyond the received bytes come out as zero, and extra bytes in
            // longer datagrams are ignored.
            int size = Marshal.SizeOf(typeof(T));
            if (data.Length < size)
            {
                byte[] padded = new byte[size];
                Buffer.BlockCopy(data, 0, padded, 0, data.Length);
                data = padded;
            }
            // Pins the array so its address stays fixed while Marshal copies from it; the handle
            // is freed right after the copy.
            GCHandle handle = GCHandle.Alloc(data, GCHandleType.Pinned);

            T packet = (T)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(T));
            handle.Free();
            return packet;
        }
    }
}
