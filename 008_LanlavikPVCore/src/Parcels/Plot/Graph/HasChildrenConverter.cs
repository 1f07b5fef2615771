/*
 * Converts a bound number to a boolean for WPF bindings. A nonzero int or decimal gives true.
 * Zero, null or any other type gives false.
 */
using System;
using System.Windows.Data;

namespace Lanlavik.PV.Core.Parcels.Plot.Graph
{
    public class HasChildrenConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            int x = 0;
            if (value is int)
            {
                x = (int)value;
            }
            else if (value is decimal)
            {
                // The cast truncates toward zero, so 0.5m becomes 0 and gives false.
                x = (int)(decimal)value;
            }
            else
            {
                return false;
            }

            if (x == 0)
            {
                return false;
            }

            return true;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only one-way bindings can use this converter.
            throw new NotSupportedException();
        }

        #endregion
    }
}
