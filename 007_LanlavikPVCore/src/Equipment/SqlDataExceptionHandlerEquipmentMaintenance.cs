/*
 * Turns SQL foreign-key violations raised while writing equipment maintenances, and their
 * farm-labor, supplier and supply rows, into business violations on a BusinessResult. Each handler
 * overrides ForeignKeyAnalysis for one entity type and compares the violated constraint name with
 * known constraint constants; a name that matches none of them adds nothing. The maintenance
 * handler, which the maintenance service uses to type its data sessions, attaches the violation to
 * the matching property of the entity when one is given, and to the result itself otherwise. The
 * three child handlers always add a result-level error.
 */
using Lanlavik.PV.Common.DalTools;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using System;
using DatabaseConstraint = Lanlavik.PV.Common.DatabaseConstraint;

namespace Lanlavik.PV.Core.Equipment
{
    /// <summary>Exception spécifique sur l'entretien des équipements.</summary>
    public class SqlDataExceptionHandlerEquipmentMaintenance : SqlDataExceptionHandler<Common.Equipment.EquipmentMaintenance>
    {
        /// <summary>Analyse ce que nous fournit le résultat de la requête en cas d'exception de type "SqlBusinessViolation" (cf. BDD) (les ForeignKey).</summary>
        /// <param name="err">Exception capturée lors de l'exécution de la commande par le Driver SQL.</param>
        /// <param name="entity">Entité.</param>
        /// <param name="businessResult">Résultat de la requête.</param>
        public override void ForeignKeyAnalysis(SqlBusinessViolation err, PV.Common.Equipment.EquipmentMaintenance entity, BusinessResult businessResult)
        {
            // Three independent if blocks, one for each foreign key of the maintenance row
            // (equipment, harvest year, operation); each constraint maps to the property that
            // holds that key.
            if (err.ConstraintName == DatabaseConstraint.EquipmentMaintenance.FK_EquipmentMaintenance_Equipment_EquipmentId)
            {
                // With an entity, the error is recorded under that entity and under the property
                // named by the string key, which ties it to that field of that maintenance.
                if (entity != null)
                {
                    businessResult.EntitiesRef[entity].PropertiesRef["EquipmentId"].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Equipment.EquipmentMaintenance.EquipmentMaintenanceFKEquipmentId");
                }
                else
                {
                    // Without an entity, the same message key is added at result level, so the
                    // violation is still reported.
                    businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Equipment.EquipmentMaintenance.EquipmentMaintenanceFKEquipmentId");
                }
            }

            // Harvest-year reference: same pattern, keyed on HarvestYearId.
            if (err.ConstraintName == DatabaseConstraint.EquipmentMaintenance.FK_EquipmentMaintenance_HarvestYear_HarvestYearId)
            {
                if (entity != null)
                {
                    businessResult.EntitiesRef[entity].PropertiesRef["HarvestYearId"].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Equipment.EquipmentMaintenance.EquipmentMaintenanceFKHarvestYearId");
                }
                else
                {
                    businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Equipment.EquipmentMaintenance.EquipmentMaintenanceFKHarvestYearId");
                }
            }

            // Operation reference: same pattern, keyed on OperationId.
            if (err.ConstraintName == DatabaseConstraint.EquipmentMaintenance.FK_EquipmentMaintenance_Operation_OperationId)
            {
                if (entity != null)
                {
                    businessResult.EntitiesRef[entity].PropertiesRef["OperationId"].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Equipment.EquipmentMaintenance.EquipmentMaintenanceFKOperationId");
                }
                else
                {
                    businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Equipment.EquipmentMaintenance.EquipmentMaintenanceFKOperationId");
                }
            }
        }
    }

    /// <summary>
    /// Handles foreign-key violations on maintenance farm-labor rows; only the farm-labor reference
    /// is recognised.
    /// </summary>
    public sealed class SqlDataExceptionHandlerEquipmentMaintenanceFarmLabor : SqlDataExceptionHandler<Common.Equipment.EquipmentMaintenanceFarmLabor>
    {
        public override void ForeignKeyAnalysis(SqlBusinessViolation err, PV.Common.Equipment.EquipmentMaintenanceFarmLabor entity, BusinessResult businessResult)
        {
            if (err.ConstraintName == DatabaseConstraint.EquipmentMaintenanceFarmLabor.FK_EquipmentMaintenanceFarmLabor_FarmLabor_FarmLaborId)
            {
                // AddError is used whatever the entity argument is, so this error is never tied to
                // a particular row or property.
                businessResult.AddError(BusinessErrorKindsPV.SQL.FKViolation, "Core.Equipment.EquipmentMaintenance.EquipmentMaintenanceFarmLaborFKFarmLaborId");
            }
        }
    }

    /// <summary>
    /// Supplier rows: only the reference to the third party is recognised, and any other constraint
    /// name adds nothing.
    /// </summary>
    public sealed class SqlDataExceptionHandlerEquipmentMaintenanceSupplier : SqlDataExceptionHandler<Common.Equipment.EquipmentMaintenanceSupplier>
    {
        /// <summary>Analyse ce que nous fournit le résultat de la requête en cas d'exception de type "SqlBusinessViolation" (cf. BDD) (les ForeignKey).</summary>
        /// <param name="err">Exception capturée lors de l'exécution de la commande par le Driver SQL.</param>
        /// <param name="entity">Entité.</param>
        /// <param name="businessResult">Résultat de la requête.</param>
        public override void ForeignKeyAnalysis(SqlBusinessViolation err, PV.Common.Equipment.EquipmentMaintenanceSupplier entity, BusinessResult businessResult)
        {
            if (err.ConstraintName == DatabaseConstraint.EquipmentMaintenanceSupplier.FK_EquipmentMaintenanceSupplier_Third_ThirdId)
            {
                businessResult.AddError(BusinessErrorKindsPV.SQL.FKViolation, "Core.Equipment.EquipmentMaintenance.EquipmentMaintenanceSupplierFKThirdId");
            }
        }
    }

    /// <summary>
    /// Supply rows: only the other-supply reference is recognised, again as a result-level error.
    /// </summary>
    public sealed class SqlDataExceptionHandlerEquipmentMaintenanceSupply : SqlDataExceptionHandler<Common.Equipment.EquipmentMaintenanceSupply>
    {
        public override void ForeignKeyAnalysis(SqlBusinessViolation err, PV.Common.Equipment.EquipmentMaintenanceSupply entity, BusinessResult businessResult)
        {
            if (err.ConstraintName == DatabaseConstraint.EquipmentMaintenanceSupply.FK_EquipmentMaintenanceSupply_OtherSupply_OtherSupplyId)
            {
                businessResult.AddError(BusinessErrorKindsPV.SQL.FKViolation, "Core.Equipment.EquipmentMaintenance.EquipmentMaintenanceSupplyFKOtherSupplyId");
            }
        }
    }
}
