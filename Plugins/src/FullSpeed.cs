using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.SimpleChildWindow;
using SimHub.Plugins.Styles;

namespace SimHub.Plugins
{
    /// <summary>
    /// Tells that the trial has started: the games run at full speed for a limited time.
    /// </summary>
    public class FullSpeed : ChildWindow
    {
        public FullSpeed()
        {
            Title = "Trial";
            var close = new SHButtonPrimary { Content = "OK", HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 10, 0, 0) };
            close.Click += (s, e) => Close();
            var panel = new StackPanel { Margin = new Thickness(20), MaxWidth = 400 };
            panel.Children.Add(new TextBlock { TextWrapping = TextWrapping.Wrap, Text = "The trial has started: game data is read at full speed for a limited time. A license keeps full speed for good." });
            panel.Children.Add(close);
            Content = panel;
        }
    }
}
