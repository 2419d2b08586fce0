/*
 * Table-driven CRC-8 with polynomial 0xD5, most significant bit first, starting from 0 with no
 * final XOR.
 */
namespace ArqSerialLib
{
	public static class CRC8
	{
		private static byte[] table;
		private const byte poly = 0xD5;

		/// <summary>
		/// For input 1, the bit reaches bit 7 after seven shifts and the eighth XORs in the
		/// polynomial, so table[1] = 0xD5.
		/// </summary>
		static CRC8()
		{
			table = new byte[256];
			for (int i = 0; i < 256; ++i)
			{
				int temp = i;
				for (int j = 0;j<8;j++)
				{
					if((temp&0x80)!= 0)
					{
						temp = temp << 1;
						temp ^= poly;
					}
					else
						temp = temp << 1;
				}
				table[i] = (byte)temp;
			}
        }

		public static byte ComputeChecksum(params byte[] bytes)
		{
			byte crc = 0;
			if (bytes != null && bytes.Length > 0)
			{
				foreach (byte b in bytes)
				{
					crc = table[crc ^ b];
				}
			}
			return crc;
		}

		/// <summary>
		/// Equals one pass over bytes1 followed by bytes2; a null or empty array adds nothing.
		/// </summary>
		public static byte ComputeChecksum(byte[] bytes1, byte[] bytes2)
		{
			byte crc = 0;
			if(bytes1 != null && bytes1.Length > 0)
			{
				foreach (byte b in bytes1)
				{
					crc = table[crc ^ b];
				}
			}
			if (bytes2 != null && bytes2.Length > 0)
			{
				foreach (byte b in bytes2)
				{
					crc = table[crc ^ b];
				}
			}

			return crc;
		}

		public static byte UpdateCRC(byte crc, byte val)
		{
			return table[crc ^ val];
		}
	}
}
