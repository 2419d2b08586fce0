/*
 * Plain data holder with no logic: it keeps only what was last assigned, so a fresh RBRData reads
 * as not running, with every number zero and every text null.
 */
namespace RBR
{
	/// <summary>
	/// One snapshot of the game's memory, as RBRReader.Read fills it.
	/// </summary>
	public class RBRData
	{
		public bool IsRunning { get; set; }
		public bool IsRendering { get; set; }
		public int GameStateId { get; set; }
		public float SpeedKMH { get; set; }
		public float EngineRPM { get; set; }
		public float WaterTemperatureCelsius { get; set; }
		public float TurboPressureBar { get; set; }
		public float DistanceFromStart { get; set; }
		public float TravelledDistance { get; set; }
		public float DistanceToFinish { get; set; }
		public float RaceTime { get; set; }
		public float SessionTime { get; set; }
		public float CurrentStagePosition { get; set; }
		public bool WrongWay { get; set; }
		/// <summary>
		/// Each split flag and its time are set independently; nothing here keeps Split1Time
		/// meaningful only when Split1Done is true.
		/// </summary>
		public bool Split1Done { get; set; }
		public bool Split2Done { get; set; }
		public bool RaceEnded { get; set; }
		public float Split1Time { get; set; }
		public float Split2Time { get; set; }
		public int GearId { get; set; }
		public float XSpin { get; set; }
		public float YSpin { get; set; }
		public float ZSpin { get; set; }
		public float XSpeed { get; set; }
		public float YSpeed { get; set; }
		public float ZSpeed { get; set; }
		public float X { get; set; }
		public float Y { get; set; }
		public float Z { get; set; }
		/// <summary>
		/// Roll, Pitch and Yaw, like GroundSpeed at the end, are double while the other motion
		/// values are float, so mixing them in arithmetic widens to double.
		/// </summary>
		public double Roll { get; set; }
		public double Pitch { get; set; }
		public double Yaw { get; set; }
		public float Steering { get; set; }
		public float Throttle { get; set; }
		public float Brake { get; set; }
		public float Handbrake { get; set; }
		public float Clutch { get; set; }
		/// <summary>
		/// The numeric ids and the text fields further down are independent properties; setting one
		/// does not update the other.
		/// </summary>
		public int WeatherId { get; set; }
		public int TransmissionId { get; set; }
		public int CarModelId { get; set; }
		public int DamageId { get; set; }
		public int TrackId { get; set; }
		public string CarModel { get; set; }
		public string Track { get; set; }
		public string TrackConfig { get; set; }
		public string Gear { get; set; }
		public string Damage { get; set; }
		public string Weather { get; set; }
		public string Transmission { get; set; }
		public double GroundSpeed { get; set; }
	}
}
