/*
 * Matches imported plots, cities and legal statuses with records already in the database, and sets
 * on each item a recognition state, an association id and the business or support id it resolves
 * to. Each public method opens its own new transaction and connection and walks its input list.
 * The "Asso" methods look for stored import associations through SearchValuesInAssociation, which
 * tries the user's farm group first and then the generic, group-less associations. The "Ortho"
 * methods query the business tables directly, and for each item they count the matching rows. One
 * row gives OK, several give ToRaise, and none give ToAdd. SupportsRecognitionAssoPlot falls back
 * to SupportsRecognitionOrtho for plots whose association is marked as still to be recognised.
 */
namespace Lanlavik.PV.Core.Import
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using System.Transactions;

    using Lanlavik;
    using Lanlavik.Data;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.DalTools;
    using Lanlavik.PV.Common.Import;
    using Lanlavik.Progiciel.Data;
    using Lanlavik.ServiceModel;

    using Microsoft.Data.SqlClient;

    /// <summary>
    /// Helper pour la composant de DAL de recognition
    /// </summary>
    public partial class RecognitionDalService
    {
        /// <summary>
        /// Rapprochement d'une liste de parcelles avec le socle
        /// </summary>
        /// <param name="datas">liste de parcelle à rapprocher.</param>
        /// <param name="importId">Id de l'import.</param>
        /// <param name="keys">liste des clé de rapprochement (code parcelle, nom exploitation, etc..)>.</param>
        /// <returns>liste des parcelles rapprochées</returns>
        public BusinessResult<List<SupportRecognition>> SupportsRecognitionAssoPlot(List<SupportRecognition> datas, Guid importId, List<string> keys)
        {
            // This result is handed to each association lookup for its violation check, and it can
            // be replaced by the result of SupportsRecognitionOrtho. Its Value is overwritten with
            // the input list at the end in every case.
            BusinessResult<List<SupportRecognition>> result = new BusinessResult<List<SupportRecognition>>();

            ParameterHelper.CheckNullParameter(datas, "datas");

            string queryPlotId = string.Empty;
            #region variable
            
            Dictionary<string, string> values;

            FindedAssociation recognition;

            #endregion

            #region Requête

            #region Plot

            // Resolves the support of a plot found through an association. Both the current domain
            // and the Lanlavik domain are accepted, and only the plot id narrows the match.
            queryPlotId =
                @"   SELECT PV.Plot.SupportId 
                                FROM PV.Plot 
                                WHERE PV.Plot.DomainId IN (@DomainId, @LanlavikDomainId)
                                AND Id = @PlotId;";
            #endregion

            #endregion

            // RequiresNew gives this method its own transaction whatever scope the caller has. The
            // nested lookups join it through their own scopes, which use
            // TransactionScopeOption.Required.
            using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (Connect connect = new Connect())
                {
                    try
                    {
                        connect.Open();
                        foreach (SupportRecognition data in datas)
                        {
                            values = new Dictionary<string, string>();
                            // The association key is the plot code with the farm id and the
                            // harvest year id appended, as text. For example, code "P12" yields
                            // "P12" followed by both Guids in their default hyphenated form.
                            values.Add("VAR_PLOT_NAME", data.PlotCode + data.FarmId.ToString() + data.HarvestYearId.ToString());
                            recognition = SearchValuesInAssociation(values, Concept.Plot, importId, connect, result);

                            // si aucune association trouvée, on recherche en non-spécifique exploitation
                            if (recognition == null)
                            {
                                values = new Dictionary<string, string>();
                                // This second lookup uses the same key, but the empty Guid
                                // replaces the farm id, so it matches associations that were
                                // stored without a farm.
                                values.Add("VAR_PLOT_NAME", data.PlotCode + Guid.Empty.ToString() + data.HarvestYearId.ToString());
                                recognition = SearchValuesInAssociation(values,  Concept.Plot, importId, connect, result);
                            }

                            // Si une association sur la parcelle est trouvé
                            if (recognition != null)
                            {
                                // An association can hold this marker instead of a plot id. The
                                // plot is then searched again directly with the caller's keys
                                // rather than taken from the association.
                                if (recognition.BusinessId == EnumHelperPV.StringValueOf(RecoImported.ToRecognise))
                                {
                                    List<SupportRecognition> supportList = new List<SupportRecognition>();
                                    supportList.Add(data);
                                    // The method's result variable is replaced here, so the
                                    // lookups for the plots after this one receive this new result
                                    // object.
                                    result = SupportsRecognitionOrtho(supportList, keys);

                                    // SupportsRecognitionOrtho returns the list it was given, so
                                    // Value[0] is this same data object, which that call has
                                    // already updated.
                                    data.State = result.Value[0].State;
                                    data.SupportId = result.Value[0].SupportId;
                                }
                                else
                                {
                                    // Here BusinessId holds a plot id. If it is not a valid Guid,
                                    // the Guid constructor below throws a FormatException, and the
                                    // catch below does not handle it.
                                    data.AssociationId = recognition.AssociationId;
                                    data.State = recognition.State;

                                    // Looks up the support of the associated plot, in the current
                                    // domain or the Lanlavik domain.
                                    using (SqlCommand command = connect.CreateSqlCommand(queryPlotId))
                                    {
                                        command.Parameters.Clear();
                                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                                        command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                                        // PlotId comes from the association and not from the
                                        // imported row, so the support follows the plot the
                                        // association points to.
                                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@PlotId", new Guid(recognition.BusinessId)));

                                        using (SqlDataReader dataReader = command.ExecuteReader())
                                        {
                                            // Only the first row is used. With no row the
                                            // support id is left unset.
                                            if (dataReader.Read())
                                            {
                                                data.SupportId = SqlQueryService.GetGuidFromDataReader(dataReader, "SupportId");
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // When neither the farm-specific lookup nor the farm-less lookup
                                // matches, the plot gets a new association id and is marked to be
                                // added.
                                data.AssociationId = Guid.NewGuid();
                                data.State = RecognitionState.ToAdd;
                            }
                        }

                        // Complete is reached only when every plot was processed without error.
                        // After a SqlException the scope is disposed without it and the
                        // transaction is rolled back.
                        transactionScope.Complete();
                    }
                    catch (SqlException sqlException)
                    {
                        // The SQL error is recorded in the result instead of being thrown. The
                        // method then still returns the list, and any plots processed before the
                        // error keep their new states.
                        new SqlDataExceptionHandler<object>().Analyze(sqlException, result);
                    }
                }
            }

            // The list always comes back with the same items and order as the input, and each item
            // is updated in place.
            result.Value = datas;
            return result;
        }

        /// <summary>
        /// Rapprochement d'une liste de parcelles avec le socle
        /// </summary>
        /// <param name="datas">liste de parcelle à rapprocher.</param>
        /// <param name="keys">liste des clé de rapprochement (code parcelle, nom exploitation, etc..)>.</param>
        /// <returns>liste des parcelles rapprochées</returns>
        public BusinessResult<List<SupportRecognition>> SupportsRecognitionOrtho(List<SupportRecognition> datas, List<string> keys)
        {
            // Both lists are required. An empty keys list is allowed, and it yields a query
            // limited to the domain and the plot-kind filter.
            ParameterHelper.CheckNullParameter(datas, "datas");
            ParameterHelper.CheckNullParameter(keys, "keys");

            string queryPlot;
            SqlCommand commandPlot;

            SupportRecognition support = null;

            int noDataTrouve = 0;

            BusinessResult<List<SupportRecognition>> result = new BusinessResult<List<SupportRecognition>>();

            #region Transaction

            // Complete is called after the try block, so the scope is completed even when a
            // SqlException was caught and recorded in the result.
            using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (Connect connect = new Connect())
                {
                    try
                    {
                        connect.Open();
                        foreach (SupportRecognition data in datas)
                        {
                            StringBuilder queryKey = new StringBuilder();
                            // Items that are already OK are skipped and keep their current support
                            // id. Every other item is searched again and always gets a new state.
                            if (data.State != RecognitionState.OK)
                            {
                                // A fresh StringBuilder is used for each item, so clauses from the
                                // previous plot never carry over into this query.
                                queryPlot = ComputeQuerySupport(keys, ref queryKey);
                                using (commandPlot = connect.CreateSqlCommand(queryPlot))
                                {
                                    // Ajout des paramètres de la requête
                                    commandPlot.Parameters.Clear();
                                    commandPlot.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                                    commandPlot.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                                    // PlotCode, FarmId and HarvestYearId are always bound even
                                    // when the keys leave them out of the query. Only @PlotId is
                                    // conditional, because the query names it only for that key.
                                    commandPlot.Parameters.Add(SqlQueryService.CreateStringParameter("@PlotCode", data.PlotCode, false));
                                    if (keys.Contains("VAR_SUPPORT_PLOTID"))
                                    {
                                        commandPlot.Parameters.Add(SqlQueryService.CreateGuidParameter("@PlotId", data.PlotId));
                                    }

                                    commandPlot.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", data.FarmId));
                                    commandPlot.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", data.HarvestYearId));
                                    // Plots whose PVPlotKindId equals this value are excluded by
                                    // the query built in ComputeQuerySupport.
                                    commandPlot.Parameters.Add(SqlQueryService.CreateIntParameter("@Trace", 16));

                                    // The item is marked ToAdd before the read, and the row count
                                    // below then settles the final state.
                                    data.State = RecognitionState.ToAdd;
                                    using (SqlDataReader dataReaderPlot = commandPlot.ExecuteReader())
                                    {
                                        noDataTrouve = 0;
                                        support = new SupportRecognition();
                                        // Every row increments the count and overwrites the
                                        // support id, so only the last row's id is kept. It is
                                        // used only when exactly one row came back.
                                        while (dataReaderPlot.Read())
                                        {
                                            noDataTrouve++;
                                            support.SupportId = SqlQueryService.GetGuidFromDataReader(dataReaderPlot, "SupportId");
                                            support.State = RecognitionState.OK;
                                        }

                                        // A count of 1 copies the support id and OK state onto the
                                        // item. A count of 2 or more, for example 3 plots sharing
                                        // the code, marks it ToRaise. A count of 0 leaves it
                                        // ToAdd.
                                        if (noDataTrouve != 0)
                                        {
                                            if (noDataTrouve == 1)
                                            {
                                                if (noDataTrouve == 1)
                                                {
                                                    data.SupportId = support.SupportId;
                                                    data.State = support.State;
                                                }
                                            }
                                            else
                                            {
                                                // La recherche a retourné plusieurs résultats => on bascule en "à lever"
                                                data.State = RecognitionState.ToRaise;
                                            }
                                        }
                                        else
                                        {
                                            // La recherche n'a retourné aucun résultat, donc élément à ajouter
                                            data.State = RecognitionState.ToAdd;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (SqlException sqlException)
                    {
                        new SqlDataExceptionHandler<object>().Analyze(sqlException, result);
                    }
                }

                transactionScope.Complete();
            }

            #endregion

            // The same list instance is returned. Callers such as SupportsRecognitionAssoPlot rely
            // on this to read the updated item back at index 0.
            result.Value = datas;
            return result;
        }

        #region SupportsRecognitionOrtho: Private

        /// <summary>
        /// Calculer la query pour la recherche de supports
        /// </summary>
        /// <param name="keys"> liste des clé de recherche</param>
        /// <param name="queryKey">requete de la recherche</param>
        /// <returns>requête dz recherche de support</returns>
        private static string ComputeQuerySupport(List<string> keys, ref StringBuilder queryKey)
        {
             // Each known key adds one AND clause, and unknown keys are ignored. VAR_FARM_SIRET
             // and VAR_FARM_NAME both filter on the farm id, so listing both gives the same clause
             // twice.
             foreach (string key in keys)
             {
                 switch (key)
                 {
                     // For example, the keys VAR_SUPPORT_CODE and VAR_HARVESTYEAR_NAME give " AND
                     // PV.Plot.Code = @PlotCode AND PV.Plot.HarvestYearId = @HarvestYearId". The
                     // clauses follow the order of the keys.
                     case "VAR_SUPPORT_CODE":
                         queryKey.Append(@" AND PV.Plot.Code = @PlotCode");
                         break;
                     
                     case "VAR_SUPPORT_PLOTID":
                         queryKey.Append(@" AND PV.Plot.Id = @PlotId");
                         break;

                     case "VAR_FARM_SIRET":
                     case "VAR_FARM_NAME":
                         queryKey.Append(@" AND PV.Plot.FarmId = @FarmId");
                         break;

                     case "VAR_HARVESTYEAR_NAME":
                         queryKey.Append(@" AND PV.Plot.HarvestYearId = @HarvestYearId");
                         break;
                 }
             }

            // This query filters on @DomainId alone. The clauses gathered in queryKey are appended
            // after the kind filter, and the statement ends with a semicolon.
            return  @"  SELECT PV.Plot.SupportId 
                                            FROM PV.Plot
                                            WHERE (PV.Plot.DomainId = @DomainId)
                                            AND PV.Plot.PVPlotKindId <> @Trace
                                            " + queryKey + ";";
        }

        #endregion

        #region Private

        /// <summary>
        /// Lance la recherche dans les Associations
        /// </summary>
        /// <param name="values">dictionnaire cle/valeur de recherche</param>
        /// <param name="concept">concept sur lequel porte la recherche</param>
        /// <param name="importId">Id de l'import</param>
        /// <param name="connect">Connexion à la base IP</param>
        /// <param name="businessResult">The business result.</param>
        /// <returns>
        /// description de la reconnaissance trouvée
        /// </returns>
        private FindedAssociation SearchValuesInAssociation(Dictionary<string, string> values, Concept concept, Guid importId, Connect connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(connect, "connect");
            ParameterHelper.CheckNullParameter(values, "values");
            ParameterHelper.CheckNullParameter(concept, "concept");
            ParameterHelper.CheckNullParameter(importId, "importId");
            // With no result supplied, a local one is used. It has no violations, so both searches
            // below can run.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            FindedAssociation recognition = null;
            ThirdUserKind searchType = ThirdUserKind.None;

            #region Recherche Association Spécifique

            // The farm-group-specific search runs only when the connection's needed kind is
            // Specific. It is scoped to the farm group returned by UserFarmGroupId.
            if (!businessResult.HasViolations() && (this.NeededThirdUserKind(connect) == ThirdUserKind.Specific))
            {
                searchType = ThirdUserKind.Specific;
                recognition = InternalSearchValuesInAssociation(values, concept, this.UserFarmGroupId(connect), importId, connect);
            }

            #endregion

            #region Recherche Association generique

            // Recherche Non-spécifique lancée si object non trouvé en spécifique
            if (!businessResult.HasViolations())
            {
                // The generic search, with no farm group, runs when the needed kind is NotSpecific
                // or when nothing was found so far. This also covers a kind that is neither
                // Specific nor NotSpecific. If it runs, its result replaces the earlier one, which
                // can only be null at that point.
                if (this.NeededThirdUserKind(connect) == ThirdUserKind.NotSpecific || (recognition == null))
                {
                    searchType = ThirdUserKind.NotSpecific;
                    recognition = InternalSearchValuesInAssociation(values, concept, null, importId, connect);
                }
            }

            // When a match came from a search of a kind other than the one needed, for example a
            // Specific user matched through the generic search, the caller gets a new association
            // id instead of the found one. BusinessId and State are kept.
            if (this.NeededThirdUserKind(connect) != searchType)
            {
                if (recognition != null)
                {
                    recognition.AssociationId = Guid.NewGuid();
                }
            }

            #endregion

            // This is null when no search ran, because the result already had violations, or when
            // no search matched.
            return recognition;
        }

        /// <summary>
        /// Lance la recherche dans les Associations en fonction du rucomp et du type de recherche (validé ou à valider)
        /// </summary>
        /// <param name="values">dictionnaire cle/valeur de recherche</param>
        /// <param name="concept">concept sur lequel porte la recherche</param>
        /// <param name="farmGroupId">Id du RucompGroup (reduit à exploitant en Spécifique)</param>
        /// <param name="importId">Id de l'import</param>
        /// <param name="connect">connexion à la db</param>
        /// <returns>
        /// description de la reconnaissance trouvée
        /// </returns>
        private static FindedAssociation InternalSearchValuesInAssociation(Dictionary<string, string> values, Concept concept, Guid? farmGroupId, Guid importId, Connect connect)
        {
            FindedAssociation recognition = null;
            string sourceIdField = string.Empty;
            string variableStaticRef = string.Empty;
            bool hasVariables = false;

            // The query selects the association id and the business id, which is returned as a
            // string. Callers parse it as a Guid or an int depending on the concept.
            StringBuilder sqlString = new StringBuilder(
                @"SELECT Id as Id, BusinessId as BusinessId
                                    FROM PV.IEAssociatedItem ");

            // {0} is the 1-based index of a variable and {1} is the column its join hangs from.
            // Each join requires one variable with the given code and value on the same associated
            // item.
            const string JoinToVariable = @" INNER JOIN PV.IEAssociatedItem_Variable V{0} ON (V{0}.IEAssociatedItemId = {1}
                                                        AND V{0}.DomainId = @DomainId
                                                        AND V{0}.VariableId = (SELECT Id FROM PV.Variable WHERE Code = @VarCode{0})
                                                        AND V{0}.Value = @VarValue{0}) ";

            // Associations are scoped to the domain, the concept and the import. The farm-group
            // condition added below also ends the statement.
            string whereConditionsString = @" WHERE PV.IEAssociatedItem.DomainId = @DomainId
                                    AND PV.IEAssociatedItem.ConceptId = @ConceptId
                                    AND PV.IEAssociatedItem.IEId = @ImportId";

            // A farm group that is null or empty selects only associations without a group.
            // Otherwise only that group's associations are selected, and generic ones are not.
            if (!GuidHelper.IsNullOrEmpty(farmGroupId))
            {
                whereConditionsString += @" AND PV.IEAssociatedItem.FarmGroupId = @FarmGroupId;";
            }
            else
            {
                whereConditionsString += @" AND PV.IEAssociatedItem.FarmGroupId IS NULL;";
            }

            // Each dictionary entry adds one join. For two entries, V1 joins on
            // PV.IEAssociatedItem.Id and V2 joins on V1.IEAssociatedItemId, so an item must carry
            // every variable to match.
            for (int i = 0; i < values.Count; i++)
            {
                hasVariables = true;

                // Aliases and parameter names are numbered from 1, matching the @VarCode and
                // @VarValue parameters that are bound later by the same index.
                variableStaticRef = (i + 1).ToString(CultureInfo.InvariantCulture);

                // Definition de la source id
                if (i == 0)
                {
                    sourceIdField = "PV.IEAssociatedItem.Id";
                }
                else
                {
                    sourceIdField = "V" + i.ToString(CultureInfo.InvariantCulture) + ".IEAssociatedItemId";
                }

                sqlString.Append(JoinToVariable);

                // Remplace {0} et {1} par les valeurs correspondantes
                sqlString = sqlString.Replace("{0}", variableStaticRef);
                // Replace runs over the whole builder, but only the join that was just appended
                // still contains the placeholders, so earlier joins keep their own numbers.
                sqlString = sqlString.Replace("{1}", sourceIdField);
            }

            sqlString.Append(whereConditionsString);

            // An empty dictionary produces no joins, so no query is run and null is returned.
            // Callers treat that result as "not found".
            if (!string.IsNullOrEmpty(sqlString.ToString()) && hasVariables)
            {
                // Required joins the caller's ambient transaction, so this query runs inside the
                // caller's RequiresNew scope on the same connection.
                using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.Required))
                {
                    using (SqlCommand command = connect.CreateSqlCommand(sqlString.ToString()))
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                        // The concept's string value must be numeric, because Convert.ToInt32
                        // throws on any other text.
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@ConceptId", Convert.ToInt32(EnumHelperPV.StringValueOf(concept), CultureInfo.InvariantCulture)));
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ImportId", importId));
                        if (!GuidHelper.IsNullOrEmpty(farmGroupId))
                        {
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmGroupId", farmGroupId.Value));
                        }

                        // on ajoute les paramètres des variables
                        for (int i = 0; i < values.Count; i++)
                        {
                            // ElementAt walks the dictionary in its enumeration order. Since joins
                            // and parameters share the same index, each code stays paired with its
                            // own value.
                            command.Parameters.Add(SqlQueryService.CreateStringParameter("@VarCode" + (i + 1).ToString(CultureInfo.InvariantCulture), values.ElementAt(i).Key, false));
                            command.Parameters.Add(SqlQueryService.CreateStringParameter("@VarValue" + (i + 1).ToString(CultureInfo.InvariantCulture), values.ElementAt(i).Value, false));
                        }

                        using (SqlDataReader dtrReader = command.ExecuteReader())
                        {
                            // Only the first matching row is read. If several associations match,
                            // any one of them may be returned, because the query has no ORDER BY.
                            if (dtrReader.Read())
                            {
                                recognition = new FindedAssociation();
                                recognition.AssociationId = SqlQueryService.GetGuidFromDataReader(dtrReader, "Id");
                                recognition.BusinessId = SqlQueryService.GetStringFromDataReader(dtrReader, "BusinessId");
                            }
                        }
                    }

                    transactionScope.Complete();
                }
            }

            // State is set to OK only when the row carried a non-empty association id. Otherwise
            // the association is returned with its State left unset.
            if (recognition != null)
            {
                if (!GuidHelper.IsNullOrEmpty(recognition.AssociationId))
                {
                    recognition.State = RecognitionState.OK;
                }
            }

            return recognition;
        }

        /// <summary>
        /// Rapprochement des villes
        /// </summary>
        /// <param name="cities">La liste des cities.</param>
        /// <param name="keys">liste des clé de rapprochement (code ville, nom...)>.</param>
        /// <param name="importId">Id de l'import</param>
        /// <param name="businessResult">result de la methode</param>
        /// <returns>
        /// Liste des villes rapprochées
        /// </returns>
        public List<CityRecognition> CitiesRecognitionAsso(List<CityRecognition> cities, List<string> keys, Guid importId, out BusinessResult businessResult)
        {
            // The out result is assigned before the argument checks, and it collects both lookup
            // violations and SQL errors.
            businessResult = new BusinessResult();

            ParameterHelper.CheckNullParameter(cities, "cities");
            ParameterHelper.CheckNullParameter(keys, "keys");

            #region variables

            Dictionary<string, string> values;
            FindedAssociation recognition;
            #endregion
            #region Transaction

            using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (Connect connect = new Connect())
                {
                    try
                    {
                        connect.Open();
                        foreach (CityRecognition data in cities)
                        {
                            values = new Dictionary<string, string>();
                            
                            // Only VAR_CITY_CODE and VAR_CITY_NAME contribute values, and other
                            // keys are skipped. If a key appears twice, Dictionary.Add throws an
                            // ArgumentException. The catch below does not handle it, so the
                            // transaction rolls back.
                            foreach (string key in keys)
                            {
                                switch (key)
                                {
                                    case "VAR_CITY_CODE":
                                        values.Add(key, data.Code);
                                        break;
                                    case "VAR_CITY_NAME":
                                        values.Add(key, data.Name);
                                        break;
                                }
                            }

                            // If none of the keys is a city key, the dictionary is empty, the
                            // lookup finds nothing, and the city is marked ToAdd.
                            recognition = SearchValuesInAssociation(values, Concept.City, importId, connect, businessResult);

                            if (recognition != null)
                            {
                                data.AssociationId = recognition.AssociationId;
                                // For cities, BusinessId is copied as the string stored on the
                                // association, without any parsing.
                                data.BusinessId = recognition.BusinessId;
                                data.State = recognition.State;
                            }
                            else
                              {
                                data.AssociationId = Guid.NewGuid();
                                data.State = RecognitionState.ToAdd;
                            }
                        }

                        // As in the plot method, the scope is completed only when the whole list
                        // was processed. A caught SqlException leaves it uncompleted and rolls
                        // back.
                        transactionScope.Complete();
                    }
                    catch (SqlException sqlException)
                    {
                        new SqlDataExceptionHandler<object>().Analyze(sqlException, businessResult);
                    }
                }
            }

            #endregion

            // The input list is returned with each city updated in place, even after a SQL error
            // has been recorded in businessResult.
            return cities;
        }

        #endregion
        #region Rapprochement - SQL

        /// <summary>
        /// Looks up each legal status in the import's stored associations, keyed by its code, and
        /// applies the found business id or marks the status ToAdd.
        /// </summary>
        public List<JuridicalStatusRecognition> JuridicalStatusRecognitionAsso(List<JuridicalStatusRecognition> status, List<string> keys, Guid importId, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();

            ParameterHelper.CheckNullParameter(status, "status");
            ParameterHelper.CheckNullParameter(keys, "keys");

            #region variables

            Dictionary<string, string> values;
            FindedAssociation recognition;
            #endregion
            #region Transaction

            using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (Connect connect = new Connect())
                {
                    try
                    {
                        connect.Open();
                        foreach (JuridicalStatusRecognition data in status)
                        {
                            values = new Dictionary<string, string>();

                            foreach (string key in keys)
                            {
                                switch (key)
                                {
                                    case "VAR_JURIDICALSTATUS_NAME":
                                        // The VAR_JURIDICALSTATUS_NAME key is matched against the
                                        // item's Code property. Any other key adds nothing, which
                                        // leaves the dictionary empty and the status unmatched.
                                        values.Add(key, data.Code);
                                        break;
                                }
                            }

                            recognition = SearchValuesInAssociation(values, Concept.JuridicalStatus, importId, connect, businessResult);

                            if (recognition != null)
                            {
                                data.AssociationId = recognition.AssociationId;
                                // The stored business id is parsed as an integer, so "12" gives
                                // 12. Text that is not numeric throws a FormatException, which the
                                // catch below does not handle.
                                data.BusinessId = Convert.ToInt32(recognition.BusinessId, CultureInfo.InvariantCulture);
                                data.State = recognition.State;
                            }
                            else
                            {
                                data.AssociationId = Guid.NewGuid();
                                data.State = RecognitionState.ToAdd;
                            }
                        }

                        // The transaction is committed only when every status was processed. After
                        // a SqlException it rolls back, and the error is recorded in
                        // businessResult.
                        transactionScope.Complete();
                    }
                    catch (SqlException sqlException)
                    {
                        new SqlDataExceptionHandler<object>().Analyze(sqlException, businessResult);
                    }
                }
            }

            #endregion

            return status;
        }

        /// <summary>
        /// Resolves each legal status that is not yet OK against the legal status table, by
        /// comparing its code with the localised name through a resource filter and a collation.
        /// </summary>
        public List<JuridicalStatusRecognition> JuridicalStatusRecognitionOrtho(List<JuridicalStatusRecognition> status, List<string> keys, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();

            ParameterHelper.CheckNullParameter(status, "status");
            ParameterHelper.CheckNullParameter(keys, "keys");

            string query;
            SqlCommand command;
            SqlDataReader dataReader;

            int? juridicalStatusId = null;
            int noDataTrouve = 0;

            // The filter and collation fragments from SqlQueryService are appended to the query,
            // so @inputValue is compared with the resource text under that collation.
            query = @"SELECT Id 
                        FROM PV_System.JuridicalStatus
                        WHERE PV_System.JuridicalStatus.DomainId = @DomainId
                        AND @inputValue = " + SqlQueryService.GetFilterResourceString("NameResourceId") + SqlQueryService.GetCollate();

            #region Transaction

            using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (Connect connect = new Connect())
                {
                    try
                    {
                        connect.Open();

                        // One command is created and reused for every item. Its parameters are
                        // cleared and rebound for each status before the query runs.
                        using (command = connect.CreateSqlCommand(query))
                        {
                            foreach (JuridicalStatusRecognition data in status)
                            {
                                // Statuses already OK are skipped and keep their ids. Every other
                                // status is searched again.
                                if (data.State != RecognitionState.OK)
                                {
                                    // Ajout des paramètres de la requête
                                    command.Parameters.Clear();
                                    command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());
                                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@inputValue", data.Code, false));

                                    using (dataReader = command.ExecuteReader())
                                    {
                                        noDataTrouve = 0;
                                        // The id is reset for each item, and only the first row's
                                        // id is kept. When exactly one row came back, that row's
                                        // id is the one used.
                                        juridicalStatusId = 0;
                                        while (dataReader.Read())
                                        {
                                            noDataTrouve++;
                                            if (noDataTrouve == 1)
                                            {
                                                juridicalStatusId = SqlQueryService.GetIntFromDataReader(dataReader, "Id");
                                            }
                                        }

                                        // One row gives a new association id, the found status id
                                        // and OK. Two or more rows, for example a name shared by
                                        // two statuses, give ToRaise. No row gives ToAdd.
                                        if (noDataTrouve != 0)
                                        {
                                            if (noDataTrouve == 1)
                                            {
                                                if (noDataTrouve == 1)
                                                {
                                                    data.AssociationId = Guid.NewGuid();
                                                    data.BusinessId = juridicalStatusId.Value;
                                                    data.State = RecognitionState.OK;
                                                }
                                            }
                                            else
                                            {
                                                // La recherche a retourné plusieurs résultats => on bascule en "à lever"
                                                data.State = RecognitionState.ToRaise;
                                            }
                                        }
                                        else
                                        {
                                            // La recherche n'a retourné aucun résultat, donc élément à ajouter
                                            data.State = RecognitionState.ToAdd;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (SqlException sqlException)
                    {
                        new SqlDataExceptionHandler<object>().Analyze(sqlException, businessResult);
                    }
                }

                // Complete is called after the try block, so the scope is completed even when a
                // SqlException was caught and recorded in businessResult.
                transactionScope.Complete();
            }

            #endregion

            // The same list is returned with its items updated in place, and any SQL error is
            // reported only through businessResult.
            return status;
        }

        #endregion
    }
}
