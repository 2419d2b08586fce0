using System;
using System.Runtime.InteropServices;

namespace CodemastersReader
{
    /// <summary>
    /// The games' UDP telemetry datagram (outside layout: little-endian floats, one per field). With
    /// extradata 1 the game sends the fields up to m_engineRate, with extradata 3 the fields up to
    /// m_max_gears; F1 2015 adds the last four. Fields a shorter datagram lacks stay zero.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CodemastersPacket
    {
        public float m_time, m_lapTime, m_lapDistance, m_totalDistance;
        public float m_x, m_y, m_z, m_speed, m_xv, m_yv, m_zv;
        public float m_xr, m_yr, m_zr, m_xd, m_yd, m_zd;
        public float m_susp_pos_bl, m_susp_pos_br, m_susp_pos_fl, m_susp_pos_fr;
        public float m_susp_vel_bl, m_susp_vel_br, m_susp_vel_fl, m_susp_vel_fr;
        public float m_wheel_speed_bl, m_wheel_speed_br, m_wheel_speed_fl, m_wheel_speed_fr;
        public float m_throttle, m_steer, m_brake, m_clutch, m_gear, m_gforce_lat, m_gforce_lon, m_lap, m_engineRate;
        public float m_sli_pro_native_support, m_car_position, m_kers_level, m_kers_max_level, m_drs, m_traction_control, m_anti_lock_brakes;
        public float m_fuel_in_tank, m_fuel_capacity, m_in_pits, m_sector, m_sector1_time, m_sector2_time;
        public float m_brakes_temp_bl, m_brakes_temp_br, m_brakes_temp_fl, m_brakes_temp_fr;
        public float m_wheels_pressure_bl, m_wheels_pressure_br, m_wheels_pressure_fl, m_wheels_pressure_fr;
        public float m_team_info, m_total_laps, m_track_size, m_last_lap_time, m_max_rpm, m_idle_rpm, m_max_gears;
        public float m_sessionType, m_drsAllowed, m_track_number, m_vehicleFIAFlags;

        public static CodemastersPacket FromBytes(byte[] datagram)
        {
            var buffer = new byte[Marshal.SizeOf(typeof(CodemastersPacket))];
            Array.Copy(datagram, buffer, Math.Min(datagram.Length, buffer.Length));
            var handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            try
            {
                return (CodemastersPacket)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(CodemastersPacket));
            }
            finally
            {
                handle.Free();
            }
        }
    }
}
