// Replaces MahApps.Metro.IconPacks' PackIconMaterial. The icon art is missing: the control draws a placeholder,
// the first letter of the icon's name, in its Foreground.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/iconpacks", "MahApps.Metro.IconPacks")]

namespace MahApps.Metro.IconPacks
{
    // The names the tree uses (in XAML, or parsed from a plugin's IconName).
    public enum PackIconMaterialKind { None, Alert, Car, FormatListBulleted, Gamepad, GamepadVariant, HelpCircle, MessageText, Pin, Settings, Usb }

    public class PackIconMaterial : Control
    {
        public static readonly DependencyProperty KindProperty = DependencyProperty.Register(nameof(Kind), typeof(PackIconMaterialKind), typeof(PackIconMaterial),
            new FrameworkPropertyMetadata(PackIconMaterialKind.None, FrameworkPropertyMetadataOptions.AffectsRender));

        public PackIconMaterialKind Kind { get => (PackIconMaterialKind)GetValue(KindProperty); set => SetValue(KindProperty, value); }

        protected override void OnRender(DrawingContext dc)
        {
            var size = System.Math.Min(ActualWidth, ActualHeight);
            if (Kind == PackIconMaterialKind.None || size <= 0) return;
            var text = new FormattedText(Kind.ToString().Substring(0, 1), CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                new Typeface("Segoe UI"), size, Foreground, VisualTreeHelper.GetDpi(this).PixelsPerDip);
            dc.DrawText(text, new Point((ActualWidth - text.Width) / 2, (ActualHeight - text.Height) / 2));
        }
    }
}
