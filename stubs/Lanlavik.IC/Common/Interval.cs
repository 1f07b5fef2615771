// Stand-in for the maker's framework Lanlavik.IC.Common.Interval (factory of intervals).
namespace Lanlavik.IC.Common
{
    public static class Interval
    {
        /// <summary>The half-open interval [start, end).</summary>
        public static Interval<T> Make<T>(T start, T end)
        {
            return new Interval<T>(start, end);
        }
    }
}
