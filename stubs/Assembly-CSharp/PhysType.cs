// Stand-in for the racing game's own API (its Assembly-CSharp), the physics members the telemetry
// mod calls: plain car state that whoever plays the game fills in.
using System.Collections.Generic;

namespace MGIGeom
{
    public struct Point3D
    {
        public float x, y, z;
    }
}

namespace PhysType
{
    public struct LTireStatus
    {
        public float wear, inner_temp, middle_temp, outer_temp;
    }

    public struct LCarComponentStatus
    {
        public MGIGeom.Point3D damage_amount;
        public float est_fuel_per_lap, fuel, oil_temp, water_temp;
        public LTireStatus[] tire_status;
    }

    public struct LWheelPacket
    {
        public float skid_amount, speed, lat_terrain_speed, lon_terrain_speed, brake_pressure, wheel_speed_diff, wheel_slip, wheel_vert_pressure;
        public int wheel_flags, surface;
    }

    public class LCarPacket
    {
        public float rpm, ui_damage_redline_adjusted_rpm, speed, throttle, steering, longitude, alpha, draft_gauge, draft_ahead_pct, engine_load,
            transwhine_in_RPM, transwhine_out_RPM, transwhine_load;
        public int gear, status_flags, cur_lap, place;
        public LWheelPacket wheel_lf, wheel_rf, wheel_lr, wheel_rr;
        public MGIGeom.Point3D velocity;
    }

    public struct LCarStats
    {
        public float elapsed_lap_time, fastest_lap, last_laptime, time_from_leader;
        public int cur_lap, place, driver_status;
        public bool is_pit_open, has_finished_stage;
    }

    /// <summary>
    /// The physics library's entry point: copies the component status of a car by its id.
    /// </summary>
    public static class PhysDLL
    {
        public static List<LCarComponentStatus> Cars = new List<LCarComponentStatus>();
        public static void LMPhysicsGetCarComponentStatus(ref LCarComponentStatus status, int car) => status = Cars[car];
    }

    public class Engine
    {
        public float ui_damage_redline;
    }

    public class ContentProvider
    {
        public Engine ExampleEngine = new Engine();
        public Engine GetExampleEngine() => ExampleEngine;
    }

    public class PhysSingleton
    {
        public static PhysSingleton Instance;
        public ContentProvider m_pContentProvider = new ContentProvider();
    }
}
