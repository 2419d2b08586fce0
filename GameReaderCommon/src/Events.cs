namespace GameReaderCommon
{
	/// <summary>
	/// Race events that can be raised when something happens in the game
	/// </summary>
	public class Events
	{
		/// <summary>
		/// Plain flags set by the reader for each update; this class does not reset them.
		/// </summary>
		public bool IsNewLap { get; set; }
		public bool IsPreviousLapTest { get; set; }
		public bool SessionRestarted { get; set; }
		public bool GameStopped { get; set; }
		public bool GameStarted { get; set; }
		public bool PitChanged { get; set; }
	}
}
