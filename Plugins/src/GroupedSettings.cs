using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins
{
    /// <summary>
    /// Shows the settings controls of its DataContext (GroupedSettingsModel items) one under the
    /// other, each in a box titled with the plugin's name.
    /// </summary>
    public class GroupedSettings : UserControl
    {
        public GroupedSettings()
        {
            DataContextChanged += (s, e) =>
            {
                var panel = new StackPanel();
                foreach (var item in (DataContext as IEnumerable<GroupedSettingsModel>) ?? Enumerable.Empty<GroupedSettingsModel>())
                    panel.Children.Add(new GroupBox { Header = item.Title, Content = item.Control, Margin = new Thickness(0, 0, 0, 10) });
                Content = new ScrollViewer { Content = panel, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
            };
        }
    }
}
