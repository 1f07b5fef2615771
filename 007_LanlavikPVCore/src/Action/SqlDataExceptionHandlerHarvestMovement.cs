/*
 * Maps foreign key violations raised while writing harvest movements to business error messages
 * added to the BusinessResult.
 */
namespace Lanlavik.PV.Core.Action
{
    using Lanlavik.Data;
    using Lanlavik.Data.SqlClient;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.Action;
    using Lanlavik.PV.Common.DalTools;
    using DatabaseConstraint = Lanlavik.PV.Common.DatabaseConstraint;

    /// <summary>
    /// Gestionnaire d'exception pour les mouvements de récolte
    /// </summary>
    public class SqlDataExceptionHandlerHarvestMovement : SqlDataExceptionHandler<HarvestMovement>
    {
        /// <summary>
        /// Only two constraint names get a message here; any other foreign key constraint adds
        /// nothing from this override.
        /// </summary>
        public override void ForeignKeyAnalysis(SqlBusinessViolation err, HarvestMovement entity, BusinessResult businessResult)
        {
            // The movement must refer to an existing harvest line with the same action, support,
            // harvest and domain.
            if (err.ConstraintName == DatabaseConstraint.ActionSupport_HarvestMovement.FK_ActionSupport_HarvestMovement_ActionSupport_Harvest_ActionId_SupportId_HarvestId_DomainId)
            {
                businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Action.Message.HarvestMovementFKActionSupportHarvest");
            }

            if (err.ConstraintName == DatabaseConstraint.ActionSupport_HarvestMovement.FK_ActionSupport_HarvestMovement_Third_ThirdId)
            {
                businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Action.Message.HarvestMovementFKThird");
            }
        }
    }
}
