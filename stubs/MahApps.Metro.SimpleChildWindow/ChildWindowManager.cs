// Replaces MahApps.Metro.SimpleChildWindow's ChildWindowManager: shows a ChildWindow over the window content
// (a Grid content takes it on top of its rows; other content is first put into a Grid), and completes when it closes.
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.SimpleChildWindow
{
    public static class ChildWindowManager
    {
        public enum OverlayFillBehavior { FullWindow, WindowContent }

        public static Task ShowChildWindowAsync(this Window window, ChildWindow dialog, OverlayFillBehavior overlayFillBehavior = OverlayFillBehavior.WindowContent)
        {
            if (!(window.Content is Grid grid))
            {
                var content = window.Content;
                window.Content = grid = new Grid();
                grid.Children.Add(content as UIElement ?? new ContentPresenter { Content = content });
            }
            Grid.SetRowSpan(dialog, Math.Max(1, grid.RowDefinitions.Count));
            Grid.SetColumnSpan(dialog, Math.Max(1, grid.ColumnDefinitions.Count));
            Panel.SetZIndex(dialog, int.MaxValue);
            dialog.Closed = new TaskCompletionSource<object>();
            grid.Children.Add(dialog);
            dialog.IsOpen = true;
            return dialog.Closed.Task;
        }
    }
}
