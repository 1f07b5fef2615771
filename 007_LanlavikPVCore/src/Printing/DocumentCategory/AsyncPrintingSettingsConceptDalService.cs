using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Printing.Document;
using Lanlavik.PV.Common.Settings;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Printing.DocumentCategory
{
    /// <summary>
    /// Cette classe permet le CRUD sur les lignes de concept du paramétrage des éditions asynchrones.
    /// </summary>
    public static class AsyncPrintingSettingsConceptDalService {
        /// <summary> 
        /// Chargement des objets lignes de paramétrage des éditions asynchrones
        /// </summary>
        /// <param name="asyncPrintingSettingsId">Identifiant du paramétrage</param>
        /// <param name="connect">Connection.</param>
        /// <returns>
        /// Retourne le résultat de l'action.
        /// </returns>
        /// <exception cref="SqlDataExceptionHandler">Si une erreur survient lors de l'action.</exception>
        public static BusinessResult<List<AsyncPrintingSettingsConcept>> Load(Guid asyncPrintingSettingsId, ConnectBase connect) {
            // A Guid is a value type and never null, so this guard cannot reject a value. An empty
            // Guid passes through.
            ParameterHelper.CheckNullParameter(asyncPrintingSettingsId, "Id du paramétrage des éditions asynchrones");

            BusinessResult<List<AsyncPrintingSettingsConcept>> result = new BusinessResult<List<AsyncPrintingSettingsConcept>>();

            string query = @"SELECT ConceptId, 
                                    ValueId 
                             FROM PV.AsyncPrintingSettings_Concept
                             WHERE AsyncPrintingSettingsId = @AsyncPrintingSettingsId";

            using (DataAccessSession<SqlDataExceptionHandlerAsyncPrintingSettings> session = new DataAccessSession<SqlDataExceptionHandlerAsyncPrintingSettings>(connect, result)) {
                using (DataAccessCommand command = session.CreateSqlCommand(query)) {
                    // When the id is empty, @AsyncPrintingSettingsId is never bound and the query
                    // fails as executed, which the session's exception handler reports in result.
                    if (!asyncPrintingSettingsId.IsNullOrEmpty()) {
                        command.SetParam("@AsyncPrintingSettingsId", asyncPrintingSettingsId);
                    }

                    using (DataAccessReaderResult reader = command.ExecuteReader()) {
                        while (reader.Read()) {
                            // The list is created lazily, so Value stays null when no rows match,
                            // not an empty list. Callers must handle null.
                            if (result.Value == null)
                            {
                                result.Value = new List<AsyncPrintingSettingsConcept>();
                            }

                            result.Value.Add(new AsyncPrintingSettingsConcept()
                            {
                                AsyncPrintingSettingsId = asyncPrintingSettingsId,
                                Concept = (Concept)reader.GetValue<Int32>("ConceptId"),
                                ValueId = reader.GetGuidValue("ValueId")
                            });
                        }
                    }
                }
                // The session is completed only on success. Otherwise it is disposed without
                // Complete.
                if (result.IsSuccess) {
                    session.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Ajout d'un objet ligne de paramétrage des éditions asynchrones.
        /// </summary>
        /// <param name="asyncPrintingSettingsConcept">Ligne de paramétrage des éditions asynchrones.</param>
        /// <param name="connect">Connection.</param>
        /// <returns>
        /// Retourne le résultat de l'action.
        /// </returns>
        /// <exception cref="SqlDataExceptionHandler">Si une erreur survient lors de l'action.</exception>
        public static BusinessResult Add(AsyncPrintingSettingsConcept asyncPrintingSettingsConcept, ConnectBase connect) {
            ParameterHelper.CheckNullParameter(asyncPrintingSettingsConcept, "Paramétrage des éditions asynchrones");

            BusinessResult result = new BusinessResult();
            using (DataAccessSession<SqlDataExceptionHandlerAsyncPrintingSettings> session = new DataAccessSession<SqlDataExceptionHandlerAsyncPrintingSettings>(connect, result)) {
                #region Ajout de la ligne de paramétrage des éditions asynchrones.

                string query =
                    @"INSERT INTO PV.AsyncPrintingSettings_Concept
                                                (AsyncPrintingSettingsId, ConceptId, DomainId, ValueId)
                                            VALUES
                                                (@AsyncPrintingSettingsId, @ConceptId, @DomainId, @ValueId);";

                using (DataAccessCommand command = session.CreateSqlCommand(query)) {
                    //Paramètres obligatoires.

                    command.SetParam("@AsyncPrintingSettingsId", asyncPrintingSettingsConcept.AsyncPrintingSettingsId);
                    command.SetParam("@ConceptId", (Int32)asyncPrintingSettingsConcept.Concept);
                    // DomainId comes from the ambient current domain, not from the concept object.
                    // Load does not filter on it.
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    command.SetParam("@ValueId", asyncPrintingSettingsConcept.ValueId);

                    // There is no existence check, so duplicates depend on the table's constraints
                    // and surface through the exception handler in result.
                    command.ExecuteNonQuery();
                }

                #endregion Ajout de la ligne de paramétrage des éditions asynchrones.

                if (result.IsSuccess) {
                    session.Complete();
                }
            }
            return result;
        }

        /// <summary> 
        /// Supprimer les lignes de paramétrage des éditions asynchrones
        /// </summary>
        /// <param name="asyncPrintingSettingsId">Id du paramétrage des éditions asynchrones.</param>
        /// <param name="connect">Connection.</param>
        /// <returns>
        /// Retourne le résultat de l'action.
        /// </returns>
        /// <exception cref="SqlDataExceptionHandler">Si une erreur survient lors de l'action.</exception>
        public static BusinessResult Delete(Guid asyncPrintingSettingsId, ConnectBase connect)
        {
            ParameterHelper.CheckNullParameter(asyncPrintingSettingsId, "Id du paramétrage des éditions asynchrones");

            BusinessResult result = new BusinessResult();
            using (DataAccessSession<SqlDataExceptionHandlerAsyncPrintingSettings> session = new DataAccessSession<SqlDataExceptionHandlerAsyncPrintingSettings>(connect, result)) {
                // This removes every concept row of the settings, across all domains. Zero
                // matching rows is not an error.
                using (DataAccessCommand command = session.CreateSqlCommand("DELETE PV.AsyncPrintingSettings_Concept WHERE AsyncPrintingSettingsId=@Id;"))
                {
                    command.SetParam("@Id", asyncPrintingSettingsId);
                    command.ExecuteNonQuery();
                }

                if (result.IsSuccess) {
                    session.Complete();
                }
            }
            return result;
        }
    }
}
