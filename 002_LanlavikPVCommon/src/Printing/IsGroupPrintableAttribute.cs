using System;

namespace Lanlavik.PV.Common.Printing
{
    /// <summary>Set on a document kind or a report concept that grouped printing may print.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class IsGroupPrintableAttribute : Attribute
    {
        public IsGroupPrintableAttribute(bool isGroupPrintable = true)
        {
            IsGroupPrintable = isGroupPrintable;
        }

        public bool IsGroupPrintable { get; }
    }
}
