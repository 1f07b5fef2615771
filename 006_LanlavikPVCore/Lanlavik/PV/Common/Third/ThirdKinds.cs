using System;

namespace Lanlavik.PV.Common.Third
{
    /// <summary>Roles an external third can hold (flags).</summary>
    [Flags]
    public enum ThirdKinds
    {
        None = 0,
        Customer = 1,
        Supplier = 2,
        PriceProvider = 4
    }
}
