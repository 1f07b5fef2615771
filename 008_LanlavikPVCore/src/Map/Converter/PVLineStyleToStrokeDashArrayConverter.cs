/*
 * Maps a line style value to the dash pattern a WPF shape uses for its StrokeDashArray. The value
 * is first normalised by AspectHelper.ObjectToPVLineStyle. Each PVLineStyle case is then paired
 * with a LineStyle, and LineStyleHelper.ToDashPattern supplies the numbers that fill a new
 * DoubleCollection. Conversion back throws.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using Lanlavik.IC.Core.Representation;
using Lanlavik.PV.Common.Map.Representation;

namespace Lanlavik.PV.Core.Map.Converter
{
    /// <summary>
    /// Convert a line style to a stroke dash array.
    /// </summary>
    public class PVLineStyleToStrokeDashArrayConverter : IValueConverter
    {
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Keep all in the same place.")]
        public object Convert(object value, Type targetType , object parameter, CultureInfo culture)
        {
            // Null returns null before the style lookup, which leaves the binding target without a
            // dash array.
            if (value == null)
            {
                return null;
            }

            switch (AspectHelper.ObjectToPVLineStyle(value))
            {
                case PVLineStyle.Dash1:
                    // Each call builds a fresh DoubleCollection, so no pattern instance is shared
                    // between the shapes bound to this converter.
                    return new DoubleCollection(LineStyleHelper.ToDashPattern(LineStyle.STerretilhSurfacePlot));
                case PVLineStyle.Plain1:
                    // Plain1 gives the same solid pattern as the default branch.
                    return new DoubleCollection(LineStyleHelper.ToDashPattern(LineStyle.Solid));
                case PVLineStyle.Dash2:
                    return new DoubleCollection(LineStyleHelper.ToDashPattern(LineStyle.STerretilhParcel));
                case PVLineStyle.Dash3:
                    return new DoubleCollection(LineStyleHelper.ToDashPattern(LineStyle.STerretilhPlot));
                case PVLineStyle.Dash4:
                    return new DoubleCollection(LineStyleHelper.ToDashPattern(LineStyle.STerretilhGrid));
                case PVLineStyle.Dash5:
                    return new DoubleCollection(LineStyleHelper.ToDashPattern(LineStyle.STerretilhPreexisting));
                case PVLineStyle.Dash6:
                    return new DoubleCollection(LineStyleHelper.ToDashPattern(LineStyle.STerretilhGrapevine));
                case PVLineStyle.Dash7:
                    return new DoubleCollection(LineStyleHelper.ToDashPattern(LineStyle.STerretilhFlowerbed));
                case PVLineStyle.Dash8:
                    return new DoubleCollection(LineStyleHelper.ToDashPattern(LineStyle.STerretilhOliveTree));
                case PVLineStyle.Dash9:
                    return new DoubleCollection(LineStyleHelper.ToDashPattern(LineStyle.STerretilhOrchard));
                default:
                    // Any style without its own case is drawn solid rather than throwing.
                    return new DoubleCollection(LineStyleHelper.ToDashPattern(LineStyle.Solid));
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
