using System.Windows.Controls;

namespace SimHub.Plugins
{
    /// <summary>
    /// One plugin's settings control in the shared "More" tab.
    /// </summary>
    public class GroupedSettingsModel
    {
        public string Title { get; set; }
        public Control Control { get; set; }
    }
}
