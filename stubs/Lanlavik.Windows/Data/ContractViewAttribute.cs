// Stand-in for the maker's framework attribute Lanlavik.Windows.Data.ContractViewAttribute: marks a view class generated
// from an entity contract (its properties stand for the contract's members).
using System;

namespace Lanlavik.Windows.Data
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class ContractViewAttribute : Attribute
    {
    }
}
