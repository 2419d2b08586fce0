/*
 * Parses an enum member name into type T, matching case exactly.
 */
using System;

namespace PCarsSharedMemory.PC2.Enums
{
	public static class EnumOperations
	{
		public static T StringToEnum<T>(string name)
		{
			return (T)Enum.Parse(typeof(T), name);
		}
	}
}
