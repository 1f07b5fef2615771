// Stand-in for the maker's framework attribute Lanlavik.ComponentModel.OutputAttribute: marks a member of a module as one of
// its outputs (a value it gives to what it opens or to what reads it); Nullable tells that it may hold no value.
using System;

namespace Lanlavik.ComponentModel
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
    public sealed class OutputAttribute : Attribute
    {
        /// <summary>Whether the output may be null.</summary>
        public bool Nullable { get; set; }
    }
}
