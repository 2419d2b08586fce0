/*
 * Parses each datagram twice. The first pass fills the typed properties; the second loads the same
 * JSON into a dictionary so every key, including keys with no matching property, ends up in
 * TelemeryEntries. A JSON null literal yields a null object, and the assignment then throws inside
 * the base class's catch.
 */
using GSIReader.UDP;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text;

namespace GSIReader.TrainSimulator
{
    public class TrainSimulatorReader : UDPTelemetryReaderBase<TrainSimulatorTelemetry>
    {
        public TrainSimulatorReader(int port) : base(port)
        {

        }
        public override TrainSimulatorTelemetry Convert(byte[] data)
        {
            string dataInString = Encoding.UTF8.GetString(data);
            var convertedData = JsonConvert.DeserializeObject<TrainSimulatorTelemetry>(dataInString);
            convertedData.TelemeryEntries = JsonConvert.DeserializeObject<Dictionary<string, object>>(dataInString);
            return convertedData;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
    }
}
