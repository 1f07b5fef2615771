using Lanlavik.Rights;
using System;
using System.Windows.Data;

namespace Lanlavik.PV.Core.Map.Spreading.SpeCalculated
{
    /// <summary>
    /// Retrieves a <see cref="RightType"/> according to the input object value. </summary>
    /// <seealso cref="IValueConverter" />
    public class IsNullRightTypeConverter : IValueConverter
    {
        /// <inheritdoc cref="IValueConverter.Convert"/>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null value means nothing is bound, so the field is read-only; any non-null value,
            // including an empty string or zero, gives read-write.
            if (value == null) return RightType.ReadOnly;
            return RightType.ReadWrite;
        }

        /// <inheritdoc cref="IValueConverter.ConvertBack"/>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The conversion only goes one way; a TwoWay binding using this converter throws.
            throw new NotImplementedException();
        }
    }
}
