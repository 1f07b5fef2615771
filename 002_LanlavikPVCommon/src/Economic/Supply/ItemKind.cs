namespace Lanlavik.PV.Common.Economic.Supply
{
    /// <summary>The kind of a supply stock movement (a price detail comes from one).</summary>
    public enum ItemKind
    {
        Undefined = 0,
        PurchaseReceiptItem = 1,
        Action = 2,
        Inventory = 3,
        Recovery = 4,
        Maintenance = 5,
        WithdrawalTransfer = 6,
        EntryTransfer = 7,
        Picking = 8,
        // Movements of the supply stock computer (engine): purchases and returns come in, action entries and
        // withdrawals go out; an intermediary exit carries the stock a purchase farm hands to its managed farms.
        Invoice = 9,
        BarterReturn = 10,
        DivergentIn = 11,
        IntermedaryExit = 12,
        Entry = 13,
        DivergentOut = 14,
        Refund = 15,
        Withdrawal = 16,
        Adjustment = 17,
        Loss = 18,
        Input = 19,
        TransferInvoiceFromFarm = 20,
        TransferInvoiceToFarm = 21,
        ChargOfPicking = 22,
        BeginingStock = 23,
        EndingStock = 24,
        /// <summary>A supply sent back to its supplier (the refund movement): its cost is taken at its own price.</summary>
        Return = Refund,
        // Movements as the engine's loaders name them, each the kind the stock computer counts it as: a purchase
        // comes in as an invoice, a harvest-invoice supply as a barter return, a production and an incoming transfer
        // as divergent entries (a transfer out as a divergent exit), an action's consumption as an entry, a
        // maintenance's as a withdrawal, and an inventory (balance) as the exit that resets the stock to its count.
        NewReceiptMovement = Invoice,
        NewProductionMovement = DivergentIn,
        NewSoldeMovement = IntermedaryExit,
        NewSpentMovement = Entry,
        NewEquipmentMovement = Withdrawal,
        NewInputTransferMovement = DivergentIn,
        NewOutputTransferMovement = DivergentOut,
        NewPickingMovement = BarterReturn,
        // Price entries and draws of the supply price computer (PriceLoader).
        VirtualInput = 25,
        SupplyInternTransfer = 26,
        InternalTransfertSupplyInput = 27,
        InternalTransfertSupplyOutput = 28,
        MaintenanceOutput = 29,
        ActionOutput = 30,
        // Names the supply, fertilizing and economic screens use; numbers chosen past the others.
        EntryOutput = 31,
        // The supply stock and price screen's names of the kinds the stock detail loader gives: an action's use, an
        // equipment maintenance, a harvest delivery's picking, a transfer into the farm and one out of it; the
        // outgoing invoice and the previous year's ending stock are kinds of their own.
        WorkPlanIntervention = Action,
        EquipmentAction = Maintenance,
        Pickings = ChargOfPicking,
        TransferInvoice = TransferInvoiceToFarm,
        ImportTransferInvoice = TransferInvoiceFromFarm,
        InvoiceStock = 32,
        EndingStockPrevious = 33,
        // The same screen's module names: a reversal (an outgoing invoice, opened in the invoice form), the transfers in
        // and out, and the initial stock and no kind, which open nothing.
        Reversal = InvoiceStock,
        InputTransfer = TransferInvoiceToFarm,
        OutputTransfer = TransferInvoiceFromFarm,
        InitialStock = BeginingStock,
        None = Undefined
    }
}
