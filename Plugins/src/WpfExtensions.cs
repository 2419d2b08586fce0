using System.Windows;
using System.Windows.Media;
using MahApps.Metro.SimpleChildWindow;
using SimHub.Plugins.UI.Scaling;

namespace SimHub.Plugins
{
    public static class WpfExtensions
    {
        /// <summary>
        /// The element's DataContext as T, or default when it is not a T.
        /// </summary>
        public static T GetDataContext<T>(this FrameworkElement element) => element.DataContext is T value ? value : default(T);

        /// <summary>
        /// Shows the child window's content at the main window's scale.
        /// </summary>
        public static void Scale(this ChildWindow window)
        {
            if (Application.Current?.MainWindow is IScaledWindow scaled && window.Content is FrameworkElement content)
                content.LayoutTransform = new ScaleTransform(scaled.GetScale(), scaled.GetScale());
        }
    }
}
