/*
 * Turns SQL foreign key failures on plot settings into business violations. Only the constraint
 * that links plot settings to Third is matched, and any other constraint name adds nothing. The
 * error goes to the entity's own violations or to the overall result.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Settings;
using DatabaseConstraint = Lanlavik.PV.Common.DatabaseConstraint;

namespace Lanlavik.PV.Core.Settings
{
    public class SqlDataExceptionHandlerPlotSettings : SqlDataExceptionHandler<PlotSettings>
    {
        /// <summary>Evaluation of foreign key violations</summary>
                public override void ForeignKeyAnalysis(SqlBusinessViolation err, Lanlavik.PV.Common.Settings.PlotSettings entity, BusinessResult businessResult)
        {
            if (err.ConstraintName == DatabaseConstraint.PlotSettings.FK_PlotSettings_Third_ThirdId)
            {
                // With no entity to attach to, the same message key is recorded on the
                // result-level violation list.
                if (entity != null)
                    businessResult.EntitiesRef[entity].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Settings.Message.FieldSettingFKThird");
                else
                    businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Settings.Message.FieldSettingFKThird");
            }
        }

    }
}
