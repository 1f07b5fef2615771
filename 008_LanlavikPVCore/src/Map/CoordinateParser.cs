using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text.RegularExpressions;
using Lanlavik.IC.Common;
using Lanlavik.IC.Common.Parsing;
using Lanlavik.PV.Core.Map.SideBar.Create;
using static Lanlavik.IC.Common.Parsing.Parse;

namespace Lanlavik.PV.Core.Map
{
    /// <summary>
    /// Helper class used to parse coordinates
    /// </summary>
    public static class CoordinateParser
    {
        /// <summary>
        /// Check if character is a latitude direction
        /// </summary>
        private static bool IsLatDir(char c)
        {
            return c == 'n' || c == 's';
        }

        /// <summary>
        /// Check if character is a longitude direction
        /// </summary>
        private static bool IsLonDir(char c)
        {
            return c == 'e' || c == 'w';
        }

        /// <summary>
        /// Check if direction is negative (s, w)
        /// </summary>
        private static bool IsNegativeDir(char c)
        {
            return c == 's' || c == 'w';
        }

        /// <summary>
        /// Check if character is a separator (comma, semicolon or slash)
        /// </summary>
        private static bool IsSeparator(char c)
        {
            return c == ',' || c == ';' || c == '/';
        }

        /// <summary>
        /// Gets the position corresponding to the two angles entered
        /// </summary>
        /// <remarks>
        /// We use angles, not positions, to make the code shorter
        /// X corresponds to longitude and Y corresponds to latitude
        /// </remarks>
        private static Point2d Combine(
            Tuple<double, Option<char>> a1,
            Tuple<double, Option<char>> a2
        )
        {
            double v1 = a1.Item1;
            // A south or west letter negates its own angle before any swapping, so the sign
            // follows the value.
            if (a1.Item2.HasValue && IsNegativeDir(a1.Item2.Value))
                v1 = -v1;
            double v2 = a2.Item1;
            if (a2.Item2.HasValue && IsNegativeDir(a2.Item2.Value))
                v2 = -v2;

            //if the first angle is a longitude, the two values are swapped
            if (a1.Item2.HasValue && IsLonDir(a1.Item2.Value))
                Std.Swap(ref v1, ref v2);
            // After the optional swap v1 is latitude and v2 longitude. Example: "3d w, 45d n"
            // gives X -3, Y 45.
            return new Point2d(v2, v1);
        }

        /// <summary>
        /// Parse and return coordinate
        /// </summary>
        /// <remarks>
        /// The value that is stored in the out param may not be usable yet, because it may be
        /// in planar and have to be converted.
        /// </remarks>
        [ExcludeFromCodeCoverage]
        public static bool TryParse(string t, out Point2d pos, out ProjSystemType systemType)
        {
            // Lowercasing first lets the direction letters and the 'd' degree mark match in either
            // case, since the character tests compare only lowercase letters.
            t = t.ToLowerInvariant();
            int i = 0;
            Point2d result = default(Point2d);
            if (DoParse<Point2d, char>(End(twoNumber), WhiteSpace, t, ref i, t.Length, ref result))
            {
                // Both values within 180 are read as decimal degrees; a geographic latitude of 95
                // still passes here, and any planar pair with both values this small is taken as
                // geographic.
                if (Math.Abs(result.X) <= 180 && Math.Abs(result.Y) <= 180)
                {
                    systemType = ProjSystemType.GeographicDecimal;
                    //then it is x, y
                    //and has to be corrected to y, x
                    pos = new Point2d(result.Y, result.X);
                }
                else
                {
                    systemType = ProjSystemType.Planar;
                    //northing easting otherwise
                    pos = result;
                }
                return true;
            }

            // The cursor must be rewound because the failed first attempt may have moved it
            // forward.
            i = 0;
            if (DoParse<Point2d, char>(End(sexagesimalPos), WhiteSpace, t, ref i, t.Length, ref result))
            {
                systemType = ProjSystemType.GeographicDms;
                //always geographic
                pos = result;
                // Only the sexagesimal form is range-checked: longitude within 180 and latitude
                // within 90.
                if (pos.X > 180 || pos.X < -180 || pos.Y > 90 || pos.Y < -90)
                    return false;
                return true;
            }

            // On failure the out values still need assigning; callers must rely on the return
            // value, not on these.
            systemType = ProjSystemType.GeographicDecimal;
            pos = default(Point2d);
            return false;
        }

        #region parser stuff

        /// <summary>
        /// Sign allowed, leading digits optional, exponent allowed: "-.5" and "1e3" both match. The
        /// regex times out after 100 ms.
        /// </summary>
        public static readonly Parser<string> Number =
            new ParserRegex<string>(
                new Regex(
                    @"[+-]?\d*\.?\d+(?:[eE][+-]?\d+)?",
                    RegexOptions.Compiled | RegexOptions.CultureInvariant,
                    TimeSpan.FromMilliseconds(100)
                ),
                (_, match) => match.Value
            );
        public static readonly Parser<double> Double = Number.Select(
            (_, value) => double.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture)
        );

        /// <summary>
        /// Same as Number but unsigned, so minutes and seconds cannot carry a sign.
        /// </summary>
        public static readonly Parser<string> UNumber =
            new ParserRegex<string>(
                new Regex(
                    @"\d*\.?\d+(?:[eE][+-]?\d+)?",
                    RegexOptions.Compiled | RegexOptions.CultureInvariant,
                    TimeSpan.FromMilliseconds(100)
                ),
                (_, match) => match.Value
            );
        public static readonly Parser<double> UDouble = UNumber.Select(
            (_, value) => double.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture)
        );

        /// <summary>
        /// The separator is optional, so two numbers split only by whitespace also parse.
        /// </summary>
        private static readonly Parser<Unused> separator = Optional(Char(IsSeparator)).Omit();
        private static readonly Parser<char> direction = Char(c => IsLatDir(c) || IsLonDir(c));
        /// <summary>
        /// Accepts 'd' or the degree sign (character code 176).
        /// </summary>
        private static readonly Parser<char> degreesymb = Char(c => c == 'd' || c == 176);
        private static readonly Parser<char> squote = Char(c => c == '\'');
        private static readonly Parser<char> dquote = Char(c => c == '"');

        /// <summary>
        /// Degrees need a degree mark, which is what tells this form apart from a plain number
        /// pair.
        /// </summary>
        private static readonly Parser<int> degree = Seq(UInt, degreesymb.Omit());

        /// <summary>
        /// Minutes must be whole and below 60; the quote mark after them is optional.
        /// </summary>
        private static readonly Parser<int> minute = Seq(
            UInt.OnSuccess(e => e.Success = e.Value < 60),
            squote.Optional().Omit()
        );

        /// <summary>
        /// Seconds may be fractional and must be below 60.
        /// </summary>
        private static readonly Parser<double> second = Seq(
            UDouble.OnSuccess(e => e.Success = e.Value < 60),
            dquote.Optional().Omit()
        );

        /// <summary>
        /// Result in planar unit, X positive down
        /// </summary>
        private static readonly Parser<Point2d> twoNumber = Seq(
            Double,
            separator,
            Double,
            (ctx, v1, sep, v2) => new Point2d(v1, v2)
        );

        /// <summary>
        /// Result in angle
        /// </summary>
        private static readonly Parser<double> sexagesimalAngle = Seq(
            degree,
            Optional(
                Seq(
                    minute,
                    Optional(second),
                    (_, m, s) => m + s.Value / 60.0
                )
            ),
            (_, d, m) => d + m.Value / 60.0
        );

        /// <summary>
        /// Result in angle with direction
        /// </summary>
        private static readonly Parser<Tuple<double, Option<char>>> sexagesimalAngleDir = Seq(
            sexagesimalAngle,
            Optional(direction),
            (_, v, d) => Tuple.Create(v, d)
        );

        private static readonly Parser<Point2d> sexagesimalPos = Seq(
            sexagesimalAngleDir,
            separator,
            sexagesimalAngleDir,
            (ctx, a1, sep, a2) => Combine(a1, a2)
        );

        #endregion
    }
}
