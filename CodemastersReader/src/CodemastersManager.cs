using System;

namespace CodemastersReader
{
    /// <summary>
    /// Reader of the extradata 3 datagram: the extradata 1 channels plus race position, fuel, pits,
    /// sectors, brakes, tyres, laps, assists, DRS and ERS; with F1 2015's extra fields also the
    /// session type and flags. Made without an argument, it reads RPM / 10 (Dirt Rally and later
    /// titles, named with their install manager in the games list).
    /// </summary>
    public class CodemastersManager : CodemastersExtradata1Manager
    {
        public CodemastersManager() : this(false) { }

        public CodemastersManager(bool engineRateInRpm) : base(engineRateInRpm) { }

        protected override double GD_MaxRpm() => NewData.Raw.m_max_rpm * RpmFactor;
        protected override int GD_MaxGears() => (int)NewData.Raw.m_max_gears;
        protected override int GD_Position() => (int)NewData.Raw.m_car_position;
        protected override double GD_Fuel() => NewData.Raw.m_fuel_in_tank;
        protected override double GD_MaxFuel() => NewData.Raw.m_fuel_capacity;
        protected override int GD_TotalLaps() => (int)NewData.Raw.m_total_laps;
        protected override double GD_TrackLength() => NewData.Raw.m_track_size;
        protected override TimeSpan GD_LastLapTime() => TimeSpanFromSeconds(NewData.Raw.m_last_lap_time);

        /// <summary>
        /// m_in_pits: 0 on track, 1 in the pit lane, 2 in the pit box.
        /// </summary>
        protected override int GD_IsInPitLane() => NewData.Raw.m_in_pits > 0 ? 1 : 0;
        protected override int GD_IsInPit() => NewData.Raw.m_in_pits >= 2 ? 1 : 0;

        /// <summary>
        /// m_sector counts from 0; the sector times are each sector's own time (0 until done), the
        /// second is given here from the start of the lap.
        /// </summary>
        protected override int GD_CurrentSectorIndex() => (int)NewData.Raw.m_sector + 1;
        protected override TimeSpan? GD_Sector1Time() => NewData.Raw.m_sector1_time > 0 ? TimeSpanFromSeconds(NewData.Raw.m_sector1_time) : (TimeSpan?)null;
        protected override TimeSpan? GD_Sector2Time() => NewData.Raw.m_sector2_time > 0 ? TimeSpanFromSeconds(NewData.Raw.m_sector1_time + NewData.Raw.m_sector2_time) : (TimeSpan?)null;

        protected override double GD_BrakeTemperatureFrontLeft() => NewData.Raw.m_brakes_temp_fl;
        protected override double GD_BrakeTemperatureFrontRight() => NewData.Raw.m_brakes_temp_fr;
        protected override double GD_BrakeTemperatureRearLeft() => NewData.Raw.m_brakes_temp_bl;
        protected override double GD_BrakeTemperatureRearRight() => NewData.Raw.m_brakes_temp_br;
        protected override double GD_TyrePressureFrontLeft() => NewData.Raw.m_wheels_pressure_fl;
        protected override double GD_TyrePressureFrontRight() => NewData.Raw.m_wheels_pressure_fr;
        protected override double GD_TyrePressureRearLeft() => NewData.Raw.m_wheels_pressure_bl;
        protected override double GD_TyrePressureRearRight() => NewData.Raw.m_wheels_pressure_br;

        protected override int GD_ABSLevel() => (int)NewData.Raw.m_anti_lock_brakes;
        protected override int GD_TCLevel() => (int)NewData.Raw.m_traction_control;
        protected override int GD_DRSEnabled() => NewData.Raw.m_drs > 0 ? 1 : 0;
        protected override int GD_DRSAvailable() => NewData.Raw.m_drsAllowed > 0 ? 1 : 0;
        protected override double GD_ERSStored() => NewData.Raw.m_kers_level;
        protected override double GD_ERSMax() => NewData.Raw.m_kers_max_level;

        /// <summary>
        /// F1 2015: session 1 practice, 2 qualifying, 3 race; flags 1 green, 2 blue, 3 yellow.
        /// </summary>
        protected override string GD_SessionTypeName()
        {
            switch ((int)NewData.Raw.m_sessionType)
            {
                case 1: return "Practice";
                case 2: return "Qualifying";
                case 3: return "Race";
                default: return "";
            }
        }
        protected override int GD_Flag_Green() => NewData.Raw.m_vehicleFIAFlags == 1 ? 1 : 0;
        protected override int GD_Flag_Blue() => NewData.Raw.m_vehicleFIAFlags == 2 ? 1 : 0;
        protected override int GD_Flag_Yellow() => NewData.Raw.m_vehicleFIAFlags == 3 ? 1 : 0;
    }
}
