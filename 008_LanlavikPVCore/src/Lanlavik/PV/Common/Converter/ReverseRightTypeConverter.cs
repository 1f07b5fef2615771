using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Lanlavik.Rights;

namespace Lanlavik.PV.Common.Converter
{
    /// <summary>
    /// Shows an element where a right is not granted, and hides it where it is: a <see cref="RightType"/> of
    /// <see cref="RightType.None"/> gives <see cref="Visibility.Visible"/>, any other right
    /// <see cref="Visibility.Collapsed"/> (the plot screen's search box shows while the plots' label generation is not offered).
    /// </summary>
    public class ReverseRightTypeConverter : IValueConverter
    {
        /// <inheritdoc cref="IValueConverter.Convert"/>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is RightType rightType && rightType != RightType.None)
                return Visibility.Collapsed;
            return Visibility.Visible;
        }

        /// <inheritdoc cref="IValueConverter.ConvertBack"/>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
