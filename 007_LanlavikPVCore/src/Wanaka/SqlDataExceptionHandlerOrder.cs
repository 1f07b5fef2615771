/*
 * Turns a SQL foreign-key violation on a WanakaOrder into a business error: only the farm key is
 * recognised, and the error points at the order's FarmId when the entity is known, else it is
 * added without a property.
 */
using System;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Wanaka;

namespace Lanlavik.PV.Core.Wanaka
{
    public class SqlDataExceptionHandlerOrder : SqlDataExceptionHandler<WanakaOrder>
    {
        public override void ForeignKeyAnalysis(SqlBusinessViolation err, WanakaOrder entity, BusinessResult businessResult)
        {
            if (err.ConstraintName == Common.DatabaseConstraint.WanakaOrder.FK_WanakaOrder_Farm_FarmId)
            {
                if (entity != null)
                    businessResult.AddError<Guid>(() => entity.FarmId, BusinessErrorKindsPV.SQL.FKViolation, FKViolationMessage);
                else
                    businessResult.AddError(BusinessErrorKindsPV.SQL.FKViolation, FKViolationMessage);
            }
        }
    }
}
