// Stand-in for the maker's framework class Lanlavik.IC.Core.Representation.LineStyleHelper: the dash pattern a pen
// style is drawn with, as lengths of dashes and gaps in pen widths (empty for a solid line).
using System.Collections.Generic;

namespace Lanlavik.IC.Core.Representation
{
    public static class LineStyleHelper
    {
        public static IEnumerable<double> ToDashPattern(LineStyle style)
        {
            switch (style)
            {
                case LineStyle.Dash:
                case LineStyle.STerretilhParcel:
                    return new double[] { 4, 2 };
                case LineStyle.Dot:
                case LineStyle.SmallDot:
                case LineStyle.STerretilhGrid:
                    return new double[] { 1, 2 };
                case LineStyle.DashDot:
                case LineStyle.DashAndDot:
                case LineStyle.STerretilhPlot:
                    return new double[] { 4, 2, 1, 2 };
                case LineStyle.DashDotDot:
                case LineStyle.STerretilhPreexisting:
                    return new double[] { 4, 2, 1, 2, 1, 2 };
                case LineStyle.LongDash:
                case LineStyle.STerretilhSurfacePlot:
                    return new double[] { 8, 3 };
                case LineStyle.LongDashDot:
                case LineStyle.STerretilhGrapevine:
                    return new double[] { 8, 3, 1, 3 };
                case LineStyle.LongDashDotDot:
                case LineStyle.STerretilhFlowerbed:
                    return new double[] { 8, 3, 1, 3, 1, 3 };
                case LineStyle.ShortDash:
                case LineStyle.STerretilhOliveTree:
                    return new double[] { 2, 2 };
                case LineStyle.ShortDashDotDot:
                case LineStyle.STerretilhOrchard:
                    return new double[] { 2, 2, 1, 2, 1, 2 };
                default:
                    return new double[0];
            }
        }
    }
}
