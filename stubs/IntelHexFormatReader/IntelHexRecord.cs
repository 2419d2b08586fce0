// Replaces the IntelHexFormatReader library's parsed record: the data byte count of one Intel HEX line.
namespace IntelHexFormatReader
{
    public class IntelHexRecord
    {
        public int ByteCount { get; set; }
    }
}
