/*
 * Turns a SQL foreign-key violation raised while saving ParcelsGenerationSettings into a business
 * error. It matches the constraint name against the domain key or the third key and adds an
 * ERROR-level FKViolation with the message for that key. The error goes on the entity itself when
 * one is given, and on the result as a whole when entity is null.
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
	/// Gestion des exceptions d'accès aux données pour l'entité ParcelsGenerationSettings.
	/// </summary>
    public class SqlDataExceptionHandlerParcelsGenerationSettings : SqlDataExceptionHandler<Lanlavik.PV.Common.Settings.ParcelsGenerationSettings>
	{
		/// <summary>
		/// Gestion des exceptions de contraintes.
		/// </summary>
		/// <param name="err">Erreur sous-jacente.</param>
		/// <param name="entity">Entité qui pose le problème.</param>
		/// <param name="businessResult">Contexte où renseigner l'erreur.</param>
		public override void ForeignKeyAnalysis(SqlBusinessViolation err, Lanlavik.PV.Common.Settings.ParcelsGenerationSettings entity, BusinessResult businessResult)
		{
            // Constraint names that match neither key add nothing to businessResult.
            if (err.ConstraintName == Lanlavik.PV.Common.DatabaseConstraint.ParcelsGenerationSettings.FK_ParcelsGenerationSettings_Domain_DomainId)
            {
                if (entity != null)
                {
                    // The violation is attached to the entity as a whole, not to one of its
                    // properties.
                    businessResult.EntitiesRef[entity].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.ERROR, Resources.Message.ParcelsGenerationSettingFKDomain);
                }
                else
                {
                    businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.ERROR, Resources.Message.ParcelsGenerationSettingFKDomain);
                }
            }

            if (err.ConstraintName == Lanlavik.PV.Common.DatabaseConstraint.ParcelsGenerationSettings.FK_ParcelsGenerationSettings_Third_ThirdId)
            {
                if (entity != null)
                {
                    businessResult.EntitiesRef[entity].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.ERROR, Resources.Message.ParcelsGenerationSettingFKThird);
                    // This return does the job of an else, so the third error is added only once.
                    return;
                }
                businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.ERROR, Resources.Message.ParcelsGenerationSettingFKThird);
            }
        }            
	}
}
