/*
 * Turns foreign-key violations raised while writing supply-entry lines or their batch links into
 * business errors. It handles three constraints: the parent supply entry, the supply, and the
 * batch number. Any other constraint name adds nothing here. The checks are separate ifs, but one
 * violation has only one constraint name, so at most one error is added per call.
 */
namespace Lanlavik.PV.Core.Economic.Supply
{
    using Lanlavik.Data;
    using Lanlavik.Data.SqlClient;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.DalTools;
    using Lanlavik.PV.Common.Economic.Supply;
    using DatabaseConstraint = Lanlavik.PV.Common.DatabaseConstraint;

    public class SqlDataExceptionHandlerItemSupplyEntry : SqlDataExceptionHandler<ItemSupplyEntry>
    {
        public override void ForeignKeyAnalysis(SqlBusinessViolation err, ItemSupplyEntry entity, BusinessResult businessResult)
        {
            // A missing parent supply entry is reported as a serious violation with the generic
            // "entity does not exist" message, not tied to any field.
            if (err.ConstraintName == DatabaseConstraint.ItemSupplyEntry.FK_ItemSupplyEntry_SupplyEntry_SupplyEntryId)
            {
                businessResult.Violations.Add(BusinessErrorKindsPV.EntityRef.NotExistError, BusinessViolationLevel.Serious, "Common.Message.ErrorEntityNotExist");
            }
           
            // A missing supply is attached to the line's SupplyId. When no entity is known, the
            // same error is added without a property.
            if (err.ConstraintName == DatabaseConstraint.ItemSupplyEntry.FK_ItemSupplyEntry_Supply_SupplyId)
            {
                if (entity != null)
                {
                    businessResult.AddError(() => entity.SupplyId, BusinessErrorKindsPV.SQL.FKViolation, FKViolationMessage);
                }
                else
                {
                    businessResult.AddError(Lanlavik.Data.BusinessErrorKindsPV.SQL.FKViolation, FKViolationMessage);
                }
            }
            // A missing batch number is also reported against SupplyId, using its own message key,
            // or without a property when the entity is null.
            if (err.ConstraintName == DatabaseConstraint.ItemSupplyEntry_SupplyBatchNumber.FK_ItemSupplyEntry_SupplyBatchNumber_SupplyBatchNumber_SupplyBatchNumberId)
            {
                if (entity != null)
                {
                    businessResult.AddError(() => entity.SupplyId, BusinessErrorKindsPV.SQL.FKViolation, "Core.Economic.Message.ItemSupplyEntryFKSupplyBatchNumber");
                }
                else
                {
                    businessResult.AddError(Lanlavik.Data.BusinessErrorKindsPV.SQL.FKViolation, "Core.Economic.Message.ItemSupplyEntryFKSupplyBatchNumber");
                }
            }
        }
    }
}
