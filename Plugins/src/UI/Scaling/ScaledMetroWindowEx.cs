using System.Windows;
using System.Windows.Media;
using MahApps.Metro.Controls;

namespace SimHub.Plugins.UI.Scaling
{
    /// <summary>
    /// A metro window that shows its content at the main window's scale.
    /// </summary>
    public class ScaledMetroWindowEx : MetroWindow, IScaledWindow
    {
        public ScaledMetroWindowEx()
        {
            Loaded += (s, e) =>
            {
                if (Content is FrameworkElement content)
                    content.LayoutTransform = new ScaleTransform(GetScale(), GetScale());
            };
        }

        public double GetScale() => Application.Current?.MainWindow is IScaledWindow main && main != this ? main.GetScale() : 1;
    }
}
