/*
 * Turns SQL foreign-key violations on SyncDeviceHistory into business violations. After the base
 * handling runs, each of three known constraint names adds a severe FKViolation with its own
 * message key. The violation is attached to a property of the entity when an entity is given, and
 * to the result as a whole when it is not.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Mobility;

namespace Lanlavik.PV.Core.Mobility
{
    /// <summary>
    /// Classe qui permet une reconnaissance des violations de données sur l'entité SyncDeviceHistory
    /// </summary>
    public class SqlDataExceptionHandlerSyncDeviceHistory : SqlDataExceptionHandler<SyncDeviceHistory>
    {
        /// <summary>
        /// Traitement des violations de clé étrangère
        /// </summary>
        /// <param name="err">Violation courante (cassure de contrainte) depuis SQL</param>
        /// <param name="entity">Entité de métier à l'origine de la violation</param>
        /// <param name="businessResult">BusinessResult pour la gestion des violations</param>
        public override void ForeignKeyAnalysis(SqlBusinessViolation err, SyncDeviceHistory entity, BusinessResult businessResult)
        {
            // The base analysis runs first, so the specific messages below are added on top of
            // whatever it records.
            base.ForeignKeyAnalysis(err, entity, businessResult);

            // The three checks are separate ifs, not else-ifs, so the constraint name is compared
            // against all three. The farm-group constraint is reported on the FolderId property,
            // not on a FarmGroupId property.
            if (err.ConstraintName == Lanlavik.PV.Common.DatabaseConstraint.SyncDeviceHistory.FK_SyncDeviceHistory_FarmGroup_FarmGroupId)
            {
                if (entity != null)
                {
                    businessResult.EntitiesRef[entity].PropertiesRef["FolderId"].Violations.Add(
                        BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.severe, "Core.Mobility.Message.SyncDeviceHistoryFKFolder");
                }
                else
                {
                    // With no entity there is no property entry to attach to, so the same
                    // violation goes to the result-level list.
                    businessResult.Violations.Add(
                        BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.severe, "Core.Mobility.Message.SyncDeviceHistoryFKFolder");
                }
            }

            // The task-instance constraint is reported against TaskPVLogId, with the TaskPVLog
            // message key.
            if (err.ConstraintName == Lanlavik.PV.Common.DatabaseConstraint.SyncDeviceHistory.FK_SyncDeviceHistory_TaskPVInstance_TaskPVInstanceId)
            {
                if (entity != null)
                {
                    businessResult.EntitiesRef[entity].PropertiesRef["TaskPVLogId"].Violations.Add(
                        BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.severe, "Core.Mobility.Message.SyncDeviceHistoryFKTaskPVLog");
                }
                else
                {
                    businessResult.Violations.Add(
                        BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.severe, "Core.Mobility.Message.SyncDeviceHistoryFKTaskPVLog");
                }
            }

            // The third-party constraint maps directly to the ThirdId property.
            if (err.ConstraintName == Lanlavik.PV.Common.DatabaseConstraint.SyncDeviceHistory.FK_SyncDeviceHistory_Third_ThirdId)
            {
                if (entity != null)
                {
                    businessResult.EntitiesRef[entity].PropertiesRef["ThirdId"].Violations.Add(
                        BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.severe, "Core.Mobility.Message.SyncDeviceHistoryFKThird");
                }
                else
                {
                    businessResult.Violations.Add(
                        BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.severe, "Core.Mobility.Message.SyncDeviceHistoryFKThird");
                }
            }
        }
    }
}
