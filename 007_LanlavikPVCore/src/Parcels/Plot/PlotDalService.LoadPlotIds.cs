/*
 * Reads plot identifiers for the current domain from the PV schema, building each SQL query from
 * whichever filter lists in a LoadPlotIdsParams are non-empty. LoadPlotIds joins its criteria
 * groups with either AND or OR, depending on RequestWithAnd. LoadPlotIdsFromFertiPlot and
 * LoadPlotIdsFromPlot always AND their farm and harvest-year filters, and OR their crop, variety
 * and fertilizer filters inside one parenthesised group. Each query runs in a transaction or
 * data-access session that is completed only when no error was recorded. Any errors go into a
 * BusinessResult. The remaining methods check one plot's farm group, select plots for a farm by
 * harvesting date and plot kind, or pass work on to the specification and plot loaders.
 */
using System;
using System.Collections.Generic;
using Microsoft.Data.SqlClient;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Core.Fertilizing;
using Lanlavik.PV.Core.Plot;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Settings;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    public partial class PlotDalService
    {
        /// <summary>
        /// Returns true when the plot belongs to a farm whose farm group has a customer and has the
        /// AMP organism client kind. Both joins also match on DomainId, so the farm and the farm
        /// group must be in the plot's own domain.
        /// </summary>
        public static bool IsPlotInAMPFarmGroup(Guid plotId, ConnectBase connect)
        {
            bool isAMPPlot = false;

            // This result is local and is never handed back, so a caller sees only the boolean and
            // cannot tell "not AMP" from a failed read.
            BusinessResult businessResult = new BusinessResult();

            // SELECT 1 makes the scalar result a presence flag. ExecuteScalar reads only the first
            // column of the first row, so several matching rows still give 1.
            string query = @"SELECT 1
                            FROM PV.Plot P
                            INNER JOIN PV.Farm F ON (P.FarmId = F.FarmId AND P.DomainId = F.DomainId)
                            INNER JOIN PV.FarmGroup FG ON (F.FarmGroupId = FG.Id AND F.DomainId = FG.DomainId)
                            WHERE FG.CustomerId IS NOT NULL
                            AND FG.OrganismClientKindId = @OrganismClientKindId
                            AND P.Id = @PlotId";

            using (DataAccessSession<SqlDataExceptionHandler<object>> dataAccess = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
            {
                using (DataAccessCommand dataAccessCommand = dataAccess.CreateSqlCommand(query))
                {
                    dataAccessCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@PlotId", plotId));
                    // The enum is sent as its integer value, which is how OrganismClientKindId is
                    // stored and compared in the query.
                    dataAccessCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@OrganismClientKindId", (int)OrganismClientKind.AMP));

                    //Execution
                    using (DataAccessScalarResult result = dataAccessCommand.ExecuteScalar())
                    {
                        //Lecture des résultats
                        if (result.CommandResultAsInt == 1)
                        {
                            // Only a scalar of exactly 1 sets the flag; any other result leaves
                            // the method returning false.
                            isAMPPlot = true;
                        }
                    }
                }

                //--- fin de la transaction
                if (businessResult.IsSuccess)
                {
                    // The session is committed only when no error was recorded in the local
                    // result.
                    dataAccess.Complete();
                }
            }

            return isAMPPlot;
        }
        
        /// <summary>
        /// Builds one SELECT DISTINCT on PV.Plot whose WHERE clause always includes the domain
        /// filter. It then adds a parenthesised group with one sub-condition per non-empty filter
        /// list, joined by the chosen operand. It returns the matching plot ids, or null after a
        /// SqlException.
        /// </summary>
        public List<Guid> LoadPlotIds(LoadPlotIdsParams parameters, Progiciel.Data.Connect connect = null, BusinessResult businessResult = null)
        {
            ParameterHelper.CheckNullParameter(parameters, nameof(parameters));

            // Without a caller-supplied result, violations recorded here stay inside the method;
            // the caller sees only a null return.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // Each flag drives two things: whether its SQL block is appended, and whether its
            // table parameter is added later. Every @...Ids name in the text therefore has a
            // matching parameter, and no unused ones are sent.
            bool hasActionIds = parameters.ActionIds.IsNotNullOrEmpty();
            bool hasCropIds = parameters.CropIds.IsNotNullOrEmpty();
            bool hasVarietyIds = parameters.VarietyIds.IsNotNullOrEmpty();
            bool hasFertilizerIds = parameters.FertiPlotFertilizerIds.IsNotNullOrEmpty();
            bool hasPlotBurryingModeIds = parameters.PlotBurryingModeIds.IsNotNullOrEmpty();
            bool hasPlotBurryingDelayIds = parameters.PlotBurryingDelayIds.IsNotNullOrEmpty();
            bool hasFarmIds = parameters.FarmIds.IsNotNullOrEmpty();
            bool hasHarvestYearIds = parameters.HarvestYearIds.IsNotNullOrEmpty();

            string operand;
            // The operand goes between criteria groups only. The domain filter is always ANDed in
            // front of the whole group, so OR mode never widens the search beyond the current
            // domain.
            if (parameters.RequestWithAnd)
            {
                operand = " AND ";
            }
            else
            {
                operand = " OR ";
            }

            // With every list empty, no group is appended, and the query returns every plot of the
            // current domain.
            string query = @"   SELECT DISTINCT PV.Plot.Id AS PlotId 
                                FROM PV.Plot 
                                WHERE PV.Plot.DomainId = @DomainId ";

            // This condition lists all eight flags, the same set as the closing test further down,
            // so the opening " AND ( " always gets its closing parenthesis.
            if (hasActionIds || hasCropIds || hasVarietyIds || hasFertilizerIds || hasFarmIds || hasHarvestYearIds || hasPlotBurryingModeIds || hasPlotBurryingDelayIds)
            {
                query += @" AND ( ";
            }

            // Burying-mode filter, built as a UNION of two branches. The first branch takes plots
            // whose support carries an action with one of the modes, when the plot's FertiPlot has
            // an advice for the same farm and harvest year that is not closed and is of kind
            // @AdviceKindId. The second branch takes plots whose matching action has no AdviceId
            // at all.
            if (hasPlotBurryingModeIds)
            {
                query += @"( PV.Plot.Id IN (
                       (SELECT PV.Plot.Id 
                        FROM PV.Plot
                        INNER JOIN PV.FertiPlot ON (PV.Plot.Id = PV.FertiPlot.PlotId 
                            AND PV.Plot.DomainId = PV.FertiPlot.DomainId)
                        INNER JOIN PV.Advice ON (PV.FertiPlot.DomainId = PV.Advice.DomainId 
                            AND PV.FertiPlot.HarvestYearId = PV.Advice.HarvestYearId 
                            AND PV.FertiPlot.FarmId = PV.Advice.FarmId)	
                        INNER JOIN PV.ActionSupport ON (PV.ActionSupport.SupportId = PV.Plot.SupportId 
                            AND PV.ActionSupport.DomainId = PV.Plot.DomainId)	                                             
                        INNER JOIN PV.Action ON (PV.Action.Id = PV.ActionSupport.ActionId 
                            AND PV.Action.DomainId = PV.ActionSupport.DomainId) 						    
                        WHERE PV.Plot.DomainId = @DomainId 
                            AND PV.Action.BurryingModeId IN (SELECT Id FROM @BurryingModeIds)
                            AND PV.Advice.IsClosed <> 1
                            AND PV.Advice.AdviceKindId = @AdviceKindId)
                
                    UNION
                
                        (SELECT PV.Plot.Id 
                        FROM PV.Plot
                        INNER JOIN PV.ActionSupport ON (PV.Plot.SupportId = PV.ActionSupport.SupportId AND
                            PV.Plot.DomainId = PV.ActionSupport.DomainId)		                                             
                        INNER JOIN PV.Action ON (PV.Action.Id = PV.ActionSupport.ActionId AND 
                            PV.Action.DomainId = PV.ActionSupport.DomainId)  
                        WHERE PV.Plot.DomainId = @DomainId
                            AND PV.Action.BurryingModeId IN (SELECT Id FROM @BurryingModeIds) 
                            AND PV.Action.AdviceId is null)
                            ))";
            }

            if (hasPlotBurryingDelayIds)
            {
                // An operand is added only if an earlier block was appended. For example, with
                // RequestWithAnd false and both burying lists set, the text becomes "( mode block
                // ) OR ( delay block )".
                if (hasPlotBurryingModeIds)
                {
                    query += operand;
                }

                // Same two-branch UNION as the burying-mode block, but it filters on
                // BurryingDelayId. In the second branch, the delay and AdviceId tests sit in the
                // INNER JOIN's ON clause, which filters rows the same way a WHERE clause would.
                query += @"( PV.Plot.Id IN (
                       (SELECT PV.Plot.Id 
                        FROM PV.Plot
                        INNER JOIN PV.FertiPlot ON (PV.Plot.Id = PV.FertiPlot.PlotId 
                            AND PV.Plot.DomainId = PV.FertiPlot.DomainId)
                        INNER JOIN PV.Advice ON (PV.FertiPlot.DomainId = PV.Advice.DomainId 
                            AND PV.FertiPlot.HarvestYearId = PV.Advice.HarvestYearId 
                            AND PV.FertiPlot.FarmId = PV.Advice.FarmId)		                                             
                        INNER JOIN PV.ActionSupport ON (PV.ActionSupport.SupportId = PV.Plot.SupportId 
                            AND PV.ActionSupport.DomainId = PV.Plot.DomainId)
                        INNER JOIN PV.Action ON (PV.Action.Id = PV.ActionSupport.ActionId 
                            AND PV.Action.DomainId = PV.ActionSupport.DomainId)						    
                        WHERE PV.Plot.DomainId = @DomainId
                            AND PV.Action.BurryingDelayId IN (SELECT Id FROM @BurryingDelayIds)                            
                            AND PV.Advice.IsClosed <> 1
                            AND PV.Advice.AdviceKindId = @AdviceKindId)
                
                    UNION
                
                        (SELECT PV.Plot.Id 
                        FROM PV.Plot
                        INNER JOIN PV.ActionSupport ON (PV.Plot.SupportId = PV.ActionSupport.SupportId AND
                            PV.Plot.DomainId = PV.ActionSupport.DomainId)		                                             
                        INNER JOIN PV.Action ON (PV.Action.Id = PV.ActionSupport.ActionId AND 
                            PV.Action.DomainId = PV.ActionSupport.DomainId AND
                            PV.Action.BurryingDelayId IN (SELECT Id FROM @BurryingDelayIds) AND
                            PV.Action.AdviceId is null)  
                        WHERE PV.Plot.DomainId = @DomainId)
                            ))";
            }

            if (hasActionIds)
            {
                // Each later block checks the flags of all blocks appended before it, in the fixed
                // order: mode, delay, action, crop, variety, fertilizer, farm, harvest year.
                // Changing that order means updating every one of these prefix conditions.
                if (hasPlotBurryingModeIds || hasPlotBurryingDelayIds)
                {
                    query += operand;
                }

                // Plots link to actions through their SupportId in PV.ActionSupport, not through
                // the plot id.
                query += @" ( PV.Plot.SupportId IN (SELECT PV.ActionSupport.SupportId FROM PV.ActionSupport WHERE PV.ActionSupport.DomainId = @DomainId AND PV.ActionSupport.ActionId IN (SELECT Id FROM @ActionIds)) ) ";
            }

            if (hasCropIds)
            {
                if (hasActionIds || hasPlotBurryingModeIds || hasPlotBurryingDelayIds)
                {
                    query += operand;
                }

                // A plot matches if any of its FertiPlot rows has the crop as the main, undersown,
                // previous or penultimate crop.
                query += @" ( PV.Plot.Id IN (SELECT PV.FertiPlot.PlotId FROM PV.FertiPlot WHERE PV.FertiPlot.DomainId = @DomainId AND (PV.FertiPlot.CropId IN (SELECT Id FROM @CropIds) OR PV.FertiPlot.UndersownCropId IN (SELECT Id FROM @CropIds) OR PV.FertiPlot.PreviousCropId IN (SELECT Id FROM @CropIds) OR PV.FertiPlot.PenultimateCropId IN (SELECT Id FROM @CropIds) ) ) ) ";
            }

            if (hasVarietyIds)
            {
                if (hasActionIds || hasCropIds || hasPlotBurryingModeIds || hasPlotBurryingDelayIds)
                {
                    query += operand;
                }

                // Variety is matched on FertiPlot rows, so a plot qualifies if any of its
                // FertiPlot rows carries one of the varieties.
                query += @" ( PV.Plot.Id IN (SELECT PV.FertiPlot.PlotId FROM PV.FertiPlot WHERE PV.FertiPlot.DomainId = @DomainId AND PV.FertiPlot.VarietyId IN (SELECT Id FROM @VarietyIds) ) ) ";
            }

            if (hasFertilizerIds)
            {
                if (hasActionIds || hasCropIds || hasVarietyIds || hasPlotBurryingModeIds || hasPlotBurryingDelayIds)
                {
                    query += operand;
                }

                // Fertilizers are reached through the FertiPlot_Fertilizer link table, joined on
                // FertiPlot id and domain.
                query += @" ( PV.Plot.Id IN (SELECT PV.FertiPlot.PlotId 
                                                        FROM PV.FertiPlot 
                                                        INNER JOIN PV.FertiPlot_Fertilizer
                                                        ON (PV.FertiPlot.Id = PV.FertiPlot_Fertilizer.FertiPlotId AND PV.FertiPlot.DomainId = PV.FertiPlot_Fertilizer.DomainId)
                                                        WHERE PV.FertiPlot_Fertilizer.DomainId = @DomainId 
                                                        AND PV.FertiPlot_Fertilizer.FertilizerId IN (SELECT Id FROM @FertilizerIds) ) ) ";
            }

            if (hasFarmIds)
            {
                if (hasActionIds || hasCropIds || hasVarietyIds || hasFertilizerIds || hasPlotBurryingModeIds || hasPlotBurryingDelayIds)
                {
                    query += operand;
                }

                // Farm and harvest year are plain columns on PV.Plot, so these two blocks need no
                // subquery.
                query += @" ( PV.Plot.FarmId IN (SELECT Id FROM @FarmIds)) ";
            }

            if (hasHarvestYearIds)
            {
                if (hasActionIds || hasCropIds || hasVarietyIds || hasFertilizerIds || hasFarmIds || hasPlotBurryingModeIds || hasPlotBurryingDelayIds)
                {
                    query += operand;
                }

                query += @" ( PV.Plot.HarvestYearId IN (SELECT Id FROM @HarvestYearIds)) ";
            }

            if (hasActionIds || hasCropIds || hasVarietyIds || hasFertilizerIds || hasFarmIds || hasHarvestYearIds || hasPlotBurryingModeIds || hasPlotBurryingDelayIds)
            {
                // Closes the group opened by the matching test above.
                query += @" )";
            }

            List<Guid> returnData = null;
            // The transaction-scope option and the local connection both come from DalHelper,
            // depending on whether the caller passed a connection. The local one is released in
            // the finally block below.
            using (var businessTransactionScope = Lanlavik.Data.TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                var connectLocal = DalHelper.GetConnectLocal(connect);

                try
                {
                    using (SqlCommand cmd = connectLocal.CreateSqlCommand(query))
                    {
                        // Clearing parameters makes sure that only the parameters added here are
                        // attached to the command.
                        cmd.Parameters.Clear();

                        // @DomainId is always present, since both the outer WHERE and many
                        // subqueries reference it.
                        cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                        // Table parameters are added under the same flags that appended their SQL
                        // blocks, so each referenced table variable is bound.
                        if (hasActionIds)
                        {
                            cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ActionIds", parameters.ActionIds));
                        }

                        if (hasCropIds)
                        {
                            cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@CropIds", parameters.CropIds));
                        }

                        if (hasVarietyIds)
                        {
                            cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@VarietyIds", parameters.VarietyIds));
                        }

                        if (hasFertilizerIds)
                        {
                            cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FertilizerIds", parameters.FertiPlotFertilizerIds));
                        }

                        if (hasFarmIds)
                        {
                            cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", parameters.FarmIds));
                        }

                        if (hasHarvestYearIds)
                        {
                            cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@HarvestYearIds", parameters.HarvestYearIds));
                        }

                        if (hasPlotBurryingModeIds)
                        {
                            // The names here must match the query text exactly: the burying lists
                            // are bound as @BurryingModeIds and @BurryingDelayIds, and the
                            // fertilizer list as @FertilizerIds.
                            cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@BurryingModeIds", parameters.PlotBurryingModeIds));
                        }

                        if (hasPlotBurryingDelayIds)
                        {
                            cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@BurryingDelayIds", parameters.PlotBurryingDelayIds));
                        }

                        if (hasPlotBurryingModeIds || hasPlotBurryingDelayIds)
                        {
                            // @AdviceKindId appears only in the first branch of the two burying
                            // blocks, so it is bound only when at least one of them was appended.
                            // Its value is the integer of PdpPlanKind.Electronic.
                            cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@AdviceKindId", (int)PdpPlanKind.Electronic));
                        }

                        using (SqlDataReader sqldr = cmd.ExecuteReader())
                        {
                            // The list is created once the reader opens, so a successful query
                            // with no rows returns an empty list rather than null.
                            returnData = new List<Guid>();
                            while (sqldr.Read())
                            {
                                Guid plotId = SqlQueryService.GetGuidFromDataReader(sqldr, "PlotId");
                                returnData.Add(plotId);
                            }
                        }
                    }
                }
                catch (SqlException e)
                {
                    // The SQL error is turned into violations on businessResult. Returning from
                    // inside the using block disposes the scope without Complete, so the
                    // transaction is not committed.
                    new SqlDataExceptionHandlerPlot().Analyze(e, businessResult);

                    return null;
                }
                finally
                {
                    // Runs on success and on error alike. The connection is passed to DalHelper
                    // together with the caller's connect value.
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }

                if (!businessResult.HasViolations())
                {
                    // The scope commits only when no violations were recorded, including any
                    // recorded earlier on a caller-supplied result.
                    businessTransactionScope.Complete();
                }
            }

            return returnData;
        }

        /// <summary>
        /// Selects PlotId from PV.FertiPlot rows of the current domain. Farm and harvest-year lists
        /// are ANDed in, and any crop, variety or fertilizer lists are ORed inside one
        /// parenthesised group.
        /// </summary>
        public static List<Guid> LoadPlotIdsFromFertiPlot(LoadPlotIdsParams parameters, ConnectBase connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(parameters, nameof(parameters));

            if (businessResult == null)
            {
                // The fallback result is created here and never returned, so its errors are not
                // visible to the caller.
                businessResult = new BusinessResult<List<Guid>>();
            }

            // The query has no DISTINCT, so a plot that has several matching FertiPlot rows, for
            // instance one per harvest year, appears once per row in the returned list.
            string query = @"
SELECT PV.FertiPlot.PlotId AS PlotId
FROM PV.FertiPlot	
WHERE PV.FertiPlot.DomainId = @DomainId ";

            if (!parameters.FarmIds.IsNullOrEmpty())
            {
                query += " AND PV.FertiPlot.FarmId IN (SELECT Id FROM @FarmIds)";
            }

            if (!parameters.HarvestYearIds.IsNullOrEmpty())
            {
                query += " AND  PV.FertiPlot.HarvestYearId IN (SELECT Id FROM @HarvestYearIds)";
            }

            // This condition checks the same three lists that set hasPrecedentCrit below, so the "
            // AND (" opened here is closed by the final test.
            if (!parameters.CropIds.IsNullOrEmpty() || !parameters.VarietyIds.IsNullOrEmpty() || !parameters.FertiPlotFertilizerIds.IsNullOrEmpty())
            {
                query += " AND (";
            }

            bool hasPrecedentCrit = false;

            if (!parameters.CropIds.IsNullOrEmpty())
            {
                // With OnlyFertiCropToReinitialize set, only the FertiPlot's own CropId is
                // compared.
                if (parameters.OnlyFertiCropToReinitialize)
                {
                    query += @"(PV.FertiPlot.CropId IN (SELECT Id FROM @CropIds))";
                }
                else
                {
                    // Otherwise a row matches when any of six columns holds one of the crops:
                    // undersown, previous undersown, previous, penultimate, next or post-next
                    // crop.
                    query += @"(PV.FertiPlot.UndersownCropId IN (SELECT Id FROM @CropIds) 
                         OR PV.FertiPlot.PreviousUndersownCropId IN (SELECT Id FROM @CropIds) 
                         OR PV.FertiPlot.PreviousCropId IN (SELECT Id FROM @CropIds)
                         OR PV.FertiPlot.PenultimateCropId IN (SELECT Id FROM @CropIds)
                         OR PV.FertiPlot.NextCropId IN (SELECT Id FROM @CropIds) 
                         OR PV.FertiPlot.PostNextCropId IN (SELECT Id FROM @CropIds))";
                }

                hasPrecedentCrit = true;
            }

            if (!parameters.VarietyIds.IsNullOrEmpty())
            {
                // hasPrecedentCrit records that a criterion is already inside the group. Only then
                // is OR needed; for example, crops plus varieties gives "( crop test ) OR (
                // variety test )".
                if (hasPrecedentCrit)
                {
                    query += " OR ";
                }

                query += @" (PV.FertiPlot.VarietyId IN (SELECT Id FROM @VarietyIds))";

                hasPrecedentCrit = true;
            }

            if (!parameters.FertiPlotFertilizerIds.IsNullOrEmpty())
            {
                if (hasPrecedentCrit)
                {
                    query += " OR ";
                }

                // The subquery aliases FertiPlot as F to keep it apart from the outer PV.FertiPlot
                // it filters.
                query += @" PV.FertiPlot.Id IN ( SELECT F.Id 
                                                FROM PV.FertiPlot F INNER JOIN PV.FertiPlot_Fertilizer ON (F.Id = PV.FertiPlot_Fertilizer.FertiPlotId AND F.DomainId = PV.FertiPlot_Fertilizer.DomainId)
                                                WHERE PV.FertiPlot_Fertilizer.DomainId = @DomainId 
                                                    AND PV.FertiPlot_Fertilizer.FertilizerId IN (SELECT Id FROM @FertilizerIds))";

                hasPrecedentCrit = true;
            }

            if (hasPrecedentCrit)
            {
                // hasPrecedentCrit is true exactly when the group was opened, so the parentheses
                // stay balanced.
                query += ")";
            }

            List<Guid> plotIds = new List<Guid>();
            using (DataAccessSession<SqlDataExceptionHandler<object>> dataAccess = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
            {
                using (DataAccessCommand dataAccessCommand = dataAccess.CreateSqlCommand(query))
                {
                    // The domain id is set directly from SqlQueryService.GetCurrentDomainId rather
                    // than through CreateDomainIdParameter.
                    dataAccessCommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    // @FarmIds and @HarvestYearIds are attached whether or not their lists were
                    // empty and left out of the query text.
                    dataAccessCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", parameters.FarmIds));
                    dataAccessCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@HarvestYearIds", parameters.HarvestYearIds));
                    if (!parameters.CropIds.IsNullOrEmpty())
                    {
                        dataAccessCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@CropIds", parameters.CropIds));
                    }
                    if (!parameters.VarietyIds.IsNullOrEmpty())
                    {
                        dataAccessCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@VarietyIds", parameters.VarietyIds));
                    }
                    if (!parameters.FertiPlotFertilizerIds.IsNullOrEmpty())
                    {
                        dataAccessCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FertilizerIds", parameters.FertiPlotFertilizerIds));
                    }

                    using (DataAccessReaderResult dataAccessReaderResult = dataAccessCommand.ExecuteReader())
                    {
                        while (dataAccessReaderResult.Read())
                        {
                            // Rows are read in the order the server returns them, with no sorting
                            // applied.
                            plotIds.Add(dataAccessReaderResult.GetGuidValue("PlotId"));
                        }
                    }
                }

                //--- fin de la transaction
                if (businessResult.IsSuccess)
                {
                    // The session commits only when businessResult, which may be the caller's,
                    // reports success.
                    dataAccess.Complete();
                }
            }
            return plotIds;
        }

        /// <summary>
        /// Selects PV.Plot rows of the current domain whose harvest year is the current one or
        /// later. Farm and harvest-year lists are ANDed in, and crop and variety lists are ORed
        /// inside one group.
        /// </summary>
        public static List<Guid> LoadPlotIdsFromPlot(LoadPlotIdsParams parameters, ConnectBase connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(parameters, nameof(parameters));

            if (businessResult == null)
            {
                // The fallback result is local and never returned, so any errors recorded in it
                // stay inside the method.
                businessResult = new BusinessResult();
            }

            // PV.Plot is joined to PV.HarvestYear on id and domain so that the calendar YearId can
            // be compared with @YearId.
            string query = @"
SELECT PV.Plot.Id AS PlotId
FROM PV.Plot	
    INNER JOIN PV.HarvestYear ON PV.HarvestYear.Id = PV.Plot.HarvestYearId AND PV.HarvestYear.DomainId = PV.Plot.DomainId
WHERE PV.Plot.DomainId = @DomainId AND PV.HarvestYear.YearId >= @YearId ";

            // With no farm list given, plots of every farm in the domain are included.
            if (!parameters.FarmIds.IsNullOrEmpty())
            {
                query += " AND PV.Plot.FarmId IN (SELECT Id FROM @FarmIds)";
            }

            if (!parameters.HarvestYearIds.IsNullOrEmpty())
            {
                query += " AND  PV.Plot.HarvestYearId IN (SELECT Id FROM @HarvestYearIds)";
            }

            // The group is opened only when crops or varieties are given; hasPrecedentCrit below
            // is set by the same two lists, so it is always closed.
            if (!parameters.CropIds.IsNullOrEmpty() || !parameters.VarietyIds.IsNullOrEmpty())
            {
                query += " AND (";
            }

            bool hasPrecedentCrit = false;

            if (!parameters.CropIds.IsNullOrEmpty())
            {
                // Here the crop is compared only against PV.Plot.CropId, not against the FertiPlot
                // crop columns used by the other methods.
                query += @"(PV.Plot.CropId IN (SELECT Id FROM @CropIds))";
                hasPrecedentCrit = true;
            }

            if (!parameters.VarietyIds.IsNullOrEmpty())
            {
                if (hasPrecedentCrit)
                {
                    query += " OR ";
                }

                query += @" (PV.Plot.VarietyId IN (SELECT Id FROM @VarietyIds))";

                hasPrecedentCrit = true;
            }

            if (hasPrecedentCrit)
            {
                query += ")";
            }

            List<Guid> plotIds = new List<Guid>();
            using (DataAccessSession<SqlDataExceptionHandler<object>> dataAccess = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
            {
                using (DataAccessCommand dataAccessCommand = dataAccess.CreateSqlCommand(query))
                {
                    dataAccessCommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    // As in LoadPlotIdsFromFertiPlot, both table parameters are attached even when
                    // the query text does not reference them.
                    dataAccessCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", parameters.FarmIds));
                    dataAccessCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@HarvestYearIds", parameters.HarvestYearIds));
                    if (!parameters.CropIds.IsNullOrEmpty())
                    {
                        dataAccessCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@CropIds", parameters.CropIds));
                    }
                    if (!parameters.VarietyIds.IsNullOrEmpty())
                    {
                        dataAccessCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@VarietyIds", parameters.VarietyIds));
                    }

                    // On exclut de la recherche les parcelles dont la dernière campagne est antérieure à l'année courante
                    int currentYear = FertilizingHelper.GetCurrentHarvestYear();
                    // The current harvest year comes from FertilizingHelper and is bound as
                    // @YearId for the ">=" comparison in the query.
                    dataAccessCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@YearId", currentYear));

                    using (DataAccessReaderResult dataAccessReaderResult = dataAccessCommand.ExecuteReader())
                    {
                        while (dataAccessReaderResult.Read())
                        {
                            plotIds.Add(dataAccessReaderResult.GetGuidValue("PlotId"));
                        }
                    }
                }

                //--- fin de la transaction
                if (businessResult.IsSuccess)
                {
                    // The session commits only when businessResult reports success.
                    dataAccess.Complete();
                }
            }
            return plotIds;
        }

        /// <summary>
        /// Returns an empty dictionary when plotIds is null, without touching the database.
        /// Otherwise it returns whatever the specification loader produced.
        /// </summary>
        public static Dictionary<Guid, List<PlotSpecification>> LoadSpecifications(HashSet<Guid> plotIds, ConnectBase connect, BusinessResult businessResult)
        {
            Dictionary<Guid, List<PlotSpecification>> plotsSpecifications = null;
            if (plotIds != null)
            {
                // businessResult must be non-null on this branch, since the loader's messages are
                // merged into it on the next line.
                BusinessResult<Dictionary<Guid, List<PlotSpecification>>> loadSpecificationResult = SpecificationDalService.LoadPlotSpecifications(plotIds, connect);
                businessResult.Merge(loadSpecificationResult);
                plotsSpecifications = loadSpecificationResult.Value;
            }
            else
            {
                // A null id set yields an empty dictionary, so callers can index the result
                // without a null check.
                plotsSpecifications = new Dictionary<Guid, List<PlotSpecification>>();
            }

            return plotsSpecifications;
        }

        /// <summary>
        /// Retourne la liste des IDs des parcelles dont la date de récolte est supérieure à la date de fin contenue dans le paramètre
        /// et les supports sont des cultures ou des intercultures
        /// </summary>
        internal static List<Guid> SoilAdvancesPlotIds(Guid farmId, DateTime endDate, Progiciel.Data.Connect connect, BusinessResult businessResult)
        {
            // Only plots not yet harvested by endDate are kept: a null HarvestingDate counts as
            // still in the field. The two plot kinds are put into the SQL as integer literals from
            // the PVPlotKind enum, not as parameters.
            string query = @"
SELECT PV.Plot.Id
FROM PV.Plot
WHERE PV.Plot.DomainId = @DomainId
AND PV.Plot.FarmId = @FarmId
AND (PV.Plot.HarvestingDate IS NULL OR PV.Plot.HarvestingDate > @EndDate)
AND (PV.Plot.PVPlotKindId = " + (int)PVPlotKind.Crop + " OR PV.Plot.PVPlotKindId = " + (int)PVPlotKind.InterCrop + ")";

            List<Guid> plotIds = new List<Guid>();
            // This session uses the plot-specific exception handler, so SQL errors are analysed by
            // SqlDataExceptionHandlerPlot into businessResult.
            using (DataAccessSession<SqlDataExceptionHandlerPlot> dataAccess = new DataAccessSession<SqlDataExceptionHandlerPlot>(connect, businessResult))
            {
                using (DataAccessCommand dataAccessCommand = dataAccess.CreateSqlCommand(query))
                {
                    dataAccessCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    dataAccessCommand.SetParam("@FarmId", farmId);
                    dataAccessCommand.SetParam("@EndDate", endDate);

                    using (DataAccessReaderResult dataAccessReaderResult = dataAccessCommand.ExecuteReader())
                    {
                        while (dataAccessReaderResult.Read())
                        {
                            // The column is read as "Id" because this query does not alias it to
                            // PlotId.
                            plotIds.Add(SqlQueryService.GetGuidFromDataReader(dataAccessReaderResult, "Id"));
                        }
                    }

                    // Complete is called after the reader is done, without checking
                    // businessResult, unlike the other methods in this class.
                    dataAccess.Complete();
                }
            }

            return plotIds;
        }

        /// <summary>
        /// Chargement de la surface spandable par l'épandeur des SPE d'une parcelle
        /// </summary>
        public static void GetPlotSPESpreadingSurface(PlotSurfaces plotSurfaces, SPEKindCollection sPEKinds, SqlDataReader dataReader, decimal plotUnitConversionValue, PlotSettings plotSettings)
        {
            // Passes all arguments straight to PlotLoader, which reads the spreading surfaces from
            // the given data reader into plotSurfaces.
            PlotLoader.GetPlotSPESpreadingSurface(plotSurfaces, sPEKinds, dataReader, plotUnitConversionValue, plotSettings);
        }
    }
}
