/*
 * WPF converter that gives a stroke thickness from a line style and a parameter naming the outside
 * or inside frame. A null value gives 0.
 */
using System;
using System.Windows.Data;
using Lanlavik.PV.Common.Map.Representation;

namespace Lanlavik.PV.Core.Map.Representation.Line
{
    public class PVLineStyleViewerToStrokeThicknessConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return 0;
            }

            var LineStyle = AspectHelper.ObjectToPVLineStyle(value);
            //Inside/Outside frame adapt size
            if (LineStyle == PVLineStyle.IncurveLimit)
            {
                if ((string)parameter == "Outside")
                {
                    return 10;
                }
                else
                {
                    return 8;
                }
            }
            else if (LineStyle == PVLineStyle.TumbleLimit)
            {
                if ((string)parameter == "Outside")
                {
                    return 9;
                }
                else
                {
                    return 3;
                }
            }
            else if (AspectHelper.PVLineStyleToPattern(LineStyle) != string.Empty && (string)parameter == "Inside")
            {
                return 0;
            }
            else
            {
                return 10;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
