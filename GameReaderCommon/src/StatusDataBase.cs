/*
 * Abstract telemetry snapshot with one flat set of properties covering inputs, engine, fuel,
 * tyres, brakes, laps, sectors, flags, opponents and car settings, with GetRawDataObject handing
 * back the raw source object behind it. Almost every setter is internal, so only code in this
 * assembly writes values, and readers see type defaults until it does. Attributes such as
 * Computed, ExposeAlias, Hidden and DoNotExpose tag properties for other code to interpret, while
 * JsonIgnore drops some opponent lists from Newtonsoft JSON. The only members with logic are
 * IsPitlimiterOrPitLane and TrackCode. TrackCode joins TrackName and TrackConfig with "-", giving
 * "Summit Point-Raceway" for those two values, TrackName alone when the config is null or empty,
 * and "-Raceway" when only the name is null.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace GameReaderCommon
{
	/// <summary>
	/// [Serializable] is not inherited, so each concrete subclass needs its own attribute before
	/// runtime formatters will accept it.
	/// </summary>
	[Serializable()]
	public abstract class StatusDataBase
	{
		/// <summary>
		/// Returns the subclass's underlying game data as a plain object, so callers must cast it
		/// to the concrete type they expect.
		/// </summary>
		public abstract object GetRawDataObject();
		/// <summary>
		/// Leaves every reference-typed property null, including CarCoordinates, BestLapOpponent,
		/// FeedbackData, the opponent lists and every string except Flag_Name.
		/// </summary>
		public StatusDataBase()
		{
		}

		/// <summary>
		/// Passing true allocates only the three members below, and false behaves like the
		/// parameterless constructor; neither creates the opponent lists, so Opponents and its
		/// filtered variants stay null until assigned.
		/// </summary>
		public StatusDataBase(Boolean InitializeArrays)
		{
			if (InitializeArrays)
			{
				// Fixed length of three, yet code that indexes CarCoordinates must still handle
				// null when another constructor was used.
				CarCoordinates = new double[3];
				BestLapOpponent = new Opponent();
				FeedbackData = new Feedback.FeedbackData();
			}
		}
		#region Basic data
		/// <summary>min:0 max:3</summary>
		public Int32 ABSActive { get; internal set; }
		/// <summary>min:0 max:3</summary>
		public Int32 ABSLevel { get; internal set; }
		/// <summary>
		/// Current air temperature
		/// </summary>
		public double AirTemperature { get; internal set; } //10.0...48.0

		public TimeSpan AllTimeBest { get; internal set; }

		public TimeSpan BestLapTime { get; internal set; }
		public double Brake { get; internal set; } = 0; // 0...100
		public double Handbrake { get; internal set; } = 0; // 0...100
		public double BrakeBias { get; internal set; } // 0...100


		/// <summary>
		/// No code in this class computes this average; it holds whatever the assembly stores, and
		/// the attribute adds a singular-form alias for it.
		/// </summary>
		[Computed]
		[ExposeAlias("BrakeTemperatureAvg", false)]
		public double BrakesTemperatureAvg { get; internal set; } //40.0...300.0

		[Computed]
		[ExposeAlias("BrakeTemperatureMax", false)]
		public double BrakesTemperatureMax { get; internal set; } //40.0...300.0

		[Computed]
		[ExposeAlias("BrakeTemperatureMin", false)]
		public double BrakesTemperatureMin { get; internal set; } //40.0...300.0
		/// <summary>
		/// The numbered aliases follow corner order: 1 front left, 2 front right, 3 rear left, 4
		/// rear right; the tyre dirt, core temperature and wear aliases below use the same
		/// numbering.
		/// </summary>
		[ExposeAlias("BrakeTemperature1", false)]
		public double BrakeTemperatureFrontLeft { get; internal set; } //40.0...300.0
		[ExposeAlias("BrakeTemperature2", false)]
		public double BrakeTemperatureFrontRight { get; internal set; } //40.0...300.0
		[ExposeAlias("BrakeTemperature3", false)]
		public double BrakeTemperatureRearLeft { get; internal set; } //40.0...300.0
		[ExposeAlias("BrakeTemperature4", false)]
		public double BrakeTemperatureRearRight { get; internal set; } //40.0...300.0

		public double[] CarCoordinates { get; internal set; }

		/// <summary>
		/// Five damage slots, each starting at zero; the Avg, Max and Min properties below are
		/// stored separately and nothing here recomputes them from these slots.
		/// </summary>
		public double CarDamage1 { get; internal set; } = 0;
		public double CarDamage2 { get; internal set; } = 0;
		public double CarDamage3 { get; internal set; } = 0;
		public double CarDamage4 { get; internal set; } = 0;
		public double CarDamage5 { get; internal set; } = 0;

		[ExposeAlias("CarDamageAvg", false)]
		[Computed]
		public double CarDamagesAvg { get; internal set; }

		[ExposeAlias("CarDamageMax", false)]
		[Computed]
		public double CarDamagesMax { get; internal set; }

		[Computed]
		[ExposeAlias("CarDamageMin", false)]
		public double CarDamagesMin { get; internal set; }

		/// <summary>
		/// Car name
		/// </summary>
		public String CarModel { get; internal set; } // Return current car name (Raceroom)

		/// <summary>
		/// Car id
		/// </summary>
		public string CarId { get; internal set; }

		public double Clutch { get; internal set; } //0...100

		/// <summary>
		/// Number of complete laps
		/// </summary>
		public Int32 CompletedLaps { get; internal set; }// 0...n

		public Int32 CurrentLap { get; internal set; }
		/// <summary>
		/// The only property here with a public setter, so code outside this assembly can overwrite
		/// the current lap time, while every other value stays read-only to it.
		/// </summary>
		public TimeSpan CurrentLapTime { get; set; }

		/// <summary>
		/// Current sector [0,1,2]
		/// </summary>
		public int CurrentSectorIndex { get; internal set; }

		/// <summary>
		/// Nullable, so a missing delta stays distinct from a zero delta; both deltas read null
		/// until assigned.
		/// </summary>
		public double? DeltaToAllTimeBest { get; internal set; }

		public double? DeltaToSessionBest { get; internal set; }

		public Int32 DRSAvailable { get; internal set; }//0,1
		public Int32 DRSEnabled { get; internal set; }//0,1
		public Double EngineTorque { get; internal set; }
		[Hidden]
		public Double FilteredRpms { get; internal set; }

		[Hidden]
		public Double FilteredSpeedKmh { get; internal set; }

		[Hidden]
		public Double FilteredSpeedLocal { get; internal set; }

		[Hidden]
		public Double FilteredSpeedMph { get; internal set; }

		/// <summary>
		/// Each flag is its own integer, and nothing in this class keeps them mutually exclusive,
		/// so several can be non-zero at once.
		/// </summary>
		public Int32 Flag_Black { get; internal set; }
		public Int32 Flag_Orange { get; internal set; }
		public Int32 Flag_Blue { get; internal set; }
		public Int32 Flag_Checkered { get; internal set; }
		public Int32 Flag_Green { get; internal set; }
		public Int32 Flag_White { get; internal set; }
		public Int32 Flag_Yellow { get; internal set; }
		public double Fuel { get; internal set; }
		public double FuelPercent { get; internal set; } // 0...100
		[DoNotExpose]
		public double FuelRaw { get; internal set; }
		/// <summary>
		/// Current throttle value
		/// </summary>
		[ExposeAlias("Gas", false)]
		public double Throttle { get; internal set; } //0...100

		/// <summary>
		/// Current gear
		/// </summary>
		public String Gear { get; internal set; }

		public Int32 IsInPit { get; internal set; }

		public double IsInPitSince { get; internal set; }

		public double LastPitStopDuration { get; internal set; }

		/// <summary>
		/// True when either PitLimiterOn or IsInPitLane is above zero; both are integer flags, so any
		/// positive value counts, not just 1.
		/// </summary>
		public Boolean IsPitlimiterOrPitLane()
		{
			// Example: PitLimiterOn 0 with IsInPitLane 2 gives true, while both at -1 gives false,
			// since only positive values count.
			return PitLimiterOn > 0 || IsInPitLane > 0;
		}

		/// <summary>
		/// Null unless the object was built with InitializeArrays true.
		/// </summary>
		[DoNotExpose]
		public Feedback.FeedbackData FeedbackData
		{
			get; internal set;
		}
		public Int32 IsInPitLane { get; internal set; }
		public TimeSpan LastLapTime { get; internal set; }
		public TimeSpan LastSectorTime { get; internal set; }
		public Boolean MapAllowed { get; internal set; }
		public double MaxEngineTorque { get; internal set; }

		public Double MaxFuel { get; internal set; }

		/// <summary>
		/// Max rpm the car can reach (due to missing sharedmem property)
		/// </summary>
		[Computed]
		public Double MaxRpm { get; internal set; }
		/// <summary>
		/// Max turbo boost of the car
		/// </summary>
		[Computed]
		public double MaxTurbo { get; internal set; }
		public double OilPressure { get; internal set; }
		public String OilPressureUnit { get; internal set; }
		public double OilTemperature { get; internal set; }
		/// <summary>
		/// Null until assigned, since no constructor creates it; the lists below are separate
		/// properties, and nothing in this class derives them from this one.
		/// </summary>
		public List<Opponent> Opponents { get; internal set; }

		/// <summary>
		/// [JsonIgnore] leaves this list out of Newtonsoft JSON output and out of deserialization.
		/// </summary>
		[JsonIgnore]
		public List<Opponent> OpponentsAheadOnTrack { get; internal set; }
		[JsonIgnore]
		public List<Opponent> OpponentsBehindOnTrack { get; internal set; }

		/// <summary>
		/// Carries no [JsonIgnore], so unlike the lists around it, this one is written to JSON and
		/// read back from it.
		/// </summary>
		public List<Opponent> OpponentsAheadOnTrackPlayerClass { get; internal set; }
		[JsonIgnore]
		public List<Opponent> OpponentsBehindOnTrackPlayerClass { get; internal set; }
		[JsonIgnore]
		public List<Opponent> OpponentsPlayerClass { get; internal set; }


		/// <summary>
		/// Read by IsPitlimiterOrPitLane together with IsInPitLane; any positive value counts as
		/// on.
		/// </summary>
		public Int32 PitLimiterOn { get; internal set; }
		public Int32 Position { get; internal set; }
		public int RemainingLaps { get; internal set; }
		public string ReplayMode { get; internal set; }
		public double RoadTemperature { get; internal set; }
		/// <summary>
		/// Current engine rotation per minute
		/// </summary>
		public double Rpms { get; internal set; } //0...18000 (R3E) 0...11000 (RaceRoom)

		/// <summary>
		/// The session time left
		/// </summary>
		public TimeSpan SessionTimeLeft { get; internal set; }

		public string SessionTypeName { get; internal set; }

		public Double SpeedKmh { get; internal set; }

		public Double SpeedLocal { get; internal set; }

		public String SpeedLocalUnit { get; internal set; }
		public String TemperatureUnit { get; internal set; } //Celsius

		public double SpeedMph { get; internal set; }

		public Int32 TCActive { get; internal set; }//0,1
		public Int32 TCLevel { get; internal set; }//min:0 max:12
		public Int32 TotalLaps { get; internal set; } // 0...n

		/// <summary>
		/// A concatenation of Track + '-' + TrackConfig is not empty, then Track
		/// </summary>
		public String TrackCode { get { return String.IsNullOrEmpty(TrackConfig) ? TrackName : TrackName + "-" + TrackConfig; } }

		/// <summary>
		/// Track layout, null if N/A
		/// </summary>
		public String TrackConfig { get; internal set; }

		/// <summary>
		/// Track name, null if N/A
		/// </summary>
		public String TrackName { get; internal set; }
		/// <summary>
		/// Current turbo value
		/// </summary>
		public double Turbo { get; internal set; } // 0...6.4

		public Double TurboPercent { get; internal set; } // 0...100

		[DoNotExpose]
		public Double TurboBar { get; internal set; }

		[DoNotExpose]
		public Double MaxTurboBar { get; internal set; }

		public Double TyrePressureFrontLeft { get; internal set; }

		public Double TyrePressureFrontRight { get; internal set; }

		public Double TyrePressureRearLeft { get; internal set; }

		public Double TyrePressureRearRight { get; internal set; }

		[ExposeAlias("TyreDirtyLevel1", false)]
		public Double TyreDirtFrontLeft { get; internal set; }

		[ExposeAlias("TyreDirtyLevel2", false)]
		public Double TyreDirtFrontRight { get; internal set; }

		[ExposeAlias("TyreDirtyLevel3", false)]
		public Double TyreDirtRearLeft { get; internal set; }

		[ExposeAlias("TyreDirtyLevel4", false)]
		public Double TyreDirtRearRight { get; internal set; }

		/// <summary>
		/// The aggregate aliases drop the plural, so TyresDirtyLevelAvg is also named
		/// TyreDirtyLevelAvg, matching the per-corner TyreDirtyLevel1 to 4 aliases.
		/// </summary>
		[Computed]
		[ExposeAlias("TyreDirtyLevelAvg", false)]
		public Double TyresDirtyLevelAvg { get; internal set; }

		[Computed]
		[ExposeAlias("TyreDirtyLevelMax", false)]
		public Double TyresDirtyLevelMax { get; internal set; }

		[Computed]
		[ExposeAlias("TyreDirtyLevelMin", false)]
		public Double TyresDirtyLevelMin { get; internal set; }

		/// <summary>
		/// Aliased into the same TyreCoreTemperature family as the per-corner TyreCoreTemperature1
		/// to 4 aliases below.
		/// </summary>
		[Computed]
		[ExposeAlias("TyreCoreTemperatureAvg", false)]
		public Double TyresTemperatureAvg { get; internal set; }

		[Computed]
		[ExposeAlias("TyreCoreTemperatureMax", false)]
		public Double TyresTemperatureMax { get; internal set; }

		[ExposeAlias("TyreCoreTemperatureMin", false)]
		[Computed]
		public Double TyresTemperatureMin { get; internal set; }


		[Computed]
		[ExposeAlias("TyreWearAvg", false)]
		public Double TyresWearAvg { get; internal set; }

		[Computed]
		[ExposeAlias("TyreWearMax", false)]
		public Double TyresWearMax { get; internal set; }

		[Computed]
		[ExposeAlias("TyreWearMin", false)]
		public Double TyresWearMin { get; internal set; }

		[ExposeAlias("TyreCoreTemperature1", false)]
		public Double TyreTemperatureFrontLeft { get; internal set; }

		[ExposeAlias("TyreCoreTemperature2", false)]
		public Double TyreTemperatureFrontRight { get; internal set; }

		[ExposeAlias("TyreCoreTemperature3", false)]
		public Double TyreTemperatureRearLeft { get; internal set; }

		[ExposeAlias("TyreCoreTemperature4", false)]
		public Double TyreTemperatureRearRight { get; internal set; }

		/// <summary>
		/// Twelve readings, three bands per corner, with no aliases and no aggregate properties of
		/// their own.
		/// </summary>
		public Double TyreTemperatureFrontLeftInner { get; internal set; }
		public Double TyreTemperatureFrontLeftMiddle { get; internal set; }
		public Double TyreTemperatureFrontLeftOuter { get; internal set; }
		public Double TyreTemperatureFrontRightInner { get; internal set; }
		public Double TyreTemperatureFrontRightMiddle { get; internal set; }
		public Double TyreTemperatureFrontRightOuter { get; internal set; }
		public Double TyreTemperatureRearLeftInner { get; internal set; }
		public Double TyreTemperatureRearLeftMiddle { get; internal set; }
		public Double TyreTemperatureRearLeftOuter { get; internal set; }
		public Double TyreTemperatureRearRightInner { get; internal set; }
		public Double TyreTemperatureRearRightMiddle { get; internal set; }
		public Double TyreTemperatureRearRightOuter { get; internal set; }


		[ExposeAlias("TyreWear1", false)]
		public Double TyreWearFrontLeft { get; internal set; }

		[ExposeAlias("TyreWear2", false)]
		public Double TyreWearFrontRight { get; internal set; }

		[ExposeAlias("TyreWear3", false)]
		public Double TyreWearRearLeft { get; internal set; }

		[ExposeAlias("TyreWear4", false)]
		public Double TyreWearRearRight { get; internal set; }

		/// <summary>
		/// Per-corner values with no numbered alias, stored apart from the running TyreWear values
		/// above.
		/// </summary>
		public double LastLapTyreWearFrontLeft { get; internal set; }
		public double LastLapTyreWearFrontRight { get; internal set; }
		public double LastLapTyreWearRearLeft { get; internal set; }
		public double LastLapTyreWearRearRight { get; internal set; }



		public Double WaterTemperature { get; internal set; }

		public string TyrePressureUnit { get; internal set; }//kpa
		/// <summary>
		/// Nullable sector times stay null until set, so "not yet recorded" is distinct from a zero
		/// time.
		/// </summary>
		public TimeSpan? Sector1Time { get; internal set; }
		public TimeSpan? Sector2Time { get; internal set; }

		/// <summary>
		/// Three groups follow, for last lap, best lap and best time per sector, each nullable and
		/// tagged Computed; the class itself fills none of them.
		/// </summary>
		[Computed]
		public TimeSpan? Sector1LastLapTime { get; internal set; }
		[Computed]
		public TimeSpan? Sector2LastLapTime { get; internal set; }
		[Computed]
		public TimeSpan? Sector3LastLapTime { get; internal set; }

		[Computed]
		public TimeSpan? Sector1BestLapTime { get; internal set; }
		[Computed]
		public TimeSpan? Sector2BestLapTime { get; internal set; }
		[Computed]
		public TimeSpan? Sector3BestLapTime { get; internal set; }

		[Computed]
		public TimeSpan? Sector1BestTime { get; internal set; }
		[Computed]
		public TimeSpan? Sector2BestTime { get; internal set; }
		[Computed]
		public TimeSpan? Sector3BestTime { get; internal set; }

		[Computed]
		public int OpponentsCount { get; internal set; } // number of cars (different name != null) in the list

		[Computed]
		public int PlayerClassOpponentsCount { get; internal set; } // number of cars (different name != null) in the player's class


		/// <summary>
		/// CarSettings_ values are plain stored numbers; nothing in this class links them to Rpms,
		/// Fuel or Gear.
		/// </summary>
		public double CarSettings_MaxRPM { get; internal set; }

		public double CarSettings_MaxFUEL { get; internal set; }

		public double CarSettings_RedLineRPM { get; internal set; }
		public double CarSettings_MinimumShownRPM { get; internal set; }
		public double CarSettings_CurrentDisplayedRPMPercent { get; internal set; }
		public double CarSettings_RPMRedLineReached { get; internal set; }
		public double CarSettings_RedLineDisplayedPercent { get; internal set; }
		public double CarSettings_RPMShiftLight1 { get; internal set; }
		public double CarSettings_RPMShiftLight2 { get; internal set; }
		public double CarSettings_RPMRedLineSetting { get; internal set; }
		public int CarSettings_MaxGears { get; internal set; }

		/// <summary>
		/// Reads DateTime.MinValue until a packet time is assigned.
		/// </summary>
		public DateTime PacketTime { get; internal set; }

		[Computed]
		public double MaxSpeedKmh { get; internal set; }
		[Computed]
		public double MaxSpeedMph { get; internal set; }
		[Computed]
		public double MaxSpeedLocal { get; internal set; }

		/// <summary>
		/// Car class slug (lmp1, gte_pro ...)
		/// </summary>
		public string CarClass { get; internal set; }

		public double? SelfsplitDelta { get; internal set; }

		public double? BestSplitDelta { get; internal set; }

		/// <summary>
		/// Created only by the InitializeArrays constructor, and null otherwise.
		/// </summary>
		[Hidden]
		public Opponent BestLapOpponent { get; internal set; }

		public double TrackLength { get; internal set; }
		public string FuelUnit { get; internal set; }


		public double OrientationPitch { get; internal set; }
		public double OrientationYaw { get; internal set; }
		[DoNotExpose]
		public double OrientationYawWorld { get; internal set; }
		public double OrientationRoll { get; internal set; }

		/// <summary>
		/// Sway, Surge and Heave are nullable while the orientation angles above are not, so these
		/// stay null until supplied instead of reading zero.
		/// </summary>
		public double? Sway { get; internal set; }
		public double? Surge { get; internal set; }
		public double? Heave { get; internal set; }

		/// <summary>
		/// Current global acceleration (adapter might need to calculate it)
		/// </summary>
		public double GlobalAccelerationG { get; internal set; }

		/// <summary>
		/// ERS values start at explicit zeros, which match their type default.
		/// </summary>
		public double ERSMax { get; internal set; } = 0;
		public double ERSStored { get; internal set; } = 0;
		public double ERSPercent { get; internal set; } = 0;

		/// <summary>
		/// IsLapValid tells if the lap currently executed is valid by driver-behaviour, track exiting and other rules
		/// </summary>
		[DoNotExpose]
		public bool IsLapValid { get; internal set; }

		/// <summary>
		/// The estimated fuel remaing laps
		/// </summary>
		[DoNotExpose]
		public double? EstimatedFuelRemaingLaps { get; internal set; }
		/// <summary>
		/// Each odometer value has a LocalUnit counterpart stored separately, and no conversion
		/// between them happens here.
		/// </summary>
		public double SessionOdo { get; internal set; }
		public double SessionOdoLocalUnit { get; internal set; }
		public double StintOdo { get; internal set; }
		public double StintOdoLocalUnit { get; internal set; }

		public double InstantConsumption_L100KM { get; internal set; }
		public double InstantConsumption_MPG_UK { get; internal set; }
		public double InstantConsumption_MPG_US { get; internal set; }

		public int TurnIndicatorLeft { get; internal set; }
		public int TurnIndicatorRight { get; internal set; }

		public string PlayerName { get; internal set; }

		public bool Spectating { get; internal set; }


		public int CarSettings_FuelAlertActive { get; internal set; }

		public int CarSettings_FuelAlertEnabled { get; internal set; }

		public double CarSettings_FuelAlertLaps { get; internal set; }

		[DoNotExpose]
		public double CarSettings_FuelAlertFuelRemainingLaps { get; internal set; }

		[DoNotExpose]
		public double Redline { get; internal set; }

		public int EngineMap { get; internal set; }

		/// <summary>
		/// Each side carries an integer, a distance and an angle, all stored independently of one
		/// another.
		/// </summary>
		public int SpotterCarLeft { get; internal set; }

		public double SpotterCarLeftDistance { get; internal set; }

		public int SpotterCarRight { get; internal set; }
		public double SpotterCarRightDistance { get; internal set; }
		public double SpotterCarLeftAngle { get; internal set; }
		public double SpotterCarRightAngle { get; internal set; }


		/// <summary>
		/// The only string property initialised to "", so readers get an empty string rather than
		/// null before the first update.
		/// </summary>
		[Computed]
		/// <summary>The flag currently displayed by Simhub, as a text</summary>
		///  could be "Green Flag", "Yellow Flag", "Slipping...", "Pitting" or anything else
		public string Flag_Name { get; internal set; } = "";
		#endregion

	}
}
