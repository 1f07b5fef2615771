// Stand-in for the maker's framework attribute Lanlavik.Windows.Data.ContractGetterAttribute: marks a view property that
// gives the value of a member of the entity contract its view class stands for.
using System;

namespace Lanlavik.Windows.Data
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public sealed class ContractGetterAttribute : Attribute
    {
    }
}
