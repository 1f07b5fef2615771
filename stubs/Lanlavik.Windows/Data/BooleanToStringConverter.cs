// Stand-in for the maker's framework class Lanlavik.Windows.Data.BooleanToStringConverter (assembly IW.Windows): writes a
// boolean as text (what a check box cell gives the clipboard) and reads it back.
using System;
using System.Globalization;
using System.Windows.Data;

namespace Lanlavik.Windows.Data
{
    public class BooleanToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool boolean ? boolean.ToString(culture) : string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return bool.TryParse(value as string, out bool boolean) ? boolean : (object)null;
        }
    }
}
