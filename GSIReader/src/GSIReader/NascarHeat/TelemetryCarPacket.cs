/*
 * Data classes that Newtonsoft fills, by property name, from the JSON in each NASCAR Heat
 * datagram. TelemetryCarPacket carries car-level values plus four Wheel objects. Its GetWheels
 * method puts the wheels in a fixed order that NascarHeat4Manager indexes 0 to 3. ModelF,
 * RigidbodyF and F have the same shape: a TelemetryPoint3D position, an int pad and a Q. A nested
 * object whose key is absent from the JSON stays null.
 */
namespace GSIReader.NascarHeat
{
    public class TelemetryPoint3D
    {
        public double x { get; set; }
        public double y { get; set; }
        public double z { get; set; }
    }

    public class Q
    {
        public double x { get; set; }
        public double y { get; set; }
        public double z { get; set; }
        public double w { get; set; }
    }

    public class ModelF
    {
        public TelemetryPoint3D pos { get; set; }
        public int pad { get; set; }
        public Q q { get; set; }
    }

    public class RigidbodyF
    {
        public TelemetryPoint3D pos { get; set; }
        public int pad { get; set; }
        public Q q { get; set; }
    }

    public class F
    {
        public TelemetryPoint3D pos { get; set; }
        public int pad { get; set; }
        public Q q { get; set; }
    }

    public class Wheel
    {
        public F f { get; set; }
        public double skid_amount { get; set; }
        /// <summary>
        /// NascarHeat4Manager divides this by 2π for its wheel-speed feedback.
        /// </summary>
        public double speed { get; set; }
        public int wheel_flags { get; set; }
        public TelemetrySurfaceType surface { get; set; }
        public double lat_terrain_speed { get; set; }
        public double lon_terrain_speed { get; set; }
        public double brake_pressure { get; set; }
        public double wheel_speed_diff { get; set; }
        public double wheel_slip { get; set; }
        /// <summary>
        /// Differenced between consecutive packets to give suspension velocity.
        /// </summary>
        public double wheel_vert_pressure { get; set; }
    }

    public class TelemetryCarPacket
    {
        public ModelF model_f { get; set; }
        public RigidbodyF rigidbody_f { get; set; }
        public TelemetryPoint3D velocity { get; set; }
        public Wheel wheel_lf { get; set; }
        public Wheel wheel_rf { get; set; }
        public Wheel wheel_lr { get; set; }
        public Wheel wheel_rr { get; set; }
        /// <summary>
        /// Divided by 0.92 before being reported as RPM.
        /// </summary>
        public double Rpm { get; set; }
        public double ui_damage_redline_adjusted_rpm { get; set; }
        /// <summary>
        /// Multiplied by 3.6 to give km/h.
        /// </summary>
        public double speed { get; set; }
        public double throttle { get; set; }
        public double steering { get; set; }
        public double longitude { get; set; }
        /// <summary>
        /// 0 is read as neutral and -1 as reverse.
        /// </summary>
        public int gear { get; set; }
        public int status_flags { get; set; }
        public int cur_lap { get; set; }
        public int place { get; set; }
        public double alpha { get; set; }
        public double draft_gauge { get; set; }
        public double draft_ahead_pct { get; set; }
        public double engine_load { get; set; }
        public double transwhine_in_RPM { get; set; }
        public double transwhine_out_RPM { get; set; }
        public double transwhine_load { get; set; }
        public bool IsPaused { get; set; }

        /// <summary>
        /// Builds a new array on every call in LF, RF, LR, RR order. An element is null when its
        /// wheel key was missing.
        /// </summary>
        public Wheel[] GetWheels()
        {
            return new Wheel[] { wheel_lf, wheel_rf, wheel_lr, wheel_rr };
        }
    }
}
