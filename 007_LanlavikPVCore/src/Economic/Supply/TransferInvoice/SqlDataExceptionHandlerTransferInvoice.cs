/*
 * Turns SQL foreign-key violations raised while saving transfer invoices and their items into
 * business violations keyed by resource messages. Each handler compares the violated constraint
 * name with known transfer invoice constraints and adds an FKViolation error. When the entity that
 * failed is known, the violation is attached to that entity's entry in EntitiesRef; otherwise it
 * goes on the result as a whole. A constraint name that matches none of the listed ones leaves the
 * result untouched in these overrides.
 */
namespace Lanlavik.PV.Core.Economic.Supply.TransferInvoice
{
    using Lanlavik.Data;
    using Lanlavik.Data.SqlClient;
    using Lanlavik.PV.Common.DalTools;
    using Lanlavik.PV.Common.Economic.Supply.TransferInvoice;

    /// <summary>
    /// Covers invoice header constraints: harvest year, source farm and destination farm.
    /// </summary>
    public sealed class SqlDataExceptionHandlerTransferInvoice : SqlDataExceptionHandler<TransferInvoice> 
    {
        public override void ForeignKeyAnalysis(SqlBusinessViolation err, TransferInvoice entity, BusinessResult businessResult)
        {
            if (err.ConstraintName == Common.DatabaseConstraint.TransferInvoice.FK_TransferInvoice_HarvestYear_HarvestYearId)
            {
                // With no entity (for example when the failing row could not be matched), the
                // message is still reported at result level so the error is not lost.
                if (entity != null)
                    businessResult.EntitiesRef[entity].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Economic.Supply.TransferInvoice.Message.FKTransferInvoiceHarvestYearId");
                else
                    businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Economic.Supply.TransferInvoice.Message.FKTransferInvoiceHarvestYearId");
            }
            else if (err.ConstraintName == Common.DatabaseConstraint.TransferInvoice.FK_TransferInvoice_Farm_SourceFarmId
                || err.ConstraintName == Common.DatabaseConstraint.TransferInvoice.FK_TransferInvoice_Farm_DestinationFarmId)
            {
                // The source farm and destination farm constraints share one message, so the text
                // does not say which farm reference failed.
                if (entity != null)
                    businessResult.EntitiesRef[entity].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Economic.Supply.TransferInvoice.Message.FKTransferInvoiceFarmId");
                else
                    businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Economic.Supply.TransferInvoice.Message.FKTransferInvoiceFarmId");
            }
        }
    }

    /// <summary>
    /// Covers invoice line constraints on supply and unit, using the same entity-or-result
    /// placement as the header handler.
    /// </summary>
    public sealed class SqlDataExceptionHandlerTransferInvoiceItem : SqlDataExceptionHandler<TransferInvoiceItem>
    {
        public override void ForeignKeyAnalysis(SqlBusinessViolation err, TransferInvoiceItem entity, BusinessResult businessResult)
        {
            if (err.ConstraintName == Common.DatabaseConstraint.TransferInvoiceItem.FK_TransferInvoiceItem_Supply_SupplyId)
            {
                // Each branch adds exactly one error-level violation per constraint hit.
                if (entity != null)
                    businessResult.EntitiesRef[entity].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Economic.Supply.TransferInvoice.Message.FKTransferInvoiceItemSupplyId");
                else
                    businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Economic.Supply.TransferInvoice.Message.FKTransferInvoiceItemSupplyId");
            }
            else if (err.ConstraintName == Common.DatabaseConstraint.TransferInvoiceItem.FK_TransferInvoiceItem_Unit_UnitId)
            {
                if (entity != null)
                    businessResult.EntitiesRef[entity].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Economic.Supply.TransferInvoice.Message.FKTransferInvoiceItemUnitId");
                else
                    businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Economic.Supply.TransferInvoice.Message.FKTransferInvoiceItemUnitId");
            }
        }
    }
}
