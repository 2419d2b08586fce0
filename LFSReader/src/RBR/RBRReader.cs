/*
 * Reads telemetry from a running RichardBurnsRally_SSE process through Win32 OpenProcess and
 * ReadProcessMemory, and returns it as a fresh RBRData on each Read call. While no live process is
 * attached, Read looks for one at most every two seconds. On success it opens a read handle and
 * parses Tracks.ini and the cars ini beside the executable. Each call then reads three base
 * pointers at fixed addresses and reads the fields at offsets from them. It maps the numeric ids
 * to text through the lookup switches and uses the parsed ini data to refine the car name and
 * track config.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using IniParser.Model;
using ACToolsUtilities.Serialisation;
using GameReaderCommon;

namespace RBR {
	public class RBRReader : IDisposable {
		#region IDisposable Members

		public void Dispose () {}

		#endregion
		/// <summary>
		/// Starts at DateTime.MinValue, so the first Read always searches for the process.
		/// </summary>
		private DateTime lastTry;
		/// <summary>
		/// Set on each reattach and shared by every read helper.
		/// </summary>
		private IntPtr processHandle;
		/// <summary>
		/// The Win32 access right that allows ReadProcessMemory.
		/// </summary>
		const int PROCESS_WM_READ = 0x0010;

		[DllImport ("kernel32.dll")]
		public static extern IntPtr OpenProcess (int dwDesiredAccess, bool bInheritHandle, int dwProcessId);

		/// <summary>
		/// Handle and address are declared as int, so the helpers cast the IntPtr handle to int and
		/// every address must fit in 32 bits.
		/// </summary>
		[DllImport ("kernel32.dll")]
		public static extern bool ReadProcessMemory (int hProcess, int lpBaseAddress, byte[] lpBuffer, int dwSize, ref int lpNumberOfBytesRead);

		private IniData CarsData{
			get; set;
		}
		private Process OldProcess {
			get; set;
		}
		private IniData TrackData {
			get; set;
		}
		public RBRData Read () {
			RBRData data = new RBRData ();
			// Reattaching is throttled: within two seconds of the last attempt, a missing process
			// stays missing and the rest of Read returns a default RBRData.
			if (OldProcess == null || OldProcess.HasExited) {
				var timeSpan = DateTime.Now - lastTry;
				if (timeSpan.TotalMilliseconds >= 2000) {
					lastTry = DateTime.Now;
					OldProcess = Process.GetProcessesByName ("RichardBurnsRally_SSE").FirstOrDefault ();
					if (OldProcess != null) {
						try {
							// The result is discarded. The call only checks that MainModule can be
							// read, and a failure drops the process so the next attempt comes two
							// seconds later.
							Path.GetDirectoryName (OldProcess.MainModule.FileName);
						} catch {
							OldProcess = null;
						}
					}
					if (OldProcess != null) {
						processHandle = RBRReader.OpenProcess (PROCESS_WM_READ, false, OldProcess.Id);

						try {
							IniFileReader iniFileReaderTracks = new IniFileReader ();
							iniFileReaderTracks.Parser.Configuration.AssigmentSpacer = "";
							iniFileReaderTracks.Parser.Configuration.CommentString = ";";
							string trackFile = Path.Combine (Path.GetDirectoryName (OldProcess.MainModule.FileName), "Maps", "Tracks.ini");
							this.TrackData = iniFileReaderTracks.ReadFile (trackFile);
						} catch {
						}
						try {
							IniFileReader iniFileReaderCars = new IniFileReader ();
							iniFileReaderCars.Parser.Configuration.AssigmentSpacer = "";
							iniFileReaderCars.Parser.Configuration.CommentString = ";";
							string carFile = "";
							string carCFile = Path.Combine (Path.GetDirectoryName (OldProcess.MainModule.FileName), "Cars", "carc.ini");
							string carsFile = Path.Combine (Path.GetDirectoryName (OldProcess.MainModule.FileName), "Cars", "cars.ini");
							// cars.ini is preferred; carc.ini is used only when cars.ini does not
							// exist.
							if (File.Exists (carsFile)) {
								carFile = carsFile;
							} else {
								carFile = carCFile;
							}
							this.CarsData = iniFileReaderCars.ReadFile (carFile);
						} catch {
						}
					}
				}
			}
			if (OldProcess != null) {
				data.IsRunning = true;
				// The game state and the input fields are read from statusAddress, and the motion
				// fields from physicsAddress. The helpers ignore ReadProcessMemory's result, so a
				// failed read yields zero bytes and each value reads as 0.
				int generalAddress = ReadInt (processHandle, 0x0165FC68);
				int statusAddress = ReadInt (processHandle, 0x007EAC48);
				int physicsAddress = ReadInt (processHandle, 0x008EF660);
				data.IsRendering = Readbyte (processHandle, 0x007C0BBC) > 0;
				data.GameStateId = Readbyte(processHandle, statusAddress + 0x738 - 0x10);
				data.SpeedKMH = ReadFloat(processHandle, generalAddress + 0xC);
				data.EngineRPM = ReadFloat(processHandle, generalAddress + 0x10);
				data.WaterTemperatureCelsius = ReadFloat(processHandle, generalAddress + 0x14);
				// The raw value is divided by 100000, so a raw 150000 gives 1.5.
				data.TurboPressureBar = ReadFloat(processHandle, generalAddress + 0x18) / 1000f / 100f;
				data.DistanceFromStart = ReadFloat(processHandle, generalAddress + 0x20);
				data.TravelledDistance = ReadFloat(processHandle, generalAddress + 0x24);
				data.DistanceToFinish = ReadFloat(processHandle, generalAddress + 0x28);
				data.RaceTime = ReadFloat (processHandle, generalAddress + 0x140);
				data.SessionTime = ReadFloat(processHandle, generalAddress + 0x15C);
				data.CurrentStagePosition = ReadFloat(processHandle, generalAddress + 0x13C);
				data.WrongWay = Readbyte(processHandle, generalAddress + 0x150) > 0;
				// The split offsets are read twice: here as an int, where any non-zero positive
				// bit pattern counts as done, and below as float times.
				data.Split1Done = ReadInt(processHandle, generalAddress + 0x258) > 0;
				data.Split2Done = ReadInt(processHandle, generalAddress + 0x25C) > 0;
				data.RaceEnded = ReadInt(processHandle, generalAddress + 0x2C4) == 1;
				data.RaceTime = ReadFloat(processHandle, generalAddress + 0x140);
				data.Split1Time = ReadFloat(processHandle, generalAddress + 0x258);
				data.Split2Time = ReadFloat(processHandle, generalAddress + 0x25C);
				// The raw byte is shifted down one: raw 0 gives -1 ("R"), raw 1 gives 0 ("N"), and
				// raw 2 gives gear 1.
				data.GearId = Readbyte(processHandle, generalAddress + 0x170) - 1;

				data.XSpin = ReadFloat(processHandle, physicsAddress + 0x190);
				data.YSpin = ReadFloat(processHandle, physicsAddress + 0x194);
				data.ZSpin = ReadFloat(processHandle, physicsAddress + 0x198);

				data.XSpeed = ReadFloat(processHandle, physicsAddress + 0x1c0);
				data.YSpeed = ReadFloat(processHandle, physicsAddress + 0x1c4);
				data.ZSpeed = ReadFloat(processHandle, physicsAddress + 0x1c8);

				data.X = ReadFloat(processHandle, physicsAddress + 0x140);
				data.Y = ReadFloat(processHandle, physicsAddress + 0x144);
				data.Z = ReadFloat(processHandle, physicsAddress + 0x148);

				float xx = ReadFloat (processHandle, physicsAddress + 0x110);
				float xz = ReadFloat (processHandle, physicsAddress + 0x114);
				float roll = ReadFloat (processHandle, physicsAddress + 0x118);
				float pitch = ReadFloat (processHandle, physicsAddress + 0x124);

				// Converts radians to degrees with the sign flipped, so 0.1 rad becomes about
				// -5.73.
				data.Roll = -(roll * 180) / Math.PI;
				data.Pitch = -(pitch * 180) / Math.PI;;
				data.Yaw = -(GeometryUtilities.SinCos2AngleRadian (xx, xz) * 180) / Math.PI;
				
				data.Steering = ReadFloat(processHandle, statusAddress + 0x738 + 0x5C);
				data.Throttle = ReadFloat(processHandle, statusAddress + 0x738 + 0x60);
				data.Brake = ReadFloat(processHandle, statusAddress + 0x738 + 0x64);
				data.Handbrake = ReadFloat(processHandle, statusAddress + 0x738 + 0x68);
				data.Clutch = ReadFloat(processHandle, statusAddress + 0x738 + 0x6C);
				data.WeatherId = ReadInt(processHandle, 0x01660848);
				data.TransmissionId = ReadInt(processHandle, 0x01660814);
				data.CarModelId = ReadInt(processHandle, 0x01660808);
				data.DamageId = ReadInt(processHandle, 0x01660850);
				data.TrackId = ReadInt(processHandle, 0x01660804);
				data.CarModel = getCarFromId(data.CarModelId);
				data.Track = getTrackFromId(data.TrackId);

				// If the cars ini names a file for the CarNN section that differs, ignoring case,
				// from the built-in path for that id, the display name comes from that file's name
				// instead. For example, "Cars\my_car\my_car.sgc" becomes "my car".
				string carFile = GetCurrentCarFile (data.CarModelId);
				string carIdFile = getCarFileFromId (data.CarModelId);
				if (carFile != null && !string.IsNullOrEmpty (carFile) && !carFile.Equals (carIdFile, StringComparison.OrdinalIgnoreCase)) {
					data.CarModel = Path.GetFileNameWithoutExtension (carFile.Split ('\\').Last ()).Replace("_", " ");
				}

				data.TrackConfig = GetMapcode (data);
				// GetMapcode strips quotes, "Maps\" and backslashes, so TrackName "Maps\track-71"
				// becomes "track-71". That matches TrackId 71 here, so the config is cleared as
				// carrying no extra information.
				if (data.TrackConfig != null && data.TrackConfig.Equals (String.Format ("track-{0:00}", data.TrackId),StringComparison.OrdinalIgnoreCase)) {
					data.TrackConfig = null;
				}
				data.Gear = GetGearFromId (data.GearId);
				data.Damage = getDamageFromId (data.DamageId);
				data.Weather = getWeatherFromId (data.WeatherId);
				data.Transmission = getTransmissionFromId (data.TransmissionId);

				// The magnitude of the velocity vector: components (3, 4, 0) give 5.
				data.GroundSpeed = Math.Sqrt (Math.Pow(data.XSpeed,2) + Math.Pow(data.YSpeed,2) + Math.Pow(data.ZSpeed,2));
			} else {
				// Only TrackData is reset while detached; CarsData keeps its last contents.
				this.TrackData = null;
			}
			return data;
		}

		private static byte Readbyte(IntPtr handle, int adress)
		{
			byte[] buffer = new byte[1];
			int lpNumberOfBytesRead = 0;
			RBRReader.ReadProcessMemory((int)handle, adress, buffer, buffer.Length, ref lpNumberOfBytesRead);
			return buffer[0];
		}
		private static float ReadFloat(IntPtr handle, int adress)
		{
			byte[] buffer = new byte[4];
			int lpNumberOfBytesRead = 0;
			RBRReader.ReadProcessMemory((int)handle, adress, buffer, buffer.Length, ref lpNumberOfBytesRead);
			return BitConverter.ToSingle(buffer, 0);
		}

		private static int ReadInt(IntPtr handle, int adress)
		{
			byte[] buffer = new byte[4];
			int lpNumberOfBytesRead = 0;
			RBRReader.ReadProcessMemory((int)handle, adress, buffer, buffer.Length, ref lpNumberOfBytesRead);
			return BitConverter.ToInt32(buffer, 0);
		}

		private static long ReadLong(IntPtr handle, int adress)
		{
			byte[] buffer = new byte[8];
			int lpNumberOfBytesRead = 0;
			RBRReader.ReadProcessMemory((int)handle, adress, buffer, buffer.Length, ref lpNumberOfBytesRead);
			return BitConverter.ToInt64(buffer, 0);
		}


		/// <summary>
		/// Relative paths of the built-in cars, used only for the comparison in Read. Ids outside
		/// 0–7 give "Unknown", which then never equals a real file name.
		/// </summary>
		private String getCarFileFromId (int id) {
			switch (id) {
			case 0: return "Cars\\xsara\\xsara.sgc"; 
			case 1: return "Cars\\accent\\accent.sgc"; 
			case 2: return "Cars\\zr\\zr.sgc"; 
			case 3: return "Cars\\Lancer_EVO_VII\\lancer_evo_vII.sgc"; 
			case 4: return "Cars\\Peugeot_206\\Peugeot_206.sgc"; 
			case 5: return "Cars\\impreza03\\impreza03.sgc"; 
			case 6: return "Cars\\Corolla\\Corolla.sgc"; 
			case 7: return "Cars\\impreza00\\impreza00.sgc"; 
			default: return "Unknown";
			}
		}
		private String getCarFromId (int id) {
			switch (id) {
			case 0: return "Citroen Xsara"; 
			case 1: return "Hyundai Accent"; 
			case 2: return "MG ZR Super 1600"; 
			case 3: return "Mitsubishi Lancer Evo VII"; 
			case 4: return "Peugeot 206"; 
			case 5: return "Subaru Impreza 2003"; 
			case 6: return "Toyota Corolla"; 
			case 7: return "Subaru Impreza 2000"; 
			default: return "car-"+id;
			}
		}
		private String GetCurrentCarFile(int carModelId) {
			// Two-digit section name: id 3 gives "Car03". Returns the FileName value without
			// quotes, or an empty string if the value is null. Returns null when the data, section
			// or key is missing.
			string carSection = string.Format("Car{0:00}", carModelId);
			if (CarsData != null && CarsData.Sections.ContainsSection(carSection))
			{
				var kcolContentCar = CarsData.Sections[carSection];
				if (kcolContentCar != null && kcolContentCar.ContainsKey("FileName")) {
					var fileName = kcolContentCar["FileName"] ?? "";
					return fileName.Replace ("\"", "");
				}
			}
			return null;
		}
		private String getDamageFromId (int id) {
			switch (id) {
			case 0: return "Off"; 
			case 1: return "Safe"; 
			case 2: return "Reduced"; 
			case 3: return "Realistic"; 
			default: return "damage-"+id;
			}
		}
		private String GetMapcode (RBRData data) {
			// Id 5 gives "Map05", and ids of 100 or more use all their digits, for example
			// "Map100".
			string mapSection = string.Format("Map{0:00}", data.TrackId);
			if (TrackData != null && TrackData.Sections.ContainsSection(mapSection))
			{
				var kcolContentMap = TrackData.Sections[mapSection];
				if (kcolContentMap != null && kcolContentMap.ContainsKey("TrackName")) {
					return kcolContentMap["TrackName"].Replace("\"", "").Replace("Maps\\", "").Replace("\\", "");
				}
			}
			return null;
		}
		/// <summary>
		/// Unlisted ids give "track-" with no zero padding, for example "track-7". This differs
		/// from the "track-{0:00}" text that Read compares against.
		/// </summary>
		private String getTrackFromId(int id) {
			switch (id) {
			case 10: return "Kaihuavaara"; 
			case 11: return "Mustaselka"; 
			case 12: return "Sikakama"; 
			case 13: return "Autiovaara"; 
			case 14: return "Kaihuavaara II"; 
			case 15: return "Mustaselka II"; 
			case 20: return "Harwood Forest"; 
			case 21: return "Falstone"; 
			case 22: return "Chirdonhead"; 
			case 23: return "Shepherds Shield"; 
			case 24: return "Harwood Forest II"; 
			case 25: return "Chirdonhead II"; 
			case 71: return "Rally School"; 
			case 31: return "New Bobs"; 
			case 32: return "Greenhills"; 
			case 33: return "Mineshaft"; 
			case 34: return "East-West";
			case 35: return "NewBobs II"; 
			case 36: return "East-West II"; 
			case 41: return "Cote D'Arbroz"; 
			case 42: return "Joux Verte"; 
			case 43: return "Bisanne"; 
			case 44: return "Joux Plane"; 
			case 45: return "Joux Verte II"; 
			case 46: return "Cote D'Arbroz II"; 
			case 51: return "Noiker"; 
			case 52: return "Sipirkakim"; 
			case 53: return "Pirka Menoko"; 
			case 54: return "Tanner"; 
			case 55: return "Noiker II"; 
			case 56: return "Tanner II"; 
			case 61: return "Fraizer Wells"; 
			case 62: return "Prospect Ridge"; 
			case 63: return "Diamond Creek"; 
			case 64: return "Hualapai Nation"; 
			case 65: return "Prospect Ridge II"; 
			case 66: return "Diamond Creek II"; 
			default: return "track-"+id;
			}
		}

		/// <summary>
		/// Any other value, including one from an out-of-range raw byte, is returned as its number
		/// text.
		/// </summary>
		public static string GetGearFromId(int gear) {
			if (gear == 0) {
				return "N";
			} 
			if (gear == -1) {
				return "R";	
			}
			return gear.ToString();
		}
		private String getTransmissionFromId (int id) {
			switch (id) {
			case 0: return "Manual"; 
			case 1: return "Automatic"; 
			default: return "Unknown";
			}
		}
		private String getWeatherFromId (int id) {
			switch (id) {
			case 0: return "Good Conditions"; 
			case 1: return "Random Weather"; 
			case 2: return "Bad Conditions"; 
			default: return "weather-"+id;
			}
		}
	}
}
