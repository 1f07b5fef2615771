// Stand-in for the maker's framework class Lanlavik.IC.Core.UI.Converter.DrawingColorToWPFColorConverter: a System.Drawing
// colour as the WPF colour of the same channels.
using System;
using System.Globalization;
using System.Windows.Data;

namespace Lanlavik.IC.Core.UI.Converter
{
    public class DrawingColorToWPFColorConverter : IValueConverter
    {
        public static System.Windows.Media.Color Convert(System.Drawing.Color color)
        {
            return System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
        }

        public static System.Drawing.Color ConvertBack(System.Windows.Media.Color color)
        {
            return System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
        }

        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is System.Drawing.Color color ? Convert(color) : (object)null;
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is System.Windows.Media.Color color ? ConvertBack(color) : (object)null;
        }
    }
}
