/*
 * Reports ActionPlot foreign-key violations after the base ActionSupport handler has checked the
 * action foreign key. Three more constraints are tested, and each match adds an error-level
 * violation. With an entity, the violation goes on a property path: a synthetic parent Action
 * keyed in EntitiesRef, then its ActionPlots, then this plot. Without an entity, it goes on the
 * result's own Violations. The synthetic Action carries only the entity's ActionId and a one-item
 * ActionPlots list.
 */
using System;
using Lanlavik.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.Resources;
using DbConstraint = Lanlavik.PV.Common.DatabaseConstraint;

namespace Lanlavik.PV.Core.Action
{
    public class SqlDataExceptionHandlerActionPlot : SqlDataExceptionHandlerActionSupport<ActionPlot>
    {
        #region " methods "

        public override void ForeignKeyAnalysis(SqlBusinessViolation err, ActionPlot entity, BusinessResult businessResult)
        {
            base.ForeignKeyAnalysis(err, entity, businessResult);
            // Stays null when entity is null; it is only read in the branches that require an
            // entity.
            Lanlavik.PV.Common.Action.Action action = null;

            if (entity != null)
            {
                action = new Lanlavik.PV.Common.Action.Action();
                action.Id = entity.ActionId;

                ActionPlotCollection actionPlots = new ActionPlotCollection();
                actionPlots.Add(entity);
                action.ActionPlots = actionPlots;
            }

            // A growth stage foreign-key failure is reported on the plot's GrowthStageId.
            if (err.ConstraintName == DbConstraint.ActionSupport.FK_ActionSupport_GrowthStage_GrowthStageId)
            {
                if (entity != null)
                {
                    businessResult.EntitiesRef[action].PropertiesRef["ActionPlots"].EntityChildRef[entity].PropertiesRef["GrowthStageId"].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Action.Message.ActionPlotFKGrowthStage");
                }
                else
                {
                    businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Action.Message.ActionPlotFKGrowthStage");
                }
            }

            // A support foreign-key failure is reported on PlotId with the support message.
            if (err.ConstraintName == DbConstraint.ActionSupport.FK_ActionSupport_Support_SupportId)
            {
                if (entity != null)
                {
                    businessResult.EntitiesRef[action].PropertiesRef["ActionPlots"].EntityChildRef[entity].PropertiesRef["PlotId"].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Action.Message.ActionSupportFKSupportPlot");
                }
                else
                {
                    businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Action.Message.ActionSupportFKSupportPlot");
                }
            }

            // The PlotResult plot foreign key shares the PlotId property and message with the
            // support foreign key above, so both cases look the same to the caller.
            if (err.ConstraintName == DbConstraint.PlotResult.FK_PlotResult_Plot_PlotId)
            {
                if (entity != null)
                {
                    businessResult.EntitiesRef[action].PropertiesRef["ActionPlots"].EntityChildRef[entity].PropertiesRef["PlotId"].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Action.Message.ActionSupportFKSupportPlot");
                }
                else
                {
                    businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Action.Message.ActionSupportFKSupportPlot");
                }
            }
        }
        #endregion
    }
}
