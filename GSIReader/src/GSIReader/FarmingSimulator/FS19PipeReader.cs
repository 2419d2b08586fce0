/*
 * Receives JSON messages over a Windows named pipe and keeps the latest one as a parsed object.
 * PipeReader<T>.Start runs five background tasks. Each task repeatedly creates a server instance
 * of the pipe and waits for a client. While connected, it rebuilds each message from 128-byte
 * reads, parses it through ToObject and stores it in LastData with its arrival time. Any exception
 * drops the current pipe, and the task loops to open a new one until Stop sets exit.
 * FS19PipeReader also parses the same text into a key/value dictionary.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using Newtonsoft.Json;

namespace GSIReader.FarmingSimulator
{
    public class FS19PipeReader : PipeReader<Packet>
    {
        public override Packet ToObject(string data)
        {
            var result = base.ToObject(data);
            // Parses the same JSON a second time as a flat dictionary, so Telemetry holds every
            // top-level field, including ones PacketBase lacks.
            result.Telemetry = JsonConvert.DeserializeObject<Dictionary<string, object>>(data);
            return result;

        }

    }

    public class PipeReader<T> : IDisposable
    {
        private bool exit;

        public virtual T ToObject(string data) => JsonConvert.DeserializeObject<T>(data); 

        public T LastData { get; private set; }

        public DateTime LastDataReceived { get; private set; }

        /// <summary>
        /// Keyed by task index 0 to 4; each task's newest pipe replaces its earlier entry, so Stop
        /// reaches the current one.
        /// </summary>
        private ConcurrentDictionary<int, IDisposable> namedPipeServerStreams = new ConcurrentDictionary<int, IDisposable>();

        internal void Stop()
        {
            exit = true;
            foreach (var stream in namedPipeServerStreams)
            {
                stream.Value?.Dispose();
            }
        }

        public void Start()
        {

            for (int i = 0; i < 5; i++)
            {

                // Copies the loop variable, because every lambda shares i, and a task could read
                // it only after it has advanced.
                var idx = i;
                System.Threading.Tasks.Task.Run(() => {
                    while(!exit)
                    {

                    try
                        {
                            var namedPipeServerStream = GetPipe();
                            namedPipeServerStreams[idx] = namedPipeServerStream;
                            namedPipeServerStream.WaitForConnection();
                            // This inner loop handles successive messages on one connection until
                            // the client goes away or exit is set.
                            while (namedPipeServerStream.IsConnected && !exit)
                            {
                                var outputBuilder = new StringBuilder();
                                var str = string.Empty;
                                byte[] buffer = new byte[128];
                                do
                                {
                                    
                                    namedPipeServerStream.Read(buffer, 0, buffer.Length);
                                    // The buffer is cleared after every pass, so the first zero
                                    // byte marks the end of a short read. A result of -1 means all
                                    // 128 bytes are data, and 0 means nothing is appended.
                                    int eol = Array.IndexOf(buffer, (byte)0);
                                    if (eol != 0)
                                    {
                                        str = Encoding.UTF8.GetString(
                                          buffer, 0, eol > 0 ? eol : buffer.Length);
                                        outputBuilder.Append(str);
                                    }
                                    Array.Clear(buffer, 0, buffer.Length);
                                } while (!namedPipeServerStream.IsMessageComplete);

                                // Only a non-empty message received while still connected replaces
                                // LastData.
                                if(namedPipeServerStream.IsConnected && outputBuilder.Length > 0)
                                {
                                    LastData = ToObject(outputBuilder.ToString());
                                    LastDataReceived = DateTime.Now;
                                }
                            }

                        }
                        catch (Exception)
                        {
                        }
                    }
                });
            }
        }

        private NamedPipeServerStream GetPipe()
        {
            PipeSecurity pipeSecurity = new PipeSecurity();

            // Allow the current user full control of the pipe. 
            pipeSecurity.AddAccessRule(new PipeAccessRule(WindowsIdentity.GetCurrent().User, PipeAccessRights.FullControl, AccessControlType.Allow));


            // Allow the Authenticated Users group read and write access to the pipe. 
            pipeSecurity.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null), PipeAccessRights.ReadWrite, AccessControlType.Allow));



            // Max instances -1 lets any number of servers share the name, which the five tasks
            // rely on; message mode is what makes IsMessageComplete meaningful.
            return new NamedPipeServerStream("SHTelemetry", PipeDirection.InOut, -1, PipeTransmissionMode.Message, PipeOptions.WriteThrough | PipeOptions.Asynchronous,4096,4096, pipeSecurity);

        }

        public void Dispose()
        {
            Stop();
        }
    }
}
