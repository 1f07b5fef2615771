using System;

namespace Lanlavik.PV.Common.Economic.Supply
{
    /// <summary>The blocks of a supply entry line two lines are compared on.</summary>
    [Flags]
    public enum ItemSupplyEntryInfoLevel
    {
        None = 0,
        /// <summary>The supply, unit, quantity, price, discount, purchase unit, order and batch numbers.</summary>
        Common = 1
    }
}
