using System;

namespace SimHub.Plugins
{
    /// <summary>
    /// A newly found plugin with this mark stays disabled, without asking.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class NoAutoEnablePluginAttribute : Attribute
    {
    }
}
