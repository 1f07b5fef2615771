using System;

namespace Lanlavik.PV.Common
{
    /// <summary>
    /// The function (its number) whose right a member of an enum is subject to: the lists offer the member only to a user who
    /// holds a right on that function.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public sealed class EnumRightAttribute : Attribute
    {
        public EnumRightAttribute(int function)
        {
            Function = function;
        }

        /// <summary>The number of the function.</summary>
        public int Function { get; }
    }
}
