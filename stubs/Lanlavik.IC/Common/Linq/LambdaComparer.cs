// Stand-in for Lanlavik.IC.Common.Linq.LambdaComparer<T>: a comparer given by a comparison function.
using System;
using System.Collections.Generic;

namespace Lanlavik.IC.Common.Linq
{
    public class LambdaComparer<T> : IComparer<T>
    {
        private readonly Func<T, T, int> _compare;

        public LambdaComparer(Func<T, T, int> compare)
        {
            _compare = compare;
        }

        public int Compare(T x, T y) => _compare(x, y);
    }
}
