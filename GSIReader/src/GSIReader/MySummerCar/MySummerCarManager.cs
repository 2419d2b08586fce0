/*
 * Turns MySummerCarReader's latest packet into game data. The reader is made in the constructor;
 * its IsRunning decides whether the game counts as running, and the packet's PlayerInMenu flag
 * marks menus. Speed, rpm and gear come from the packet. Max rpm and all three orientation angles
 * are reported as zero, and the game never counts as paused.
 */
using GameReaderCommon;

namespace GSIReader.MySummerCar
{
    /// <summary>
    /// Runs the game's data packets from MySummerCarReader (port 18888): speed, rpm and gear as
    /// game data, every packet field as raw data.
    /// </summary>
    public class MySummerCarManager : SimpleGameManagerBase<DataPacket, MySummerCarReader>
    {
        /// <summary>
        /// The reader exists from construction on, so Exit and GetNewRawData call it without a null
        /// check.
        /// </summary>
        public MySummerCarManager() { datareader = new MySummerCarReader(); }
        public override void Exit() => datareader.Dispose();
        public override DataPacket GetDataSample() => new DataPacket();
        protected override DataPacket GetNewRawData() => datareader.LatestData;
        protected override bool IsGameRunning() => datareader.IsRunning;
        protected override bool IsGamePaused() => false;
        protected override bool IsGameInMenus() => NewData.Raw.PlayerInMenu;
        public override bool IsGameInRace() => true;
        protected override void PreParseData() { }
        protected override double GD_SpeedKmh() => NewData.Raw.SpeedKMH;
        protected override double GD_Rpms() => NewData.Raw.RPM;
        protected override double GD_MaxRpm() => 0;
        protected override string GD_Gear() => NewData.Raw.GUIgear;
        public override double GD_OrientationPitch() => 0;
        public override double GD_OrientationRoll() => 0;
        public override double GD_OrientationYaw() => 0;
    }
}
