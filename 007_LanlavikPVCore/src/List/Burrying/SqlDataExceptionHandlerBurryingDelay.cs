using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List.Burrying;
using ExceptionViolation=Lanlavik.Data.SqlClient.SqlBusinessViolation;
using Lanlavik.Data;

namespace Lanlavik.PV.Core.List.Burrying
{
    /// <summary>
    /// Gestionnaire des exceptions sur la mise à jour des délais d'enfouissements.
    /// </summary>
    public class SqlDataExceptionHandlerBurryingDelay : SqlDataExceptionHandler<BurryingDelay>
    {
        /// <summary>
        /// Analyse une clé étrangère.
        /// </summary>
        /// <param name="err">Violation constatée.</param>
        /// <param name="entity">Objet à l'origine de la violation.</param>
        /// <param name="businessResult">Le résultat us BusinessResult</param>
        public override void ForeignKeyAnalysis(ExceptionViolation err, BurryingDelay entity, BusinessResult businessResult)
        {

            // Analyse en fonction de la contrainte
            if (err.ConstraintName == Lanlavik.PV.Common.DatabaseConstraint.BurryingDelay.FK_BurryingDelay_BurryingDelay_NationalId)
            {
                // The entity can be null, for example when a failure comes from a batch operation
                // that has no single entity.
                if (entity != null)
                {
                    // The error is attached to NationalId, the column named by the constraint, so
                    // the UI can highlight that field.
                    businessResult.EntitiesRef[entity].PropertiesRef["NationalId"].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.List.Burrying.Message.BurryingDelayFKBurryingDelay");
                }
                else
                {
                    // With no entity, the violation is added at the global level.
                    businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error,
                                             "Core.List.Burrying.Message.BurryingDelayFKBurryingDelay");
                }
            }

        }
    }
}
