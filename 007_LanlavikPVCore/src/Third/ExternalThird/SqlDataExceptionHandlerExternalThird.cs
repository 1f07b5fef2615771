/*
 * Converts foreign-key violations raised while saving an ExternalThird into business violations.
 * The base third analysis runs first; then three ExternalThird constraint names are matched, and
 * each match adds an Error-level FKViolation either on a property of the entity's Description or,
 * when no entity is given, on the result itself.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.DatabaseConstraint;
using Lanlavik.PV.Common.Third.ExternalThird;

namespace Lanlavik.PV.Core.Third.ExternalThird;

public class SqlDataExceptionHandlerExternalThird : SqlDataExceptionHandlerThird<Common.Third.ExternalThird.ExternalThird>
{
    /// <summary>
    /// The checks are independent ifs, so the base handler and this override can each add a
    /// violation for the same error.
    /// </summary>
    public override void ForeignKeyAnalysis(SqlBusinessViolation err, Common.Third.ExternalThird.ExternalThird entity, BusinessResult businessResult)
    {
        // Runs first so that constraints shared by all thirds are handled by the base class.
        base.ForeignKeyAnalysis(err, entity, businessResult);

        if (err.ConstraintName == Common.DatabaseConstraint.ExternalThird.FK_ExternalThird_Company_CompanyId)
        {
            if (entity != null)
            {
                businessResult.EntitiesRef[entity].PropertiesRef["Description"].EntityChildRef[entity.Description] // Identify the exact ExternalThirdDescription instance
                              .PropertiesRef["CompanyId"].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, FKViolationMessage);
            }
            else
            {
                // Without an entity there is no property path to build, so the violation is
                // attached at result level.
                businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, FKViolationMessage);
            }
        }

        if (err.ConstraintName == Common.DatabaseConstraint.ExternalThird.FK_ExternalThird_Third_ExternalThirdId)
        {
            if (entity != null)
            {
                // A failure on this constraint is reported on the FarmGroupId property of the
                // Description.
                businessResult.EntitiesRef[entity].PropertiesRef["Description"].EntityChildRef[entity.Description] // Identify the exact ExternalThirdDescription instance
                              .PropertiesRef["FarmGroupId"].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, FKViolationMessage);
            }
            else
            {
                businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, FKViolationMessage);
            }
        }

        // Farm group references are attached to the same FarmGroupId property as the constraint
        // above.
        if (err.ConstraintName == Common.DatabaseConstraint.ExternalThird.FK_ExternalThird_FarmGroup_FarmGroupId)
        {
            if (entity != null)
            {
                businessResult.EntitiesRef[entity].PropertiesRef["Description"].EntityChildRef[entity.Description] // Identify the exact ExternalThirdDescription instance
                              .PropertiesRef["FarmGroupId"].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, FKViolationMessage);
            }
            else
            {
                businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, FKViolationMessage);
            }
        }
    }
}
