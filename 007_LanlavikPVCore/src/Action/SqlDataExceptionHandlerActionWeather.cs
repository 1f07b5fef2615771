/*
 * Turns a violation of the ActionWeather-to-Action foreign key into a result-level business
 * violation with its own message. The entity is never read, and any other constraint adds nothing.
 */
using Lanlavik.PV.Common.Action;
using System;

using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.Data.Internal;
using Lanlavik.PV.Common.DatabaseConstraint;
using Lanlavik.PV.Common.DalTools;
using ActionWeather = Lanlavik.PV.Common.Action.ActionWeather;

namespace Lanlavik.PV.Core.Action
{
    public class SqlDataExceptionHandlerActionWeather : SqlDataExceptionHandler<ActionWeather>
    {
        public override void ForeignKeyAnalysis(SqlBusinessViolation err, ActionWeather entity, BusinessResult businessResult)
        {
            // Ordinal string comparison, so the constraint name has to match exactly.
            if (err.ConstraintName == Common.DatabaseConstraint.ActionWeather.FK_ActionWeather_Action_ActionId)
            {
                businessResult.Violations
                    .Add(new BusinessViolation(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, Core.Action.Label.Message.ActionWeatherFKAction));
            }
        }
    }
}
