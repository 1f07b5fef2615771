// Stand-in for the maker's framework attribute Lanlavik.ComponentModel.InputAttribute: marks a member of a module as one of
// its inputs (a value given to it by what opens it); Nullable tells that it may be given no value.
using System;

namespace Lanlavik.ComponentModel
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
    public sealed class InputAttribute : Attribute
    {
        /// <summary>Whether the input may be null.</summary>
        public bool Nullable { get; set; }
    }
}
