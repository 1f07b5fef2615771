// Stand-in for IC.Core.Annotations.UsedImplicitlyAttribute: marks a member used only through reflection (the reporting engine finds the iteration requests by name), so code analysis keeps it.
using System;

namespace IC.Core.Annotations
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
    public sealed class UsedImplicitlyAttribute : Attribute
    {
    }
}
