using System;

namespace SimHub.Plugins
{
    /// <summary>
    /// The plugin's description as PluginFinder shows it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class PluginDescriptionAttribute : Attribute
    {
        public PluginDescriptionAttribute(string description)
        {
            Description = description;
        }

        public string Description { get; }
    }
}
