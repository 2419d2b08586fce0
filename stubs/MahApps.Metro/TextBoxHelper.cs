// Replaces MahApps.Metro's TextBoxHelper.Watermark: a grey hint shown in an empty TextBox.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MahApps.Metro.Controls
{
    public static class TextBoxHelper
    {
        public static readonly DependencyProperty WatermarkProperty = DependencyProperty.RegisterAttached("Watermark", typeof(string), typeof(TextBoxHelper),
            new PropertyMetadata(null, OnWatermarkChanged));

        public static string GetWatermark(DependencyObject element) => (string)element.GetValue(WatermarkProperty);
        public static void SetWatermark(DependencyObject element, string value) => element.SetValue(WatermarkProperty, value);

        static void OnWatermarkChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is TextBox box)) return;
            box.TextChanged -= ShowWatermark;
            box.TextChanged += ShowWatermark;
            ShowWatermark(box, null);
        }

        static void ShowWatermark(object sender, TextChangedEventArgs e)
        {
            var box = (TextBox)sender;
            // While the box is empty, the hint is painted as its Background, replacing any local
            // Background; once text is typed, ClearValue drops that local Background too. MahApps
            // shows the watermark through its TextBox template instead.
            if (box.Text.Length > 0) box.ClearValue(Control.BackgroundProperty);
            else box.Background = new VisualBrush(new TextBlock { Text = GetWatermark(box), Foreground = Brushes.Gray, Margin = new Thickness(3, 0, 0, 0) })
                { Stretch = Stretch.None, AlignmentX = AlignmentX.Left };
        }
    }
}
