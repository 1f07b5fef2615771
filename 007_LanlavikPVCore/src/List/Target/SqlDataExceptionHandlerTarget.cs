using Lanlavik.Data;
using Lanlavik.Data.SqlClient;

using Lanlavik.PV.Common.DalTools;

using Lanlavik.PV.Common.List.Target;

namespace Lanlavik.PV.Core.List.Target
{
    /// <summary>
    /// Defines a class as the helper of the SQL exceptions for the target entity type entity.
    /// </summary>
    /// <seealso cref="Lanlavik.PV.Common.DalTools.SqlDataExceptionHandler&lt;Lanlavik.PV.Common.List.Target.Target>" />
    /// 
    public class SqlDataExceptionHandlerTarget : SqlDataExceptionHandler<Common.List.Target.Target>
    {
        /// <summary>
        /// Manages FK constraint.
        /// </summary>
        /// <param name="err"> SQL error. </param>
        /// <param name="entity"> A Target entity. Must be not null. </param>
        /// <param name="businessResult"> Business results, on which exceptions will be added. </param>
        public override void ForeignKeyAnalysis(SqlBusinessViolation err, Common.List.Target.Target entity, BusinessResult businessResult)
        {
            // Only this NationalId foreign key is translated; other constraints add no violation
            // in this override.
            if (err.ConstraintName == Common.DatabaseConstraint.Target.FK_Target_Target_NationalId)
            {
                if (entity != null)
                {
                    // With a known entity, the message is attached to its NationalId property so
                    // the user sees which field caused the refusal.
                    businessResult.EntitiesRef[entity].PropertiesRef[nameof(Common.List.Target.Target.NationalId)].Violations.Add(
                        BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error,
                        "Core.List.Target.Message.TargetDalFKTarget");
                }
                else
                {
                    // Without an entity, the same message is attached to the result as a whole.
                    businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error,
                     "Core.List.Target.Message.TargetDalFKTarget");
                }
            }
        }
    }
}
