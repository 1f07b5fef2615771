/*
 * Matches imported plots, previous undersown plots and farm labours against rows already stored in
 * the database. Each match sets a recognition state on the input item and, when the match is
 * unique, the found identifier and a new association Guid. Each public method skips items already
 * Validated, then fills a SqlCommand's parameters from the item according to the key names in
 * keys. The query it runs has WHERE clauses built from the same key names, so the query builders
 * and the parameter helpers must stay in step key by key. One row gives Validated, two or more
 * give NotValidated, and none gives PartialValidated, except that an Ambiguous plot keeps its
 * state. All lookups run on one connection inside a new RequiresNew transaction scope, and a
 * SqlException ends the loop and is passed with the result object to
 * SqlDataExceptionHandler.Analyze.
 */
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common.DalTools;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;
using Lanlavik.PV.Common;
using System.Text;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;

namespace Lanlavik.PV.Core.Import
{
    /// <summary>
    /// Class which allows to get information about recognition
    /// </summary>
    public partial class RecognitionDalService
    {
        /// <summary>
        /// Detects all previous undersown plots recognition for ortho model
        /// </summary>
        /// <param name="plots">List which contains information about searched recognition</param>
        /// <param name="keys">List which contains all variable</param>
        /// <returns>List of <see cref="Lanlavik.PV.Common.Import.PreviousUndersownPlotRecognition"/> with recognition detected</returns>
        public static BusinessResult<List<PreviousUndersownPlotRecognition>> PreviousUndersownPlotsRecognitionOrtho(List<PreviousUndersownPlotRecognition> plots, List<string> keys)
        {
            // Both arguments are checked before any work; an empty plots list is accepted and
            // skips the database entirely, returning the same list as Value.
            ParameterHelper.CheckNullParameter(plots, "plots");
            ParameterHelper.CheckNullParameter(keys, "keys");

            BusinessResult<List<PreviousUndersownPlotRecognition>> br = new BusinessResult<List<PreviousUndersownPlotRecognition>>();
            // Single scratch object reused for every plot; it is copied into a plot only when
            // exactly one row was read for that plot, so values from an earlier plot never leak
            // into a later one.
            PreviousUndersownPlotRecognition tempPlotRecognition = new PreviousUndersownPlotRecognition();
            // Row counter for the current plot; it is reset to zero after each plot that returned
            // rows and stays zero when a plot returns none, so each plot starts counting from
            // zero.
            int cpt = 0;
            StringBuilder query = new StringBuilder();

            if (plots.Count > 0)
            {
                // The query text depends only on keys, so it is built once and the same command is
                // reused for every plot, with only the parameter values changing between
                // executions.
                PreviousUndersownPlotsRecoComputeQuery(keys, query);

                // RequiresNew gives these read-only lookups their own transaction, independent of
                // any ambient one; the scope is completed even after a caught SqlException.
                using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
                {
                    using (Connect connect = new Connect())
                    {
                        try
                        {
                            connect.Open();
                            using (SqlCommand searchCommand = connect.CreateSqlCommand(query.ToString()))
                            {
                                for (int i = 0; i < plots.Count; i++)
                                {
                                    // Plots already Validated are left untouched and cost no
                                    // query.
                                    if (plots[i].State != RecognitionState.Validated)
                                    {
                                        // Clears and refills the parameters for plot i; because
                                        // the command is shared across iterations, the previous
                                        // plot's values would otherwise remain attached.
                                        PreviousUndersownPlotsRecoComputeParam(plots, keys, searchCommand, i);

                                        using (SqlDataReader reader = searchCommand.ExecuteReader())
                                        {
                                            // HasRows separates the no-candidate case from one or
                                            // more candidates before any row is read.
                                            if (reader.HasRows)
                                            {
                                                // Returns 1 for a unique match or 2 as soon as a
                                                // second row is seen; for example three matching
                                                // plots stop the read at the second row, give 2 and
                                                // lead to NotValidated.
                                                cpt = PreviousUndersownPlotsReoComputeCpt(tempPlotRecognition, cpt, reader);

                                                // A unique match adopts the found PlotId, a freshly
                                                // generated AssociationId and the Validated state
                                                // from the scratch object.
                                                if (cpt == 1)
                                                {
                                                    plots[i].PlotId = tempPlotRecognition.PlotId;
                                                    plots[i].State = tempPlotRecognition.State;
                                                    plots[i].AssociationId = tempPlotRecognition.AssociationId;
                                                }
                                                else
                                                {
                                                    // Several candidates: the plot is marked
                                                    // NotValidated and keeps whatever PlotId and
                                                    // AssociationId it already had.
                                                    plots[i].State = RecognitionState.NotValidated; ;
                                                }
                                                cpt = 0;
                                            }
                                            else
                                            {
                                                // No candidate: an Ambiguous plot keeps that state;
                                                // any other non-validated state becomes
                                                // PartialValidated.
                                                if (plots[i].State != RecognitionState.Ambiguous)
                                                {
                                                    plots[i].State = RecognitionState.PartialValidated; ;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (SqlException exception)
                        {
                            // The exception ends the loop at the current plot; plots already
                            // processed keep their new states, later plots keep their input
                            // states, and the exception is handed to the handler together with br.
                            SqlDataExceptionHandler<object> sde = new SqlDataExceptionHandler<object>();
                            sde.Analyze(exception, br);
                        }
                    }
                    scope.Complete();
                }
            }

            // The input list itself is returned as Value, with its items updated in place.
            br.Value = plots;
            return br;
        }

        /// <summary>
        /// Reads rows from the open reader, adding one to cpt per row and stopping at the second;
        /// only the first row's PlotId is written into tempPlotRecognition, with a new
        /// AssociationId and the Validated state. The caller passes cpt as zero, so the result is 1
        /// for a single row and 2 for two or more.
        /// </summary>
        private static int PreviousUndersownPlotsReoComputeCpt(PreviousUndersownPlotRecognition tempPlotRecognition, int cpt, SqlDataReader reader)
        {
            while (reader.Read())
            {
                cpt++;
                // Stopping at the second row avoids reading the rest of a large result and leaves
                // the first row's values in the scratch object.
                if (cpt > 1)
                {
                    break;
                }

                tempPlotRecognition.PlotId = SqlQueryService.GetGuidFromDataReader(reader, "PlotId");
                tempPlotRecognition.AssociationId = System.Guid.NewGuid();
                tempPlotRecognition.State = RecognitionState.Validated;
            }
            return cpt;
        }

        /// <summary>
        /// Computes the query for recognition.
        /// </summary>
        /// <param name="keys">List which contains all variable</param>
        /// <param name="query">Query for the recognition</param>
        private static void PreviousUndersownPlotsRecoComputeQuery(List<string> keys, StringBuilder query)
        {
            // FarmId, DomainId, HarvestYear and plot kind are always part of this filter, and
            // plots whose PVPlotKindId equals @Trace are excluded; @FarmId and @HarvestYear are
            // bound by PreviousUndersownPlotsRecoComputeParam only for the farm keys and
            // VAR_HARVESTYEAR_NAME respectively.
            query.Append(@"  SELECT PV.Plot.Id as PlotId
                            FROM PV.Plot
                            INNER JOIN PV.HarvestYear ON (PV.Plot.HarvestYearId = PV.HarvestYear.Id AND PV.Plot.DomainId = PV.HarvestYear.DomainId)
                            WHERE PV.Plot.FarmId = @FarmId 
                            AND PV.Plot.DomainId = @DomainId
                            AND PV.HarvestYear.Id = @HarvestYear
                            AND PV.Plot.PVPlotKindId <> @Trace");

            // Only VAR_PREVIOUSUNDERSOWNPLOT_ID adds a clause here, narrowing the search to the
            // plot's own Id; all other keys only affect which parameters are bound.
            foreach (string key in keys)
            {
                if (key == "VAR_PREVIOUSUNDERSOWNPLOT_ID")
                {
                    query.Append(@" AND PV.Plot.Id = @Id");
                }
            }
        }

        /// <summary>
        /// Computes the parameters for recognition.
        /// </summary>
        /// <param name="plots">List which contains all the plots</param>
        /// <param name="keys">List which contains all variable </param>
        /// <param name="searchCommand">SQLCommand which contains all query</param>
        /// <param name="i">Index of plot</param>
        private static void PreviousUndersownPlotsRecoComputeParam(List<PreviousUndersownPlotRecognition> plots, List<string> keys, SqlCommand searchCommand, int i)
        {
            // Called once per plot on a shared command, so the previous plot's parameters are
            // removed before the new set is added.
            searchCommand.Parameters.Clear();
            searchCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
            // @Trace is fixed at 16, so plots of that PVPlotKindId never match.
            searchCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@Trace", 16));
            // Each key name selects which property of plots[i] is bound; keys not listed in the
            // switch add nothing.
            foreach (string key in keys)
            {
                switch (key)
                {
                    case "VAR_FARM_ID":
                    // All three farm keys bind the same value, the plot's FarmId, to the single
                    // @FarmId used by the query.
                    case "VAR_FARM_SIRET":
                    case "VAR_FARM_NAME":
                        {
                            searchCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", plots[i].FarmId));
                            break;
                        }
                    case "VAR_HARVESTYEAR_NAME":
                        {
                            searchCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYear", plots[i].HarvestYearId));
                            break;
                        }
                    case "VAR_PREVIOUSUNDERSOWNPLOT_ID":
                        {
                            searchCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", plots[i].PlotId));
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Detects all plots recognition for ortho model
        /// </summary>
        /// <param name="plots">List which contains information about searched recognition</param>
        /// <param name="keys">List which contains all variable</param>
        /// <returns>List of <see cref="Lanlavik.PV.Common.Import.PlotRecognition"/> with recognition detected</returns>
        public List<PlotRecognition> PlotsRecognitionOrtho(List<PlotRecognition> plots, List<string> keys, out BusinessResult br)
        {
            ParameterHelper.CheckNullParameter(plots, "plots");
            ParameterHelper.CheckNullParameter(keys, "keys");

            br = new BusinessResult();

            // An empty list returns at once without opening a connection; br is still a new
            // BusinessResult with nothing recorded.
            if (!plots.Any())
            {
                return plots;
            }

            // Scratch object shared by all plots; it is copied into a plot only after exactly one
            // row was read for it.
            PlotRecognition tempPlotRecognition = new PlotRecognition();
            int cpt = 0;
            // Built once from keys; every parameter referenced by its WHERE clauses must be added
            // by AddParamsPlotsRecoOrtho for the same key.
            StringBuilder query = ComputeQueryPlotsReco(keys);

            using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (Connect connect = new Connect())
                {
                    try
                    {
                        connect.Open();
                        using (SqlCommand searchCommand = connect.CreateSqlCommand(query.ToString()))
                        {
                            for (int i = 0; i < plots.Count; i++)
                            {
                                if (plots[i].State != RecognitionState.Validated)
                                {
                                    // The command is reused, so the previous plot's parameters are
                                    // cleared and DomainId is added again before the key-driven
                                    // ones.
                                    searchCommand.Parameters.Clear();
                                    searchCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                                    AddParamsPlotsRecoOrtho(plots, keys, searchCommand, i);

                                    using (SqlDataReader reader = searchCommand.ExecuteReader())
                                    {
                                        if (reader.HasRows)
                                        {
                                            // Counts rows and stops at the second; only the first
                                            // row's PlotId is kept, together with a new
                                            // AssociationId.
                                            while (reader.Read())
                                            {
                                                cpt++;
                                                if (cpt > 1)
                                                {
                                                    break;
                                                }

                                                tempPlotRecognition.PlotId = SqlQueryService.GetGuidFromDataReader(reader, "PlotId");
                                                tempPlotRecognition.AssociationId = System.Guid.NewGuid();
                                                tempPlotRecognition.State = Common.Import.RecognitionState.Validated;
                                            }

                                            // cpt is 1 for a unique match and 2 for several; for
                                            // example two plots sharing the same code in the farm
                                            // give 2 and NotValidated. Joins to PlotPAC, cadastral
                                            // or cuaderno rows can also return one plot on several
                                            // rows, which counts as several.
                                            if (cpt == 1)
                                            {
                                                plots[i].PlotId = tempPlotRecognition.PlotId;
                                                plots[i].State = tempPlotRecognition.State;
                                                plots[i].AssociationId = tempPlotRecognition.AssociationId;
                                            }
                                            else
                                            {
                                                // The plot keeps its own identifiers and is only
                                                // flagged NotValidated.
                                                plots[i].State = Common.Import.RecognitionState.NotValidated; ;
                                            }
                                            // Reset here because this branch is the only one that
                                            // increments the counter.
                                            cpt = 0;
                                        }
                                        else
                                        {
                                            // No candidate: Ambiguous is preserved; any other
                                            // non-validated state becomes PartialValidated.
                                            if (plots[i].State != Common.Import.RecognitionState.Ambiguous)
                                            {
                                                plots[i].State = Common.Import.RecognitionState.PartialValidated; ;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (SqlException exception)
                    {
                        // The loop stops at the failing plot; earlier plots keep their updated
                        // states, and the exception is passed with br to the handler.
                        SqlDataExceptionHandler<object> sde = new SqlDataExceptionHandler<object>();
                        sde.Analyze(exception, br);
                    }
                }
                scope.Complete();
            }

            // Returns the same list instance it received, with items updated in place; br reports
            // any SQL error.
            return plots;
        }

        /// <summary>
        /// Adds params in the search command for plots recognition ortho model
        /// </summary>
        /// <param name="plots">List which contains information about searched recognition</param>
        /// <param name="keys">List which contains all variable</param>
        /// <param name="searchCommand">Command which receives the parameters</param>
        /// <param name="i">Index of the plot</param>
        private static void AddParamsPlotsRecoOrtho(List<PlotRecognition> plots, List<string> keys, SqlCommand searchCommand, int i)
        {
            // @Trace is added here rather than by the caller, so after clearing, the caller only
            // has to supply DomainId.
            searchCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@Trace", 16));

            // Each key binds one value of plots[i]; parameter names must equal those written by
            // ComputeQueryPlotsReco for the same key.
            foreach (string key in keys)
            {
                switch (key)
                {
                    case "VAR_FARM_ID":
                    case "VAR_FARM_SIRET":
                    case "VAR_FARM_NAME":
                    case "VAR_FARM_PACAGE":
                    case "VAR_FARM_PROVINCIALREGISTERNUMBER":
                    case "VAR_PLOT_CODIGOREA":
                        {
                            searchCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", plots[i].FarmId));
                            break;
                        }
                    case "VAR_HARVESTYEAR_NAME":
                        {
                            searchCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYear", plots[i].HarvestYearId));
                            break;
                        }
                    case "VAR_PLOT_CODEP":
                    case "VAR_PLOT_CODES":
                    case "VAR_PLOT_CODE":
                        {
                            // The three code keys all compare the single Code property against
                            // PV.Plot.Code.
                            searchCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@Code", plots[i].Code, false));
                            break;
                        }
                    case "VAR_PLOT_ASSOCIATEDPLOT_PACNUMBER":
                    case "VAR_PLOT_PACNUMBER":
                        {
                            searchCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@PACNumber", plots[i].PACNumber, false));
                            break;
                        }
                    case "VAR_ISLET_CODE":
                        {
                            searchCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@IsletCode", plots[i].IsletCode, false));
                            break;
                        }
                    case "VAR_PLOT_TRACEABILITY":
                        {
                            searchCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@TraceabilityCode", plots[i].Traceability, false));
                            break;
                        }
                    case "VAR_PLOT_IDEXTERNE":
                        {
                            searchCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@ExternalId", plots[i].ExternalId, false));
                            break;
                        }
                    case "VAR_PLOT_ID":
                    case "VAR_PLOT_ASSOCIATEDPLOT_PACID":
                        {
                            // PlotId is read through .Value, which throws
                            // InvalidOperationException when it has no value, so these keys
                            // require each non-validated plot to carry a PlotId.
                            searchCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@PlotId", plots[i].PlotId.Value));
                            break;
                        }
                    case "VAR_PLOT_NAME":
                        {
                            searchCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@PlotName", plots[i].Name, false));
                            break;
                        }
                    case "VAR_CROP_CODESIEX":
                    case "VAR_PLOT_CODESIEX_CROP":
                        {
                            searchCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@CodeSIEXCrop", plots[i].CodeSiexCrop, false));
                            break;
                        }
                    case "VAR_VARIETY_CODESIEX":
                    case "VAR_PLOT_CODESIEX_VARIETY":
                        {
                            searchCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@VarietyId", plots[i].VarietyId));
                            break;
                        }
                    case "VAR_PLOT_SOWINGDATEP":
                        {
                            searchCommand.Parameters.Add(SqlQueryService.CreateDateParameter("@SowingDate", plots[i].SowingDate));
                            break;
                        }
                    case "VAR_PLOT_HARVESTINGDATE":
                        {
                            searchCommand.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@HarvestingDate", plots[i].HarvestingDate));
                            break;
                        }
                    case "VAR_PLOT_CADASTRALPLOT_DGC":
                        {
                            searchCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@CDGCode", plots[i].CadastralPlotDGC, false));
                            break;
                        }
                    case "VAR_CUADERNOCROPKIND_CODE":
                        {
                            // A null CuadernoPlotKind is sent as a SQL NULL; otherwise its value
                            // is cast to short.
                            if (plots[i].CuadernoPlotKind != null)
                            {
                                searchCommand.Parameters.Add(SqlQueryService.CreateNullableSmallIntParameter("@CuadernoKind", (short)plots[i].CuadernoPlotKind));
                            }
                            else
                            {
                                searchCommand.Parameters.Add(SqlQueryService.CreateNullableSmallIntParameter("@CuadernoKind", null));
                            }
                            // @Compare is a sentinel for the query's
                            // ISNULL(@CuadernoKind,@Compare) = @Compare test: with a null kind
                            // ISNULL yields 99999, the test is true and every joined CuadernoPlot
                            // row passes; with kind 3 it yields 3, the test fails and
                            // CuadernoCropKindId must equal 3.
                            searchCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@Compare", 99999));
                            break;
                        }
                    case "VAR_PLOT_PLOTCADASTRALPLOT_DGCCROPBEGINDATE":
                        {
                            // default(DateTime) is treated as no date and sent as NULL, which the
                            // query then compares in its NULL-aware form.
                            if (plots[i].DGCCropBeginDate == new DateTime())
                            {
                                searchCommand.Parameters.Add(SqlQueryService.CreateDateParameter("@DGCCropBeginDate", (DateTime?)null));
                            }
                            else
                            {
                                searchCommand.Parameters.Add(SqlQueryService.CreateDateParameter("@DGCCropBeginDate", (DateTime?)plots[i].DGCCropBeginDate));
                            }
                            break;
                        }
                    // Keys with no matching case bind nothing and are ignored.
                    default:
                        {
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Computes the query for recognition.
        /// </summary>
        /// <param name="keys">List which contains all variable</param>
        private static StringBuilder ComputeQueryPlotsReco(List<string> keys)
        {
            // SELECT, FROM, join and WHERE parts are kept in separate builders, so joins appended
            // while scanning keys still land before the WHERE clause when everything is
            // concatenated at the end.
            StringBuilder selectQueryStringBuilder = new StringBuilder(@" SELECT PV.Plot.Id as PlotId ");
            StringBuilder fromQueryStringBuilder = new StringBuilder(@" FROM PV.Plot ");
            // PlotPAC and Islet are left-joined, so plots without PAC data or without an islet
            // still appear unless a PAC number or islet code key filters on them.
            StringBuilder innerJoinQueryStringBuilder = new StringBuilder(@" INNER JOIN PV.HarvestYear ON (PV.Plot.HarvestYearId = PV.HarvestYear.Id AND PV.Plot.DomainId = PV.HarvestYear.DomainId)
                                                           LEFT OUTER JOIN PV.PlotPAC ON (PV.PlotPAC.PlotPACId =  PV.Plot.Id AND PV.PlotPAC.DomainId = PV.Plot.DomainId)
                                                           LEFT OUTER JOIN PV.Islet as IsletPlot ON (IsletPlot.Id =  PV.Plot.IsletId AND IsletPlot.DomainId =  PV.Plot.DomainId) ");
            // DomainId and the excluded plot kind are always filtered; every other condition comes
            // from keys.
            StringBuilder whereQueryStringBuilder = new StringBuilder(@" WHERE  PV.Plot.DomainId = @DomainId
                                                            AND PV.Plot.PVPlotKindId <> @Trace ");

            // The DGC key joins both Plot_CadastralPlot (PCP) and CadastralPlot (CP), while the
            // begin-date key alone needs only PCP; the else-if keeps PCP from being joined twice
            // when both keys are present, since the first branch already provides it.
            if (keys.Contains("VAR_PLOT_CADASTRALPLOT_DGC"))
            {
                innerJoinQueryStringBuilder.Append(@" JOIN PV.Plot_CadastralPlot PCP on PCP.PlotId = PV.Plot.Id AND PCP.DomainId = PV.Plot.DomainId
                                    JOIN PV.CadastralPlot CP ON CP.Id = PCP.CadastralPlotId AND CP.DomainId = PCP.DomainId ");
            }
            else if (keys.Contains("VAR_PLOT_PLOTCADASTRALPLOT_DGCCROPBEGINDATE"))
            {
                innerJoinQueryStringBuilder.Append(@" JOIN PV.Plot_CadastralPlot PCP on PCP.PlotId = PV.Plot.Id AND PCP.DomainId = PV.Plot.DomainId ");
            }
            // Each recognised key adds one AND clause, and some also add joins; keys with no case
            // add nothing to the query.
            foreach (string key in keys)
            {
                switch (key)
                {
                    case "VAR_FARM_ID":
                    case "VAR_FARM_SIRET":
                    case "VAR_FARM_NAME":
                    case "VAR_FARM_PACAGE":
                    case "VAR_PLOT_CODIGOREA":
                    case "VAR_FARM_PROVINCIALREGISTERNUMBER":
                        {
                            // Six farm-related keys share the same FarmId clause, matching the
                            // @FarmId parameter bound for the same six keys.
                            whereQueryStringBuilder.Append(@" AND PV.Plot.FarmId = @FarmId");
                            break;
                        }
                    case "VAR_HARVESTYEAR_NAME":
                        {
                            whereQueryStringBuilder.Append(@" AND PV.HarvestYear.Id = @HarvestYear");
                            break;
                        }
                    case "VAR_PLOT_CODEP":
                    case "VAR_PLOT_CODES":
                    case "VAR_PLOT_CODE":
                        {
                            whereQueryStringBuilder.Append(@" AND PV.Plot.Code = @Code");
                            break;
                        }
                    case "VAR_PLOT_PACNUMBER":
                    case "VAR_PLOT_ASSOCIATEDPLOT_PACNUMBER":
                        {
                            // Compares against the left-joined PlotPAC row, so once this key is
                            // present, plots without PAC data no longer match, because NULL never
                            // equals a value.
                            whereQueryStringBuilder.Append(@" AND PV.PlotPAC.PACNumber = @PACNumber");
                            break;
                        }
                    case "VAR_ISLET_CODE":
                        {
                            whereQueryStringBuilder.Append(@" AND IsletPlot.Code = @IsletCode");
                            break;
                        }
                    case "VAR_PLOT_IDEXTERNE":
                        {
                            whereQueryStringBuilder.Append(@" AND PV.Plot.ExternalId = @ExternalId");
                            break;
                        }
                    case "VAR_PLOT_ID":
                    case "VAR_PLOT_ASSOCIATEDPLOT_PACID":
                        {
                            whereQueryStringBuilder.Append(@" AND PV.Plot.Id = @PlotId");
                            break;
                        }
                    case "VAR_PLOT_NAME":
                        {
                            whereQueryStringBuilder.Append(@" AND PV.Plot.Name = @PlotName");
                            break;
                        }
                    case "VAR_PLOT_TRACEABILITY":
                        {
                            whereQueryStringBuilder.Append(@" AND PV.Plot.TraceabilityCode = @TraceabilityCode");
                            break;
                        }
                    case "VAR_CROP_CODESIEX":
                    case "VAR_PLOT_CODESIEX_CROP":
                        {
                            // C is the plot's own crop and CROPRN the national crop it points to;
                            // the SIEX code is compared on the national crop.
                            innerJoinQueryStringBuilder.Append(@" LEFT OUTER JOIN PV.Crop C on C.CropId = PV.Plot.CropId AND C.DomainId = PV.Plot.DomainId ");
                            innerJoinQueryStringBuilder.Append(@" LEFT OUTER JOIN PV.Crop AS CROPRN ON(CROPRN.CropId = C.NationalCropId) ");
                            // ISNULL(@CodeSIEXCrop, C.SiexCode) IS NULL holds only when both are
                            // NULL, so a NULL code matches plots whose crop has no SiexCode or
                            // that have no crop; a non-NULL code must equal CROPRN.SiexCode.
                            whereQueryStringBuilder.Append(@" AND ((ISNULL(@CodeSIEXCrop, C.SiexCode) IS NULL) OR CROPRN.SiexCode = @CodeSIEXCrop) ");
                            break;
                        }
                    case "VAR_VARIETY_CODESIEX":
                    case "VAR_PLOT_CODESIEX_VARIETY":
                        {
                            // Same pattern: a NULL @VarietyId matches only plots with no
                            // VarietyId, otherwise the ids must be equal.
                            whereQueryStringBuilder.Append(@" AND ((ISNULL(@VarietyId,PV.Plot.VarietyId) IS NULL) or PV.Plot.VarietyId = @VarietyId) ");
                            break;
                        }
                    case "VAR_PLOT_CADASTRALPLOT_DGC":
                        {
                            // Relies on the CP alias joined above whenever this key is present.
                            whereQueryStringBuilder.Append(@" AND CP.CDGCode = @CDGCode ");
                            break;
                        }
                    case "VAR_CUADERNOCROPKIND_CODE":
                        {
                            innerJoinQueryStringBuilder.Append(@" JOIN PV.CuadernoPlot CuadernoP on CuadernoP.PlotId = PV.Plot.Id AND CuadernoP.DomainId = PV.Plot.DomainId ");
                            // Unlike the NULL-aware filters above, a NULL @CuadernoKind disables
                            // this test through the @Compare sentinel, but the inner join still
                            // requires the plot to have a CuadernoPlot row.
                            whereQueryStringBuilder.Append(@" AND ((ISNULL(@CuadernoKind,@Compare) = @Compare) or CuadernoP.CuadernoCropKindId = @CuadernoKind) ");
                            break;
                        }
                    case "VAR_PLOT_PLOTCADASTRALPLOT_DGCCROPBEGINDATE":
                        {
                            // A NULL @DGCCropBeginDate matches only links whose DGCCropBeginDate
                            // is NULL, because ISNULL(NULL, column) IS NULL holds only then; a
                            // date must match exactly.
                            whereQueryStringBuilder.Append(@" AND ((ISNULL(@DGCCropBeginDate,PCP.DGCCropBeginDate) IS NULL) or PCP.DGCCropBeginDate = @DGCCropBeginDate) ");
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }
            }
            // Concatenated in SQL clause order: select, from, joins, then where.
            return selectQueryStringBuilder.Append(fromQueryStringBuilder).Append(innerJoinQueryStringBuilder).Append(whereQueryStringBuilder);
        }

        /// <summary>
        /// Detects all farmlabours recognition for ortho model
        /// </summary>
        /// <param name="farmLabors">List which contains information about searched recognition</param>
        /// <param name="keys">List which contains all variable</param>
        /// <returns>List of <see cref="Lanlavik.PV.Common.Import.FarmLaborRecognition"/> with recognition detected</returns>
        public static BusinessResult<List<FarmLaborRecognition>> FarmLaborsRecognitionOrtho(List<FarmLaborRecognition> farmLabors, List<string> keys)
        {
            // Unlike the plot methods, an empty list still opens the transaction and connection,
            // but runs no query.
            ParameterHelper.CheckNullParameter(farmLabors, "farmLabors");
            ParameterHelper.CheckNullParameter(keys, "keys");

            BusinessResult<List<FarmLaborRecognition>> br = new BusinessResult<List<FarmLaborRecognition>>();
            int cpt = 0;
            // Scratch recognition reused for every farm labour; it is copied into an item only
            // when exactly one row was read for it.
            FarmRecognition busssinessRecognition = new FarmRecognition();

            using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (Connect connect = new Connect())
                {
                    try
                    {
                        connect.Open();
                        for (int i = 0; i < farmLabors.Count; i++)
                        {
                            // The query text depends on each farm labour's own FirstName, so it is
                            // rebuilt per item, and a new command is created for each one.
                            StringBuilder query = new StringBuilder();

                            if (farmLabors[i].State != RecognitionState.Validated)
                            {
                                ComputeQueryFarmLaborsReco(farmLabors, keys, query, i);

                                using (SqlCommand searchCommand = connect.CreateSqlCommand(query.ToString()))
                                {
                                    searchCommand.Parameters.Clear();
                                    // @DomainId is bound explicitly here; the remaining parameters
                                    // follow keys.
                                    searchCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));

                                    AddParamFarmLaborsRecoOrtho(farmLabors, keys, i, searchCommand);

                                    using (SqlDataReader reader = searchCommand.ExecuteReader())
                                    {
                                        if (reader.HasRows)
                                        {
                                            // Reads the ThirdId of the first row and stops at the
                                            // second, so cpt ends at 1 for a unique match and 2
                                            // for several.
                                            while (reader.Read())
                                            {
                                                cpt++;
                                                if (cpt > 1)
                                                {
                                                    break;
                                                }

                                                busssinessRecognition.BusinessId = SqlQueryService.GetGuidFromDataReader(reader, "ThirdId");
                                                busssinessRecognition.AssociationId = System.Guid.NewGuid();
                                                busssinessRecognition.State = Common.Import.RecognitionState.Validated;
                                            }

                                            // A unique match adopts the found BusinessId, a new
                                            // AssociationId and the Validated state.
                                            if (cpt == 1)
                                            {
                                                farmLabors[i].BusinessId = busssinessRecognition.BusinessId;
                                                farmLabors[i].State = busssinessRecognition.State;
                                                farmLabors[i].AssociationId = busssinessRecognition.AssociationId;
                                            }
                                            else
                                            {
                                                farmLabors[i].State = RecognitionState.NotValidated;
                                            }

                                            // Reset so the next farm labour counts from zero.
                                            cpt = 0;
                                        }
                                        else
                                        {
                                            // No match: a new BusinessId is generated and the
                                            // state becomes PartialValidated; unlike the plot
                                            // methods, an Ambiguous state is not preserved here.
                                            farmLabors[i].BusinessId = System.Guid.NewGuid();
                                            farmLabors[i].State = RecognitionState.PartialValidated;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (SqlException exception)
                    {
                        // Stops the loop at the failing item; earlier items keep their updated
                        // states, and the exception goes with br to the handler.
                        SqlDataExceptionHandler<object> sde = new SqlDataExceptionHandler<object>();
                        sde.Analyze(exception, br);
                    }
                }
                scope.Complete();
            }

            // The input list is returned as Value, updated in place.
            br.Value = farmLabors;
            return br;
        }

        /// <summary>
        /// Adds params in the search command for farmlabors recognition ortho model
        /// </summary>
        /// <param name="farmLabors">List which contains information about searched recognition</param>
        /// <param name="keys">List which contains all variable</param>
        /// <param name="i">Index of the farm labor</param>
        /// <param name="searchCommand">Command which receives the parameters</param>
        private static void AddParamFarmLaborsRecoOrtho(List<FarmLaborRecognition> farmLabors, List<string> keys, int i, SqlCommand searchCommand)
        {
            // Parameter names must equal those written by ComputeQueryFarmLaborsReco for the same
            // keys.
            foreach (string key in keys)
            {
                switch (key)
                {
                    case "VAR_FARMLABOR_NAME":
                        {
                            searchCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", farmLabors[i].Name, false));
                            break;
                        }
                    case "VAR_FARMLABOR_FIRSTNAME":
                        {
                            // A null FirstName is bound as an empty string.
                            if (!string.IsNullOrEmpty(farmLabors[i].FirstName))
                            {
                                searchCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@FirstName", farmLabors[i].FirstName, false));
                            }
                            else
                            {
                                searchCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@FirstName", string.Empty, false));
                            }
                            break;
                        }
                    case "VAR_FARMGROUP_NAME":
                    case "VAR_FARMGROUP_ID":
                    case "VAR_FARMGROUP_SIRET":
                        {
                            // The three farm-group keys all bind the item's FarmGroupId.
                            searchCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmGroupId", farmLabors[i].FarmGroupId));
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Computes the query for recognition.
        /// </summary>
        /// <param name="farmLabors">List all the farmLabors information</param>
        /// <param name="keys">List which contains all variable</param>
        /// <param name="query">Query for the recognition</param>
        /// <param name="i">Index of the farm labor for the query</param>
        private static void ComputeQueryFarmLaborsReco(List<FarmLaborRecognition> farmLabors, List<string> keys, StringBuilder query, int i)
        {
            // The FarmLabor join is added only when the name key is present; otherwise the select
            // reads PV.Third alone.
            if (keys.Contains("VAR_FARMLABOR_NAME"))
            {
                query.Append(@"SELECT  PV.Third.Id AS ThirdId FROM PV.Third 
                                                INNER JOIN PV.FarmLabor ON PV.Third.Id = PV.FarmLabor.FarmLaborId 
                                                WHERE PV.Third.DomainId = @DomainId ");
            }
            else
            {
                query.Append(@"SELECT PV.Third.Id AS ThirdId FROM PV.Third WHERE PV.Third.DomainId = @DomainId ");
            }

            // Each recognised key appends one AND clause; keys with no case add nothing.
            foreach (string key in keys)
            {
                switch (key)
                {
                    case "VAR_FARMLABOR_NAME":
                        {
                            // Name comparisons are followed by the collation clause returned by
                            // SqlQueryService.GetCollate().
                            query.Append(@"AND PV.Third.Name = @Name " + SqlQueryService.GetCollate());
                            break;
                        }
                    case "VAR_FARMLABOR_FIRSTNAME":
                        {
                            // Decided from farmLabors[i], which is why the query is built per
                            // item: a non-empty FirstName adds the @FirstName test, while a null
                            // or empty one matches stored first names that are NULL or empty.
                            if (!string.IsNullOrEmpty(farmLabors[i].FirstName))
                            {
                                query.Append(@"AND PV.Third.FirstName = @FirstName " + SqlQueryService.GetCollate());
                            }
                            else
                            {
                                query.Append(@"AND (PV.Third.FirstName IS NULL OR PV.Third.FirstName = '') ");
                            }
                            break;
                        }
                    case "VAR_FARMGROUP_NAME":
                    case "VAR_FARMGROUP_SIRET":
                    case "VAR_FARMGROUP_ID":
                        {
                            // Filters on the farm group bound as @FarmGroupId for the same three
                            // keys.
                            query.Append(@" AND PV.FarmLabor.FarmGroupId = @FarmGroupId ");
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }
            }
        }
    }
}
