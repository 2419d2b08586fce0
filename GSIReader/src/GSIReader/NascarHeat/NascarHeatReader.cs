/*
 * Decodes each datagram as UTF-8 JSON into Telemetry with Newtonsoft. The base class owns the
 * socket and receive loop and catches any exception thrown while decoding.
 */
using GSIReader.UDP;
using Newtonsoft.Json;
using System;
using System.Windows.Threading;
using System.Net.Sockets;
using System.Text;

namespace GSIReader.NascarHeat
{
    public class NascarHeatReader : UDPTelemetryReaderBase<Telemetry>
    {
        public NascarHeatReader(int port) : base(port)
        {

        }
        public override Telemetry Convert(byte[] data)
        {
            return JsonConvert.DeserializeObject<Telemetry>(Encoding.UTF8.GetString(data));
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
    }
}
