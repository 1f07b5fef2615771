// Stand-in for the maker's framework class Lanlavik.IC.Common.Memoizer: wraps a function so that it is computed once per
// argument, later calls with an equal argument giving the kept answer.
using System;
using System.Collections.Concurrent;

namespace Lanlavik.IC.Common
{
    public static class Memoizer
    {
        public static Predicate<T> Memoize<T>(Predicate<T> predicate)
        {
            var answers = new ConcurrentDictionary<T, bool>();
            return argument => answers.GetOrAdd(argument, key => predicate(key));
        }
    }
}
