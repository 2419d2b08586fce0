using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using log4net;
using Newtonsoft.Json;
using WoteverCommon;
using System.Timers;

namespace GameReaderCommon
{
	/// <summary>
	/// Holds the game data from memory
	/// </summary>
	[Serializable]
	public class GameData<T>:GameData
	{
		/// <summary>
		/// The typed views below cast the base fields, so they return null if the stored object is
		/// not a StatusData of T.
		/// </summary>
		[JsonIgnore]
		public StatusData<T> GameOldData
		{
			get => OldData as StatusData<T>;
			set => OldData = value;
		}

		[JsonIgnore]
		public StatusData<T> GameNewData
		{
			get => NewData as StatusData<T>;
			set => NewData = value;
		}

		public bool IsGameInRace { get; internal set; }

		/// <summary>
		/// True only while the game runs and both snapshots exist, which makes comparing old and
		/// new data possible.
		/// </summary>
		public bool HasOldAndNewData()
		{
			return GameRunning && NewData != null && OldData != null;
		}
	}

	/// <summary>
	/// Holds the game data from memory
	/// </summary>
	[Serializable]
	public class GameData
	{
		/// <summary>
		/// Left out of JSON, so only NewData is written.
		/// </summary>
		[JsonIgnore]
		public StatusDataBase OldData;

		/// <summary>
		/// Serialized, unlike OldData.
		/// </summary>
		public StatusDataBase NewData;

		[JsonIgnore]
		public MapResolver MapResolver;

		/// <summary>
		///     Polling time
		/// </summary>
		public DateTime FrameTime { get; internal set; }

		/// <summary>
		///     Game is running
		/// </summary>
		public bool GameRunning { get; internal set; }

		/// <summary>
		///     Unique ID of the Session
		/// </summary>
		public Guid SessionId { get; internal set; }

		/// <summary>
		///     Unique ID of the Lap
		/// </summary>
		public Guid LapId { get; internal set; }

		/// <summary>
		/// Whrn session started
		/// </summary>
		public DateTime SessionStartDate { get; internal set; }

		/// <summary>
		/// Path of the game exe
		/// </summary>
		public string GamePath { get; set; }

		/// <summary>
		/// Game is paused
		/// </summary>
		public bool GamePaused { get; internal set; }

		/// <summary>
		/// Game is in menu
		/// </summary>
		public bool GameInMenu { get; internal set; }

		[Obsolete]
		[JsonIgnore]
		public bool Spectating { get; internal set; }

		/// <summary>
		/// Name of the game
		/// </summary>
		public string GameName { get; set; }

		/// <summary>
		/// Monitoring a replay
		/// </summary>
		public bool GameReplay { get; set; }
	}
}
