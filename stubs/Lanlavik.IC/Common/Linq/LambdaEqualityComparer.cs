// Stand-in for Lanlavik.IC.Common.Linq.LambdaEqualityComparer<T>: an equality comparer given by an equality function.
using System;
using System.Collections.Generic;

namespace Lanlavik.IC.Common.Linq
{
    public class LambdaEqualityComparer<T> : IEqualityComparer<T>
    {
        private readonly Func<T, T, bool> _equals;

        public LambdaEqualityComparer(Func<T, T, bool> equals)
        {
            _equals = equals;
        }

        public bool Equals(T x, T y) => _equals(x, y);

        /// <summary>The function tells nothing of a hash: every item hashes alike, so equality alone decides.</summary>
        public int GetHashCode(T obj) => 0;
    }
}
