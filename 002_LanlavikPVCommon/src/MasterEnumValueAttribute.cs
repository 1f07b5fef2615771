using System;

namespace Lanlavik.PV.Common
{
    /// <summary>
    /// Set on a member of a "child" enum to name the member of the "master" enum it belongs to (an equipment kind's
    /// category, a PC format node's parent node). Read by <see cref="EnumHelperPV.MasterEnumValueOf{TMaster, TChild}"/>
    /// and <see cref="EnumHelperPV.ChildEnumValuesOf{TEnum}"/>.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public sealed class MasterEnumValueAttribute : Attribute
    {
        public MasterEnumValueAttribute(object masterValue)
        {
            MasterValue = masterValue;
        }

        /// <summary>The member of the master enum.</summary>
        public object MasterValue { get; }
    }
}
