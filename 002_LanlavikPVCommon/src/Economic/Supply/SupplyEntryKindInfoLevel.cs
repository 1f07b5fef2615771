namespace Lanlavik.PV.Common.Economic.Supply
{
    /// <summary>Which kinds of supply entries a load takes: all, the third-party ones (purchases and self-made), the inventories, or the inventories and deliveries deleted.</summary>
    public enum SupplyEntryKindInfoLevel
    {
        All = 0,
        AllInformations = All,
        Third = 1,
        Inventory = 2,
        DeletedInventoryDelivery = 3,
        // Names the supply, fertilizing and economic screens use; numbers chosen past the others.
        WithSupplyEntryKindInfoLevel = 4,
        WithSupplyEntryKindInvInfoLevel = 5,
        // The supply invoice screen's entries (the third-party ones) and the inventory screen's (its supply prices and
        // stocks: SupplyPrice | Stock is the inventories' level, which the entry loader takes).
        Used = Third,
        SupplyPrice = Inventory,
        Stock = Inventory
    }
}
