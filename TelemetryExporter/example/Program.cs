// Plays the racing game's part for the telemetry mod: sets up a race with one car in focus, loads
// the mod as the game's mod loader does, then calls OnGUI on the scene's behaviours every frame as
// the engine does. The mod sends each frame to 127.0.0.1:11080.
using System;
using System.Reflection;
using System.Threading;
using MGI.Input;
using PhysType;
using UnityEngine;

namespace TelemetryHost
{
    public static class Program
    {
        public static void Main()
        {
            StartRace();
            TelemetryExporter.Loader.Load();
            Console.WriteLine("Racing: telemetry goes to 127.0.0.1:11080 (Ctrl+C stops)");
            while (true)
            {
                Frame();
                Thread.Sleep(16);
            }
        }

        /// <summary>
        /// Lap 3 at Daytona, 50 m/s in 4th gear at full throttle, 10.5 of 18 US gallons left.
        /// </summary>
        public static void StartRace()
        {
            var wheel = new LWheelPacket { speed = 50, wheel_slip = 0.02f, wheel_vert_pressure = 3000 };
            MGIProviderManager.Global = new MGIProviderManager { DefaultChassis = { fuel_capacity = 18 } };
            MGIProviderManager.Global.PhysXProvider.Cars.Add(new LCarPacket { rpm = 8280, speed = 50, gear = 4, cur_lap = 3, place = 2, wheel_lf = wheel, wheel_rf = wheel, wheel_lr = wheel, wheel_rr = wheel });
            MGIGameMaster.Global = new MGIGameMaster { FocusCar = 0, FocusCarStats = new LCarStats { cur_lap = 3, place = 2, elapsed_lap_time = 12.5f, last_laptime = 48.2f, fastest_lap = 47.9f } };
            MGIOptionsHub.Global = new MGIOptionsHub { EventInfo = new RaceEventInfo { track = new TrackInfo { fullName = "Daytona International Speedway", trackName = "Daytona", location = "Daytona Beach", trackLength = 4023 } } };
            CarList.Global = new CarList { Cars = { new CarListEntry { driver_name = "Player" } } };
            MGIPauseController.Global = new MGIPauseController();
            MGI.InputSys.Instance = new MGI.InputSys { Viewports = { new PlayerControls { Analog = { [GameAnalogControlType.THROTTLE] = 1 } } } };
            PhysSingleton.Instance = new PhysSingleton();
            PhysDLL.Cars.Clear();
            PhysDLL.Cars.Add(new LCarComponentStatus { fuel = 10.5f, est_fuel_per_lap = 0.5f, oil_temp = 230, water_temp = 200, tire_status = new[] { new LTireStatus { wear = 0.1f }, new LTireStatus { wear = 0.1f }, new LTireStatus { wear = 0.2f }, new LTireStatus { wear = 0.2f } } });
        }

        /// <summary>
        /// One frame of the engine's GUI pass.
        /// </summary>
        public static void Frame()
        {
            foreach (var behaviour in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>())
                behaviour.GetType().GetMethod("OnGUI", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(behaviour, null);
        }
    }
}
