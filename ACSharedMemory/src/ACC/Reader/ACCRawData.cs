/*
 * Holds one snapshot of the simulator's raw telemetry: the shared-memory blocks (graphics,
 * physics, static info), the broadcast track and realtime data, and a per-car realtime map.
 * Through IExposable it lists each block by name with a getter lambda, then appends entries for
 * the graphics flag produced by ExposableObject.EnumerateEnum.
 */
using GameReaderCommon;
using System;
using System.Collections.Generic;
using ksBroadcastingNetwork;
using ksBroadcastingNetwork.Structs;
using ACSharedMemory.ACC.MMFModels;

namespace ACSharedMemory.ACC.Reader
{
	[Serializable]
	public class ACCRawData : IExposable
	{
		public Graphics Graphics;
		public Physics Physics;
		public StaticInfo StaticInfo;
		public TrackData Track;
		public RealtimeUpdate Realtime;
		/// <summary>
		/// Per-car realtime updates keyed by an int; what the key identifies is set by whoever
		/// fills the map.
		/// </summary>
		public Dictionary<int, RealtimeCarUpdate> Cars;

		/// <summary>
		/// Every getter takes the owning object and casts it, so each lambda reads the instance
		/// passed at call time rather than capturing this.
		/// </summary>
		public IEnumerable<ExposableObject> GetValues()
		{
			yield return new ExposableObject("Graphics", o => (o as ACCRawData)?.Graphics);
			yield return new ExposableObject("Physics", o => (o as ACCRawData)?.Physics);
			yield return new ExposableObject("StaticInfo", o => (o as ACCRawData)?.StaticInfo);
			yield return new ExposableObject("Track", o => (o as ACCRawData)?.Track);
			yield return new ExposableObject("Realtime", o => (o as ACCRawData)?.Realtime);
			yield return new ExposableObject("Cars", o => (o as ACCRawData)?.Cars);
			// Unlike the six getters above, which yield null for a non-ACCRawData argument, this
			// one reads the flag through .Value and so expects an ACCRawData instance.
			foreach (var item in ExposableObject.EnumerateEnum<AC_FLAGS>("Graphics.FlagsDetails", o => ((o as ACCRawData)?.Graphics.Flag).Value))
			{
				yield return item;
			}
		}
	}
}
