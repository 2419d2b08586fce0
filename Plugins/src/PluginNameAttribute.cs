using System;

namespace SimHub.Plugins
{
    /// <summary>
    /// The plugin's name as PluginFinder shows it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class PluginNameAttribute : Attribute
    {
        public PluginNameAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
