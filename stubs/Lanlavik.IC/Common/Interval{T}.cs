// Stand-in for the maker's framework Lanlavik.IC.Common.Interval<T>.
using System;
using System.Collections.Generic;

namespace Lanlavik.IC.Common
{
    /// <summary>Half-open interval [Start, End).</summary>
    public struct Interval<T>
    {
        public Interval(T start, T end)
        {
            Start = start;
            End = end;
        }

        public T Start { get; }

        public T End { get; }

        /// <summary>True when both intervals share at least one point.</summary>
        public bool Overlaps(Interval<T> other)
        {
            Comparer<T> comparer = Comparer<T>.Default;
            return comparer.Compare(Start, other.End) < 0 && comparer.Compare(other.Start, End) < 0;
        }
    }
}
