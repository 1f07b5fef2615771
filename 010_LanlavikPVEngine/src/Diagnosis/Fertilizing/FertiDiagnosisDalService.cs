/*
 * Reads fertilizing-diagnosis data for the current domain from SQL tables into BusinessResult
 * objects. Each method opens a DataAccessSession on the given or default connection and passes it
 * the BusinessResult. It then builds a command with Guid table-valued parameters and the current
 * domain id, reads the rows, and calls Complete only while the result still reports success.
 * LoadFertiActionSupportSupplies joins action, plot, supply and fertilizer-dataset rows and maps
 * each row through ReadFertiActionSupportSupply, which sorts supplies into mineral or organic.
 * CheckFertiDiagPossible and GetFertiPlotIdsWithPlotIds link actions or plots to the FertiPlot
 * rows recorded for them.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Linq;

using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Supply.Fertilizer;
using Lanlavik.PV.Engine.DataAccess;


namespace Lanlavik.PV.Engine.Diagnosis.Fertilizing
{
    public static class FertiDiagnosisDalService
    {
        #region Load fertilizer infos        
        ///<summary>
        ///Load all fertiActionSupportSupplies with plotIds and actionIds if not null
        ///</summary>
        internal static BusinessResult<FertiActionSupportSupplyCollection> LoadFertiActionSupportSupplies(List<Guid> plotIds, List<Guid> actionIds = null, ConnectBase connect = null)
        {
            string commandText;
            // Value starts as an empty collection, so a caller that passes no ids gets an empty
            // collection and no database call.
            BusinessResult<FertiActionSupportSupplyCollection> businessResult = new BusinessResult<FertiActionSupportSupplyCollection>
            {
                Value = new FertiActionSupportSupplyCollection()
            };

            // Supply kinds counted as mineral, including the two mineral plant protection kinds;
            // every other kind read back is classed as organic.
            var mineralSupplyKinds = new List<SupplyKinds> {
                SupplyKinds.LiquidMineralFertilizer,
                SupplyKinds.DryMineralFertilizer,
                SupplyKinds.SolidMineralCompostedFertilizer,
                SupplyKinds.LiquidMineralPlantProtectionProduct,
                SupplyKinds.DryMineralPlantProtectionProduct
            };

            // With both lists null or empty the query is skipped, since no filter would be added
            // and every row of the domain would match.
            if ((plotIds != null && plotIds.Any())
                || (actionIds != null && actionIds.Any()))
            {
                using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
                {
                    // Every join also matches DomainId, so rows from other domains never combine.
                    // The LEFT join on Harvest keeps plots that have no matching crop row, giving
                    // a null CropName. The surface is divided by 10000 to give the hectare figure.
                    // The condition built by FertilizerDataSetYearMatch from the dataset, domain,
                    // fertilizer and harvest-year columns is appended as part of the WHERE clause.
                    commandText = @"      SELECT 
                                        PV.ActionSupport_Supply.ActionId, 
                                        PV.ActionSupport_Supply.SupplyId,
                                        PV.Plot.Id AS PlotId,
                                        PV.Plot.SupportId,
                                        PV.Plot.Name AS PlotName,
                                        PV.Plot.Surface / 10000 AS SurfaceHa,
                                        PV.Harvest.Name AS CropName,
                                        PV.Action.ActionStatusId,
                                        PV.Supply.SupplyKindId, 
                                        PV.FertilizerDataSet.N,
                                        PV.FertilizerDataSet.P2O5,
                                        PV.FertilizerDataSet.K2O,
                                        PV.ActionSupport_Supply.FertilizerEquivalenceCoeffN,
                                        PV.ActionSupport_Supply.UseApparentCoeffN
                                    FROM
                                        PV.ActionSupport_Supply
                                    JOIN 
                                        PV.Action ON (PV.Action.Id = PV.ActionSupport_Supply.ActionId AND PV.ActionSupport_Supply.DomainId = PV.Action.DomainId)
                                    JOIN 
                                        PV.Plot ON (PV.Plot.SupportId = PV.ActionSupport_Supply.SupportId AND PV.Plot.DomainId = PV.Action.DomainId)
                                    JOIN 
                                        PV.Fertilizer ON (PV.Fertilizer.FertilizerId = PV.ActionSupport_Supply.SupplyId AND PV.Fertilizer.DomainId = PV.Action.DomainId)
                                    JOIN 
                                        PV.Supply ON (PV.Supply.Id = PV.Fertilizer.FertilizerId AND PV.Supply.DomainId = PV.Action.DomainId)
                                    JOIN 
                                        PV.FertilizerDataSet ON (PV.FertilizerDataSet.FertilizerSupplyId = PV.Fertilizer.FertilizerId AND PV.FertilizerDataSet.DomainId = PV.Action.DomainId)
                                    LEFT OUTER JOIN 
                                        PV.Harvest ON (PV.Harvest.Id = PV.Plot.CropId AND PV.Harvest.DomainId = PV.ActionSupport_Supply.DomainId)
                                    WHERE 
                                        PV.Action.DomainId = @DomainId
                                    AND 
                                        " + DataAccessDalService.FertilizerDataSetYearMatch("PV.FertilizerDataSet", "PV.Action.DomainId", "PV.Fertilizer.FertilizerId", "PV.Action.HarvestYearId") + @"
                                    --AND PV.ActionSupport_Supply.Quantity > 0
                                    ";

                    // When both lists are given, both IN clauses are appended with AND, so a row
                    // must match a listed plot and a listed action.
                    bool isPlotIdListNotEmpty = plotIds != null && plotIds.Any();
                    if (isPlotIdListNotEmpty)
                    {
                        commandText += " AND PV.Plot.Id IN (SELECT Id FROM @PlotIds)";
                    }

                    bool isActionIdListNotEmpty = actionIds != null && actionIds.Any();
                    if (isActionIdListNotEmpty)
                    {
                        commandText += " AND PV.Action.Id IN (SELECT Id FROM @ActionIds)";
                    }

                    // Rows come back grouped by action, then by supply, with supports in their
                    // SupportOrder.
                    commandText += " ORDER BY PV.Action.Id, PV.ActionSupport_Supply.SupplyId, PV.ActionSupport_Supply.SupportOrder;";


                    using (DataAccessCommand command = session.CreateSqlCommand(commandText))
                    {
                        // The table parameters below are added under the same conditions as their
                        // IN clauses, so each name in the SQL text has a matching parameter.
                        command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());

                        if (isPlotIdListNotEmpty)
                        {
                            command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", plotIds));
                        }

                        if (isActionIdListNotEmpty)
                        {
                            command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ActionIds", actionIds));
                        }

                        using (DataAccessReaderResult dataReader = command.ExecuteReader())
                        {
                            // The session was given businessResult, so rows are read only while it
                            // still reports success after ExecuteReader.
                            if (businessResult.IsSuccess)
                            {
                                while (dataReader.Read())
                                {
                                    businessResult.Value.Add(ReadFertiActionSupportSupply(dataReader, mineralSupplyKinds));
                                }
                            }
                        }
                    }

                    if (businessResult.IsSuccess)
                    {
                        // Complete is reached only when no failure was recorded during the query
                        // or the reading.
                        session.Complete();
                    }
                }
            }
            return businessResult;
        }

        /// <summary>
        /// Maps the current reader row to one FertiActionSupportSupply; the N, P2O5 and K2O
        /// contents stay null where the dataset has no value.
        /// </summary>
        private static FertiActionSupportSupply ReadFertiActionSupportSupply(DataAccessReaderResult dataReader, List<SupplyKinds> mineralSupplyKinds)
        {
            FertiActionSupportSupply newActionSupportSupply = new FertiActionSupportSupply();
            newActionSupportSupply.ActionId = dataReader.GetGuidValue("ActionId");
            newActionSupportSupply.SupplyId = dataReader.GetGuidValue("SupplyId");
            newActionSupportSupply.PlotId = dataReader.GetGuidValue("PlotId");
            newActionSupportSupply.SupportId = dataReader.GetGuidValue("SupportId");
            newActionSupportSupply.PlotName = dataReader.GetStringValue("PlotName");
            newActionSupportSupply.CropName = dataReader.GetStringValue("CropName");
            newActionSupportSupply.SurfaceHa = dataReader.GetValue<decimal>("SurfaceHa");
            newActionSupportSupply.NContent = dataReader.GetNullableValue<decimal>("N");
            newActionSupportSupply.PContent = dataReader.GetNullableValue<decimal>("P2O5");
            newActionSupportSupply.KContent = dataReader.GetNullableValue<decimal>("K2O");

            decimal? fertilizerEquivalenceCoeffN = dataReader.GetNullableValue<decimal>("FertilizerEquivalenceCoeffN");
            decimal? useApparentCoeffN = dataReader.GetNullableValue<decimal>("UseApparentCoeffN");

            // The status id is turned into an invariant-culture string and resolved to an
            // ActionStatuses value through EnumHelperPV.
            newActionSupportSupply.ActionStatus = (ActionStatuses)EnumHelperPV.GetValueOfEnum(typeof(ActionStatuses), dataReader.GetValue<int>("ActionStatusId").ToString(System.Globalization.CultureInfo.InvariantCulture));

            int supplyKind = dataReader.GetValue<int>("SupplyKindId");
            SupplyKinds newSupplyKind = (SupplyKinds)EnumHelperPV.GetValueOfEnum(typeof(SupplyKinds), supplyKind.ToString(CultureInfo.InvariantCulture));
            // For example, a SupplyKindId resolving to DryMineralFertilizer gives
            // MineralFertilizer, while a kind outside the list gives OrganicFertilizer.
            if (mineralSupplyKinds.Contains(newSupplyKind))
            {
                newActionSupportSupply.FertilizerKind = FertilizerKinds.MineralFertilizer;
            }
            else
            {
                newActionSupportSupply.FertilizerKind = FertilizerKinds.OrganicFertilizer;
            }

            // A coefficient counts as usable when it is null or positive. For example, an
            // equivalence coefficient of 0.5 with a null apparent coefficient sets HasNCoefficient
            // to true. An equivalence coefficient of 0 leaves it unset.
            if ((fertilizerEquivalenceCoeffN == null || fertilizerEquivalenceCoeffN > 0) &&
                (useApparentCoeffN == null || useApparentCoeffN > 0))
            {
                newActionSupportSupply.HasNCoefficient = true;
            }

            return newActionSupportSupply;
        }
        #endregion

        ///<summary>
        ///Checks the diagnosis possibility.
        ///Returns the action and plot ids of the given actions whose plots have fertilization data.
        ///</summary>
        ///<param name="actionIds">Action ids.</param>
        internal static BusinessResult<List<Tuple<Guid, Guid>>> CheckFertiDiagPossible(List<Guid> actionIds, ConnectBase connect)
        {
            // A null list is rejected here, but an empty list still runs the query and returns an
            // empty list.
            ParameterHelper.CheckNullParameter(actionIds, "actionIds");

            BusinessResult<List<Tuple<Guid, Guid>>> businessResult = new BusinessResult<List<Tuple<Guid, Guid>>>();
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
            {
                // The FertiPlot join also matches CropId, so a plot is returned only if its
                // fertilization data is for its current crop. There is no DISTINCT, so an action
                // with several supplies on the same plot yields the same pair more than once.
                string commandText = @"SELECT PV.ActionSupport_Supply.ActionId
                                        ,PV.Plot.Id

                            FROM PV.ActionSupport_Supply

                            INNER JOIN PV.Plot ON 
                                        (PV.ActionSupport_Supply.SupportId = PV.Plot.SupportId AND PV.ActionSupport_Supply.DomainId = PV.Plot.DomainId)
                            INNER JOIN PV.FertiPlot ON 
                                        (PV.Plot.Id = PV.FertiPlot.PlotId AND PV.Plot.CropId = PV.FertiPlot.CropId AND PV.Plot.DomainId = PV.FertiPlot.DomainId)

                            WHERE PV.ActionSupport_Supply.ActionId IN (SELECT Id FROM @ActionIds)
                                  AND PV.ActionSupport_Supply.DomainId = @DomainId;";

                using (DataAccessCommand command = session.CreateSqlCommand(commandText))
                {
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ActionIds", actionIds));
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());

                    using (DataAccessReaderResult dataReader = command.ExecuteReader())
                    {
                        // Value is assigned only once ExecuteReader has returned.
                        businessResult.Value = new List<Tuple<Guid, Guid>>();

                        while (dataReader.Read())
                        {
                            // Item1 is the action id and Item2 is the plot id.
                            businessResult.Value.Add(new Tuple<Guid, Guid>(dataReader.GetGuidValue("ActionId"), dataReader.GetGuidValue("Id")));
                        }
                    }
                }

                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }
            return businessResult;
        }

        internal static BusinessResult<Dictionary<Guid, Guid>> GetFertiPlotIdsWithPlotIds(List<Guid> plotIds, ConnectBase connect = null)
        {
            // A null list is rejected here, while an empty list yields an empty dictionary.
            ParameterHelper.CheckNullParameter(plotIds, "plotIds");

            BusinessResult<Dictionary<Guid, Guid>> businessResult = new BusinessResult<Dictionary<Guid, Guid>>();

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
            {
                // The FertiPlot rows are joined straight to the table parameter, so only plots
                // that have a FertiPlot row in the current domain appear.
                string commandText = @"SELECT PV.FertiPlot.Id as FertiPlotId, PlotsIds.Id as PlotId
                              FROM PV.FertiPlot
                              INNER JOIN @PlotIds PlotsIds ON PV.FertiPlot.PlotId = PlotsIds.Id
                              WHERE PV.FertiPlot.DomainId = @DomainId;";

                using (DataAccessCommand command = session.CreateSqlCommand(commandText))
                {
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", plotIds));
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());

                    using (DataAccessReaderResult dataReader = command.ExecuteReader())
                    {
                        businessResult.Value = new Dictionary<Guid, Guid>();

                        while (dataReader.Read())
                        {
                            // Keys are plot ids and values are FertiPlot ids. If a plot id appears
                            // twice, either because it was repeated in the input or because it has
                            // two FertiPlot rows, Dictionary.Add throws ArgumentException.
                            businessResult.Value.Add(dataReader.GetGuidValue("PlotId"), dataReader.GetGuidValue("FertiPlotId"));
                        }
                    }
                }

                // As in the other methods, the session is completed only when businessResult still
                // reports success.
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            return businessResult;
        }

    }
}
