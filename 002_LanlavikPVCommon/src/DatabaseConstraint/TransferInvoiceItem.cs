namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table TransferInvoiceItem, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class TransferInvoiceItem
    {
        public const string FK_TransferInvoiceItem_Supply_SupplyId = "FK_TransferInvoiceItem_Supply_SupplyId";
        public const string FK_TransferInvoiceItem_Unit_UnitId = "FK_TransferInvoiceItem_Unit_UnitId";
    }
}
