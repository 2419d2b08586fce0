/*
 * Pairs a name with an accessor that reads a value from a source object. EnumerateEnum expands one
 * enum-valued accessor into one boolean entry per enum member, each named name.IsMember.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace GameReaderCommon
{
    public class ExposableObject
    {
        public static IEnumerable<ExposableObject> EnumerateEnum<T>(string name, Func<object, object> valueProvider) where T : Enum
        {
            // Flags enums are tested with HasFlag, so several members can be true at once, and a
            // zero-valued member always tests true. Other enums need an exact match. With flags
            // A=1 and B=2, a raw value of 3 makes both IsA and IsB true.
            var IsFlag = typeof(T).GetCustomAttribute<FlagsAttribute>() != null;
            foreach (var enumvalue in Enum.GetValues(typeof(T)))
            {
                Func<object, object> newValueProvider = (source) =>
                {
                    var raw = valueProvider(source);
                    if(raw != null)
                    {
                        var currentValue = (T)raw;
                        if (IsFlag)
                            return currentValue.HasFlag((T)enumvalue);
                        else
                            return currentValue.Equals((T)enumvalue);
                    }
                    // A null raw value makes each entry false.
                    return false;
                };
                
                yield return new ExposableObject(name + ".Is" + ((T)enumvalue).ToString(), newValueProvider);
            }
        }

        public ExposableObject(string name, Func<object, object> value)
        {
            Name = name;
            ValueAccessor = value;
        }
        public string Name { get; }
        public Func<object, object> ValueAccessor { get; }
    }
}
