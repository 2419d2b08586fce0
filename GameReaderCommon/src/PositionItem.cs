using System;
using System.Linq;

namespace GameReaderCommon
{
	/// <summary>
	/// Position of the car at a given lap time
	/// </summary>
	public class PositionItem : ICloneable
	{
		public TimeSpan Key;
		public double[] Value;
		public int CurrentSector;

		/// <summary>
		/// Copies the coordinate array, so the clone and the original do not share point data.
		/// </summary>
		public object Clone()
		{
			var item = new PositionItem { Key = Key };
			item.Value = Value?.ToArray();
			item.CurrentSector = CurrentSector;
			return item;
		}
	}
}
