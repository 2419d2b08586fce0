using System.Collections.Generic;

namespace SimHub.Plugins
{
    /// <summary>
    /// A plugin adding tabs next to "Controls" and "Events".
    /// </summary>
    public interface IMainTabControl
    {
        IEnumerable<PluginTabControl> GetTabsControls();
    }
}
