/*
 * Finds the running Assetto Corsa process and its install folder, then uses that folder to load
 * car and track descriptions. GetGameProcess scans the process list at most once every two seconds
 * while no process is cached, and an Exited handler clears that cache when the game stops.
 * GetAsettoCorsaPath asks WMI for the found process's executable and keeps its directory until the
 * process lookup returns null. All state sits in static fields, so every caller shares one cached
 * process and path.
 */
using ACSharedMemory.MMFModels;
using ACSharedMemory.Models.Car;
using ACSharedMemory.Models.Track;
using static SimHub.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using WoteverCommon;
namespace ACSharedMemory
{
    public class ACHelper
    {

        /// <summary>
        /// The names are checked in this order, so when several are running the first match wins.
        /// </summary>
        static string[] acProcessNames = new string[] { "acs", "acs_x86", "acs_pro", "acs_dmm" };
        static string lastpath = null;
        public static Process lastprocess;
        static DateTime lastCheck;

        public static CarDesc GetCarData(StaticInfo info)
        {
            return CarDesc.FromModel(GetAsettoCorsaPath(), info.CarModel);
        }

        public static CarDesc GetCarDataFromGameSettings()
        {
            var parser = new ACToolsUtilities.Serialisation.IniFileReader();
            parser.Parser.Configuration.AssigmentSpacer = "";
            // Reads the race setup that the game writes under the user's Documents folder; the car
            // comes from the MODEL key of the RACE section.
            var inipath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Assetto Corsa", "cfg", "race.ini");
            if (!FileOP.Exists(inipath))
            {
                return null;
            }
            var ini = parser.SafeReadFile(inipath);
            var entry = ini["RACE"]["MODEL"];
            return CarDesc.FromModel(GetAsettoCorsaPath(), entry);
        }


        public static TrackDesc GetCurrentTrack(StaticInfo info)
        {
            var result = TrackDesc.GetFromAPI(info, GetAsettoCorsaPath());
            // Keeps the raw track and layout codes from shared memory next to the description
            // built from the install folder.
            result.AsReportedTrackCode = info.Track;
            result.AsReportedTrackConfig = info.TrackConfiguration;
            return result;
        }


        public static CarDesc GetCarData(string ACPath, StaticInfo info)
        {
            return CarDesc.FromModel(ACPath, info.CarModel);
        }

        public static TrackDesc GetCurrentTrack(string ACPath, StaticInfo info)
        {
            var result = TrackDesc.GetFromGameSettings(ACPath);
            return result;
        }

        public static bool IsProcessRunning()
        {
            return GetAsettoCorsaPath() != null;
        }


        public static string GetAsettoCorsaPath()
        {
            var process = GetGameProcess();
            if (process == null)
            {
                // Clearing the path here forces a fresh WMI lookup once the game starts again.
                lastpath = null;
            }
            else
            {
                if (lastpath == null)
                {
                    // Only the first call after the process appears runs the WMI query; later
                    // calls reuse the cached directory.
                    lastpath = Path.GetDirectoryName(FindProcessPath(process.Id));
                }
            }
            return lastpath;
        }


        static Process GetProcess(IEnumerable<Process> processes, string processName)
        {
            return processes.FirstOrDefault(i => i.ProcessName.Equals(processName, StringComparison.InvariantCultureIgnoreCase));
        }



        public static Process GetGameProcess()
        {
            // lastCheck starts at DateTime.MinValue, so the first call searches at once. After a
            // failed search the next scan waits 2000 ms, and a cached process is returned without
            // scanning.
            if (lastprocess == null && DateTime.Now > lastCheck.AddMilliseconds(2000))
            {
                Current.Debug("Searching for AC process");
                var processes = Process.GetProcesses();
                foreach (var processName in acProcessNames)
                {
                    lastprocess = GetProcess(processes, processName);
                    if (lastprocess != null)
                    {
                        Current.Info("AC process found");
                        // Exited is raised only when EnableRaisingEvents is set. The handler
                        // resets the cache, so the next call searches again.
                        lastprocess.EnableRaisingEvents = true;
                        lastprocess.Exited += (a, b) => { Current.Info("AC process exited"); lastprocess = null; };
                        break;
                    }

                }
                lastCheck = DateTime.Now;
                if (lastprocess == null)
                {
                    Current.Debug("AC process not found");
                }
            }

            return lastprocess;


        }

        private static string FindProcessPath(int pid)
        {
            // An interned literal is one shared instance, so every caller locking on it is
            // serialised around the WMI query.
            lock (string.Intern("path"))
            {
                using (var searcher = new ManagementObjectSearcher(
                    "SELECT ProcessId, ExecutablePath, CommandLine FROM Win32_Process"))
                using (var results = searcher.Get())
                {
                    var query =
                        from p in Process.GetProcesses()
                        join mo in results.Cast<ManagementObject>()
                            on p.Id equals (int)(uint)mo["ProcessId"]
                        select new
                        {
                            Process = p,
                            Path = (string)mo["ExecutablePath"],
                            CommandLine = (string)mo["CommandLine"],
                        };
                    foreach (var it in query)
                    {
                        if (it.Process.Id == pid)
                        {
                            // CommandLine stands in when ExecutablePath is null; if the pid is no
                            // longer listed the method falls through and returns null.
                            return it.Path ?? it.CommandLine;
                        }
                    }
                }
            }
            return null;
        }

    }
}
