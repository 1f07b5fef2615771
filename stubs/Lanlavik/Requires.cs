// Stand-in for the maker's framework class Lanlavik.Requires: checks of the arguments a method is given.
using System;

namespace Lanlavik
{
    public static class Requires
    {
        /// <summary>Throws ArgumentNullException (naming the parameter) when the value is null.</summary>
        public static void NotNull(object value, string parameterName)
        {
            if (value == null)
            {
                throw new ArgumentNullException(parameterName);
            }
        }
    }
}
