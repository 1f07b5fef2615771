using System;

namespace Lanlavik.PV.Common
{
    /// <summary>Set on a member of a detail enum (a diagnosis kind, a supply kind): the member of the master enum
    /// (its category) it belongs to. Read by EnumHelperPV's master/detail methods.</summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class MasterEnumValueAttribute : Attribute
    {
        public MasterEnumValueAttribute(object master)
        {
            Master = master;
        }

        /// <summary>The member of the master enum.</summary>
        public object Master { get; }
    }
}
