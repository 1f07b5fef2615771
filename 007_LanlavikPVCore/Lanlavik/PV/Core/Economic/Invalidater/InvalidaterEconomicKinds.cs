using System;

namespace Lanlavik.PV.Core.Economic.Invalidater
{
    /// <summary>The economic data an invalidater marks out of date: the supply prices, the stock, or both.</summary>
    [Flags]
    public enum InvalidaterEconomicKinds
    {
        None = 0,
        Prices = 1,
        Stock = 2,
    }
}
