/*
 * Turns foreign-key violations raised while saving a harvest invoice line into business errors,
 * choosing the property path and message by the violated constraint's name. The caller-set
 * HarvestInvoiceId decides whether a harvest-movement error is attached to the line itself or
 * reached through a one-line invoice. A constraint name matching none of the three checks adds
 * nothing to the result.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Economic.Harvest;
using System;
using DatabaseConstraint = Lanlavik.PV.Common.DatabaseConstraint;

namespace Lanlavik.PV.Core.Economic.Harvest
{
    public class SqlDataExceptionHandlerHarvestInvoiceLine : SqlDataExceptionHandler<HarvestInvoiceLine>
    {
        /// <summary>
        /// Id of the invoice that owns the line; when set, movement FK errors get a path rooted at
        /// an invoice instead of at the bare line.
        /// </summary>
        public Guid HarvestInvoiceId { get; set; }

        public override void ForeignKeyAnalysis(SqlBusinessViolation err, HarvestInvoiceLine entity, BusinessResult businessResult)
        {
            #region FK_ItemSupplyEntry_Supply_SupplyId
            // Supply constraint: the error is bound to HarvestMovementId when an entity is
            // present, otherwise it is added without a property, both with the inherited
            // FKViolationMessage.
            if (err.ConstraintName == DatabaseConstraint.ItemSupplyEntry.FK_ItemSupplyEntry_Supply_SupplyId)
            {
                if (entity != null) businessResult.AddError(() => entity.HarvestMovementId, BusinessErrorKindsPV.SQL.FKViolation, FKViolationMessage);
                else businessResult.AddError(BusinessErrorKindsPV.SQL.FKViolation, FKViolationMessage);
            }
            #endregion

            #region FK_HarvestInvoiceLine_HarvestInvoice_HarvestInvoiceId
            if (err.ConstraintName == DatabaseConstraint.HarvestInvoiceLine.FK_HarvestInvoiceLine_HarvestInvoice_HarvestInvoiceId)
            {
                // A missing parent invoice is reported as a not-exist error with no property path,
                // whatever the entity.
                businessResult.Violations.Add(BusinessErrorKindsPV.EntityRef.NotExistError, BusinessViolationLevel.Error, "Common.Message.ErrorEntityNotExist");
            }
            #endregion

            #region FK_HarvestInvoiceLine_ActionSupport_HarvestMovement_HarvestMovementId
            if (err.ConstraintName == DatabaseConstraint.HarvestInvoiceLine.FK_HarvestInvoiceLine_ActionSupport_HarvestMovement_HarvestMovementId)
            {
                if (entity != null)
                {
                    // With no invoice id set, the error path is simply the line's
                    // HarvestMovementId.
                    if (GuidHelper.IsNullOrEmpty(HarvestInvoiceId))
                    {
                        businessResult.AddError(() => entity.HarvestMovementId, BusinessErrorKindsPV.SQL.FKViolation, "Core.Economic.Harvest.Message.ActionSupport_HarvestMovementId_NotExisting");
                    }
                    else
                    {
                        // This invoice exists only so that the lambda yields the path
                        // Lines[0].HarvestMovementId under an invoice with the right Id; nothing
                        // in this method saves it.
                        HarvestInvoice harvestInvoice = new HarvestInvoice();
                        harvestInvoice.Id = HarvestInvoiceId;
                        harvestInvoice.Lines = new HarvestInvoiceLineCollection { entity };
                        businessResult.AddError(() => harvestInvoice.Lines[0].HarvestMovementId, BusinessErrorKindsPV.SQL.FKViolation, "Core.Economic.Harvest.Message.ActionSupport_HarvestMovementId_NotExisting");
                    }
                }
                else
                {
                    // Without an entity there is no property to point at, so the same message is
                    // added as a plain violation.
                    businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Economic.Harvest.Message.ActionSupport_HarvestMovementId_NotExisting");
                }
            }
            #endregion
        }
    }
}
