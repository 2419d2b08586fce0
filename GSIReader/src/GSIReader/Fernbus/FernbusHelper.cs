/*
 * Fetches live data from the game's local HTTP interface on 127.0.0.1. Each public getter sends
 * one GET for a fixed path through GetString, then deserializes the JSON body with Newtonsoft into
 * a model class for the vehicle, world, player or mission. GetString speaks minimal HTTP/1.1 over
 * a raw TCP socket: it reads the headers one byte at a time, then exactly Content-Length bytes of
 * body. Network, timeout and parse errors are not caught here and reach the caller. The static
 * constructor also sets ServicePoint limits and an HttpClient for the same host.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using GSIReader.Fernbus.Models.CurrentVehicle;
using static System.Net.WebRequestMethods;

namespace GSIReader.Fernbus
{
    public class FernbusHelper
    {
        private static WebClient Client = new NoKeepAlivesWebClient();
        public static HttpClient HttpClient { get; }
        private static byte[] crlf = Encoding.UTF8.GetBytes("\r\n");
        private static Socket socket;
        /// <summary>
        /// Port of the game's local HTTP interface on this machine.
        /// </summary>
        public static int Port { get; set; } = 37337;

        /// <summary>
        /// Runs once before the class is first used; the ServicePoint settings apply to connections
        /// made through the .NET HTTP stack, not to GetString's raw socket.
        /// </summary>
        static FernbusHelper()
        {
            var uri = new Uri("http://127.0.0.1:37337");

            var sp1 = ServicePointManager.FindServicePoint(new Uri("http://127.0.0.1:37337"));
            var sp2 = ServicePointManager.FindServicePoint(new Uri("http://127.0.0.1:37337/Vehicles/Current"));
            sp1.MaxIdleTime = 1000;
            sp1.ConnectionLeaseTimeout = 10000;
            sp1.ConnectionLimit = 10;
            HttpClient = new HttpClient();
            HttpClient.BaseAddress = uri;
        }

        public static Vehicle GetVehicle()
        {
            return DeserializeObject<Vehicle>(GetString("/Vehicles/Current"));
        }

        public static World GetWorld()
        {
            return DeserializeObject<World>(GetString("/World"));
        }

        public static Player GetPlayer()
        {
            return JsonConvert.DeserializeObject<Player>(GetString("/Player"));
        }

        public static Mission GetMission()
        {
            return DeserializeObject<Mission>(GetString("/Mission"));
        }

        private static T DeserializeObject<T>(string data)
        {
            return JsonConvert.DeserializeObject<T>(data);
        }

        /// <summary>
        /// Sends one HTTP/1.1 GET on a fresh socket and returns the body as UTF-8 text. Each call opens
        /// and closes its own connection.
        /// </summary>
        private static string GetString(string path)
        {

            string ipAdress = "127.0.0.1";
            IPEndPoint ep = new IPEndPoint(IPAddress.Parse(ipAdress), Port);
            Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            s.Connect(ep);

            // Content-Length 0 marks an empty request body, and the blank line ends the headers.
            string send = $"GET {path} HTTP/1.1\r\nHost: 127.0.0.1\r\nContent-Length: 0\r\nConnection: keep-alive\r\n\r\n";
            s.Send(Encoding.ASCII.GetBytes(send));
            // The timeouts are set after the request is sent; a receive that waits longer than
            // 1000 ms throws a SocketException.
            s.ReceiveTimeout = 1000;
            s.SendTimeout = 1000;
            try
            {
                bool get_headers = true;
                string headers = "";
                int content_length = 0;

                byte[] body = new byte[] { };
                while (get_headers)
                {
                    byte[] buffer = new byte[1];
                    s.Receive(buffer, 0, 1, SocketFlags.None);
                    headers += Encoding.ASCII.GetString(buffer);
                    // The headers are complete once the blank line appears; the body is read
                    // straight after.
                    if (headers.Contains("\r\n\r\n"))
                    {
                        Regex regex = new Regex(@"\r\nContent-Length: (.*?)\r\n");
                        // Without a Content-Length header the match is empty and int.Parse throws
                        // a FormatException.
                        content_length = int.Parse(regex.Match(headers).Groups[1].ToString());
                        get_headers = false;
                        body = new byte[content_length];
                        int received = 0;
                        while (received < content_length)
                        {
                            // Receive may return fewer bytes than asked, so reads are added up
                            // until the body is full or the connection returns 0 bytes.
                            int read = s.Receive(body, received, content_length - received, SocketFlags.None);
                            if (read <= 0)
                            {
                                break;
                            }
                            received += read;
                        }
                    }
                    // Header text longer than 1000 characters ends the call with an exception; the
                    // check runs after each byte.
                    if (headers.Length > 1000)
                    {
                        throw new System.Exception();
                    }
                }

                return Encoding.UTF8.GetString(body);
            }
            finally
            {
                try
                {

                    // Close(0) drops the connection at once. Errors while closing are ignored, so
                    // the caller gets the body or the original exception.
                    s.Close(0);
                }
                catch { }
            }
        }

        public class NoKeepAlivesWebClient : WebClient
        {
            protected override WebRequest GetWebRequest(Uri address)
            {
                var request = base.GetWebRequest(address);
                // Turns off keep-alive, so each request made through this client closes its
                // connection.
                if (request is HttpWebRequest)
                {
                    ((HttpWebRequest)request).KeepAlive = false;
                }
                return request;
            }
        }

    }
}
