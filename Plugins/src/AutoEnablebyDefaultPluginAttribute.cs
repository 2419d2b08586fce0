using System;

namespace SimHub.Plugins
{
    /// <summary>
    /// A newly found plugin with this mark is enabled without asking.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class AutoEnablebyDefaultPluginAttribute : Attribute
    {
    }
}
