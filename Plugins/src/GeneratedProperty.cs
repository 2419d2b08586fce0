using System;

namespace SimHub.Plugins
{
    /// <summary>
    /// One published property: its full name, how the game supports it, and where its value is read.
    /// </summary>
    public class GeneratedProperty
    {
        public string Name { get; set; }
        public bool IsHidden { get; set; }
        public SupportStatus SupportStatus { get; set; }
        public Func<object> ValueProvider { get; set; }
    }
}
