// Stand-in for Lanlavik.IC.Common.Linq.LambdaEqualityComparer<T>: an equality comparer given by an equality function.
using System;
using System.Collections.Generic;

namespace Lanlavik.IC.Common.Linq
{
    public class LambdaEqualityComparer<T> : IEqualityComparer<T>
    {
        private readonly Func<T, T, bool> _equals;

        private readonly Func<T, int> _hash;

        public LambdaEqualityComparer(Func<T, T, bool> equals)
        {
            _equals = equals;
        }

        /// <summary>An equality function and a hash function (none: every item hashes alike).</summary>
        public LambdaEqualityComparer(Func<T, T, bool> equals, Func<T, int> hash)
        {
            _equals = equals;
            _hash = hash;
        }

        public bool Equals(T x, T y) => _equals(x, y);

        /// <summary>The hash function's value; without one every item hashes alike, so equality alone decides.</summary>
        public int GetHashCode(T obj) => _hash == null ? 0 : _hash(obj);
    }
}
