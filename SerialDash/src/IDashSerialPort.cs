/*
 * Contract for a serial port with configurable baud rate, parity, timeouts and DTR/RTS lines. It
 * reads single bytes, chars or lines and writes bytes, strings or lines. PortName has no setter,
 * so the implementation fixes the port.
 */
using System.IO.Ports;

namespace SerialDash
{
    public interface IDashSerialPort
    {
        int BaudRate { get; set; }

        bool DtrEnable { get; set; }

        bool IsOpen { get; }

        Parity Parity { get; set; }

        string PortName { get;  }

        int ReadTimeout { get; set; }

        bool RtsEnable { get; set; }

        int WriteTimeout { get; set; }

        void Close();

        void Open();

        byte ReadByte();

        char ReadChar();

        string ReadLine();

        void Sync();

        void Write(byte data);

        void Write(params byte[] buffer);

        void Write(string text);

        void WriteLine(string v);

        void DiscardInBuffer();

        void Flush();
    }
}
