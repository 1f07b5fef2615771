namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table ItemSupplyEntry, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class ItemSupplyEntry
    {
        public const string FK_ItemSupplyEntry_SupplyEntry_SupplyEntryId = "FK_ItemSupplyEntry_SupplyEntry_SupplyEntryId";
        public const string FK_ItemSupplyEntry_Supply_SupplyId = "FK_ItemSupplyEntry_Supply_SupplyId";
    }
}
