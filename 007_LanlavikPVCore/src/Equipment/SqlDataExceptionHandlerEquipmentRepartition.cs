/*
 * Maps foreign-key violations raised while writing equipment repartitions to business violations;
 * EquipmentRepartitionService types the sessions of its Merge and CreateFromHarvestYears with this
 * handler. The violated constraint name is compared with the equipment, harvest-year and farm
 * foreign keys. On a match, the message is attached to the entity's matching property when an
 * entity is given, or to the result itself when it is null; unknown constraint names add nothing.
 */
using Lanlavik.PV.Common.DalTools;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;

namespace Lanlavik.PV.Core.Equipment
{
    using DatabaseConstraint = Lanlavik.PV.Common.DatabaseConstraint;
    /// <summary>
    /// Exceptions spécifiques aux répartitions d'équipements.
    /// </summary>
    public class SqlDataExceptionHandlerEquipmentRepartition : SqlDataExceptionHandler<PV.Common.Equipment.EquipmentRepartition>
    {
        /// <summary>Analyse ce que nous fournit le résultat de la requête en cas d'exception de type "SqlBusinessViolation" (cf. BDD) (les ForeignKey).</summary>
        /// <param name="err">Exception capturée lors de l'exécution de la commande par le Driver SQL.</param>
        /// <param name="entity">Entité.</param>
        /// <param name="businessResult">Résultat de la requête.</param>
        public override void ForeignKeyAnalysis(SqlBusinessViolation err, PV.Common.Equipment.EquipmentRepartition entity, BusinessResult businessResult)
        {
            // Equipment reference: with an entity, the violation goes under its EquipmentId
            // property, so it points at the repartition row and field concerned.
            if (err.ConstraintName == DatabaseConstraint.EquipmentRepartition.FK_EquipmentRepartition_Equipment_EquipmentId)
            {
                if (entity != null)
                {
                    businessResult.EntitiesRef[entity].PropertiesRef["EquipmentId"].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Equipment.EquipmentRepartition.EquipmentRepartitionFKEquipmentId");
                }
                else
                {
                    businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Equipment.EquipmentRepartition.EquipmentRepartitionFKEquipmentId");
                }
            }

            // Harvest-year reference, recorded under HarvestYearId, or at result level when there
            // is no entity.
            if (err.ConstraintName == DatabaseConstraint.EquipmentRepartition.FK_EquipmentRepartition_HarvestYear_HarvestYearId)
            {
                if (entity != null)
                {
                    businessResult.EntitiesRef[entity].PropertiesRef["HarvestYearId"].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Equipment.EquipmentRepartition.EquipmentRepartitionFKHarvestYearId");
                }
                else
                {
                    businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Equipment.EquipmentRepartition.EquipmentRepartitionFKHarvestYearId");
                }
            }

            // Farm reference, recorded under FarmId; this is the key that the maintenance
            // handler's operation check has no counterpart for.
            if (err.ConstraintName == DatabaseConstraint.EquipmentRepartition.FK_EquipmentRepartition_Farm_FarmId)
            {
                if (entity != null)
                {
                    businessResult.EntitiesRef[entity].PropertiesRef["FarmId"].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Equipment.EquipmentRepartition.EquipmentRepartitionFKFarmId");
                }
                else
                {
                    // A null entity falls back to the result's own violation list, so the error is
                    // not lost.
                    businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Equipment.EquipmentRepartition.EquipmentRepartitionFKFarmId");
                }
            }
        }
    }
}
