/*
 * Turns a SQL foreign-key violation raised while saving DefaultFilterSettings into a business
 * error. ForeignKeyAnalysis compares the violated constraint name with three known keys: harvest
 * year, company link and farm link. On a match it adds an ERROR-level FKViolation with that key's
 * message. When an entity is given, the error is attached to the related property of that entity;
 * otherwise it goes on the result as a whole.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.DatabaseConstraint;
using Lanlavik.PV.Common.Settings;

namespace Lanlavik.PV.Core.Settings
{
	/// <summary>
	/// Gestion des exceptions d'accès aux données pour l'entité DefaultFilterSettings.
	/// </summary>
	public class SqlDataExceptionHandlerDefaultFilterSettings : SqlDataExceptionHandler<Lanlavik.PV.Common.Settings.DefaultFilterSettings>
	{
		/// <summary>
		/// Gestion des exceptions de contraintes.
		/// </summary>
		/// <param name="err">Erreur sous-jacente.</param>
		/// <param name="entity">Entité qui pose le problème.</param>
		/// <param name="businessResult">Contexte où renseigner l'erreur.</param>
		public override void ForeignKeyAnalysis(SqlBusinessViolation err, Lanlavik.PV.Common.Settings.DefaultFilterSettings entity, BusinessResult businessResult)
		{
            // A constraint name that matches none of the three checks adds nothing, leaving
            // businessResult unchanged.
            if (err.ConstraintName == Lanlavik.PV.Common.DatabaseConstraint.DefaultFilterSettings.FK_DefaultFilterSettings_HarvestYear_HarvestYearId)
            {
                if (entity != null)
                {
                    // Indexing EntitiesRef and then PropertiesRef places the error on the
                    // HarvestYearId property of this entity rather than on the entity as a whole.
                    businessResult.EntitiesRef[entity].PropertiesRef[MetaModel.DefaultFilterSettings.HarvestYearId].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.ERROR, Resources.Message.DefaultFilterSettingFKHarvestYear);
                }
                else
                {
                    businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.ERROR, Resources.Message.DefaultFilterSettingFKHarvestYear);
                }
            }
            // The company and farm keys are declared on the link tables
            // DefaultFilterSettings_Company and DefaultFilterSettings_Farm. Their errors therefore
            // go on the CompanyIds and FarmIds collections rather than on a single id.
            if (err.ConstraintName == DefaultFilterSettings_Company.FK_DefaultFilterSettings_Company_Company_CompanyId)
            {
                if (entity != null)
                {
                    businessResult.EntitiesRef[entity].PropertiesRef[MetaModel.DefaultFilterSettings.CompanyIds].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.ERROR, Resources.Message.DefaultFilterSetting_CompanyFKCompany);
                }
                else
                {
                    businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.ERROR, Resources.Message.DefaultFilterSetting_CompanyFKCompany);
                }
            }
            if (err.ConstraintName == DefaultFilterSettings_Farm.FK_DefaultFilterSettings_Farm_Farm_FarmId)
            {
                if (entity != null)
                {
                    businessResult.EntitiesRef[entity].PropertiesRef[MetaModel.DefaultFilterSettings.FarmIds].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.ERROR, Resources.Message.DefaultFilterSetting_FarmFKFarm);
                    // This return does the job of the else used in the two blocks above, so the
                    // farm error is added once, either on the entity or on the result.
                    return;
                }
                businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.ERROR, Resources.Message.DefaultFilterSetting_FarmFKFarm);
            }
        }
	}
}
