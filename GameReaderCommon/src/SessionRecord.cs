/*
 * A plain record for one driving session: its date, total laps, session id, and the car and track.
 */
using System;

namespace GameReaderCommon
{
	/// <summary>
	/// Summary of a driving session
	/// </summary>
	public class SessionRecord
	{
		public int Id { get; set; }

		public DateTime SessionDate { get; set; }

		public int TotalLaps { get; set; }

		public Guid SessionId { get; set; }

		public string CarModel { get; set; }

		public string CarId { get; set; }

		public string TrackName { get; set; }
	}
}
