using GameReaderCommon;
using GameReaderCommon.Feedback;
using System;

namespace CodemastersReader
{
    /// <summary>
    /// Reader of the extradata 1 datagram (motion, inputs, gear, lap and engine rate), listening on
    /// UDPPort. The game counts as running while datagrams arrived in the last 10 s and as paused
    /// after 2 s without one (the games stop sending in menus and pause).
    /// </summary>
    public abstract class CodemastersExtradata1Manager : SimpleGameManagerBase<CodemastersPacket, CodemastersUDPReader>, IUDPGame
    {
        /// <summary>
        /// Multiplies m_engineRate (and the max rpm): the games send RPM / 10, F1 2015 sends RPM.
        /// </summary>
        protected readonly double RpmFactor;

        protected CodemastersExtradata1Manager(bool engineRateInRpm)
        {
            RpmFactor = engineRateInRpm ? 1 : 10;
        }

        public new IDisposable GetNewReader(int port) => new CodemastersUDPReader(port);

        double SecondsSinceData => (DateTime.Now - (datareader?.LatestDataReceived ?? DateTime.MinValue)).TotalSeconds;

        public static string GetGear(int gear) => gear == 0 ? "N" : gear < 0 ? "R" : gear.ToString();

        public override void Exit() => datareader?.Dispose();
        public override CodemastersPacket GetDataSample() => new CodemastersPacket();
        protected override CodemastersPacket GetNewRawData() => datareader.LatestData;
        protected override bool IsGameRunning() => SecondsSinceData < 10;
        protected override bool IsGamePaused() => SecondsSinceData > 2;
        protected override bool IsGameInMenus() => false;
        public override bool IsGameInRace() => true;
        protected override void PreParseData() { }

        protected override double GD_SpeedKmh() => NewData.Raw.m_speed * 3.6;
        protected override double GD_Rpms() => NewData.Raw.m_engineRate * RpmFactor;
        protected override string GD_Gear() => GetGear((int)NewData.Raw.m_gear);
        protected override double GD_Throttle() => NewData.Raw.m_throttle * 100;
        protected override double GD_Brake() => NewData.Raw.m_brake * 100;
        protected override double GD_Clutch() => NewData.Raw.m_clutch * 100;
        protected override int GD_CompletedLaps() => (int)NewData.Raw.m_lap;
        protected override TimeSpan GD_CurrentLapTime() => TimeSpanFromSeconds(NewData.Raw.m_lapTime);
        protected override double[] GD_CarCoordinates() => new double[] { NewData.Raw.m_x, NewData.Raw.m_y, NewData.Raw.m_z };

        /// <summary>
        /// From the car's forward (m_xd, m_yd, m_zd) and right (m_xr, m_yr, m_zr) unit vectors, in degrees.
        /// </summary>
        public override double GD_OrientationPitch() => GeometryUtilities.RadianToDegree(Math.Asin(Math.Max(-1, Math.Min(1, NewData.Raw.m_yd))));
        public override double GD_OrientationRoll() => GeometryUtilities.RadianToDegree(Math.Asin(Math.Max(-1, Math.Min(1, NewData.Raw.m_yr))));
        public override double GD_OrientationYaw() => GeometryUtilities.RadianToDegree(Math.Atan2(NewData.Raw.m_xd, NewData.Raw.m_zd));

        protected override FeedbackCapabilities GD_GetFeedbackCapabilities() => new FeedbackCapabilities
        {
            Brake = true,
            Gear = true,
            RPM = true,
            Speed = true,
            YawPitchRoll = true,
            Coordinates = true
        };
    }
}
