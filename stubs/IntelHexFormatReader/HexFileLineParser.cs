// Replaces the IntelHexFormatReader library's line parser: reads one Intel HEX record
// (":" count address type data checksum) and checks its length and checksum.
using System;

namespace IntelHexFormatReader
{
    public static class HexFileLineParser
    {
        public static IntelHexRecord ParseLine(string line)
        {
            if (line == null || line.Length < 11 || line[0] != ':' || line.Length % 2 == 0)
                throw new FormatException("Not an Intel HEX record: " + line);
            var bytes = new byte[(line.Length - 1) / 2];
            for (int i = 0; i < bytes.Length; i++)
                bytes[i] = Convert.ToByte(line.Substring(1 + 2 * i, 2), 16);
            if (bytes[0] != bytes.Length - 5)
                throw new FormatException("Intel HEX record length does not match its byte count: " + line);
            byte sum = 0;
            foreach (var b in bytes) sum += b;
            if (sum != 0)
                throw new FormatException("Intel HEX record checksum does not match: " + line);
            return new IntelHexRecord { ByteCount = bytes[0] };
        }
    }
}
