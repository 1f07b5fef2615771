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
        PriceProvider = 4,

        // The roles the farm printings list thirds by (010 Printing).
        InputsSupplier = 8,
        LivestockBuyer = 16,
        AnimalBreedingSupplier = 32,
        FodderSupplier = 64,
        MilkCollector = 128,
        ExternalThird = 256,
        Farm = 512
    }
}
