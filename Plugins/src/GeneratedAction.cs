using System;

namespace SimHub.Plugins
{
    /// <summary>
    /// One action plugins offer; Hidden ones are left out of the mapping choices.
    /// </summary>
    public class GeneratedAction
    {
        public string Name { get; set; }
        public bool Hidden { get; set; }
        public Action<PluginManager, string> Action { get; set; }
    }
}
