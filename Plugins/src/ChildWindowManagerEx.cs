using System.Threading.Tasks;
using MahApps.Metro.Controls;
using MahApps.Metro.SimpleChildWindow;

namespace SimHub.Plugins
{
    /// <summary>
    /// Shows a child window over a metro window, covering either its content area or all of it.
    /// </summary>
    public static class ChildWindowManagerEx
    {
        public enum OverlayFillBehavior
        {
            FullWindow,
            WindowContent
        }

        public static Task ShowChildWindow(MetroWindow window, ChildWindow child, OverlayFillBehavior overlayFillBehavior) =>
            window.ShowChildWindowAsync(child, (ChildWindowManager.OverlayFillBehavior)overlayFillBehavior);
    }
}
