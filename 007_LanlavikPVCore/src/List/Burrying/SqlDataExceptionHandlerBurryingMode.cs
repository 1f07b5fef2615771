using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List.Burrying;
using ExceptionViolation=Lanlavik.Data.SqlClient.SqlBusinessViolation;
using Lanlavik.Data;

namespace Lanlavik.PV.Core.List.Burrying
{
    /// <summary>
    /// Gestionnaire des exceptions sur la mise à jour des modes d'enfouissement.
    /// </summary>
    public class SqlDataExceptionHandlerBurryingMode : SqlDataExceptionHandler<BurryingMode>
    {
        /// <summary>
        /// Analyse une clé étrangère.
        /// </summary>
        /// <param name="err">Violation constatée.</param>
        /// <param name="entity">Objet à l'origine de la violation.</param>
        /// <param name="businessResult">Le résultat us BusinessResult</param>
        public override void ForeignKeyAnalysis(ExceptionViolation err, BurryingMode entity, BusinessResult businessResult)
        {

            // Analyse en fonction de la contrainte
            if (err.ConstraintName == Lanlavik.PV.Common.DatabaseConstraint.BurryingMode.FK_BurryingMode_BurryingMode_NationalId)
            {
                // The entity can be null, so the violation falls back to the global level.
                if (entity != null)
                {
                    // The error is attached to NationalId, the column covered by the
                    // self-referencing key.
                    businessResult.EntitiesRef[entity].PropertiesRef["NationalId"].Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error, "Core.List.Burrying.Message.BurryingModeFKBurryingMode");
                }
                else
                {
                    businessResult.Violations.Add(BusinessErrorKindsPV.SQL.FKViolation, BusinessViolationLevel.Error,
                                             "Core.List.Burrying.Message.BurryingModeFKBurryingMode");
                }
            }

        }

    }
}
