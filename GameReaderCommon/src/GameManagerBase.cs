/*
 * Specializes the game manager base for games whose stored data is the raw type itself, so both
 * conversions return their input unchanged.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using WoteverCommon;

namespace GameReaderCommon
{
	/// <summary>
	/// The raw type is passed again as the third type argument, which makes both conversions
	/// identity operations.
	/// </summary>
	public abstract class GameManagerBase<rawDataType, readerType> : GameManagerBase<rawDataType, readerType, rawDataType>
		where rawDataType : new() where readerType : IDisposable
	{
		protected override rawDataType DeSerialize(ref rawDataType value) => value;

		protected override rawDataType Serialize(ref rawDataType value) => value;
	}
}
