namespace Lanlavik.PV.Common.Action
{
    /// <summary>
    /// Where a harvest movement takes the harvest: kept on the farm (cellar, stock) or delivered to a third.
    /// </summary>
    public enum HarvestDestinationKind
    {
        /// <summary>No destination chosen: no filter.</summary>
        None = 0,
        /// <summary>Not known.</summary>
        Undefined,
        /// <summary>Kept in the farm's cellar (the movement has no third).</summary>
        Cellar,
        /// <summary>Delivered to a third (the movement has a third).</summary>
        Third,
        /// <summary>Put in stock.</summary>
        Stocked,
        /// <summary>Not yet oriented (no third).</summary>
        Unoriented,
        // Names the supply, fertilizing and economic screens use; numbers chosen past the others.
        DirectToPlace = 6,
        PlotOfFarm = 7,
        Stock = 8,
        Supply = 9,
        ThirdDelivery = 10,
        ExternalHarvest = 11,
        InternalHarvest = 12
    }
}
