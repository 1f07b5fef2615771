// Stand-in for the maker's framework class Lanlavik.Windows.Lookups.EnumLookupModule<TModule, TEnum>: an enum lookup taking
// no parameters.
using System;
using Lanlavik.Windows.Lookups.Internal;

namespace Lanlavik.Windows.Lookups
{
    public abstract class EnumLookupModule<TModule, TEnum> : EnumLookupModule<TModule, TEnum, LookupParamsEmpty> where TEnum : struct, Enum
    {
    }
}
