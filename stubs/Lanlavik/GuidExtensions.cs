// Stand-in for the maker's framework extensions of Lanlavik on Guid: whether an id is set.
using System;

namespace Lanlavik
{
    public static class GuidExtensions
    {
        /// <summary>True when the id is not the empty Guid.</summary>
        public static bool IsNotEmpty(this Guid value) => value != Guid.Empty;

        /// <summary>True when the id is given and is not the empty Guid.</summary>
        public static bool IsNotEmpty(this Guid? value) => value.IsNotNullOrEmpty();
    }
}
