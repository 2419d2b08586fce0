/*
 * Port contract whose members carry the names of System.IO.Ports.SerialPort members. Unlike
 * IDashSerialPort, ReadByte returns int and Write takes a buffer with an offset and a count.
 */
using System.IO.Ports;

namespace SerialDash
{
    public interface ISerialPort
    {
        bool IsOpen { get; }
        string PortName { get; }
        int BaudRate { get; set; }

        int BytesToRead { get; }

        bool DtrEnable { get; set; }

        Parity Parity { get; set; }

        int ReadTimeout { get; set; }

        void DiscardOutBuffer();

        char ReadChar();

        Handshake Handshake { get; set; }

        bool RtsEnable { get; set; }

        int WriteTimeout { get; set; }

        int ReceivedBytesThreshold { get; }

        void Write(byte[] buffer, int pos, int bytestosend);

        void Close();

        void DiscardInBuffer();

        void Open();

        int ReadByte();
    }
}
