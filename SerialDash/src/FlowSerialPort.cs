using System.IO;
using System.IO.Ports;
using System.Text;

namespace SerialDash
{
    /// <summary>
    /// The plain link, tried before the ARQ one: bytes go straight to the port. With autoAcq the
    /// device answers every AcqTrigger bytes received (counted from when AcqTrigger is set) with
    /// PROTOCOL_COMMAND_ACQ; writes wait once more than AutoAcqLateMessages answers are due, and
    /// reads take the due answers first, so replies never mix with them.
    /// </summary>
    public class FlowSerialPort : IDashSerialPort
    {
        private static readonly Encoding encoding = Encoding.GetEncoding(1252);
        private readonly bool autoAcq;
        private int acqTrigger;
        private long written, acquired;

        /// <summary>
        /// A System.IO.Ports.SerialPort for SerialPortProvider.MS, so the ARQ link can take it over.
        /// </summary>
        internal ISerialPort serialPort;

        public FlowSerialPort(string portName, int baudRate, SerialPortProvider provider, bool autoAcq)
        {
            serialPort = new MSSerialPort(portName, baudRate);
            this.autoAcq = autoAcq;
        }

        public int AcqTrigger
        {
            get => acqTrigger;
            set { acqTrigger = value; written = acquired = 0; }
        }

        public int AutoAcqLateMessages { get; set; }

        public int BaudRate { get => serialPort.BaudRate; set => serialPort.BaudRate = value; }
        public bool DtrEnable { get => serialPort.DtrEnable; set => serialPort.DtrEnable = value; }
        public bool IsOpen => serialPort.IsOpen;
        public Parity Parity { get => serialPort.Parity; set => serialPort.Parity = value; }
        public string PortName => serialPort.PortName;
        public int ReadTimeout { get => serialPort.ReadTimeout; set => serialPort.ReadTimeout = value; }
        public bool RtsEnable { get => serialPort.RtsEnable; set => serialPort.RtsEnable = value; }
        public int WriteTimeout { get => serialPort.WriteTimeout; set => serialPort.WriteTimeout = value; }

        private long Due => autoAcq && acqTrigger > 0 ? written / acqTrigger - acquired : 0;

        public void Close() => serialPort.Close();

        public void Open() => serialPort.Open();

        public void DiscardInBuffer() => serialPort.DiscardInBuffer();

        /// <summary>
        /// Writes are not buffered here.
        /// </summary>
        public void Flush()
        {
        }

        public void Sync()
        {
            while (Due > 0)
            {
                if (serialPort.ReadByte() != DashProtocol.PROTOCOL_COMMAND_ACQ)
                    throw new IOException("Acknowledgement expected on " + PortName);
                acquired++;
            }
        }

        public byte ReadByte()
        {
            Sync();
            return (byte)serialPort.ReadByte();
        }

        public char ReadChar() => (char)ReadByte();

        public string ReadLine()
        {
            var line = new StringBuilder();
            for (var c = ReadChar(); c != '\n'; c = ReadChar())
                line.Append(c);
            return line.ToString();
        }

        public void Write(byte data) => Write(new[] { data });

        public void Write(params byte[] buffer)
        {
            serialPort.Write(buffer, 0, buffer.Length);
            written += buffer.Length;
            if (Due > AutoAcqLateMessages)
                Sync();
        }

        public void Write(string text) => Write(encoding.GetBytes(text));

        public void WriteLine(string v) => Write(v + "\n");

        private class MSSerialPort : SerialPort, ISerialPort
        {
            public MSSerialPort(string portName, int baudRate) : base(portName, baudRate)
            {
            }

            char ISerialPort.ReadChar() => (char)ReadChar();
        }
    }
}
