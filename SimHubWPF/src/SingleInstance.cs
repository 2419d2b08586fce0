using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using WoteverCommon;

namespace SimHubWPF
{
    /// <summary>
    /// One running copy per user and name: the first holds a named mutex and listens on a named
    /// pipe; a later one sends its command line through the pipe (Forward) and is expected to end.
    /// </summary>
    public class SingleInstance : IDisposable
    {
        readonly Mutex mutex;
        readonly string pipeName;

        public SingleInstance(string name)
        {
            pipeName = name + "." + Environment.UserName;
            mutex = new Mutex(true, pipeName, out var created);
            IsFirst = created;
        }

        public bool IsFirst { get; }

        public void Forward(string[] args)
        {
            using (var pipe = new NamedPipeClientStream(".", pipeName, PipeDirection.Out))
            {
                pipe.Connect(5000);
                using (var writer = new StreamWriter(pipe))
                    writer.Write(args.ToJson());
            }
        }

        /// <summary>
        /// Calls received, on a background thread, with each command line sent by a later copy.
        /// </summary>
        public void Listen(Action<string[]> received)
        {
            new Thread(() =>
            {
                while (true)
                {
                    try
                    {
                        using (var pipe = new NamedPipeServerStream(pipeName, PipeDirection.In))
                        {
                            pipe.WaitForConnection();
                            using (var reader = new StreamReader(pipe))
                                received(reader.ReadToEnd().FromJson<string[]>());
                        }
                    }
                    catch (Exception e)
                    {
                        SimHub.Logging.Current.Error("Command line from another start lost", e);
                        Thread.Sleep(1000);
                    }
                }
            }) { IsBackground = true, Name = "SingleInstance" }.Start();
        }

        public void Dispose()
        {
            if (IsFirst)
                mutex.ReleaseMutex();
            mutex.Dispose();
        }
    }
}
