// Stands in for the receiving part of the CSGSI and Dota2GSI libraries (not served): the game
// posts each game state as JSON to a local HTTP address.
using System;
using System.IO;
using System.Net;
using System.Text;

namespace GSIReader
{
    /// <summary>
    /// Listens on http://localhost:port/ and hands the body of each posted game state to
    /// OnGameState. A state that cannot be read is dropped; the next one is awaited.
    /// </summary>
    public abstract class GameStateHttpListener : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();

        protected GameStateHttpListener(int port)
        {
            listener.Prefixes.Add($"http://localhost:{port}/");
        }

        protected abstract void OnGameState(string json);

        public void Start()
        {
            listener.Start();
            listener.BeginGetContext(Received, null);
        }

        public void Stop()
        {
            listener.Stop();
        }

        public void Dispose()
        {
            listener.Close();
        }

        private void Received(IAsyncResult result)
        {
            try
            {
                var context = listener.EndGetContext(result);
                listener.BeginGetContext(Received, null);
                string json;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    json = reader.ReadToEnd();
                context.Response.Close();
                OnGameState(json);
            }
            catch (Exception)
            {
            }
        }
    }
}
