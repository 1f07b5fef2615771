/*
 * Checks that a treatment kind's name is not already used by another treatment kind of the current
 * domain. It does this by querying PV.TreatmentKind and turning a returned row into an Error
 * violation on Name. It always returns a new BusinessResult, so callers must merge it into their
 * own result.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List.TreatmentKind;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.List.TreatmentKind
{
    /// <summary>
    /// Service des rgles de gestion des types de traitement.
    /// </summary>
    public static class TreatmentKindRuleService
    {
        #region CheckNameUnicity
        /// <summary>
        /// Vrifie l'unicit du nom d'un type de traitement.
        /// </summary>
        /// <param name="treatmentKind">Type de traitement.</param>
        /// <returns>Rsultat mtier.</returns>
        public static BusinessResult CheckNameUnicity(Lanlavik.PV.Common.List.TreatmentKind.TreatmentKind treatmentKind)
        {
            // The same result is also handed to the data access session.
            BusinessResult businessResult = new BusinessResult();
            // Excluding the row's own Id means saving an existing treatment kind under its
            // unchanged name does not count as a duplicate.
            string sqlRequest = @"SELECT 1
                                FROM PV.TreatmentKind AS TreatmentKind
                                WHERE TreatmentKind.DomainId = @DomainId
                                AND TreatmentKind.Name = @Name
                                AND TreatmentKind.Id <> @Id";

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(businessResult))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(sqlRequest))
                {
                    // The domain parameter limits the comparison to names within the current
                    // domain.
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.SetParam("@Name", treatmentKind.Name);
                    command.SetParam("@Id", treatmentKind.Id);

                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        // Only the first row is read, so there is at most one violation; for
                        // example, two other kinds named "A" still produce a single error.
                        if (reader.Read())
                        {
                            // The conflicting name is passed as the message argument.
                            businessResult.EntitiesRef[treatmentKind].PropertiesRef["Name"].Violations.Add(BusinessErrorKindsPV.EntityRef.Unicity, BusinessViolationLevel.Error, "Core.Import.WizardImportForm.LogTreatmentKindNameNotUnique", treatmentKind.Name);
                        }
                    }
                }
            }

            // The result has no violations when the name is free.
            return businessResult;
        }
        #endregion CheckNameUnicity
    }
}
