using System;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models
{
    /// <summary>
    /// A formula bound to a property of a dashboard item (TargetPropertyName, of TargetType).
    /// </summary>
    public class DashboardBindingData
    {
        public Formula Formula { get; set; }
        public bool AllowText { get; set; }
        public BindingMode Mode { get; set; }
        public string TargetPropertyName { get; set; }
        public Type TargetType { get; set; }
    }
}
