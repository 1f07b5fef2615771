/*
 * Turns a SQL foreign-key violation on the operation price's farm group into a business error with
 * a message key. Constraint names other than the FarmGroupId foreign key add nothing here.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.Economic.Operation;
using Lanlavik.PV.Common.DalTools;

namespace Lanlavik.PV.Core.Economic.Operation
{
    public class SqlDataExceptionHandlerOperationPrice : SqlDataExceptionHandler<OperationPrice>
    {
        public override void ForeignKeyAnalysis(SqlBusinessViolation err, OperationPrice entity, BusinessResult businessResult)
        {
            if (err.ConstraintName == Common.DatabaseConstraint.OperationPrice.FK_OperationPrice_FarmGroup_FarmGroupId)
            {
                // With an entity, the error is attached to its FarmGroupId property. Without one,
                // the same message is added to the result's general violations.
                if (entity != null)
                {
                    businessResult.EntitiesRef[entity].PropertiesRef["FarmGroupId"].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Economic.Message.OperationPriceFKFarmGroupId");
                }
                else
                {
                    businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Economic.Message.OperationPriceFKFarmGroupId");
                }
            }
        }
    }
}
