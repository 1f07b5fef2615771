/*
 * Adds to the base foreign-key analysis for ActionHarvest a check on the harvest foreign key. A
 * parent Action is built around the entity so the error can be attached through a lambda path to
 * the first harvest's ProdFactId. Without an entity, the error is attached to the bare Action.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.Data.SqlClient;
using DbConstraint = Lanlavik.PV.Common.DatabaseConstraint;

namespace Lanlavik.PV.Core.Action
{
    public class SqlDataExceptionHandlerActionHarvest : SqlDataExceptionHandler<ActionHarvest>
    {
        #region " methods "

        public override void ForeignKeyAnalysis(SqlBusinessViolation err, ActionHarvest entity, BusinessResult businessResult)
        {
            base.ForeignKeyAnalysis(err, entity, businessResult);
            // Created even when entity is null, so the fallback lambda always points at a non-null
            // object whose Id keeps its default.
            Lanlavik.PV.Common.Action.Action action = new Lanlavik.PV.Common.Action.Action();

            if (entity != null)
            {
                action.Id = entity.ActionId;

                ActionHarvestCollection actionHarvests = new ActionHarvestCollection();
                actionHarvests.Add(entity);
                action.ActionHarvests = actionHarvests;
            }

            if (err.ConstraintName == DbConstraint.ActionHarvest.FK_ActionHarvest_Harvest_HarvestId)
            {
                if (entity != null)
                {
                    // ActionHarvests[0] is the entity itself, as it is the only item added above.
                    businessResult.AddError(() => action.ActionHarvests[0].ProdFactId, BusinessErrorKindsPV.SQL.FKViolation, "Core.Action.Message.ActionHarvestFKHarvest");
                }
                else
                {
                    businessResult.AddError(() => action, BusinessErrorKindsPV.SQL.FKViolation, "Core.Action.Message.ActionHarvestFKHarvest");
                }
            }
        }
        #endregion
    }
}
