using System.Windows.Controls;

namespace SimHub.Plugins
{
    /// <summary>
    /// A plugin with a settings control, shown in the window's plugin tabs.
    /// </summary>
    public interface IWPFSettings
    {
        Control GetWPFSettingsControl(PluginManager pluginManager);
    }
}
