/*
 * Turns a bound value into a Visibility: null collapses the target and anything else shows it.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Lanlavik.PV.Core.BusinessFilter
{
    public class NullVisibilityConverter : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value == null ? Visibility.Collapsed : Visibility.Visible;
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Converting back is not supported, so bindings using this converter must be one-way.
            throw new NotSupportedException();
        }
    }
}
