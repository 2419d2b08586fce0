// Replaces MahApps.Metro's MetroWindow: a plain Window that shows its RightWindowCommands above the content.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]
[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls.Dialogs")]

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
        public static readonly DependencyProperty GlowBrushProperty = DependencyProperty.Register(nameof(GlowBrush), typeof(Brush), typeof(MetroWindow));
        public static readonly DependencyProperty RightWindowCommandsProperty = DependencyProperty.Register(nameof(RightWindowCommands), typeof(WindowCommands), typeof(MetroWindow));

        public MetroWindow()
        {
            var border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(BackgroundProperty));
            // GlowBrush is drawn here only as a 1-pixel border, and the window keeps the system
            // title bar; MahApps' MetroWindow draws its own title bar with window buttons and
            // shows GlowBrush as a glow around the window.
            border.SetValue(Border.BorderBrushProperty, new TemplateBindingExtension(GlowBrushProperty));
            border.SetValue(Border.BorderThicknessProperty, new Thickness(1));
            var dock = new FrameworkElementFactory(typeof(DockPanel));
            var commands = new FrameworkElementFactory(typeof(ContentPresenter));
            commands.SetValue(DockPanel.DockProperty, Dock.Top);
            commands.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Right);
            commands.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(RightWindowCommandsProperty));
            var adorner = new FrameworkElementFactory(typeof(AdornerDecorator));
            adorner.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));
            dock.AppendChild(commands);
            dock.AppendChild(adorner);
            border.AppendChild(dock);
            Template = new ControlTemplate(typeof(MetroWindow)) { VisualTree = border };
        }

        public Brush GlowBrush { get => (Brush)GetValue(GlowBrushProperty); set => SetValue(GlowBrushProperty, value); }
        public WindowCommands RightWindowCommands { get => (WindowCommands)GetValue(RightWindowCommandsProperty); set => SetValue(RightWindowCommandsProperty, value); }
    }
}
