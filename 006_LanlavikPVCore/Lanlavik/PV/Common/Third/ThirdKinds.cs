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
        Farm = 512,
        /// <summary>A producer and receiver of effluents (a land lender of spreading units); bit chosen (512 is Farm).</summary>
        is_effluent_producer_receiver = 1024
    }
}
