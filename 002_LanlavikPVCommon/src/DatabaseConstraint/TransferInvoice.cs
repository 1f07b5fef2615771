namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table TransferInvoice, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class TransferInvoice
    {
        public const string FK_TransferInvoice_Farm_DestinationFarmId = "FK_TransferInvoice_Farm_DestinationFarmId";
        public const string FK_TransferInvoice_Farm_SourceFarmId = "FK_TransferInvoice_Farm_SourceFarmId";
        public const string FK_TransferInvoice_HarvestYear_HarvestYearId = "FK_TransferInvoice_HarvestYear_HarvestYearId";
    }
}
