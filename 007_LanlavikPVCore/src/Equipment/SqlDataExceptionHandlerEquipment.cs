using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Core;
using Lanlavik.PV.Common.Equipment;
using Lanlavik.PV.Core.Equipment;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common;


namespace Lanlavik.PV.Core.Equipment
{
    /// <summary>
    /// Classe : Classe de gestion des analyses des erreurs de données des clés étrangères du business d'un matériel.<br></br>
    /// Date de création : 26/09/2016<br></br>
    /// </summary>
    public class SqlDataExceptionHandlerEquipment : SqlDataExceptionHandler<PV.Common.Equipment.Equipment>
    {
        #region Protected Methods
        /// <summary>
        /// Permet d'effectuer l'analyse des erreurs de données des clés étrangères du business d'un matériel.
        /// </summary>
        /// <param name="err">Erreurs de données</param>
        /// <param name="entity">Entité</param>
        /// <param name="businessResult">Résultat de la validation des règles du métier</param>
        public override void ForeignKeyAnalysis(SqlBusinessViolation err, PV.Common.Equipment.Equipment entity, BusinessResult businessResult)
        {
            // Each constraint is tested in its own if rather than an else-if chain, so a name
            // matching none of the four adds nothing and no violation is reported for it.
            if (err.ConstraintName == PV.Common.DatabaseConstraint.Equipment.FK_Equipment_Company_CompanyId)
            {
                // With an entity the violation is attached to that entity's entry in EntitiesRef,
                // so it is shown against the record; without one it falls back to the result's
                // global violations.
                if (entity != null)
                {
                    // The message is passed as a resource key, not as text, so it is localized
                    // where the result is displayed; the key must exist in the resources.
                    businessResult.EntitiesRef[entity].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Equipment.Message.EquipmentDalFKCompany");
                }
                else
                {
                    businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Equipment.Message.EquipmentDalFKCompany");
                }
            }
            // Farm group and company are separate references on a machine, each with its own
            // constraint and message, so the user can tell which owner link is invalid.
            if (err.ConstraintName == PV.Common.DatabaseConstraint.Equipment.FK_Equipment_FarmGroup_FarmGroupId)
            {
                if (entity != null)
                {
                    businessResult.EntitiesRef[entity].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Equipment.Message.EquipmentDalFKFarmGroup");
                }
                else
                {
                    businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Equipment.Message.EquipmentDalFKFarmGroup");
                }
            }
            // The capacity unit reference gets its own message key so the user knows which field
            // to correct.
            if (err.ConstraintName == PV.Common.DatabaseConstraint.Equipment.FK_Equipment_Unit_CapacityUnitId)
            {
                if (entity != null)
                {
                    businessResult.EntitiesRef[entity].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Equipment.Message.EquipmentDalFKUnit");
                }
                else
                {
                    businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Equipment.Message.EquipmentDalFKUnit");
                }
            }
            // An image reference that does not resolve gets its own message key, again naming the
            // field at fault.
            if (err.ConstraintName == PV.Common.DatabaseConstraint.Equipment.FK_Equipment_Image_ImageId)
            {
                if (entity != null)
                {
                    businessResult.EntitiesRef[entity].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Equipment.Message.EquipmentDalFKImage");
                }
                else
                {
                    businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Equipment.Message.EquipmentDalFKImage");
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// Classe : Classe de gestion des analyses des erreurs de données des clés étrangères du business de l'Achat d'un matériel.<br></br>
    /// Date de création : 23/01/2017<br></br>
    /// </summary>
    public class SqlDataExceptionHandlerEquipmentPurchase : SqlDataExceptionHandler<PV.Common.Equipment.Equipment>
    {
        #region Protected Methods
        /// <summary>
        /// Permet d'effectuer l'analyse des erreurs de données des clés étrangères du business d'Achat d'un matériel.
        /// </summary>
        /// <param name="err">Erreurs de données</param>
        /// <param name="entity">Entité</param>
        /// <param name="businessResult">Résultat de la validation des règles du métier</param>
        public override void ForeignKeyAnalysis(SqlBusinessViolation err, PV.Common.Equipment.Equipment entity, BusinessResult businessResult)
        {
            // Purchase violations are attached to a named property rather than to the whole
            // entity, so the message appears next to the field; the string passed to PropertiesRef
            // must match the property name.
            if (err.ConstraintName == PV.Common.DatabaseConstraint.EquipmentPurchase.FK_EquipmentPurchase_Equipment_EquipmentId)
            {
                // The handler is typed on the machine entity, so on this path the violation is
                // filed under that machine's entry, against the named property.
                if (entity != null)
                {
                    businessResult.EntitiesRef[entity].PropertiesRef["EquipmentId"].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Equipment.EquipmentPurchase.EquipmentPurchaseFKEquipmentId");
                }
                else
                {
                    businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Equipment.EquipmentPurchase.EquipmentPurchaseFKEquipmentId");
                }
            }
            // A harvest year that does not exist in the database gets a message naming the harvest
            // year field.
            if (err.ConstraintName == PV.Common.DatabaseConstraint.EquipmentPurchase.FK_EquipmentPurchase_HarvestYear_HarvestYearId)
            {
                if (entity != null)
                {
                    businessResult.EntitiesRef[entity].PropertiesRef["HarvestYearId"].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Equipment.EquipmentPurchase.EquipmentPurchaseFKHarvestYearId");
                }
                else
                {
                    businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.Equipment.EquipmentPurchase.EquipmentPurchaseFKHarvestYearId");
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// Classe : Classe de gestion des analyses des erreurs de données des clés étrangères du business d'un type de materiel.<br></br>
    /// Date de création : 03/02/2017<br></br>
    /// </summary>
    public class SqlDataExceptionHandlerEquipmentGuidance : SqlDataExceptionHandler<EquipmentGuidance>
    {
        #region Protected Methods
        /// <summary>
        /// Permet d'effectuer l'analyse des erreurs de données des clés étrangères du business d'un type de materiel.
        /// </summary>
        /// <param name="err">Erreurs de données</param>
        /// <param name="entity">Entité</param>
        /// <param name="businessResult">Résultat de la validation des règles du métier</param>
        public override void ForeignKeyAnalysis(SqlBusinessViolation err, EquipmentGuidance entity, BusinessResult businessResult)
        {
            // Only the machine reference is analysed for guidance records, and it uses the shared
            // base message rather than a dedicated resource key.
            if (err.ConstraintName == PV.Common.DatabaseConstraint.EquipmentGuidance.FK_EquipmentGuidance_Equipment_EquipmentId)
            {
                if (entity != null)
                {
                    // Keyed on the EquipmentId property so the error appears next to the machine
                    // selection.
                    businessResult.EntitiesRef[entity].PropertiesRef["EquipmentId"].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, base.FKViolationMessage);
                }
                else
                {
                    businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, base.FKViolationMessage);
                }
            }
        }
        #endregion
    }
}
