/*
 * Turns a SQL foreign-key violation raised while saving an OtherSupply into a blocking business
 * violation. The constraint name is compared with two known keys: the farm-group key and the
 * supply key. For the farm-group key, the message key is the base key with a farm-group resource
 * kind appended. When an entity is supplied, the violation is attached to the FarmGroupId property
 * of its OtherSupplyDescription child. Otherwise it is added to the result as a whole. Any other
 * constraint name adds nothing.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Supply.OtherSupply;
using Lanlavik.Rights;
using DatabaseConstraint = Lanlavik.PV.Common.DatabaseConstraint;

namespace Lanlavik.PV.Core.Supply.OtherSupply
{
    public class SqlDataExceptionHandlerOtherSupply : SqlDataExceptionHandler<Common.Supply.OtherSupply.OtherSupply>
    {
        public override void ForeignKeyAnalysis(SqlBusinessViolation err, Common.Supply.OtherSupply.OtherSupply entity, Data.BusinessResult businessResult)
        {
            // The two checks are separate ifs. A single error carries one constraint name, so at
            // most one branch adds a violation.
            if (err.ConstraintName == DatabaseConstraint.OtherSupply.FK_OtherSupply_FarmGroup_FarmGroupId)
            {
                FunctionManager functionManager = ComputeRightDalService.GetFunctions(null, businessResult, false);
                // The resource kind from the farm-group display info is appended directly to the
                // base key, with no separator, to form the final message key.
                string message = "Core.Supply.OtherSupply.Message.OtherSupplyFK" + FunctionManagerServerHelper
                    .GetFarmGroupDisplayInfo(functionManager, "112", businessResult)
                    .FarmGroupResourceKind;
                // The indexer chain walks from the entity to its OtherSupplyDescription child and
                // then to that child's FarmGroupId property. The error is reported on that field.
                if (entity != null)
                    businessResult.EntitiesRef[entity].PropertiesRef[nameof(Common.Supply.OtherSupply.OtherSupply.OtherSupplyDescription)]
                        .EntityChildRef[entity.OtherSupplyDescription].PropertiesRef[nameof(OtherSupplyDescription.FarmGroupId)]
                        .Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Blocking, message);
                else
                    businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Blocking, message);
            }

            if (err.ConstraintName == DatabaseConstraint.OtherSupply.FK_OtherSupply_Supply_SupplyId)
            {
                // The supply key is reported on the same FarmGroupId property, using a fixed
                // message key.
                if (entity != null)
                    businessResult.EntitiesRef[entity].PropertiesRef[nameof(Common.Supply.OtherSupply.OtherSupply.OtherSupplyDescription)]
                        .EntityChildRef[entity.OtherSupplyDescription].PropertiesRef[nameof(OtherSupplyDescription.FarmGroupId)]
                        .Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Blocking, "Core.Supply.OtherSupply.Message.OtherSupplyFKSupply");
                else
                    businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Blocking, "Core.Supply.OtherSupply.Message.OtherSupplyFKSupply");
            }
        }
    }
}
