/*
 * Pairs a display name with a command string; the constructor sets both, and both stay writable
 * afterwards.
 */
using System;

namespace GameReaderCommon.Launcher
{
    public class SteamStartupOption
    {
        public SteamStartupOption(string name, string command)
        {
            Name = name;
            Command = command;
        }

        public String Name { get; set; }
        public String Command { get; set; }
    }
}
