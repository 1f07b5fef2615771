/*
 * Maps a count to visibility for one-way bindings: a positive boxed int shows the element, while
 * zero, negatives, null or any non-int value collapse it. Converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Lanlavik.PV.Core.Map.SideBar.Create
{
    public class PointCountValueConverter : IValueConverter
    {
        public object Convert(object value,
                              Type targetType,
                              object parameter,
                              CultureInfo culture)
        {
            // The type check matters because the cast alone would throw on null or on other
            // numeric types such as a boxed long.
            if (value is int && (int)value > 0)
            {
                return Visibility.Visible;
            }

            return Visibility.Collapsed;
        }

        public object ConvertBack(object value,
                                  Type targetType,
                                  object parameter,
                                  CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
