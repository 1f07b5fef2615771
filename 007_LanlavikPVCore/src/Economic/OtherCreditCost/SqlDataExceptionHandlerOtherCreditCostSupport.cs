/*
 * Maps a violation of the support's foreign key to its parent other-credit-cost record into an
 * FKViolation business error. It ties the error to the entity's PlotId when the entity is known
 * and adds it without a field otherwise; other constraint names add nothing here.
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
    public class SqlDataExceptionHandlerOtherCreditCostSupport : SqlDataExceptionHandler<OtherCreditCostSupport>
    {

        public override void ForeignKeyAnalysis(SqlBusinessViolation err, OtherCreditCostSupport entity, BusinessResult businessResult)
        {
            if (err.ConstraintName == DatabaseConstraint.OtherCreditCostSupport.FK_OtherCreditCostSupport_OtherCreditCost_OtherCreditCostId)
            {
                if (entity != null)
                {
                    businessResult.AddError(() => entity.PlotId, BusinessErrorKindsPV.SQL.FKViolation, FKViolationMessage);
                }
                else
                {
                    businessResult.AddError(BusinessErrorKindsPV.SQL.FKViolation, FKViolationMessage);
                }
            }
        }
    }
}
