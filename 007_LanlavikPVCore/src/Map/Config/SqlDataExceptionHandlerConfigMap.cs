/*
 * Turns foreign-key errors from map configuration SQL into business violations. ForeignKeyAnalysis
 * compares the constraint name with three known constraints and adds an error whose message key
 * names the broken link. The violation goes on the entity's own entry when an entity is given,
 * else on the overall result; any other constraint adds nothing.
 */
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.Data;
using DatabaseConstraint = Lanlavik.PV.Common.DatabaseConstraint;

namespace Lanlavik.PV.Core.Map.Config
{
    /// <summary>
    /// The entity type is object, so any entity or null can be passed; MapRuleService creates a new
    /// instance for each SqlException it catches.
    /// </summary>
    public class SqlDataExceptionHandlerConfigMap : SqlDataExceptionHandler<object>
    {
        #region ForeignKeyAnalysis

        /// <summary>
        /// Processes the error due to used foreign key.
        /// </summary>
        /// <param name="err">the sql business violation.</param>
        /// <param name="entity">The sheet business kind.</param>
        /// <param name="businessResult">The business result to update</param>
        public override void ForeignKeyAnalysis(SqlBusinessViolation err, object entity, BusinessResult businessResult)
        {
            if (err.ConstraintName == DatabaseConstraint.MapCategory.FK_MapCategory_SheetCategory_SheetCategoryId)
            {
                // EntitiesRef[entity] attaches the violation to that entity, so a caller can tell
                // which item failed.
                if (entity != null)
                {
                    businessResult.EntitiesRef[entity].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Map.Config.ConfigMap.Message.MapCategoryDalFKSheetCategory");
                }
                else
                {
                    businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Map.Config.ConfigMap.Message.MapCategoryDalFKSheetCategory");
                }
            }
            else if (err.ConstraintName == DatabaseConstraint.MapCategorySheet.FK_MapCategorySheet_MapCategory_MapCategoryId)
            {
                if (entity != null)
                {
                    businessResult.EntitiesRef[entity].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Map.Config.ConfigMap.Message.MapCategorySheetDalFKMapCategory");
                }
                else
                {
                    businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Map.Config.ConfigMap.Message.MapCategorySheetDalFKMapCategory");
                }
            }
            else if (err.ConstraintName == DatabaseConstraint.MapCategorySheet.FK_MapCategorySheet_Sheet_SheetId)
            {
                // Same pattern as the two branches above, with the key for a missing sheet.
                if (entity != null)
                {
                    businessResult.EntitiesRef[entity].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Map.Config.ConfigMap.Message.MapCategorySheetDalFKSheet");
                }
                else
                {
                    businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Map.Config.ConfigMap.Message.MapCategorySheetDalFKSheet");
                }
            }
        }
        #endregion
    }
}
