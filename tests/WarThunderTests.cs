/*
 * Runs the War Thunder plugin against a local TCP listener and checks the game properties it
 * publishes. The listener binds loopback port 0 so the system picks a free port, which is handed
 * to WarThunderInfoHelper.Port before switching to the game; the finally block stops the plugins
 * and then the listener.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using SimHub.Plugins;
using WarThunder;
using Xunit;

public class WarThunderTests
{
    /// <summary>
    /// Stand-in for the game's local web server: answers /state and /indicators with JSON, then
    /// keeps the connection open unless the request asks to close it.
    /// </summary>
    static void Serve(TcpListener server)
    {
        while (true)
        {
            var client = server.AcceptTcpClient();
            var stream = client.GetStream();
            var request = "";
            var buffer = new byte[1024];
            // Reads until the blank line that ends the request headers, whatever chunks the bytes
            // arrive in.
            while (!request.Contains("\r\n\r\n"))
                request += Encoding.ASCII.GetString(buffer, 0, stream.Read(buffer, 0, buffer.Length));
            var body = request.StartsWith("GET /state ")
                ? "{\"valid\": true, \"TAS, km/h\": 420, \"IAS, km/h\": 400, \"RPM 1\": 2400, \"RPM 2\": 2600}"
                : "{\"valid\": true, \"type\": \"spitfire_mk1\", \"throttle\": 0.8, \"oil_temperature\": 75}";
            var response = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: application/json\r\n\r\n" + body);
            stream.Write(response, 0, response.Length);
            if (request.Contains("\r\nConnection: close\r\n"))
                client.Close();
        }
    }

    [Fact]
    public void FlightDataFromTheGamesLocalWebServer()
    {
        var server = new TcpListener(IPAddress.Loopback, 0);
        server.Start();
        // Stopping the listener makes AcceptTcpClient throw, which ends the serving loop; the
        // catch keeps that from surfacing.
        Task.Run(() => { try { Serve(server); } catch { } });
        WarThunderInfoHelper.Port = ((IPEndPoint)server.LocalEndpoint).Port;
        var plugins = GameSwitch.To("WARTHUNDER");
        try
        {
            // Speed matches TAS rather than IAS, Rpms matches RPM 2, and the model and oil
            // temperature come from the /indicators body.
            GameProperties.Show(plugins, ("GameData.SpeedKmh", 420d), ("GameData.Rpms", 2600d), ("GameData.CarModel", "spitfire_mk1"), ("GameData.OilTemperature", 75d));
        }
        finally
        {
            GameSwitch.Stop(plugins);
            server.Stop();
        }
    }
}
