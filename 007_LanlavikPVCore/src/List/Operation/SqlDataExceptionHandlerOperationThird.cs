/*
 * Maps a database foreign key violation on an operation's link to a third into a business error;
 * only the constraint on the third id is recognised.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List.Operation;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.DatabaseConstraint;

namespace Lanlavik.PV.Core.List.Operation
{
    public class SqlDataExceptionHandlerOperationThird : SqlDataExceptionHandler<OperationThird>
    {
        public override void ForeignKeyAnalysis(SqlBusinessViolation err, OperationThird entity, BusinessResult businessResult)
        {
            // Any other constraint is ignored; the message goes on the entity's Name property when
            // the entity is known and on the general violations when it is null.
            if (err.ConstraintName == Operation_Third.FK_Operation_Third_Third_ThirdId)
            {
                if (entity != null)
                    businessResult.EntitiesRef[entity].PropertiesRef["Name"].Violations
                        .Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.List.Operation.Message.OperationThirdFKThird");
                else
                    businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.List.Operation.Message.OperationThirdFKThird");
            }
        }
    }
}
