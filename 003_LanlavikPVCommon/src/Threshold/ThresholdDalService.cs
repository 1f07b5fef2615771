using System.Globalization;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.ServiceModel.Configuration;

namespace Lanlavik.PV.Common.Threshold
{
    /// <summary>Serivce accès données pour le métier de seuil.</summary>
    public static class ThresholdDalService
    {
        /// <summary>
        /// Charger un seuil depuis la base.
        /// </summary>
        /// <param name="thresholdConcept">Eventuel filtre sur le type de seuil à récupérer</param>
        /// <param name="configurationType">Eventuel filtre sur la configuration de seuil à charger</param>
        /// <param name="isUserData">Flag pour indiquer si on doit positionner le domaine d'appel en domaine client</param>
        /// <param name="connect">Connexion</param>
        /// <param name="businessResult">Résultat des éventuelserreurs survenues pendant l'exécution</param>
        /// <returns>La collection des seuils</returns>
        public static ThresholdCollection LoadThresholds(ThresholdConcept? thresholdConcept, ConfigurationType? configurationType, bool isUserData, ConnectBase connect, BusinessResult businessResult)
        {
            // This stays null if the session throws before the reader runs. Otherwise it is always
            // a collection, which may be empty.
            ThresholdCollection resultCollection = null;
            // Si le résultat métier n'est pas initialisé, on l'initialise.
            if (businessResult == null)
                businessResult = new BusinessResult();
            // The session completes only if businessResult has no error. A null argument is
            // replaced locally, so those errors never reach the caller.
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
            {
                string selectStatement = @"SELECT PV.Threshold.Id AS Id
                                           , PV.Threshold.ThresholdConceptId AS ThresholdConceptId
                                           , PV.Threshold.ConfigurationTypeId AS ConfigurationTypeId
                                           , PV.Threshold.Value AS Value
                                           , PV.Threshold.BlockValue AS BlockValue
                                    FROM PV.Threshold
                                    WHERE PV.Threshold.DomainId = @DomainId";

                // ThresholdConcept.Unknown means no concept filter, the same as passing null. The
                // same condition must be repeated where the parameter is added, or the SQL and its
                // parameters fall out of step.
                if (thresholdConcept.HasValue && thresholdConcept != ThresholdConcept.Unknown)
                    selectStatement += " AND PV.Threshold.ThresholdConceptId = @ThresholdConceptId";

                if (configurationType.HasValue)
                    selectStatement += " AND PV.Threshold.ConfigurationTypeId = @ConfigurationTypeId";

                selectStatement += ";";

                using (DataAccessCommand command = session.CreateSqlCommand(selectStatement))
                {
                    command.Parameters.Clear();
                    // @DomainId is bound either to the company domain or to the shared domain. The
                    // query reads only one of the two on each call.
                    if (isUserData)
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    else
                        command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());

                    // The parameter value comes from the enum's data value parsed as an invariant
                    // int, not from its ordinal.
                    if (thresholdConcept.HasValue && thresholdConcept != ThresholdConcept.Unknown)
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@ThresholdConceptId", int.Parse(EnumHelper.GetDataValue<ThresholdConcept>(thresholdConcept.Value), CultureInfo.InvariantCulture)));

                    if (configurationType.HasValue)
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@ConfigurationTypeId", (int)configurationType.Value));

                    using (DataAccessReaderResult rs = command.ExecuteReader())
                    {
                        resultCollection = new ThresholdCollection(1);
                        while (rs.Read())
                        {
                            Threshold resultItem = new Threshold();
                            resultItem.ThresholdParameters = new ThresholdParameters();
                            resultItem.Id = SqlQueryService.GetGuidFromDataReader(rs, "Id");
                            resultItem.ThresholdParameters.ThresholdConceptId = SqlQueryService.GetInt32FromDataReader(rs, "ThresholdConceptId");
                            resultItem.ThresholdParameters.ConfigurationTypeId = SqlQueryService.GetInt32FromDataReader(rs, "ConfigurationTypeId");
                            resultItem.Value = SqlQueryService.GetInt32FromDataReader(rs, "Value");
                            resultItem.BlockValue = SqlQueryService.GetInt32FromDataReader(rs, "BlockValue");
                            resultCollection.Add(resultItem);
                        }
                    }
                }
                if (businessResult.IsSuccess)
                    session.Complete();
            }
            return resultCollection;
        }


        /// <summary>
        /// Charger un seuil depuis la base.
        /// </summary>
        /// <param name="thresholdConcept">Eventuel filtre sur le type de seuil à récupérer</param>
        /// <param name="configurationType">Eventuel filtre sur la configuration de seuil à charger</param>
        /// <param name="connect">Connexion</param>
        /// <param name="businessResult">Résultat des éventuels erreurs survenues pendant l'exécution</param>
        /// <returns>La collection des seuils</returns>
        public static ThresholdCollection LoadThresholds(ThresholdConcept? thresholdConcept, ConfigurationType? configurationType, ConnectBase connect, BusinessResult businessResult)
        {
            // The dictionary is keyed by ThresholdConceptId, so each concept keeps one threshold.
            // When no concept filter is used, every concept is merged.
            System.Collections.Generic.Dictionary<int, Threshold> dictTempResult = new System.Collections.Generic.Dictionary<int, Threshold>();

            // On va chercher d'abord les données entreprise
            ThresholdCollection dataResult = LoadThresholds(thresholdConcept, configurationType, true, connect, businessResult);
            if (dataResult != null)
            {
                foreach (Threshold item in dataResult)
                {
                    // If the company data holds several rows with the same concept, the last row
                    // read wins.
                    dictTempResult[item.ThresholdParameters.ThresholdConceptId] = item;
                }
            }

            // puis on va chercher les donnéesAdvizeh
            dataResult = LoadThresholds(thresholdConcept, configurationType, false, connect, businessResult);
            if (dataResult != null)
            {
                foreach (Threshold item in dataResult)
                {
                    // A shared-domain row is used only when the company has no value for that
                    // concept, so company values always take priority.
                    if (!dictTempResult.ContainsKey(item.ThresholdParameters.ThresholdConceptId))
                    {
                        dictTempResult[item.ThresholdParameters.ThresholdConceptId] = item;
                    }
                }
            }
            // The dictionary's value order is not guaranteed. Callers that take the first element
            // get a reliable result only when the load was filtered to a single concept.
            return new ThresholdCollection(dictTempResult.Values);
        }
    }
}
