/*
 * Decodes fixed-size byte buffers into strings, also exposing Windows-1252 encoding and
 * null-character constants.
 */
using System.Linq;
using System.Text;

namespace PCarsSharedMemory.PC2.Models
{
	public class PC2Helper
	{
		public static string getNameFromBytes(byte[] name)
		{
			if (name == null || name.Length == 0)
			{
				return "";
			}
			// UTF-8 decode, then keep text before the first NUL: bytes "Ab\0\0" yield "Ab".
			return Encoding.UTF8.GetString(name).Split(char.MinValue).First();
		}

		public static string NULL_CHAR_STAND_IN = "?";
		public static Encoding ENCODING = Encoding.GetEncoding("Windows-1252");
		public static string NULL_CHAR = "\0";
	}
}
