/*
 * Turns a database foreign key violation raised while saving an operation-equipment link into a
 * business error, recognising only the constraint on the equipment id.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List.Operation;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.DatabaseConstraint;

namespace Lanlavik.PV.Core.List.Operation
{
    public class SqlDataExceptionHandlerOperationEquipment : SqlDataExceptionHandler<OperationEquipment>
    {
        public override void ForeignKeyAnalysis(SqlBusinessViolation err, OperationEquipment entity, BusinessResult businessResult)
        {
            // Other constraint names add nothing; with a known entity the error is attached to its
            // Name property, otherwise it goes to the result's general violations.
            if (err.ConstraintName == Operation_Equipment.FK_Operation_Equipment_Equipment_EquipmentId)
            {
                if (entity != null)
                    businessResult.EntitiesRef[entity].PropertiesRef["Name"].Violations
                        .Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.List.Operation.Message.OperationEquipmentFKEquipment");
                else
                    businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.List.Operation.Message.OperationEquipmentFKEquipment");
            }
        }
    }
}
