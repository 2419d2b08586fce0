using System.Linq;
using System.Windows.Controls;

namespace SimHub.Plugins
{
    /// <summary>
    /// A plugin settings page made of tabs; ShowHardwareTab brings the tab named "Hardware" to front.
    /// </summary>
    public class SettingsControlWPF : UserControl
    {
        public TabControl Tabs { get; } = new TabControl();

        public SettingsControlWPF()
        {
            Content = Tabs;
        }

        public void ShowHardwareTab()
        {
            Tabs.SelectedItem = Tabs.Items.OfType<TabItem>().FirstOrDefault(i => i.Name == "Hardware");
        }
    }
}
