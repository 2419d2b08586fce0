// Replaces MahApps.Metro's NumericUpDown: a TextBox with up/down buttons holding a number between Minimum and
// Maximum, shown with StringFormat (a hexadecimal format shows and reads the number in hexadecimal).
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace MahApps.Metro.Controls
{
    public class NumericUpDown : UserControl
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(double?), typeof(NumericUpDown),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((NumericUpDown)d).ShowValue(), CoerceValue));
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(nameof(Minimum), typeof(double), typeof(NumericUpDown),
            new PropertyMetadata(double.MinValue, (d, e) => d.CoerceValue(ValueProperty)));
        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(nameof(Maximum), typeof(double), typeof(NumericUpDown),
            new PropertyMetadata(double.MaxValue, (d, e) => d.CoerceValue(ValueProperty)));
        public static readonly DependencyProperty StringFormatProperty = DependencyProperty.Register(nameof(StringFormat), typeof(string), typeof(NumericUpDown),
            new PropertyMetadata("", (d, e) => ((NumericUpDown)d).ShowValue()));

        readonly TextBox box = new TextBox { VerticalContentAlignment = VerticalAlignment.Center };

        public NumericUpDown()
        {
            var up = new RepeatButton { Content = "+", Width = 22 };
            var down = new RepeatButton { Content = "-", Width = 22 };
            // Each click steps by a fixed 1 here, unlike MahApps, whose NumericUpDown steps by its
            // Interval property (1 by default).
            up.Click += (s, e) => Value = (Value ?? 0) + 1;
            down.Click += (s, e) => Value = (Value ?? 0) - 1;
            box.LostFocus += (s, e) => ReadText();
            box.KeyDown += (s, e) => { if (e.Key == Key.Enter) ReadText(); };
            var dock = new DockPanel();
            DockPanel.SetDock(up, Dock.Right);
            DockPanel.SetDock(down, Dock.Right);
            dock.Children.Add(up);
            dock.Children.Add(down);
            dock.Children.Add(box);
            Content = dock;
        }

        public double? Value { get => (double?)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
        public double Minimum { get => (double)GetValue(MinimumProperty); set => SetValue(MinimumProperty, value); }
        public double Maximum { get => (double)GetValue(MaximumProperty); set => SetValue(MaximumProperty, value); }
        public string StringFormat { get => (string)GetValue(StringFormatProperty); set => SetValue(StringFormatProperty, value); }

        static object CoerceValue(DependencyObject d, object value)
        {
            var n = (NumericUpDown)d;
            return value is double v ? Math.Max(n.Minimum, Math.Min(n.Maximum, v)) : value;
        }

        // The format as written in XAML may keep its backslash escapes.
        string Format => string.IsNullOrEmpty(StringFormat) ? "{0}" : StringFormat.Replace("\\", "");
        bool IsHex => Format.IndexOf(":X", StringComparison.OrdinalIgnoreCase) >= 0;

        void ShowValue()
        {
            box.Text = Value == null ? "" : string.Format(Format, IsHex ? (object)(long)Math.Round(Value.Value) : Value.Value);
        }

        void ReadText()
        {
            if (IsHex && long.TryParse(box.Text, NumberStyles.HexNumber, CultureInfo.CurrentCulture, out var h)) Value = h;
            else if (!IsHex && double.TryParse(box.Text, out var v)) Value = v;
            ShowValue();
        }
    }
}
