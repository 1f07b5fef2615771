/*
 * Matches imported records against rows already in the database and writes the outcome back onto
 * the same objects the caller passed in. Plots are matched through stored import associations,
 * keyed by plot code, farm and harvest year; when a plot has no farm, each farm of the default
 * filter is tried in turn. Fertilizers are matched by dynamic SQL, either by identifier or by
 * name, unit kind, supply kind and component contents, first inside the farm group and then among
 * domain-level rows. Action statuses and regional office kinds are matched by code or name in the
 * current domain or the shared Lanlavik domain. Each match sets an id and the state Found;
 * anything unmatched is marked for creation.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Transactions;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Settings;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common.Supply;
using System.Data;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Core.Import
{
    /// <summary>
    /// This class cover data access for import.
    /// </summary>
    public partial class RecognitionDalService
    {
        #region private methods

        /// <summary>
        /// This method compute a query the plot history search query.
        /// </summary>
        /// <param name="keys">The keys to identify plot history.</param>
        /// <returns>The query string.</returns>
        private static string ComputeQueryPlotHistories(List<string> keys)
        {
            // The base query keeps plots of the given farm and domain whose harvest year has the
            // requested year and whose plot kind is not @Trace. The join on HarvestYear matches
            // both Id and DomainId, so a harvest year from another domain cannot link to the plot.
            StringBuilder stringBuilder =
                new StringBuilder(@"  SELECT PV.Plot.Id as PlotId 
                            FROM PV.Plot 
                            INNER JOIN PV.HarvestYear ON (PV.Plot.HarvestYearId = PV.HarvestYear.Id AND PV.Plot.DomainId = PV.HarvestYear.DomainId)
                            WHERE PV.Plot.FarmId = @FarmId 
                            AND PV.Plot.DomainId = @DomainId 
                            AND PV.HarvestYear.YearId = @HarvestYear
                            AND PV.Plot.PVPlotKindId <> @Trace ");

            // Each recognised key adds one AND filter, and any other key is ignored. A repeated
            // key adds the same condition twice, which narrows nothing further.
            foreach (string key in keys)
            {
                switch (key)
                {
                    case KeyListEDI.VAR_PLOTHISTORY_CODE:
                        // AppendLine ends each filter with a newline, and the base text ends with
                        // a space, so the next clause never runs into the previous one.
                        stringBuilder.AppendLine("   AND PV.Plot.Code = @Code");
                        break;
                    case KeyListEDI.VAR_PLOTHISTORY_ID:
                        stringBuilder.AppendLine(" AND PV.Plot.Id = @Id");
                        break;
                }
            }

            // Only the SQL text is returned. Whoever runs it must bind @FarmId, @DomainId,
            // @HarvestYear and @Trace, plus @Code or @Id when those keys were present.
            return stringBuilder.ToString();
        }

        #endregion

        /// <summary>
        /// This method recognize relations between a concept (plots for a given current datasession) and an external system import identifier.
        /// Relation between plots, farms, harvest year are explicits.
        /// </summary>
        /// <param name="plots">The plots to associate.</param>
        /// <param name="importId">The identifier who identified the source of information.</param>
        /// <param name="isImportedConcept">Whether the concept is imported.</param>
        /// <param name="defaultFilter">The defaul filter used by the recognition.</param>
        /// <param name="businessResult">The businessResult.</param>
        /// <returns></returns>
        public List<PlotRecognition> PlotsRecognitionAsso(List<PlotRecognition> plots, Guid importId, bool isImportedConcept, DefaultFilterSettings defaultFilter, out BusinessResult businessResult)
        {
            // The result is created before the null check, so the out parameter is already set
            // before any lookup can fail.
            businessResult = new BusinessResult();
            ParameterHelper.CheckNullParameter(plots, "plots");

            // Every lookup in the loop runs in one transaction scope. Complete is reached only
            // when the whole loop ends without a SqlException; otherwise the scope is disposed
            // uncompleted and the error is written into businessResult.
            using (var ts = TransactionScopeHelper.GetNewTransactionScope())
            {
                using (Connect connect = new Connect())
                {
                    try
                    {
                        connect.Open();

                        // Both variables are reset at the start of each plot, so a match or key
                        // from one plot never carries over to the next.
                        Dictionary<string, string> values;
                        FindedAssociation findedPlot;

                        foreach (PlotRecognition plotReco in plots)
                        {
                            findedPlot = null;
                            values = new Dictionary<string, string>();
                            // When a plot has no farm, the farms of the default filter are
                            // searched, and the first one that yields an association is written
                            // back into plotReco.FarmId.
                            if (GuidHelper.IsNullOrEmpty(plotReco.FarmId))
                            {
                                findedPlot = GetFarmInFilterForAssoPlot(importId, defaultFilter, businessResult, values, findedPlot, connect, plotReco);
                            }
                            else
                            {
                                // The association key is the plot code followed by the farm id and
                                // harvest year id as strings. For example, code "P1" gives "P1"
                                // plus the farm guid text plus the year guid text.
                                values.Add(KeyListEDI.VAR_PLOT_NAME, plotReco.Code + plotReco.FarmId.ToString() + plotReco.HarvestYearId.ToString());
                                findedPlot = SearchValuesInAssociation(values, Concept.Plot, importId, connect, businessResult);
                            }
                            // A match is accepted only when an association was found and its
                            // business id is not the NONTROUVE marker value.
                            if (findedPlot != null && findedPlot.BusinessId != Common.EnumHelperPV.StringValueOf(RecoImported.NONTROUVE))
                            {
                                plotReco.AssociationId = findedPlot.AssociationId;
                                // BusinessId must parse as a Guid. A FormatException here is not a
                                // SqlException, so it leaves the method and the transaction is
                                // never completed.
                                plotReco.PlotId = new Guid(findedPlot.BusinessId);
                                plotReco.State = findedPlot.State;
                            }
                            else
                            {
                                // An unmatched plot gets a fresh association id and the state
                                // Creation. For imported concepts, the plot id is set from the
                                // NONTROUVE marker value and the state becomes Imported instead.
                                plotReco.AssociationId = Guid.NewGuid();
                                plotReco.State = RecognitionState.Creation;
                                if (isImportedConcept)
                                {
                                    plotReco.PlotId = new Guid(EnumHelperPV.StringValueOf(RecoImported.NONTROUVE));
                                    plotReco.State = RecognitionState.Imported;
                                }
                            }
                        }
                        ts.Complete();
                    }
                    catch (SqlException ex)
                    {
                        // The SQL error is recorded in businessResult and not rethrown. Plots
                        // already processed keep their updated values and are still returned.
                        new SqlDataExceptionHandler<object>().Analyze(ex, businessResult);
                    }
                }
            }
            // The same list instance is returned, with its items changed in place.
            return plots;
        }

        /// <summary>
        /// Tries each farm of the filter in order, rebuilding the plot key with that farm's id. Any
        /// non-null search result ends the searching and is written back as the plot's farm,
        /// including a result that the caller later rejects by its business id. The loop still
        /// visits the remaining farms but does nothing more. When FarmIds is empty, the findedPlot
        /// passed in (null from the caller) is returned unchanged.
        /// </summary>
        private FindedAssociation GetFarmInFilterForAssoPlot(Guid importId, DefaultFilterSettings defaultFilter, BusinessResult businessResult, Dictionary<string, string> values, FindedAssociation findedPlot, Connect connect, PlotRecognition plotReco)
        {
            //parcours de la liste des exploitation du filter
            bool plotIsFound = false;
            foreach (Guid farmIdInFilter in defaultFilter.FarmIds)
            {
                if (!plotIsFound)
                {
                    // The same dictionary is used for every farm. The first farm adds the key and
                    // later farms overwrite it, since a second Add would throw on the duplicate
                    // key.
                    if (values.ContainsKey(KeyListEDI.VAR_PLOT_NAME))
                    {
                        values[KeyListEDI.VAR_PLOT_NAME] = plotReco.Code + farmIdInFilter.ToString() + plotReco.HarvestYearId.ToString();
                    }
                    else
                    {
                        values.Add(KeyListEDI.VAR_PLOT_NAME, plotReco.Code + farmIdInFilter.ToString() + plotReco.HarvestYearId.ToString());
                    }
                    // Each farm triggers one association lookup on the shared connection. The last
                    // result is kept whether or not it is null.
                    findedPlot = SearchValuesInAssociation(values, Concept.Plot, importId, connect, businessResult);
                    //Si la parcelle est retrouve on sort de la boucle
                    if (findedPlot != null)
                    {
                        plotIsFound = true;
                        plotReco.FarmId = farmIdInFilter;
                    }
                }
            }
            return findedPlot;
        }

        #region fertilizer

        /// <summary>
        /// Builds the fertilizer search in one of three modes, in priority order: by recognition id
        /// when that key is present and the id is set; by fertilizer id when that key is present;
        /// otherwise by name and descriptive fields. The parameters bound in
        /// FertilizerRecognitionOrthoGroupDomain follow the same conditions, so the two methods
        /// must be changed together.
        /// </summary>
        private static string ComputeFertilizerRecognitionQuery(List<string> keys, Guid farmGroup, FertilizerRecognition recoFerti, bool hasComponent)
        {
            string outputFields = "SELECT PV.Fertilizer.FertilizerId as Id ";
            string fromTable = "FROM PV.FertilizerDataSet ";
            // The Supply join supplies the name, supply kind and unit that the descriptive mode
            // filters on.
            string joins = @"INNER JOIN PV.Fertilizer ON (PV.Fertilizer.FertilizerId = FertilizerSupplyId)
                          INNER JOIN PV.Supply ON (PV.Supply.Id = FertilizerDataSet.FertilizerSupplyId) ";
            string whereClause = "WHERE PV.FertilizerDataSet.DomainId = @DomainId ";

            //find by identifier
            if (keys.Contains(KeyListEDI.VAR_FERTILIZER_RECOGNITIONID) && !GuidHelper.IsNullOrEmpty(recoFerti.FertilizerRecognitionId))
            {
                // The two identifier matches are grouped in parentheses, so both stay limited by
                // the domain filter.
                whereClause += "AND (PV.Fertilizer.RecognitionId = @RecognitionId OR PV.Fertilizer.FertilizerId = @RecognitionId) ";
            }
            else if (keys.Contains(KeyListEDI.VAR_FERTILIZER_ID))
            {
                // This branch is used when the fertilizer id key is present and the recognition id
                // key is absent or its id is empty.
                whereClause += "AND PV.Fertilizer.FertilizerId = @FertilizerId ";
            }
            //find by fetching parameters.
            else
            {
                if (keys.Contains(KeyListEDI.VAR_UNITKIND_UNITNAME))
                {
                    // An inner join to Unit drops every supply whose unit does not have the
                    // requested unit kind code.
                    joins += " INNER JOIN PV.Unit ON (PV.Supply.UnitId = PV.Unit.Id AND PV.Unit.UnitKindCode = @UnitKindCode) ";
                }

                if (keys.Contains(KeyListEDI.VAR_HARVESTYEAR_NAME))
                {
                    // An empty harvest year matches only rows whose HarvestYearId is NULL, not
                    // rows of any year.
                    if (GuidHelper.IsNullOrEmpty(recoFerti.HarvestYearId))
                    {
                        whereClause += " AND HarvestYearId IS NULL";
                    }
                    else
                    {
                        whereClause += " AND HarvestYearId = @HarvestYearId";
                    }
                }

                if (keys.Contains(KeyListEDI.VAR_SUPPLYKIND_ID))
                {
                    whereClause += " AND PV.Supply.SupplyKindId = @SupplyKindId";
                }

                // A farm group limits the search to that group's rows, and an empty one limits it
                // to rows with no group. This lets the caller run a group pass and then a domain
                // pass.
                if (!GuidHelper.IsNullOrEmpty(farmGroup))
                {
                    whereClause += " AND FarmGroupId = @FarmGroupId";
                }
                else
                {
                    whereClause += " AND FarmGroupId IS NULL";
                }

                // The collation from GetCollate is appended directly after the name comparison, so
                // it applies to that comparison.
                whereClause += " AND Supply.Name = @Name" + SqlQueryService.GetCollate();

                if (hasComponent)
                {
                    // Each component must equal the supplied value unless the stored value is
                    // NULL, so a NULL stored component acts as a wildcard for that element.
                    whereClause += @" AND (N = @N OR N IS NULL) AND (P2O5 = @P2O5 OR P2O5 IS NULL) AND (K2O = @K2O OR K2O IS NULL)
                AND (CaO = @CaO OR CaO IS NULL)AND (MgO = @MgO OR MgO IS NULL)AND (SO3 = @SO3 OR SO3 IS NULL)
                AND (Na2O = @Na2O OR Na2O IS NULL) AND (B = @B OR B IS NULL)AND (Cu = @Cu OR Cu IS NULL)
                AND (Zn = @Zn OR Zn IS NULL)AND (Mn = @Mn OR Mn IS NULL) AND (Fe = @Fe OR Fe IS NULL)
                AND (Mo = @Mo OR Mo IS NULL)AND (Co = @Co OR Co IS NULL)";
                }
            }

            // Every fragment ends or begins with whitespace, so simple concatenation yields valid
            // SQL.
            return outputFields + fromTable + joins + whereClause;
        }

        /// <summary>
        /// Fetching method for fertilizer retrieval by fields belonging to farm group and domain.
        /// If no fertiliser and no farmgroup is found, try to found fertiliser on domain.
        /// </summary>
        /// <param name="keys">The key list.</param>
        /// <param name="farmGroup">The farm group identifier.</param>
        /// <param name="recoFerti">The recoFerti.</param>
        /// <param name="unitComponentDataSetId">The Unit component data set identifier.</param>
        /// <param name="unitConversions">The Unit conversions.</param>
        /// <param name="hasComponent">if set to <c>true</c> [has component].</param>
        /// <param name="connect">The connection.</param>
        /// <returns>The associateds fertilizer.</returns>
        public static Guid FertilizerRecognitionOrthoGroupDomain(List<string> keys, Guid farmGroup, FertilizerRecognition recoFerti, Guid unitComponentDataSetId, Dictionary<Guid, decimal> unitConversions, bool hasComponent, ConnectBase connect)
        {
            #region ELEMENT IN PARAMETERS RETRIEVAL
            // Guid.Empty is the "not recognised" result, returned unless exactly one row
            // qualifies.
            Guid finded = Guid.Empty;
            string qry = ComputeFertilizerRecognitionQuery(keys, farmGroup, recoFerti, hasComponent);

            BusinessResult businessResult = new BusinessResult();
            // The session runs on the caller's connection and writes to its own local
            // BusinessResult. Errors recorded there only stop the session from completing and are
            // not passed back to the caller.
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
            {
                using (DataAccessCommand sqlCommand = session.CreateSqlCommand(qry))
                {
                    //domain
                    sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                    //farmgroup
                    if (!GuidHelper.IsNullOrEmpty(farmGroup))
                    {
                        // The parameter is bound only when the group is set, matching the IS NULL
                        // branch of the query, which uses no parameter.
                        sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmGroupId", farmGroup));
                    }

                    //id
                    if (keys.Contains(KeyListEDI.VAR_FERTILIZER_RECOGNITIONID) && !GuidHelper.IsNullOrEmpty(recoFerti.FertilizerRecognitionId))
                    {
                        // This uses the same condition as the query builder, so @RecognitionId
                        // exists exactly when the SQL refers to it.
                        sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@RecognitionId", recoFerti.FertilizerRecognitionId.Value));
                    }
                    else if (keys.Contains(KeyListEDI.VAR_FERTILIZER_ID))
                    {
                        sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FertilizerId", recoFerti.FertilizerId));
                    }
                    //by fetching parameters
                    else
                    {
                        // This matches the "= @HarvestYearId" branch. When the year is empty, the
                        // SQL uses IS NULL and needs no parameter.
                        if (!GuidHelper.IsNullOrEmpty(recoFerti.HarvestYearId))
                        {
                            sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", recoFerti.HarvestYearId));
                        }

                        if (keys.Contains(KeyListEDI.VAR_SUPPLYKIND_ID))
                        {
                            // The supply kind is turned into its data value through EnumHelper and
                            // then into an int using the invariant culture.
                            sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@SupplyKindId", Convert.ToInt32(EnumHelper.GetDataValue<SupplyKinds>(recoFerti.SupplyKindId), CultureInfo.InvariantCulture)));
                        }

                        // @UnitKindCode is always bound in the descriptive mode, so it exists
                        // whenever the unit join is included. Only ids from 1 to 999 are cast to
                        // UnitKinds; any other id, for example 0, binds the literal "NOTFIND"
                        // instead of an enum code.
                        if (recoFerti.UnitKindId > 0 && recoFerti.UnitKindId < 1000)
                        {
                            sqlCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@UnitKindCode", EnumHelperPV.StringValueOf((UnitKinds)recoFerti.UnitKindId)));
                        }
                        else
                        {
                            sqlCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@UnitKindCode", "NOTFIND"));
                        }

                        sqlCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", recoFerti.Name));
                        if (hasComponent)
                        {
                            // Each component value is converted to the reference unit with the
                            // supply kind's component data unit and the loaded conversion table
                            // before it is compared.
                            sqlCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@N", CommonUnitRuleDalService.ConvertToReferenceUnit(unitComponentDataSetId, recoFerti.N, unitConversions)));
                            sqlCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@B", CommonUnitRuleDalService.ConvertToReferenceUnit(unitComponentDataSetId, recoFerti.B, unitConversions)));
                            sqlCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@CaO", CommonUnitRuleDalService.ConvertToReferenceUnit(unitComponentDataSetId, recoFerti.CaO, unitConversions)));
                            sqlCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@Co", CommonUnitRuleDalService.ConvertToReferenceUnit(unitComponentDataSetId, recoFerti.Co, unitConversions)));
                            sqlCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@Cu", CommonUnitRuleDalService.ConvertToReferenceUnit(unitComponentDataSetId, recoFerti.Cu, unitConversions)));
                            sqlCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@Fe", CommonUnitRuleDalService.ConvertToReferenceUnit(unitComponentDataSetId, recoFerti.Fe, unitConversions)));
                            sqlCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@K2O", CommonUnitRuleDalService.ConvertToReferenceUnit(unitComponentDataSetId, recoFerti.K2O, unitConversions)));
                            sqlCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@MgO", CommonUnitRuleDalService.ConvertToReferenceUnit(unitComponentDataSetId, recoFerti.MgO, unitConversions)));
                            sqlCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@Mn", CommonUnitRuleDalService.ConvertToReferenceUnit(unitComponentDataSetId, recoFerti.Mn, unitConversions)));
                            sqlCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@Mo", CommonUnitRuleDalService.ConvertToReferenceUnit(unitComponentDataSetId, recoFerti.Mo, unitConversions)));
                            sqlCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@Na2O", CommonUnitRuleDalService.ConvertToReferenceUnit(unitComponentDataSetId, recoFerti.Na2O, unitConversions)));
                            sqlCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@P2O5", CommonUnitRuleDalService.ConvertToReferenceUnit(unitComponentDataSetId, recoFerti.P2O5, unitConversions)));
                        }

                        // SO3 and Zn are bound outside the hasComponent block, so they are present
                        // in every descriptive search. A missing SO3 is bound as zero.
                        if (!recoFerti.SO3.HasValue)
                        {
                            // default(decimal) is 0, so a fertilizer without SO3 matches stored
                            // rows whose SO3 is 0 or NULL.
                            sqlCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@SO3", default(decimal)));
                        }
                        else
                        {
                            sqlCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@SO3", CommonUnitRuleDalService.ConvertToReferenceUnit(unitComponentDataSetId, recoFerti.SO3, unitConversions)));
                        }

                        sqlCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@Zn", CommonUnitRuleDalService.ConvertToReferenceUnit(unitComponentDataSetId, recoFerti.Zn, unitConversions)));
                    }
                    using (DataAccessReaderResult reader = sqlCommand.ExecuteReader())
                    {
                        // Every row read is counted, but only the first one is turned into a
                        // candidate. Recognition succeeds only when the count is exactly one.
                        int fettilizerNumber = 0;
                        FertilizerRecognition fertiliserReco = null;
                        while (reader.Read())
                        {
                            fettilizerNumber += 1;

                            if (fertiliserReco == null)
                            {
                                fertiliserReco = new FertilizerRecognition();

                                fertiliserReco.AssociationId = Guid.NewGuid();
                                fertiliserReco.FertilizerId = SqlQueryService.GetGuidFromDataReader(reader, "Id");
                                fertiliserReco.State = RecognitionState.Found;
                                // Without a harvest year, the loop stops after the first row, so
                                // the count is 1 and that row is accepted even if more rows
                                // matched. With a harvest year, all rows are counted: for example,
                                // 3 matching rows give a count of 3 and the result stays
                                // Guid.Empty.
                                if (GuidHelper.IsNullOrEmpty(recoFerti.HarvestYearId))
                                {
                                    //if no harvestYear, we can break the search loop.
                                    break;
                                }
                            }
                        }

                        if (fettilizerNumber == 1)
                        {
                            if (fertiliserReco != null)
                            {
                                // Only the id is returned. The association id and state set on the
                                // local object are not used further.
                                finded = fertiliserReco.FertilizerId;
                            }
                        }
                    }
                }

                //commit transactionScope if Query is ok.
                if (businessResult.IsSuccess)
                {
                    // The session is completed only when no error was recorded during the query.
                    session.Complete();
                }
            }
            #endregion
            
            return finded;
        }

        /// <summary>
        /// Gets the fertilizers recognition ortho.
        /// </summary>
        /// <param name="fertis">The fertis.</param>
        /// <param name="keys">The key list.</param>
        /// <param name="businessResult">The businessResult.</param>
        /// <returns>The list of fertilisers.</returns>
        public static List<FertilizerRecognition> FertilizersRecognitionOrtho(List<FertilizerRecognition> fertis, List<string> keys, BusinessResult businessResult)
        {
            // bR collects errors from the session, while the caller's businessResult receives
            // unit-conversion errors directly. bR is merged into it at the end.
            BusinessResult bR = new BusinessResult();
            ParameterHelper.CheckNullParameter(fertis, "fertis");
            ParameterHelper.CheckNullParameter(keys, "keys");

            // With no keys or no fertilizers, nothing is queried and the list comes back
            // unchanged.
            if (keys.Count > 0 && fertis.Count > 0)
            {
                using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(bR))
                {
                    // The conversion table is loaded once and shared by every fertilizer search in
                    // the loop.
                    Dictionary<Guid, decimal> unitConversions = CommonUnitRuleDalService.GetUnitConversions(UnitUsageKinds.ComponentData, session.Connection, businessResult);
                    // HasViolations checks the caller's result, so violations already present
                    // before this call also skip the whole loop.
                    if (!businessResult.HasViolations())
                    {
                        //get component data unit associate to supply kind in param
                        string qry = @"   SELECT PV_System.SupplyKind.ComponentDataUnitId
                                                            FROM PV_System.SupplyKind 
                                                                    WHERE PV_System.SupplyKind.DomainId = @DomainId
                                                                    AND PV_System.SupplyKind.Id = @SupplyKindId ";

                        //foreach fertilizer
                        foreach (FertilizerRecognition recoFerti in fertis.Where(item => item.State != RecognitionState.Found && !item.IsReferential))
                        {
                            //get component data unit of the supply kind
                            Guid unitComponentDataSetId = Guid.Empty;
                            // Only fertilizers that are not yet Found and not referential are
                            // processed. Each one gets its own command to read the component data
                            // unit of its supply kind.
                            using (DataAccessCommand sqlCmd = session.CreateSqlCommand(qry))
                            {
                                sqlCmd.Parameters.Clear();
                                // The domain here comes from CreateLanlavikDomainIdParameter,
                                // unlike the fertilizer search, which uses
                                // CreateDomainIdParameter.
                                sqlCmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());
                                // int.Parse throws on a non-numeric data value. Nothing here
                                // catches it.
                                sqlCmd.Parameters.Add(SqlQueryService.CreateIntParameter("@SupplyKindId", int.Parse(EnumHelper.GetDataValue<SupplyKinds>(recoFerti.SupplyKindId), CultureInfo.InvariantCulture)));
                                using (DataAccessReaderResult reader = sqlCmd.ExecuteReader())
                                {
                                    // When the supply kind has no row, the unit id stays
                                    // Guid.Empty and is passed on unchanged to the conversions.
                                    if (reader.Read())
                                    {
                                        unitComponentDataSetId = SqlQueryService.GetGuidFromDataReader(reader, "ComponentDataUnitId");
                                    }
                                }
                            }
                            //try to found with component in farmgroup
                            Guid finded = FertilizerRecognitionOrthoGroupDomain(keys, recoFerti.FarmGroupId, recoFerti, unitComponentDataSetId, unitConversions, true, session.Connection);
                            // The first pass searches the fertilizer's farm group. When it finds
                            // nothing, the second pass with Guid.Empty searches rows with no
                            // group. If FarmGroupId is itself empty, both passes run the same
                            // domain-level query.
                            if (GuidHelper.IsNullOrEmpty(finded))
                            {
                                //try to found with component outside farmgroup (domain data)
                                finded = FertilizerRecognitionOrthoGroupDomain(keys, Guid.Empty, recoFerti, unitComponentDataSetId, unitConversions, true, session.Connection);
                            }
                            // The state starts as Creation and is raised to Found only when one
                            // fertilizer was recognised, which also assigns a new association id.
                            recoFerti.State = RecognitionState.Creation;
                            if (!GuidHelper.IsNullOrEmpty(finded))
                            {
                                recoFerti.FertilizerId = finded;
                                recoFerti.AssociationId = Guid.NewGuid();
                                recoFerti.State = RecognitionState.Found;
                            }
                        }
                    }
                    //commit transactionScope if Query is ok.
                    if (bR.IsSuccess)
                    {
                        // The session is completed only when bR holds no error. Unit-conversion
                        // errors live in the caller's result and do not block it.
                        session.Complete();
                    }
                }
            }
            // Skipped fertilizers are left untouched in the returned list.
            businessResult.Merge(bR);
            return fertis;
        }

        #endregion

        /// <summary>
        /// Recherchera et associera la liste des action status passee en parametre.
        /// </summary>
        /// <param name="datas">The actionStatus to recognize.</param>
        /// <param name="keys">The associate key list.</param>
        /// <returns>The recognization result.</returns>
        public BusinessResult<List<ActionStatusRecognition>> ActionStatusRecognitionOrtho(List<ActionStatusRecognition> datas, List<string> keys)
        {
            ParameterHelper.CheckNullParameter(datas, "datas");
            ParameterHelper.CheckNullParameter(keys, "keys");

            BusinessResult<List<ActionStatusRecognition>> businessResult = new BusinessResult<List<ActionStatusRecognition>>();

            // Only the code key adds a filter. Without it, any action status of either domain
            // matches, and each item takes whatever row is read first.
            StringBuilder wherePart = new StringBuilder();
            foreach (string key in keys)
            {
                if (key == KeyListEDI.VAR_ACTIONSTATUS_CODE)
                {
                    wherePart.Append(" AND Code = @EDICode");
                }
            }
            // Rows of the current domain and of the shared Lanlavik domain both qualify. The query
            // has no ORDER BY, so it does not fix which one is read first when both have the same
            // code.
            string qry = "SELECT Id FROM PV_System.ActionStatus WHERE (DomainId = @DomainId Or DomainId= @LanlavikDomainId) " + wherePart + ";";

            using (var ts = TransactionScopeHelper.GetNewTransactionScope())
            {
                using (Connect connect = new Connect())
                {
                    try
                    {
                        connect.Open();

                        // One command serves every item, so its parameters are cleared and rebound
                        // each time. @EDICode is bound even when the code filter is absent.
                        using (SqlCommand sqlCmd = connect.CreateSqlCommand(qry))
                        {
                            foreach (ActionStatusRecognition currentReco in datas)
                            {
                                sqlCmd.Parameters.Clear();
                                sqlCmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                                sqlCmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                                sqlCmd.Parameters.Add(SqlQueryService.CreateStringParameter("@EDICode", currentReco.Code));
                                // Creation is set first and replaced by Found, together with the
                                // id, only when a row comes back.
                                currentReco.State = RecognitionState.Creation;
                                using (SqlDataReader reader = sqlCmd.ExecuteReader())
                                {
                                    if (reader.Read())
                                    {
                                        currentReco.Id = SqlQueryService.GetIntFromDataReader(reader, "Id");
                                        currentReco.State = RecognitionState.Found;
                                    }
                                }
                            }
                        }
                    }
                    catch (SqlException ex)
                    {
                        // The error is recorded in the result and the loop stops. Items not yet
                        // reached keep their previous state.
                        new SqlDataExceptionHandler<object>().Analyze(ex, businessResult);
                    }
                }
                // Complete sits after the catch, so the scope is completed whether or not a
                // SqlException was caught.
                ts.Complete();
            }
            // The input list itself is returned as the value, with its items updated in place.
            businessResult.Value = datas;
            return businessResult;
        }
        
        /// <summary>
        /// Recherchera et associera la liste des Autorites Agre passees en parametre.
        /// </summary>
        /// <param name="datas">The RegionalOfficeKindRecognition to recognize.</param>
        /// <param name="keys">The associate key list.</param>
        /// <returns>The recognization result</returns>
        public static BusinessResult<List<RegionalOfficeKindRecognition>> RegionalOfficeKindsRecognitionOrtho(List<RegionalOfficeKindRecognition> datas, List<string> keys)
        {
            ParameterHelper.CheckNullParameter(datas, "datas");
            ParameterHelper.CheckNullParameter(keys, "keys");

            BusinessResult<List<RegionalOfficeKindRecognition>> businessResult = new BusinessResult<List<RegionalOfficeKindRecognition>>();

            StringBuilder wherePart = new StringBuilder();
            foreach (string key in keys)
            {
                if (key == KeyListEDI.VAR_DRAP_NAME)
                {
                    // With the name key, @Name is compared with the expression from
                    // GetFilterResourceString for the row's NameResourceId, under the collation
                    // from GetCollate.
                    wherePart.Append(" AND @Name = " + SqlQueryService.GetFilterResourceString("NameResourceId") + " " + SqlQueryService.GetCollate());
                }
            }
            string qry = "SELECT Id FROM PV_System.RegionalOfficeKind WHERE (DomainId = @DomainId Or DomainId= @LanlavikDomainId) " + wherePart + ";";

            // The session owns the connection and writes errors into the returned result, which
            // decides whether the session is completed.
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(businessResult))
            {
                using (DataAccessCommand sqlCmd = session.CreateSqlCommand(qry))
                {
                    try
                    {
                        foreach (RegionalOfficeKindRecognition currentReco in datas)
                        {
                            // Parameters are cleared and rebound for each item on the shared
                            // command, and @Name is always bound.
                            sqlCmd.Parameters.Clear();
                            sqlCmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                            sqlCmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                            sqlCmd.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", currentReco.Name));
                            // Each item defaults to Creation and becomes Found, with the id, only
                            // when a row is read. With several matching rows, the first one read
                            // is taken.
                            currentReco.State = RecognitionState.Creation;
                            using (DataAccessReaderResult reader = sqlCmd.ExecuteReader())
                            {
                                if (reader.Read())
                                {
                                    currentReco.RegionalOfficeKindId = DataReaderHelper.GetValue<int>(reader, "Id");
                                    currentReco.State = RecognitionState.Found;
                                }
                            }
                        }
                    }
                    catch (SqlException ex)
                    {
                        // A SqlException stops the loop and is recorded in businessResult, which
                        // then prevents the session from completing.
                        new SqlDataExceptionHandler<object>().Analyze(ex, businessResult);
                    }
                }

                //commit transactionScope
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }
            businessResult.Value = datas;
            return businessResult;
        }
    }
}
