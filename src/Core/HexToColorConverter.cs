/*
 * One-way binding converter that turns a color string such as "#FF0000" into a SolidColorBrush.
 * Non-string values give null, an unparseable string makes ConvertFrom throw, and ConvertBack is
 * not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace winBundle.Core
{
    public class HexToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var hex = value as string;
            if (hex != null)
                return (SolidColorBrush)new BrushConverter().ConvertFrom(hex);
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
