using System;

namespace SimHub.Plugins
{
    /// <summary>
    /// The plugin's author as PluginFinder shows it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class PluginAuthorAttribute : Attribute
    {
        public PluginAuthorAttribute(string author)
        {
            Author = author;
        }

        public string Author { get; }
    }
}
