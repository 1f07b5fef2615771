/*
 * WPF multi-binding converter that chooses between an aspect's line colour and its fill colour for
 * either the outside or the inside part of a drawn line. For IncurveLimit and TumbleLimit the two
 * roles are swapped compared with every other style.
 */
using System;
using System.Windows.Data;
using Lanlavik.IC.Core.UI.Converter;
using System.Windows.Media;
using Lanlavik.PV.Common.Map.Representation;

namespace Lanlavik.PV.Core.Map.Representation.Line
{
    public class ColorStyleMultiValueConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values == null)
            {
                return System.Drawing.Color.White;
            }

            // values needs at least three entries. The first two must be boxed
            // System.Drawing.Color values, cast directly, and the third is the line style.
            var WPFLineColor = DrawingColorToWPFColorConverter.Convert((System.Drawing.Color)values[0]);
            var WPFfillColor = DrawingColorToWPFColorConverter.Convert((System.Drawing.Color)values[1]);
            PVLineStyle LineStyle = AspectHelper.ObjectToPVLineStyle(values[2]);
            //Inside/Outside frame adapt color
            if ((string)parameter == "xOutside")
            {
                if (LineStyle == PVLineStyle.IncurveLimit || LineStyle == PVLineStyle.TumbleLimit)
                {
                    return WPFLineColor;
                }
                else
                {
                    return WPFfillColor;
                }
            }
            else
            {
                if (LineStyle == PVLineStyle.IncurveLimit || LineStyle == PVLineStyle.TumbleLimit)
                {
                    return WPFfillColor;
                }
                else
                {
                    return WPFLineColor;
                }
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
