/*
 * WPF converter that maps a line style to a line offset. A null value gives 0.
 */
using System;
using System.Windows.Data;
using Lanlavik.PV.Common.Map.Representation;

namespace Lanlavik.PV.Core.Map.Representation.Line
{
    public class LineOffsetConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return 0;
            }

            var LineStyle = AspectHelper.ObjectToPVLineStyle(value);

            // A style with a non-empty pattern gets 3. This test runs first, so it wins over the
            // limit check below.
            if (AspectHelper.PVLineStyleToPattern(LineStyle) != string.Empty)
            {
                return 3;
            }
            // IncurveLimit and TumbleLimit give 2, and every other style falls through to 0.
            if (LineStyle == PVLineStyle.IncurveLimit || LineStyle == PVLineStyle.TumbleLimit)
            {
                return 2;
            }

            return 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
