namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table SupplyEntry, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class SupplyEntry
    {
        public const string FK_SupplyEntry_Farm_FarmId = "FK_SupplyEntry_Farm_FarmId";
        public const string FK_SupplyEntry_HarvestYear_HarvestYearId = "FK_SupplyEntry_HarvestYear_HarvestYearId";
        public const string FK_SupplyEntry_Third_ThirdId = "FK_SupplyEntry_Third_ThirdId";
    }
}
