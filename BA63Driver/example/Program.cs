// Example: finds the BA63 display and the three LED devices, writes a line of text or a frame of
// colours to each one found and says which were not found.
using System;
using System.Drawing;
using System.Linq;
using BA63Driver;

static class Program
{
    static void Main()
    {
        var display = BA63Driver.BA63Driver.GetDevice();
        if (display == null)
            Console.WriteLine("BA63 display: not found");
        else
        {
            display.SetCursorPosition(1);
            display.Write("Hello from BA63");
            Console.WriteLine("BA63 display: " + (display.IsConnected ? "text written" : "write failed"));
            display.Dispose();
        }

        var frame = Enumerable.Range(0, 17).Select(i => Color.FromArgb(255 - i * 15, i * 15, 128)).ToArray();
        var leds = new (string Name, Func<ILedDriver> Find)[]
        {
            ("PSE LEDs", () => PSELedsDriver.GetDevice()),
            ("PSE LMX LEDs", () => PSELMXLedsDriver.GetDevice()),
            ("GForce LCD Pro LEDs", () => GForceLCDProLedsDriver.GetDevice()),
        };
        foreach (var (name, find) in leds)
        {
            var driver = find();
            if (driver == null)
            {
                Console.WriteLine(name + ": not found");
                continue;
            }
            driver.SendLeds(frame, 20);
            Console.WriteLine(name + ": " + (driver.IsConnected ? "frame sent" : "write failed"));
            driver.Dispose();
        }
    }
}
