using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins
{
    /// <summary>
    /// Up, down and remove buttons for one row of a list; each raises its routed event from this
    /// control, whose DataContext is the row's item.
    /// </summary>
    public class ListButtons : UserControl
    {
        public static readonly RoutedEvent RemoveClickedEvent = EventManager.RegisterRoutedEvent(nameof(RemoveClicked), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ListButtons));
        public static readonly RoutedEvent UpClickedEvent = EventManager.RegisterRoutedEvent(nameof(UpClicked), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ListButtons));
        public static readonly RoutedEvent DownClickedEvent = EventManager.RegisterRoutedEvent(nameof(DownClicked), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ListButtons));

        public event RoutedEventHandler RemoveClicked { add => AddHandler(RemoveClickedEvent, value); remove => RemoveHandler(RemoveClickedEvent, value); }
        public event RoutedEventHandler UpClicked { add => AddHandler(UpClickedEvent, value); remove => RemoveHandler(UpClickedEvent, value); }
        public event RoutedEventHandler DownClicked { add => AddHandler(DownClickedEvent, value); remove => RemoveHandler(DownClickedEvent, value); }

        public ListButtons()
        {
            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Children.Add(MakeButton("\u25B2", "Move up", UpClickedEvent));
            panel.Children.Add(MakeButton("\u25BC", "Move down", DownClickedEvent));
            panel.Children.Add(MakeButton("\u2715", "Remove", RemoveClickedEvent));
            Content = panel;
        }

        Button MakeButton(string text, string tip, RoutedEvent routedEvent)
        {
            var button = new Button { Content = text, ToolTip = tip, Width = 28, Margin = new Thickness(2, 0, 0, 0) };
            button.Click += (s, e) =>
            {
                e.Handled = true;
                RaiseEvent(new RoutedEventArgs(routedEvent, this));
            };
            return button;
        }
    }
}
