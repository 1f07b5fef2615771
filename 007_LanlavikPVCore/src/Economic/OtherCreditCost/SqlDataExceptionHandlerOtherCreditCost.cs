/*
 * Turns foreign-key violations raised while writing an other-credit-cost record into business
 * errors. ForeignKeyAnalysis compares the violated constraint name with four foreign keys, for
 * farm, harvest year, economic item and third, and adds an FKViolation error carrying the
 * inherited FKViolationMessage. When the entity is known, the error is tied to the matching
 * property; otherwise it is added without a field. A constraint name outside these four adds
 * nothing here.
 */
using System.Linq.Expressions;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Economic.OtherCreditCost;
using DatabaseConstraint = Lanlavik.PV.Common.DatabaseConstraint;

namespace Lanlavik.PV.Core.Economic.OtherCreditCost
{
    public class SqlDataExceptionHandlerOtherCreditCost : SqlDataExceptionHandler<Common.Economic.OtherCreditCost.OtherCreditCost>
    {

        public override void ForeignKeyAnalysis(SqlBusinessViolation err, Common.Economic.OtherCreditCost.OtherCreditCost entity, BusinessResult businessResult)
        {
            if (err.ConstraintName == DatabaseConstraint.OtherCreditCost.FK_OtherCreditCost_Farm_FarmId)
            {
                if (entity != null)
                {
                    businessResult.AddError(() => entity.FarmId, BusinessErrorKindsPV.SQL.FKViolation, FKViolationMessage);
                }
                else
                {
                    // Without an entity, the violation is still recorded, but it points at no
                    // property, so it reaches the caller as a general error.
                    businessResult.AddError(BusinessErrorKindsPV.SQL.FKViolation, FKViolationMessage);
                }
            }
            
            if (err.ConstraintName == DatabaseConstraint.OtherCreditCost.FK_OtherCreditCost_HarvestYear_HarvestYearId)
            {
                if (entity != null)
                {
                    businessResult.AddError(() => entity.HarvestYearId, BusinessErrorKindsPV.SQL.FKViolation, FKViolationMessage);
                }
                else
                {
                    businessResult.AddError(BusinessErrorKindsPV.SQL.FKViolation, FKViolationMessage);
                }
            }
            
            if (err.ConstraintName == DatabaseConstraint.OtherCreditCost.FK_OtherCreditCost_OtherCreditCostKind_EconomicItemId)
            {
                if (entity != null)
                {
                    businessResult.AddError(() => entity.EconomicItemId, BusinessErrorKindsPV.SQL.FKViolation, FKViolationMessage);
                }
                else
                {
                    businessResult.AddError(BusinessErrorKindsPV.SQL.FKViolation, FKViolationMessage);
                }
            }
            
            if (err.ConstraintName == DatabaseConstraint.OtherCreditCost.FK_OtherCreditCost_Third_ThirdId)
            {
                if (entity != null)
                {
                    businessResult.AddError(() => entity.ThirdId, BusinessErrorKindsPV.SQL.FKViolation, FKViolationMessage);
                }
                else
                {
                    businessResult.AddError(BusinessErrorKindsPV.SQL.FKViolation, FKViolationMessage);
                }
            }
        }
    }
}
