/*
 * Turns one enum value into a boolean ExposableObject per enum member, named "Is" plus the member
 * name. Each one reports whether the value equals that member or, for a [Flags] enum, contains its
 * bits.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace GameReaderCommon
{
	/// <summary>
	/// Used for exposing Enums to properties in simhub
	/// </summary>
	/// <typeparam name="T"></typeparam>
	public class EnumExposer<T> : IExposable where T:Enum
	{
		public EnumExposer(T value)
		{
			var hasFlagAttribute = typeof(T).GetCustomAttribute<FlagsAttribute>() != null;
			IsFlag = hasFlagAttribute;
			CurrentValue = value;
		}

		public Func<T> GetValue { get; }
		public bool IsFlag { get; }
		public T CurrentValue { get; }

		public IEnumerable<ExposableObject> GetValues()
		{
			foreach (var value in Enum.GetValues(typeof(T)))
			{
				// For a flags enum, HasFlag with a zero-valued member is always true.
				yield return new ExposableObject("Is"+value, 
					source => CurrentValue != null && (IsFlag ? 
						CurrentValue.HasFlag((T) value) : 
						CurrentValue.Equals((T) value))
				);
			}
		}
	}
}
