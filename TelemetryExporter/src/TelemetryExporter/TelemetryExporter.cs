/*
 * Each OnGUI call reads the focus car's state from the game's global singletons and maps it into
 * the GSIReader.NascarHeat4 types. It then serializes the result as indented JSON and sends it as
 * one UDP datagram to port 11080 on the local machine. get_focus_car_packet gates the work: with
 * no focus car, nothing is read or sent. ToPacket and the Convert overloads copy game structures
 * field by field, while CopyStruct copies tire data by memory layout. Apart from its start time
 * and a counter, the component keeps no state between sends.
 */
using System;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using GSIReader.NascarHeat4;
using MGI.Input;
using PhysType;
using UnityEngine;
using Formatting = Newtonsoft.Json.Formatting;

namespace TelemetryExporter
{
    public class TelemetryExporter : MonoBehaviour
    {
        /// <summary>
        /// Fetches the controller state anew on every call, so the three axes in OnGUI come from
        /// three separate reads.
        /// </summary>
        protected float get_analog(IPlayerControls controls, GameAnalogControlType axis)
        {
            IGameControllerState gamepad_state = controls.GetGameControllerState();
            return gamepad_state.GetAnalog(axis);
        }
        
        /// <summary>
        /// Set once at construction. OnGUI compares the current time against it to show the startup
        /// label only during the first 15 seconds.
        /// </summary>
        public DateTime StartDate { get; }
      
        private int execidx = 0;

        public TelemetryExporter()
        {
            StartDate = DateTime.Now;
        }
        
        private void OnGUI()
        {
            // Unity can call OnGUI several times per frame (layout and repaint events). Both the
            // label and a telemetry packet are produced on every such call.
            if ((DateTime.Now - StartDate).TotalSeconds < 15)
            {
                GUI.Label(new Rect(10, 10, 200, 40), $"SimHub telemetry plugin running.");
            }

            // Any exception while gathering, serializing or sending is discarded, and nothing is
            // sent for that call. The next OnGUI call starts over.
            try {
                // Only viewport 0 is read. A null packet means there is no focus car, so nothing
                // further is gathered.
                LCarPacket packet_focus = get_focus_car_packet(0);
                if (packet_focus == null)
                    return;
                
                // Since we need data not exposed through get_focus_car_packet(), let's
                // hardcode here again...
                MGIOptionsHub options = MGIOptionsHub.GetGlobal();
                // Must match the 0 passed to get_focus_car_packet so that the stats, car id and
                // controls all describe the same car.
                int viewport_idx = 0;

                MGIGameMaster gmaster = MGIGameMaster.GetGlobal();

                // stats
                LCarStats focusStats = gmaster.GetFocusCarStats(viewport_idx);

                // eventinfo
                IEventInfo eventInfo = options.GetEventInfo();

                // carlist
                CarList carList = CarList.GetGlobal();

                int focusCarId = gmaster.GetFocusCar(viewport_idx);

                IPlayerControls playerControls = MGI.InputSys.Global().GetPlayerControls(viewport_idx);

                LCarComponentStatus carStatus = new LCarComponentStatus();
                // The game writes the component status into carStatus through the ref argument,
                // keyed by the focus car id.
                PhysDLL.LMPhysicsGetCarComponentStatus(ref carStatus, focusCarId);

                float ui_damage_redline = PhysType.PhysSingleton.Instance.m_pContentProvider.GetExampleEngine().ui_damage_redline;
                
                // Protects the carList[focusCarId] lookup below. An id at or beyond the racing car
                // count ends this call without sending.
                if (carList == null || focusCarId >= carList.GetRacingCarCount())
                    return;

                // CurrentLap and Place here come from the car stats, while LCarPacket carries its
                // own cur_lap and place copied from the physics packet.
                Telemetry jsonData = new GSIReader.NascarHeat4.Telemetry
                {
                    IsPaused = MGIPauseController.GetGlobal().IsPaused(),
                    LCarPacket = ToPacket(packet_focus),
                    TrackFullName = eventInfo.track.fullName,
                    TrackName = eventInfo.track.trackName,
                    TrackLocation = eventInfo.track.location,
                    TrackLength = eventInfo.track.trackLength,
                    DriverName = carList[focusCarId].driver_name,
                    ElapsedLapTime = focusStats.elapsed_lap_time,
                    CurrentLap = focusStats.cur_lap,
                    Place = focusStats.place,
                    FastestLap = focusStats.fastest_lap,
                    LastLapTime = focusStats.last_laptime,
                    TimeFromLeader = focusStats.time_from_leader,
                    IsPitOpen = focusStats.is_pit_open,
                    DriverStatus = (TelemetryDriverStatus)focusStats.driver_status,
                    HasFinishedStage = focusStats.has_finished_stage,
                    Cluth = get_analog(playerControls, GameAnalogControlType.CLUTCH),
                    Brake = get_analog(playerControls, GameAnalogControlType.BRAKE),
                    Throttle = get_analog(playerControls, GameAnalogControlType.THROTTLE),
                    FuelCapacityLiters = (float)MGIProviderManager.GetGlobal().GetDefaultChassis().fuel_capacity * 3.79f
                };
                jsonData.CarComponentStatus = Convert(carStatus);
                
                string json = ConvertToJson(jsonData);
                var bytes = Encoding.UTF8.GetBytes(json ?? "");
                SendData(bytes);
                execidx++;
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Fuel values come in US gallons and are multiplied by 3.79, as is the capacity, so 10 in
        /// the game's units becomes 37.9 in the Liters fields. Wear is sent as it is, 0 to 1; the
        /// reader scales it to a percentage.
        /// </summary>
        private CarComponentStatus Convert(LCarComponentStatus lCarComponentStatus)
        {
            var carComponentStatus = new CarComponentStatus();
            carComponentStatus.DamageAmount = new[] {lCarComponentStatus.damage_amount.x, lCarComponentStatus.damage_amount.y, lCarComponentStatus.damage_amount.z};
            carComponentStatus.EstimatedFuelPerLapLiters = lCarComponentStatus.est_fuel_per_lap * 3.79f;
            carComponentStatus.FuelLiters = lCarComponentStatus.fuel * 3.79f;
            carComponentStatus.OilTemp = lCarComponentStatus.oil_temp;
            carComponentStatus.TireStatus = new GSIReader.NascarHeat4.TireStatus[4];
            // Reads tire_status at indexes 0 to 3, so the game's array must hold at least four
            // entries.
            for (int i = 0; i < 4; i++)
            {
                carComponentStatus.TireStatus[i] = CopyStruct<GSIReader.NascarHeat4.TireStatus>(lCarComponentStatus.tire_status[i]);
            }

            carComponentStatus.water_temp = lCarComponentStatus.water_temp;
            return carComponentStatus;
        }

        /// <summary>
        /// Reinterprets the memory of source as T by pinning and marshalling, so both layouts must
        /// match field for field. A value type argument is boxed first, and the copy is taken from
        /// the box.
        /// </summary>
        private static T CopyStruct<T>(object source)
        {
            GCHandle gcHandle = GCHandle.Alloc(source, GCHandleType.Pinned);
            T structure = (T)Marshal.PtrToStructure(gcHandle.AddrOfPinnedObject(), typeof(T));
            gcHandle.Free();
            return structure;
        }

        private TelemetryCarPacket ToPacket(LCarPacket packet)
        {
            // Only the fields assigned here are filled. model_f, rigidbody_f and IsPaused keep
            // their defaults and are serialized as null or false.
            var ret = new TelemetryCarPacket();
            ret.Rpm = packet.rpm;
            ret.ui_damage_redline_adjusted_rpm = packet.ui_damage_redline_adjusted_rpm;
            ret.speed = packet.speed;
            ret.throttle = packet.throttle;
            ret.steering = packet.steering;
            ret.longitude = packet.longitude;
            ret.gear = packet.gear;
            ret.status_flags = packet.status_flags;
            ret.cur_lap = packet.cur_lap;
            ret.place = packet.place;
            ret.alpha = packet.alpha;
            ret.draft_gauge = packet.draft_gauge;
            ret.draft_ahead_pct = packet.draft_ahead_pct;
            ret.engine_load = packet.engine_load;
            ret.transwhine_in_RPM = packet.transwhine_in_RPM;
            ret.transwhine_out_RPM = packet.transwhine_out_RPM;
            ret.transwhine_load = packet.transwhine_load;
            ret.wheel_lf = Convert(packet.wheel_lf);
            ret.wheel_lr = Convert(packet.wheel_lr);
            ret.wheel_rf = Convert(packet.wheel_rf);
            ret.wheel_rr = Convert(packet.wheel_rr);
            ret.velocity = Convert(packet.velocity);
            return ret;
        }

        private TelemetryPoint3D Convert(MGIGeom.Point3D point)
        {
            return new TelemetryPoint3D() {
                x = point.x,
                y = point.y,
                z = point.z
            };
        }

        /// <summary>
        /// Pose is not assigned, so each exported wheel carries a null Pose. The surface value is
        /// cast without range checks.
        /// </summary>
        private Wheel Convert(LWheelPacket wheel)
        {
            var ret = new Wheel();
            ret.skid_amount = wheel.skid_amount;
            ret.speed = wheel.speed;
            ret.wheel_flags = wheel.wheel_flags;
            ret.surface = (TelemetrySurfaceType)wheel.surface;
            ret.lat_terrain_speed = wheel.lat_terrain_speed;
            ret.lon_terrain_speed = wheel.lon_terrain_speed;
            ret.brake_pressure = wheel.brake_pressure;
            ret.wheel_speed_diff = wheel.wheel_speed_diff;
            ret.wheel_slip = wheel.wheel_slip;
            ret.wheel_vert_pressure = wheel.wheel_vert_pressure;
            return ret;
        }

        private static string ConvertToJson(Telemetry packet)
        {
          // Indented output adds whitespace to every datagram. Null members are still written, and
          // enums appear as integers.
          return Newtonsoft.Json.JsonConvert.SerializeObject(packet, Formatting.Indented);
        }
        
        private static void SendData(byte[] bytes)
        {
            // Constructing UdpClient with a host and port fixes the destination, so Send needs no
            // endpoint. A socket is opened and closed for each packet. UDP does not wait for a
            // listener, so with none on port 11080 the datagram is simply lost. A payload larger
            // than one datagram allows throws, and OnGUI discards that exception.
            using (var client = new UdpClient("127.0.0.1", 11080))
            {
                client.Send(bytes, bytes.Length);
            }
        }
        
        protected static LCarPacket get_focus_car_packet(int viewport_idx)
        {
            bool? isFocusCar = MGIGameMaster.TryGlobal()?.IsFocusCar(viewport_idx);
            // Returns null both when the game master is missing (isFocusCar has no value) and when
            // the viewport has no focus car.
            if (!(isFocusCar == true & isFocusCar.HasValue))
                return null;
            // Reads the focus car id for the same viewport that the check above confirmed, then
            // returns the physics provider's packet for that car.
            int car_id = MGIGameMaster.GetGlobal().GetFocusCar(viewport_idx);
            return MGIProviderManager.GetGlobal().GetPhysXProvider().GetCarPacket(car_id);
        }
    }
}
