/*
 * Holds the latest copy of each decoded UDP packet type with its arrival time, plus 32-slot
 * participant arrays and a vehicle-info map keyed by int. Clone gives a copy whose dictionary and
 * arrays are fresh containers, so replacing entries in one leaves the other untouched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PCarsSharedMemory.PC2UDP.Structs;

namespace PCarsSharedMemory.PC2UDP {

	public class PC2UDPTelemetryContainer
	{

		public sGameStateData sGameStateData;
		public sTelemetryData sTelemetryData;
		public sRaceData sRaceData;
		public sParticipantsData sParticipantsData;
		public sTimingsData sTimingsData;
		public sTimeStatsData? sTimeStatsData;
		public DateTime sTelemetryDataReceived;
		public DateTime? sRaceDataReceived;
		public DateTime? sParticipantsDataReceived;
		public DateTime? sTimingsDataReceived;
		public DateTime? sGameStateDataReceived;
		public DateTime? sTimeStatsDataReceived;
		public DateTime? sParticipantVehicleNamesDataReceived;
		public DateTime? sVehicleClassNamesDataReceived;

		public uint LastParticipantsDataChange { get; internal set; } = 0;

		public ParticipantData[] ParticipantsData = new ParticipantData[32];
		public VehicleInfo[] ParticipantVehiclesInfo = new VehicleInfo[32];

		public Dictionary<int, sVehicleInfo> VehicleInfos = new Dictionary<int, sVehicleInfo>();

		public PC2UDPTelemetryContainer Clone()
		{
			// MemberwiseClone shares the reference-typed fields, so the three collections are
			// rebuilt below.
			var clone = MemberwiseClone() as PC2UDPTelemetryContainer;
			clone.VehicleInfos = VehicleInfos.ToDictionary(i => i.Key, i => i.Value);
			clone.ParticipantsData = ParticipantsData.ToArray();
			clone.ParticipantVehiclesInfo = ParticipantVehiclesInfo.ToArray();
			return clone;
		}

		private bool HasBeenValid;
		public bool IsComplete()
		{
			// Telemetry must be newer than 20 seconds.
			var twentySecondsAgo = DateTime.Now.AddSeconds(-20);
			// Time stats and vehicle class names are not required; every other packet type must
			// have arrived at least once.
			var isValid = (sTelemetryDataReceived > twentySecondsAgo) &&
							sRaceDataReceived != null &&
							sParticipantsDataReceived != null &&
							sTimingsDataReceived != null &&
							sGameStateDataReceived != null &&
							sParticipantVehicleNamesDataReceived != null;
			// Latches: once any call finds the data valid, HasBeenValid stays true for this
			// instance.
			HasBeenValid = isValid || HasBeenValid;
			// After that latch, a paused game counts as complete even when telemetry is older than
			// twenty seconds.
			if(HasBeenValid)
			{
				if (sGameStateData.GameState == EGameState.Paused)
				{
					return true;
				}
				else
				{
					return isValid;
				}
			}
			return isValid;
		}
	}
}
