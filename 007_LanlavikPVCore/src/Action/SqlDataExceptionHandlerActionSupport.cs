/*
 * Reports a violation of the ActionSupport to Action foreign key for any entity derived from
 * ActionSupport. The violation goes on the entity when one is given, otherwise on the result
 * itself. Other constraint names add nothing here. The non-generic subclass fixes TEntity to
 * ActionSupport and only delegates to this logic.
 */
using System;
using Lanlavik.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.Data.SqlClient;
using DbConstraint = Lanlavik.PV.Common.DatabaseConstraint;

namespace Lanlavik.PV.Core.Action
{
    public class SqlDataExceptionHandlerActionSupport<TEntity> : SqlDataExceptionHandler<TEntity> where TEntity : ActionSupport
    {
        public override void ForeignKeyAnalysis(SqlBusinessViolation err, TEntity entity, BusinessResult businessResult)
        {
            if (err.ConstraintName == DbConstraint.ActionSupport.FK_ActionSupport_Action_ActionId)
            {
                if (entity != null)
                {
                    businessResult.EntitiesRef[entity].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Action.Message.ActionSupportFKAction");
                    // Returning here keeps the same violation from also being added at result
                    // level.
                    return;
                }
                businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Action.Message.ActionSupportFKAction");
            }
        }
    }


    public class SqlDataExceptionHandlerActionSupport : SqlDataExceptionHandlerActionSupport<ActionSupport>
    {
        #region " methods "
        /// <summary>
        /// Adds no checks of its own; everything comes from the generic base.
        /// </summary>
        public override void ForeignKeyAnalysis(SqlBusinessViolation err, ActionSupport entity, BusinessResult businessResult)
        {
            base.ForeignKeyAnalysis(err, entity, businessResult);
        }
        #endregion
    }
}
