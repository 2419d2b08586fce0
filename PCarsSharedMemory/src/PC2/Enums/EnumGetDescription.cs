/*
 * Extension returning the text of an enum value's first custom attribute, read as a
 * DescriptionAttribute, or the value's name when none exists.
 */
using System;

namespace PCarsSharedMemory.PC2.Enums
{
	public static class EnumGetDescription
	{
		public static string GetDescription(this Enum enumObj)
		{
			var attrArr = enumObj.GetType().GetField(enumObj.ToString()).GetCustomAttributes(false);
			if (attrArr.Length == 0)
			{
				return enumObj.ToString();
			}
			return (attrArr[0] as System.ComponentModel.DescriptionAttribute).Description;
		}
	}
}
