// Stand-in for the maker's framework attribute Lanlavik.CodeDom.CodePropertyAttribute: marks a member its code generator
// wrote (a view's property descriptor); it changes nothing at run time.
using System;

namespace Lanlavik.CodeDom
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
    public sealed class CodePropertyAttribute : Attribute
    {
        /// <summary>The accessibility of the setter the generator writes for the property.</summary>
        public MethodAccessibilityKind SetterAccessibility { get; set; } = MethodAccessibilityKind.Public;
    }
}
