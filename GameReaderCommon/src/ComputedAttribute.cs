using System;

namespace GameReaderCommon
{
	/// <summary>
	/// Attribute to instruct when a property is computed and should not be serialized
	/// </summary>
	public sealed class ComputedAttribute : Attribute 
	{
	}
}
