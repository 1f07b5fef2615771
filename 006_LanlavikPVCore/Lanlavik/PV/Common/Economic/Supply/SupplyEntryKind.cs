namespace Lanlavik.PV.Common.Economic.Supply
{
    /// <summary>Kinds of supply entry.</summary>
    public enum SupplyEntryKind
    {
        None = 0,
        Purchase = 1,
        Transfer = 2,
        StockTake = 100,
        WasteOnly = 101,
        /// <summary>A plain entry into the stock (a purchase).</summary>
        Input = Purchase,
        Output = 102,
        /// <summary>An entry at a given price that draws on the stock (the supply price computer prices it as an output).</summary>
        VirtualInput = 103,
        Production = 104,
        // The kinds the supply entry DAL names; numbers chosen past the others.
        PurchaseInvoice = Purchase,
        Inventory = StockTake,
        Delivery = 105,
        SelfMade = Production,
        StockSetOff = StockTake,
        TransferOut = Transfer,
        DirectOut = Output,
        SupplyInvoice = Purchase,
        CreditNote = 106,
        // Names the supply, fertilizing and economic screens use; numbers chosen past the others.
        OutputSupplyEntry = 107,
        ReturnToSupplier = 108,
        StockUpdate = 109,
        /// <summary>The economic engine test's name of an entry of a supply invoice: a purchase.</summary>
        Invoice = Purchase
    }
}
