/*
 * Gives the editor column a fixed width of 200, whatever the bound value; ConvertBack throws, so
 * the converter only serves one-way bindings.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace TemplateFiller
{
    /// <summary>
    /// Width of an entry's editor column.
    /// </summary>
    public class FormatSizeConvrter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The GridLength(double) constructor measures in pixel units.
            return new GridLength(200);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
