using System;
using System.Collections.Generic;
using System.Linq;
using LiteDB;

namespace GameReaderCommon
{
	/// <summary>
	/// Game data for individual lap
	/// </summary>
	public class DataRecordBase
	{
		/// <summary>
		/// Each new record gets fresh lap and session ids; a caller joining an existing session
		/// must overwrite SessionId.
		/// </summary>
		public DataRecordBase()
		{
			LapId = Guid.NewGuid();
			SessionId = Guid.NewGuid();
			CarCoordinates = new List<PositionItem>();
		}

		/// <summary>
		/// Has detail updates?
		/// </summary>
		public bool IsSimplified { get; set; }
		
		/// <summary>
		/// Id of the acctual data object in database
		/// </summary>
		public int Id { get; set; }

		/// <summary>
		/// Distance on the horizontal plane using indexes 0 and 2 only; index 1 is skipped.
		/// Example: (0,5,0) to (3,9,4) gives 5. Both arrays need at least three entries.
		/// </summary>
		public static double GetDistanceBetweenPoints(double[] p, double[] q)
		{
			var a = p[0] - q[0];
			var b = p[2] - q[2];
			var distance = Math.Sqrt(a * a + b * b);
			return distance;
		}

		/// <summary>
		/// Same planar distance on the Value arrays; Value must not be null on either item.
		/// </summary>
		public static double GetDistanceBetweenPoints(PositionItem p, PositionItem q)
		{
			var a = p.Value[0] - q.Value[0];
			var b = p.Value[2] - q.Value[2];
			var distance = Math.Sqrt(a * a + b * b);
			return distance;
		}
		
		/// <summary>
		/// Coodinates of the lap
		/// </summary>
		public List<PositionItem> CarCoordinates { get; set; }

		/// <summary>
		/// Unique ID of the lap
		/// </summary>
		public Guid LapId { get; set; }

		/// <summary>
		/// Number of the current lap
		/// </summary>
		public int LapNumber { get; set; }

		/// <summary>
		/// Last lap time or actual lap time
		/// </summary>
		public TimeSpan LapTime { get; set; }

		/// <summary>
		/// Time for first sector
		/// </summary>
		public TimeSpan? S1Time { get; set; }

		/// <summary>
		/// Time for second sector
		/// </summary>
		public TimeSpan? S2Time { get; set; }

		/// <summary>
		/// Time for third sector
		/// </summary>
		public TimeSpan? S3Time { get; set; }

		/// <summary>
		/// Max speed reached during the lap in Km/h
		/// </summary>
		public double MaxSpeed { get; set; } = 0.0f;
		
		/// <summary>
		/// Min speed reached during the lap in Km/h
		/// </summary>
		public double MinSpeed { get; set; } = 999.0f;

		/// <summary>
		/// Position at the stary of the lap
		/// </summary>
		public int StartPosition { get; set; }

		/// <summary>
		/// Position at the end of the lap
		/// </summary>
		public int EndPosition { get; set; }

		/// <summary>
		/// Fuel at the start of the lap in liter
		/// </summary>
		public double StartFuel { get; set; }

		/// <summary>
		/// Fuel at the end of the lap in liter
		/// </summary>
		public double EndFuel { get; set; }

		/// <summary>
		/// Overtakes 0 in practice or qualify
		/// </summary>
		public int Overtakes { get; set; }

		/// <summary>
		/// Overtaken 0 in practice or qualify
		/// </summary>
		public int Overtaken { get; set; }

		/// <summary>
		/// Fuel consumption of the lap in liter
		/// </summary>
		[BsonIgnore]
		public double FuelConsumption => StartFuel - EndFuel;

		/// <summary>
		/// Average speed
		/// </summary>
		public double AvgSpeed { get; set; }

		/// <summary>
		/// Data points in this lap
		/// </summary>
		public int DataPoints { get; set; }

		/// <summary>
		///  Just has pit
		/// </summary>
		public bool HasPitStop { get; set; }

		/// <summary>
		/// Date where the lap finished
		/// </summary>
		public DateTime RecordDate { get; set; }

		/// <summary>
		/// Unique ID of the session
		/// </summary>
		public Guid SessionId { get; set; }

		/// <summary>
		/// When the session started, used as group ID
		/// </summary>
		public DateTime SessionStartDate { get; set; }

		/// <summary>
		/// Name of the car 
		/// </summary>
		public string CarModel { get; set; }

		/// <summary>
		/// Unique ID of the car model, game based
		/// </summary>
		public string CarId { get; set; }
		
		/// <summary>
		/// Name of the track
		/// </summary>
		public string TrackName { get; set; }

		/// <summary>
		/// User marked data as bad or discarded (usually because of driving off track or too many yellows)
		/// </summary>
		public bool IsDiscarded { get; set; }

		/// <summary>
		/// Copies every stored field into a new T. The coordinate list is deep copied, LapId and Id
		/// are kept, and IsSimplified and IsDiscarded are not copied, so they keep their defaults.
		/// T needs a public parameterless constructor, and CarCoordinates must not be null.
		/// </summary>
		public T Clone<T>() where T : DataRecordBase
		{
			var d = Activator.CreateInstance<T>();
			d.CarCoordinates = CarCoordinates.Select(i => i.Clone() as PositionItem).ToList();
			d.LapNumber = LapNumber;
			d.LapTime = LapTime;
			d.RecordDate = RecordDate;
			d.LapId = LapId;
			d.SessionId = SessionId;
			d.CarModel = CarModel;
			d.DataPoints = DataPoints;
			d.Id = Id;
			d.TrackName = TrackName;
			d.AvgSpeed = AvgSpeed;
			d.EndFuel = EndFuel;
			d.EndPosition = EndPosition;
			d.MaxSpeed = MaxSpeed;
			d.MinSpeed = MinSpeed;
			d.HasPitStop = HasPitStop;
			d.Overtaken = Overtaken;
			d.Overtakes = Overtakes;
			d.S1Time = S1Time;
			d.S2Time = S2Time;
			d.S3Time = S3Time;
			d.SessionStartDate = SessionStartDate;
			d.StartFuel = StartFuel;
			d.StartPosition = StartPosition;
			d.CarId = CarId;
			return d;
		}
	}
}
