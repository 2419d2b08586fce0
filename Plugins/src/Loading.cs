using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins
{
    /// <summary>
    /// Shown while the first game and its plugins load.
    /// </summary>
    public class Loading : UserControl
    {
        public Loading()
        {
            var panel = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
            panel.Children.Add(new TextBlock { Text = "Loading...", FontSize = 20, HorizontalAlignment = HorizontalAlignment.Center });
            panel.Children.Add(new ProgressBar { IsIndeterminate = true, Width = 200, Height = 6, Margin = new Thickness(0, 10, 0, 0) });
            Content = panel;
        }
    }
}
