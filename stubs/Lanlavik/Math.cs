// Stand-in for the maker's framework class Lanlavik.Math: rounding by kind, and the members of System.Math it stands beside
// (code in the Lanlavik.* namespaces that writes Math.X binds to this class before System.Math).
using System;
using System.Linq;

namespace Lanlavik
{
    public static class Math
    {
        public const double PI = System.Math.PI;

        public const double E = System.Math.E;

        public enum RoundKind
        {
            Nearest,
            Up,
            Down,
            /// <summary>Away from zero.</summary>
            OutInfinity,

            Normal = Nearest,
            /// <summary>The plot lookup's name of the usual rounding (half away from zero).</summary>
            Natural = Nearest,
            /// <summary>Commercial rounding: half away from zero.</summary>
            Commercial = Nearest,
            /// <summary>Half away from zero (the Nearest rounding).</summary>
            AwayFromZero = Nearest,
            /// <summary>Half away from zero, the same on both sides of zero (the Nearest rounding).</summary>
            Symmetric = Nearest,
            /// <summary>Half up, away from zero (the Nearest rounding).</summary>
            ROUND_HALF_UP = Nearest,
            /// <summary>The standard rounding: half away from zero (the Nearest rounding).</summary>
            Standard = Nearest,
            /// <summary>The first kind, the usual rounding (the Nearest rounding).</summary>
            FIRST = Nearest,
            /// <summary>The default rounding (the Nearest rounding).</summary>
            Default = Nearest,
            /// <summary>Towards the nearest value, half away from zero (the Nearest rounding).</summary>
            TowardsNearest = Nearest,
            /// <summary>To the closest value, half away from zero (the Nearest rounding).</summary>
            Closest = Nearest,
            /// <summary>The usual rounding everywhere: half away from zero (the Nearest rounding).</summary>
            Universal = Nearest,
            /// <summary>The default rounding the quantities of an action's supports are compared with (the Nearest rounding).</summary>
            Initial = Nearest,
        ToEven = 4,
        Library = ToEven,
            // The ferti result views' names of the usual rounding (half away from zero).
            HalfUp = Nearest,
            MidpointRounding = Nearest,
            // Names the List, Third, Analysis, Equipment, Right, Characteristic and Harvest screens give (aliases of the values
        // they mean, or numbers chosen past the others)
            Arithmetic = Nearest,
            /// <summary>The action supply view's name of the usual rounding: half away from zero.</summary>
            Half = Nearest,
            ToNearest = Nearest,
            Round = Nearest,
            // The plot and islet screens' names of the usual rounding of surfaces (half away from zero).
            Roundoff = Nearest,
            Average = Nearest,
            // The map settings' names of the roundings towards - and + infinity.
            Floor = Down,
            Ceiling = Up
    }

        /// <summary>Rounds to the given decimals: Nearest rounds half away from zero, Up and Down round towards +/- infinity.</summary>
        public static decimal Round(RoundKind kind, decimal value, int decimals)
        {
            decimal factor = (decimal)System.Math.Pow(10, decimals);
            switch (kind)
            {
                case RoundKind.Up:
                    return System.Math.Ceiling(value * factor) / factor;
                case RoundKind.Down:
                    return System.Math.Floor(value * factor) / factor;
                case RoundKind.OutInfinity:
                    return (value < 0 ? System.Math.Floor(value * factor) : System.Math.Ceiling(value * factor)) / factor;
                case RoundKind.ToEven:
                    return System.Math.Round(value, decimals, MidpointRounding.ToEven);
                default:
                    return System.Math.Round(value, decimals, MidpointRounding.AwayFromZero);
            }
        }

        /// <summary>Rounds to a whole number by the given kind.</summary>
        public static decimal Round(RoundKind kind, decimal value)
        {
            return Round(kind, value, 0);
        }

        public static double Round(RoundKind kind, double value, int decimals)
        {
            return (double)Round(kind, (decimal)value, decimals);
        }

        /// <summary>Whether the two values differ by no more than epsilon.</summary>
        public static bool AreClose(double first, double second, double epsilon) => System.Math.Abs(first - second) <= epsilon;

        public static int Max(int first, int second) => System.Math.Max(first, second);
        public static int Min(int first, int second) => System.Math.Min(first, second);
        public static int Abs(int value) => System.Math.Abs(value);
        public static int Sign(int value) => System.Math.Sign(value);
        public static int Clamp(int value, int min, int max) => System.Math.Clamp(value, min, max);
        public static long Max(long first, long second) => System.Math.Max(first, second);
        public static long Min(long first, long second) => System.Math.Min(first, second);
        public static long Abs(long value) => System.Math.Abs(value);
        public static int Sign(long value) => System.Math.Sign(value);
        public static long Clamp(long value, long min, long max) => System.Math.Clamp(value, min, max);
        public static short Max(short first, short second) => System.Math.Max(first, second);
        public static short Min(short first, short second) => System.Math.Min(first, second);
        public static short Abs(short value) => System.Math.Abs(value);
        public static int Sign(short value) => System.Math.Sign(value);
        public static short Clamp(short value, short min, short max) => System.Math.Clamp(value, min, max);
        public static double Max(double first, double second) => System.Math.Max(first, second);
        public static double Min(double first, double second) => System.Math.Min(first, second);
        /// <summary>The smallest of several values.</summary>
        public static decimal Min(decimal first, decimal second, params decimal[] others) => others.Aggregate(System.Math.Min(first, second), System.Math.Min);
        public static double Abs(double value) => System.Math.Abs(value);
        public static int Sign(double value) => System.Math.Sign(value);
        public static double Clamp(double value, double min, double max) => System.Math.Clamp(value, min, max);
        public static decimal Max(decimal first, decimal second) => System.Math.Max(first, second);
        public static decimal Min(decimal first, decimal second) => System.Math.Min(first, second);
        public static decimal Abs(decimal value) => System.Math.Abs(value);
        public static int Sign(decimal value) => System.Math.Sign(value);
        public static decimal Clamp(decimal value, decimal min, decimal max) => System.Math.Clamp(value, min, max);
        public static float Max(float first, float second) => System.Math.Max(first, second);
        public static float Min(float first, float second) => System.Math.Min(first, second);
        public static float Abs(float value) => System.Math.Abs(value);
        public static int Sign(float value) => System.Math.Sign(value);
        public static float Clamp(float value, float min, float max) => System.Math.Clamp(value, min, max);
        public static double Round(double value) => System.Math.Round(value);
        public static double Round(double value, int decimals) => System.Math.Round(value, decimals);
        public static double Round(double value, MidpointRounding mode) => System.Math.Round(value, mode);
        public static double Round(double value, int decimals, MidpointRounding mode) => System.Math.Round(value, decimals, mode);
        public static double Ceiling(double value) => System.Math.Ceiling(value);
        public static double Floor(double value) => System.Math.Floor(value);
        public static double Truncate(double value) => System.Math.Truncate(value);
        public static decimal Round(decimal value) => System.Math.Round(value);
        public static decimal Round(decimal value, int decimals) => System.Math.Round(value, decimals);
        public static decimal Round(decimal value, MidpointRounding mode) => System.Math.Round(value, mode);
        public static decimal Round(decimal value, int decimals, MidpointRounding mode) => System.Math.Round(value, decimals, mode);
        public static decimal Ceiling(decimal value) => System.Math.Ceiling(value);
        public static decimal Floor(decimal value) => System.Math.Floor(value);
        public static decimal Truncate(decimal value) => System.Math.Truncate(value);
        public static double Sqrt(double value) => System.Math.Sqrt(value);
        public static double Exp(double value) => System.Math.Exp(value);
        public static double Log(double value) => System.Math.Log(value);
        public static double Log10(double value) => System.Math.Log10(value);
        public static double Sin(double value) => System.Math.Sin(value);
        public static double Cos(double value) => System.Math.Cos(value);
        public static double Tan(double value) => System.Math.Tan(value);
        public static double Atan(double value) => System.Math.Atan(value);
        public static double Asin(double value) => System.Math.Asin(value);
        public static double Acos(double value) => System.Math.Acos(value);
        public static double Pow(double x, double y) => System.Math.Pow(x, y);
        public static double Atan2(double y, double x) => System.Math.Atan2(y, x);
        public static double Log(double value, double newBase) => System.Math.Log(value, newBase);
    }
}
