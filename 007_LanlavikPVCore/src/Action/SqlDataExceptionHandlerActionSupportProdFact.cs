/*
 * Maps foreign-key violations from the equipment, third, harvest, supply and supply batch number
 * tables onto an ActionSupportProdFact. Failures of constraints that point to these referenced
 * records are reported on ProdFactId. The four constraints named for ActionSupport
 * SupportId_ActionId_DomainId are reported on SupportId and also set HasUnexistingSupportIdError,
 * which the caller can read after analysis. The base analysis is not called, and unknown
 * constraint names add nothing.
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
    public class SqlDataExceptionHandlerActionSupportProdFact : SqlDataExceptionHandler<ActionSupportProdFact>
    {
        #region " methods "

        /// <summary>
        /// Set to true only, and nothing in this class resets it, so a reused handler instance
        /// keeps reporting true.
        /// </summary>
        public bool HasUnexistingSupportIdError { get; private set; }

        public override void ForeignKeyAnalysis(SqlBusinessViolation err, ActionSupportProdFact entity, BusinessResult businessResult)
        {
            if (err.ConstraintName == DbConstraint.ActionSupport_Equipment.FK_ActionSupport_Equipment_Equipment_EquipmentId)
            {
                // Each match returns at once, so at most one violation is added per call from
                // these checks.
                AddViolation(entity, "ProdFactId", "Core.Action.Message.ActionSupportEquipmentFKEquipment", businessResult);
                return;
            }
            if (err.ConstraintName == DbConstraint.ActionSupport_Third.FK_ActionSupport_Third_Third_ThirdId)
            {
                AddViolation(entity, "ProdFactId", "Core.Action.Message.ActionSupportThirdFKThird", businessResult);
                return;
            }
            if (err.ConstraintName == DbConstraint.ActionSupport_Harvest.FK_ActionSupport_Harvest_Harvest_HarvestId)
            {
                AddViolation(entity, "ProdFactId", "Core.Action.Message.ActionSupportHarvestFKHarvest", businessResult);
                return;
            }
            if (err.ConstraintName == DbConstraint.ActionSupport_Supply.FK_ActionSupport_Supply_Supply_SupplyId)
            {
                AddViolation(entity, "ProdFactId", "Core.Action.Message.ActionSupportSupplyFKSupply", businessResult);
                return;
            }
            // Both supply foreign keys map to the same message, so the caller cannot tell them
            // apart.
            if (err.ConstraintName == DbConstraint.ActionSupply.FK_ActionSupply_Supply_SupplyId)
            {
                AddViolation(entity, "ProdFactId", "Core.Action.Message.ActionSupportSupplyFKSupply", businessResult);
                return;
            }
            if (err.ConstraintName == DbConstraint.ActionSupply_SupplyBatchNumber.FK_ActionSupply_SupplyBatchNumber_SupplyBatchNumber_SupplyBatchNumberId)
            {
                AddViolation(entity, "ProdFactId", "Core.Action.Message.ActionSupplyFKSupplyBatchNumber", businessResult);
                return;
            }
            // Tested last and without a return, since nothing follows it.
            if (err.ConstraintName == DbConstraint.ActionSupport_Equipment.FK_ActionSupport_Equipment_ActionSupport_SupportId_ActionId_DomainId
                || err.ConstraintName == DbConstraint.ActionSupport_Supply.FK_ActionSupport_Supply_ActionSupport_SupportId_ActionId_DomainId
                || err.ConstraintName == DbConstraint.ActionSupport_Harvest.FK_ActionSupport_Harvest_ActionSupport_SupportId_ActionId_DomainId
                || err.ConstraintName == DbConstraint.ActionSupport_Third.FK_ActionSupport_Third_ActionSupport_SupportId_ActionId_DomainId)
            {
                AddViolation(entity, "SupportId", "Core.Action.Message.ActionSupportProdFactFKSupportId", businessResult);
                HasUnexistingSupportIdError = true;
            }
        }

        /// <summary>
        /// Public and static, so it can be used without a handler instance; when entity is null the
        /// violation goes on the result itself, and propertyName is ignored.
        /// </summary>
        public static void AddViolation(ActionSupportProdFact entity, string propertyName, string message, BusinessResult businessResult)
        {
            if (entity != null)
            {
                businessResult.EntitiesRef[entity].PropertiesRef[propertyName].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, message);
            }
            else
            {
                businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, message);
            }
        }
        #endregion
    }
}
