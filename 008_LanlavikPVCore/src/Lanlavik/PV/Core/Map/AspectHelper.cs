using System;
using System.Globalization;
using Lanlavik.PV.Common.Map.Representation;

namespace Lanlavik.PV.Core.Map
{
    /// <summary>
    /// Helpers of the aspect screens: the line style a bound value stands for, and the dash pattern a legend line is drawn
    /// with (text repeated along the line; empty for the styles drawn as a solid or framed line).
    /// </summary>
    public static class AspectHelper
    {
        /// <summary>The line style of a bound value: a style, its stored number, or its name (Solid when none).</summary>
        public static PVLineStyle ObjectToPVLineStyle(object value)
        {
            switch (value)
            {
                case PVLineStyle style:
                    return style;
                case string name when Enum.TryParse(name, out PVLineStyle parsed):
                    return parsed;
                case IConvertible number when !(value is string):
                    return (PVLineStyle)Convert.ToInt32(number, CultureInfo.InvariantCulture);
                default:
                    return PVLineStyle.Solid;
            }
        }

        /// <summary>The dash pattern of a line style, as text repeated along a legend line (empty for a solid line and
        /// for the framed limits, which are drawn with two strokes).</summary>
        public static string PVLineStyleToPattern(PVLineStyle style)
        {
            switch (style)
            {
                case PVLineStyle.Dash:
                    return "- ";
                case PVLineStyle.Dash1:
                    return "-- ";
                case PVLineStyle.Dash2:
                    return "--- ";
                case PVLineStyle.Dash3:
                    return "- - ";
                case PVLineStyle.Dash4:
                    return ". ";
                case PVLineStyle.Dash5:
                    return "-- . ";
                case PVLineStyle.Dash6:
                    return "--- . ";
                case PVLineStyle.Dash7:
                    return ". . ";
                case PVLineStyle.Dash8:
                    return "-. ";
                case PVLineStyle.Dash9:
                    return "--. ";
                case PVLineStyle.DashDot:
                    return "- . ";
                default:
                    return string.Empty;
            }
        }
    }
}
