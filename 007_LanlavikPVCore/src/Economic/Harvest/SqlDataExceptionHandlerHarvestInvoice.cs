/*
 * Turns foreign-key violations raised while saving a HarvestInvoice into business errors for the
 * invoice's third, harvest year or farm reference. When the failing entity is known, the error is
 * bound to the matching Description property. Otherwise it is added without a property. Constraint
 * names other than these three add no error here.
 */
namespace Lanlavik.PV.Core.Economic.Harvest
{
    using Lanlavik.Data;
    using Lanlavik.Data.SqlClient;
    using Lanlavik.PV.Common.DalTools;
    using Lanlavik.PV.Common.Entities;
    using Lanlavik.PV.Common.Economic.Harvest;

    /// <summary>
    /// Handler d'exception SQL propre aux entités de type <see cref="HarvestInvoice"/>.
    /// </summary>
    public class SqlDataExceptionHandlerHarvestInvoice : SqlDataExceptionHandler<HarvestInvoice>
    {
        /// <inheritdoc />
        public override void ForeignKeyAnalysis(SqlBusinessViolation err, HarvestInvoice entity, BusinessResult businessResult)
        {
            // The three checks are separate ifs comparing the same ConstraintName, so at most one
            // of them can match a given violation.
            if (err.ConstraintName == Lanlavik.PV.Common.DatabaseConstraint.HarvestInvoice.FK_HarvestInvoice_Third_ThirdId)
            {
                // The entity can be null when the violation cannot be tied to one invoice; the
                // error is then recorded without pointing at a field.
                if (entity != null)
                {
                    businessResult.AddError(() => entity.Description.ThirdId, BusinessErrorKindsPV.SQL.FKViolation, this.FKViolationMessage);
                }
                else
                {
                    businessResult.AddError(BusinessErrorKindsPV.SQL.FKViolation, this.FKViolationMessage);
                }
            }

            if (err.ConstraintName == Lanlavik.PV.Common.DatabaseConstraint.HarvestInvoice.FK_HarvestInvoice_HarvestYear_HarvestYearId)
            {
                if (entity != null)
                {
                    businessResult.AddError(() => entity.Description.HarvestYearId, BusinessErrorKindsPV.SQL.FKViolation, this.FKViolationMessage);
                }
                else
                {
                    businessResult.AddError(BusinessErrorKindsPV.SQL.FKViolation, this.FKViolationMessage);
                }
            }

            if (err.ConstraintName == Lanlavik.PV.Common.DatabaseConstraint.HarvestInvoice.FK_HarvestInvoice_Farm_FarmId)
            {
                if (entity != null)
                {
                    businessResult.AddError(() => entity.Description.FarmId, BusinessErrorKindsPV.SQL.FKViolation, this.FKViolationMessage);
                }
                else
                {
                    businessResult.AddError(BusinessErrorKindsPV.SQL.FKViolation, this.FKViolationMessage);
                }
            }
        }
    }
}
