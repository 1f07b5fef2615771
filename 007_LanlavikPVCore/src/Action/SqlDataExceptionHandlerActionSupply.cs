/*
 * Turns a foreign key violation raised while saving an ActionSupply into a business violation with
 * a matching message. When the entity is known, the violation is attached to a property of that
 * supply inside a minimal Action, so the error points at the right child row. Without an entity it
 * goes to the result's general violations. Only the supply, target and treatment kind constraints
 * are handled; any other constraint adds nothing.
 */
using Lanlavik.PV.Common.Action;
using System;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.Data.Internal;
using Lanlavik.PV.Common.DatabaseConstraint;
using Lanlavik.PV.Common.DalTools;
using ActionSupply = Lanlavik.PV.Common.Action.ActionSupply;

namespace Lanlavik.PV.Core.Action
{
    using PV = global::Lanlavik.PV.Core.Action.PVSchema;

    public sealed class SqlDataExceptionHandlerActionSupply : SqlDataExceptionHandler<ActionSupply>
    {
        public override void ForeignKeyAnalysis(SqlBusinessViolation err, ActionSupply entity, BusinessResult businessResult)
        {
            if (entity != null)
            {
                // This Action only serves as the key into EntitiesRef, so it needs just the Id of
                // the supply's own action.
                Common.Action.Action action = new Common.Action.Action();
                action.Id = entity.ActionId;
                //Attention on sauvegarde uniquement l'ActionSupply principale pas les sous-choses nécessite donc de ne pas recharger ces autres morceaux, en une fois n'arrive pas à être incluant
                action.ActionSupplies = new ActionSupplyCollection();
                action.ActionSupplies.Add(entity);
                // The constraint name decides which supply property receives the violation and
                // which message is used.
                if (err.ConstraintName.Equals(Common.DatabaseConstraint.ActionSupply.FK_ActionSupply_Supply_SupplyId))
                {
                    // Path: this action, then its ActionSupplies property, then this supply as a
                    // child, then the property that holds the supply reference.
                    businessResult.EntitiesRef[action].PropertiesRef[PV.Action.Properties.ActionSupplies]
                        .EntityChildRef[entity].PropertiesRef[PV.ActionSupport_ProdFact.Properties.ProdFactId].Violations
                        .Add(new BusinessViolation(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, Core.Action.Label.Message.ActionSupplyFKSupplyId));
                }
                else if (err.ConstraintName.Equals(Common.DatabaseConstraint.ActionSupply.FK_ActionSupply_Target_TargetId))
                {
                    businessResult.EntitiesRef[action].PropertiesRef[PV.Action.Properties.ActionSupplies]
                        .EntityChildRef[entity].PropertiesRef[PV.ActionSupport_ProdFact.Properties.ActionSupplyTargetId].Violations
                        .Add(new BusinessViolation(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, Core.Action.Label.Message.ActionSupplyFKTargetId));
                }
                else if (err.ConstraintName.Equals(Common.DatabaseConstraint.ActionSupply.FK_ActionSupply_TreatmentKind_TreatmentKindId))
                {
                    businessResult.EntitiesRef[action].PropertiesRef[PV.Action.Properties.ActionSupplies]
                        .EntityChildRef[entity].PropertiesRef[PV.ActionSupport_ProdFact.Properties.ActionSupplyTreatmentKindId].Violations
                        .Add(new BusinessViolation(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, Core.Action.Label.Message.ActionSupplyFKTreatmentKindId));
                }
            }
            else
            {
                // With no entity there is no child row to attach to, so the same three messages
                // are added at result level.
                if (err.ConstraintName.Equals(Common.DatabaseConstraint.ActionSupply.FK_ActionSupply_Supply_SupplyId))
                {
                    businessResult.Violations
                        .Add(new BusinessViolation(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, Core.Action.Label.Message.ActionSupplyFKSupplyId));
                }
                else if (err.ConstraintName.Equals(Common.DatabaseConstraint.ActionSupply.FK_ActionSupply_Target_TargetId))
                {
                    businessResult.Violations
                        .Add(new BusinessViolation(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, Core.Action.Label.Message.ActionSupplyFKTargetId));
                }
                else if (err.ConstraintName.Equals(Common.DatabaseConstraint.ActionSupply.FK_ActionSupply_TreatmentKind_TreatmentKindId))
                {
                    businessResult.Violations
                        .Add(new BusinessViolation(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, Core.Action.Label.Message.ActionSupplyFKTreatmentKindId));
                }
            }
        }
    }
}
