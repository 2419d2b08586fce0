using System;
using System.Globalization;
using System.Windows.Data;

namespace TemplateFiller
{
    /// <summary>
    /// Declared by MainWindow.xaml but bound by nothing: passes the value through.
    /// </summary>
    public class PositionLeftConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
