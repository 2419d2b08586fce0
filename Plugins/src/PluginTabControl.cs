using System.Windows.Controls;

namespace SimHub.Plugins
{
    /// <summary>
    /// One tab of an IMainTabControl plugin; tabs are sorted by Priority.
    /// </summary>
    public class PluginTabControl
    {
        public SettingscontrolTarget target { get; set; }
        public Control Control { get; set; }
        public string Title { get; set; }
        public int Priority { get; set; }
    }
}
