// Stand-in for the maker's framework class Lanlavik.IC.Projections.Angular: conversions of angles between degrees,
// radians and the sexagesimal notation (degrees, minutes, seconds and hemisphere).
using System;
using System.Globalization;
using Lanlavik.IC.Common;

namespace Lanlavik.IC.Projections
{
    public static class Angular
    {
        /// <summary>Both coordinates of a point in degrees, turned into radians.</summary>
        public static Point2d DegToRad(Point2d point)
        {
            return new Point2d(point.X * Math.PI / 180d, point.Y * Math.PI / 180d);
        }

        /// <summary>An angle in degrees, turned into radians.</summary>
        public static double DegToRad(double degrees)
        {
            return degrees * Math.PI / 180d;
        }

        /// <summary>Both coordinates of a point in radians, turned into degrees.</summary>
        public static Point2d RadToDeg(Point2d point)
        {
            return new Point2d(point.X * 180d / Math.PI, point.Y * 180d / Math.PI);
        }

        /// <summary>An angle written in degrees, minutes and seconds, in radians; negative for the southern or western
        /// hemisphere.</summary>
        public static double SexagesimalToRad(double degrees, double minutes, double seconds, bool negative)
        {
            double value = DegToRad(Math.Abs(degrees) + minutes / 60d + seconds / 3600d);
            return negative ? -value : value;
        }

        /// <summary>An angle in radians, turned into degrees.</summary>
        public static double RadToDeg(double radians)
        {
            return radians * 180d / Math.PI;
        }

        /// <summary>An angle in radians written as degrees, minutes and seconds (seconds with <paramref name="precision"/>
        /// decimals) followed by its hemisphere: N/S for a latitude, E/W for a longitude.</summary>
        public static string RadToSexagesimal(double radians, bool isLatitude, int precision, IFormatProvider provider)
        {
            double degrees = radians * 180d / Math.PI;
            string hemisphere = isLatitude ? (degrees < 0 ? "S" : "N") : (degrees < 0 ? "W" : "E");
            double abs = Math.Abs(degrees);
            int d = (int)Math.Floor(abs);
            double minutesTotal = (abs - d) * 60d;
            int m = (int)Math.Floor(minutesTotal);
            double s = Math.Round((minutesTotal - m) * 60d, precision);
            if (s >= 60d)
            {
                s -= 60d;
                m++;
            }
            if (m >= 60)
            {
                m -= 60;
                d++;
            }
            string seconds = s.ToString("F" + precision.ToString(CultureInfo.InvariantCulture), provider);
            return string.Format(provider, "{0}°{1:00}'{2}\"{3}", d, m, seconds, hemisphere);
        }

        /// <summary>An angle in radians split into signed degrees, minutes and seconds (seconds rounded to
        /// <paramref name="precision"/> decimals).</summary>
        public static void RadToSexagesimal(double radians, int precision, out int degrees, out int minutes, out double seconds)
        {
            double value = radians * 180d / Math.PI;
            double abs = Math.Abs(value);
            degrees = (int)Math.Floor(abs);
            double minutesTotal = (abs - degrees) * 60d;
            minutes = (int)Math.Floor(minutesTotal);
            seconds = Math.Round((minutesTotal - minutes) * 60d, precision);
            if (seconds >= 60d)
            {
                seconds -= 60d;
                minutes++;
            }
            if (minutes >= 60)
            {
                minutes -= 60;
                degrees++;
            }
            if (value < 0)
            {
                degrees = -degrees;
            }
        }
    }
}
