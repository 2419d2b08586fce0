using System;
using System.ComponentModel;
using System.Windows;
using MahApps.Metro.Controls;
using MahApps.Metro.SimpleChildWindow;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    public static class DashboardEditor
    {
        /// <summary>
        /// Shows a child window over the content of the window that holds owner (else the main
        /// window) and calls closing when the child window closes.
        /// </summary>
        public static void ShowChildWindow(FrameworkElement owner, ChildWindow window, Action<CancelEventArgs> closing)
        {
            window.Closing += (s, e) => closing(e);
            ChildWindowManagerEx.ShowChildWindow((Window.GetWindow(owner) ?? Application.Current.MainWindow) as MetroWindow, window, ChildWindowManagerEx.OverlayFillBehavior.WindowContent);
        }
    }
}
