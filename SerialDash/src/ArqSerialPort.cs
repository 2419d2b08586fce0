using System.IO.Ports;
using ArqSerialLib;

namespace SerialDash
{
    /// <summary>
    /// The ARQ link as a dashboard port: ArqSerial already has every IDashSerialPort member.
    /// </summary>
    public class ArqSerialPort : ArqSerial, IDashSerialPort
    {
        public ArqSerialPort(SerialPort sp, int datagramMaxLength, int maxAheadDatagrams) : base(sp, datagramMaxLength, maxAheadDatagrams)
        {
        }
    }
}
