namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table HarvestInvoiceLine, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class HarvestInvoiceLine
    {
        public const string FK_HarvestInvoiceLine_ActionSupport_HarvestMovement_HarvestMovementId = "FK_HarvestInvoiceLine_ActionSupport_HarvestMovement_HarvestMovementId";
        public const string FK_HarvestInvoiceLine_HarvestInvoice_HarvestInvoiceId = "FK_HarvestInvoiceLine_HarvestInvoice_HarvestInvoiceId";
    }
}
