// Replaces MahApps.Metro.SimpleChildWindow's ChildWindow: a titled box, centred on a dimmed overlay that covers
// the window content; Close() raises Closing (which may cancel) and takes it off the window.
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace MahApps.Metro.SimpleChildWindow
{
    public class ChildWindow : ContentControl
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(nameof(Title), typeof(string), typeof(ChildWindow));
        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(nameof(IsOpen), typeof(bool), typeof(ChildWindow));

        internal TaskCompletionSource<object> Closed;

        public ChildWindow()
        {
            var overlay = new FrameworkElementFactory(typeof(Grid));
            overlay.SetValue(Panel.BackgroundProperty, new SolidColorBrush(Color.FromArgb(0x80, 0, 0, 0)));
            var box = new FrameworkElementFactory(typeof(Border));
            box.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Center);
            box.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
            box.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(BackgroundProperty));
            box.SetValue(Border.PaddingProperty, new Thickness(10));
            var dock = new FrameworkElementFactory(typeof(DockPanel));
            var title = new FrameworkElementFactory(typeof(TextBlock));
            title.SetValue(DockPanel.DockProperty, Dock.Top);
            title.SetValue(TextBlock.FontSizeProperty, 16.0);
            title.SetValue(MarginProperty, new Thickness(0, 0, 0, 10));
            title.SetBinding(TextBlock.TextProperty, new Binding(nameof(Title)) { RelativeSource = RelativeSource.TemplatedParent });
            dock.AppendChild(title);
            dock.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));
            box.AppendChild(dock);
            overlay.AppendChild(box);
            Template = new ControlTemplate(typeof(ChildWindow)) { VisualTree = overlay };
            Background = SystemColors.WindowBrush;
        }

        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        /// <summary>
        /// In this stub, setting IsOpen to false does not close the window, and the task from
        /// ShowChildWindowAsync stays pending; only Close() removes it and completes that task. In
        /// MahApps, setting IsOpen to false closes the window.
        /// </summary>
        public bool IsOpen { get => (bool)GetValue(IsOpenProperty); set => SetValue(IsOpenProperty, value); }

        public event CancelEventHandler Closing;

        public void Close()
        {
            var e = new CancelEventArgs();
            Closing?.Invoke(this, e);
            if (e.Cancel) return;
            (Parent as Panel)?.Children.Remove(this);
            IsOpen = false;
            Closed?.TrySetResult(null);
        }
    }
}
