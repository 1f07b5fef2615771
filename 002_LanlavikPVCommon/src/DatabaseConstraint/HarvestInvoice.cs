namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table HarvestInvoice, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class HarvestInvoice
    {
        public const string FK_HarvestInvoice_Farm_FarmId = "FK_HarvestInvoice_Farm_FarmId";
        public const string FK_HarvestInvoice_HarvestYear_HarvestYearId = "FK_HarvestInvoice_HarvestYear_HarvestYearId";
        public const string FK_HarvestInvoice_Third_ThirdId = "FK_HarvestInvoice_Third_ThirdId";
    }
}
