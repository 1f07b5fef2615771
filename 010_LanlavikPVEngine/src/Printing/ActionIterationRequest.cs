/*
 * Supplies report data for the iteration named "Intervention". When the reporting engine asks for
 * data, NeedIterationData builds an ActionPrintingFilter from three sources: the report's field
 * names, the ActionIterationParameters and a list of action ids. It then loads the rows through
 * the data-access service. The ids come from SelectedIds when that list has entries, otherwise
 * from CycleIds. InitCycleWithParameters can fill CycleIds beforehand by finding parent iterations
 * (farm, farm group, farm group labor, stock price supply) and running an SQL query keyed on the
 * parent's current record. Each InitCycleFrom method clears SelectedIds first so that the ids it
 * finds are the ones used, and replaces CycleIds only when its query returned at least one id.
 */
#region Using Directives

using System;
using System.Collections.Generic;

using Lanlavik.Data;
using Lanlavik.Data.FormatState;

using Lanlavik.Progiciel.Data;

using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Printing;

using Lanlavik.PV.Engine.Printing.DalFilters;
using Lanlavik.PV.Engine.Printing.IterationRequests;

using Lanlavik.Reporting.Data.Behaviors.Request;
using Lanlavik.Reporting.Data.ReportDescription;
using Lanlavik.Progiciel.Data.SqlClient;
using Microsoft.Data.SqlClient;
using Lanlavik.PV.Engine.Printing.IterationParameters;
#endregion

namespace Lanlavik.PV.Engine.Printing
{
    /// <summary>
    /// Iteration sur les interventions, avec filtre.
    /// </summary>
    public class ActionIterationRequest : IterationRequestBase
    {
        /// <summary>
        /// NeedIterationData compares this name with e.Iteration.Name. It is taken from StaticName
        /// so that lookups made without an instance use the same string.
        /// </summary>
        public override string Name
        {
            get
            {
                return ActionIterationRequest.StaticName;
            }
        }

        public static string StaticName
        {
            get
            {
                return "Intervention";
            }
        }

        /// <summary>
        /// Rebuilt on each matching NeedIterationData call from the iteration's field names, then
        /// handed to the filter.
        /// </summary>
        public List<string> UsedFields { get; set; }

        /// <summary>
        /// Id de main d'oeuvre sociétaire  
        /// </summary>
        public Guid? FarmLaborId { get; set; }

        /// <summary>
        /// Handles only the iteration whose name equals Name and passes every other one on. It
        /// returns true in all cases, including when loading failed, because exceptions go to
        /// IterationExceptionHandler instead of being rethrown.
        /// </summary>
        public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
        {
            if (e.Iteration.Name == Name)
            {
                try
                {
                    ActionPrintingFilter filterOpe;
                    BusinessResult Br = new BusinessResult();
                    // Stays null when there are no parameters, in which case GetOrderBy receives
                    // null sort columns.
                    List<SortedColumn> sortedColumns = null;
                    if (IterationParameters != null)
                    {
                        sortedColumns = (IterationParameters as ActionIterationParameters).SortedColumns;
                    }

                    // A fresh list on every call, so field names from an earlier pass do not
                    // accumulate.
                    UsedFields = new List<string>();

                    foreach (Field field in e.Iteration.Fields)
                    {
                        UsedFields.Add(field.Name);
                    }

                    Guid? ETAId = (IterationParameters as ActionIterationParameters).ETAId;
                    // A missing ETA id is sent to the filter as Guid.Empty, not null.
                    if (ETAId == null)
                    {
                        ETAId = Guid.Empty;
                    }

                    List<Guid> actionIds = new List<Guid>();
                    // Id priority: non-empty SelectedIds win, then non-empty CycleIds; when both
                    // are null or empty the filter gets an empty list. Example: SelectedIds empty
                    // and CycleIds holding 3 ids gives those 3 ids.
                    if (SelectedIds != null && SelectedIds.Count > 0)
                    {
                        actionIds = SelectedIds;
                    }
                    else
                    {
                        if (CycleIds != null && CycleIds.Count > 0)
                        {
                            actionIds = CycleIds;
                        }
                    }

                    // The remaining criteria are copied unchanged from the parameters into the
                    // filter.
                    SupplyProvider supplyProvider = (IterationParameters as ActionIterationParameters).SupplyProvider;
                    SupplyTakePlace supplyTakePlace = (IterationParameters as ActionIterationParameters).SupplyTakePlace;
                    FillingPlace fillingPline = (IterationParameters as ActionIterationParameters).FillingPlace;
                    UsingAntiDriftNozzles usingAntiDriftNozzles = (IterationParameters as ActionIterationParameters).UsingAntiDriftNozzles;
                    PulveRinsingPlace pulveRinsingPline = (IterationParameters as ActionIterationParameters).PulveRinsingPlace;
                    EVPPDestination evppDestination = (IterationParameters as ActionIterationParameters).EVPPDestination;
                    GoodProgressWork goodProgressWork = (IterationParameters as ActionIterationParameters).GoodProgressWork;

                    Guid? decisionMakerId = (IterationParameters as ActionIterationParameters).DecisionMakerId;
                    // Same convention as the ETA id: no decision maker becomes Guid.Empty.
                    if (!decisionMakerId.HasValue)
                    {
                        decisionMakerId = Guid.Empty;
                    }

                    filterOpe = new ActionPrintingFilter
                    {
                        ActionIds = actionIds,
                        ETAId = ETAId,
                        SupplyProvider = supplyProvider,
                        SupplyTakePlace = supplyTakePlace,
                        FillingPlace = fillingPline,
                        UsingAntiDriftNozzles = usingAntiDriftNozzles,
                        PulveRinsingPlace = pulveRinsingPline,
                        EVPPDestination = evppDestination,
                        GoodProgressWork = goodProgressWork,
                        DecisionMakerId = decisionMakerId
                    };

                    filterOpe.UsedFields = UsedFields;
                    // FarmLaborId is assigned only by InitCycleFromFarmGroupFarmLaborId; otherwise
                    // the filter gets whatever value the property already holds.
                    filterOpe.FarmLaborId = FarmLaborId;

                    DataAccess.DataAccessDalService dataOps = new DataAccess.DataAccessDalService();
                    // The order-by is built from the report's sort descriptions together with the
                    // sorted columns, and the loaded data becomes the iteration's data source. If
                    // anything throws before this assignment, this method leaves e.DataSource
                    // unset.
                    e.DataSource = dataOps.LoadAction(filterOpe, GetOrderBy(e.Iteration.SortDescriptions, sortedColumns, this), null, Br);
                }
                catch (Exception ex)
                {
                    // The error is analysed rather than rethrown, so the method still returns
                    // true.
                    IterationExceptionHandler exceptionHandler = new IterationExceptionHandler();
                    exceptionHandler.Analyze(ex, this, null);
                }
            }
            else
            {
                // Not this request's iteration, so it is handed on with this request's name.
                NeedOtherIteration(Name, sender, e);
            }

            return true;
        }

        /// <summary>
        /// Narrows the action ids using the parents of the current node, checked in this order:
        /// farm, farm group, farm group labor, stock price supply. When several parents exist, each
        /// later one overwrites idForDataContext, and overwrites CycleIds if its query finds ids. A
        /// query that finds nothing leaves the ids from an earlier parent in place.
        /// idForDataContext ends up as the id from the last parent handled, or null when none is
        /// found.
        /// </summary>
        public override void InitCycleWithParameters(Iteration iteration, out Guid? idForDataContext)
        {
            //L'iteration Intervention à l'air claire, et restrictive mais il faut analyser les parents pour éventuellement "surcharger" ses paramètres (donc les cycleIds).
            idForDataContext = null;
            Iteration parentIterationFarm = GetParentIterationInTree(FarmIterationRequest.StaticName, iteration);
            if (parentIterationFarm != null)
            {
                // The farm id is read from column EXPLOIT_IDT of the parent's current row; the
                // direct cast requires that column to hold a Guid.
                idForDataContext = (Guid)parentIterationFarm.CurrentDataRecord["EXPLOIT_IDT"];
                InitCycleFromFarmId(idForDataContext, (IterationParameters as ActionIterationParameters).HarvestYearId);
            }

            Iteration parentIterationFarmGroup = GetParentIterationInTree(FarmGroupIterationRequest.StaticName, iteration);
            if (parentIterationFarmGroup != null)
            {
                // For a farm group parent the key is column IDT, and the harvest year again comes
                // from the parameters.
                idForDataContext = (Guid)parentIterationFarmGroup.CurrentDataRecord["IDT"];
                InitCycleFromFarmGroupId(idForDataContext, (IterationParameters as ActionIterationParameters).HarvestYearId);
            }

            Iteration parentIterationFarmGroupFarmLabor = GetParentIterationInTree(FarmGroupFarmLaborIterationRequest.StaticName, iteration);
            if (parentIterationFarmGroupFarmLabor != null)
            {
                // For a labor parent the key is column ID, and this branch filters by the
                // parameters' date range instead of a harvest year.
                idForDataContext = (Guid)parentIterationFarmGroupFarmLabor.CurrentDataRecord["ID"];
                InitCycleFromFarmGroupFarmLaborId(idForDataContext, (IterationParameters as ActionIterationParameters).StartingDate, (IterationParameters as ActionIterationParameters).EndingDate);
            }

            Iteration parentIterationItemStockPriceSupply = GetParentIterationInTree(ItemStockPriceSupplyIterationRequest.StaticName, iteration);
            if (parentIterationItemStockPriceSupply != null)
            {
                // IDT_UNIQUE is passed on as the action id and IDT_APPRO as the supply id. When
                // IDT_APPRO is DBNull or empty, no query runs, idForDataContext stays null or
                // empty, and CycleIds is unchanged.
                Guid supplyUniqueId = (Guid)parentIterationItemStockPriceSupply.CurrentDataRecord["IDT_UNIQUE"];
                idForDataContext = parentIterationItemStockPriceSupply.CurrentDataRecord["IDT_APPRO"] != DBNull.Value ? (Guid?)parentIterationItemStockPriceSupply.CurrentDataRecord["IDT_APPRO"] : null;
                if (!GuidHelper.IsNullOrEmpty(idForDataContext))
                {
                    InitCycleFromSupplyId(idForDataContext, supplyUniqueId, (IterationParameters as ActionIterationParameters).HarvestYearId);
                }
            }
        }

        /// <summary>
        /// Recupere les IDs des interventions liées à l'approvisionnement.
        /// </summary>
        /// <param name="supplyId"></param>
        /// <param name="actionId"></param>
        /// <param name="harvestYearId"></param>
        private void InitCycleFromSupplyId(Guid? supplyId, Guid actionId, Guid? harvestYearId)
        {
            //Reinit selected ids (evite l'initialisation CycleIds)
            SelectedIds = null;
            // Every returned row must match both @SupplyId and @ActionId, so the DISTINCT result
            // is either empty or the single given action id: it is returned when that action uses
            // that supply in that harvest year.
            List<Guid> ids = new List<Guid>();
            // Uses the connection held by the base request; this method does not open or close it.
            Lanlavik.Progiciel.Data.Connect cnt = Connect;
            try
            {
                string cmdGetIds = @"
SELECT DISTINCT
    PV.Action.Id 'INTERV_IDT'
FROM PV.Action
INNER JOIN PV.ActionSupply ON (PV.ActionSupply.DomainId = PV.Action.DomainId AND PV.ActionSupply.ActionId = PV.Action.Id)
INNER JOIN PV.Supply ON (PV.Supply.DomainId = PV.ActionSupply.DomainId AND PV.Supply.Id = PV.ActionSupply.SupplyId) 
INNER JOIN PV.HarvestYear ON (PV.HarvestYear.Id = PV.Action.HarvestYearId AND PV.HarvestYear.DomainId = PV.Action.DomainId)
WHERE PV.Action.DomainId = @DomainId
AND PV.Supply.Id = @SupplyId
AND PV.Action.Id = @ActionId
AND PV.Action.HarvestYearId = @HarvestYearId";

                SqlCommand getIds = cnt.CreateSqlCommand(cmdGetIds);
                getIds.Parameters.Clear();
                // The domain parameter feeds @DomainId, which the WHERE uses to keep the action
                // rows to the current domain.
                getIds.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                getIds.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@SupplyId", supplyId));
                getIds.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ActionId", actionId));
                getIds.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@HarvestYearId", harvestYearId));
                using (SqlDataReader dr = getIds.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        ids.Add(SqlQueryService.GetGuidFromDataReader(dr, "INTERV_IDT"));
                    }

                    dr.Close();
                }
            }
            catch (Exception ex)
            {
                IterationExceptionHandler exceptionHandler = new IterationExceptionHandler();
                exceptionHandler.Analyze(ex, this);
            }

            // With no rows, CycleIds keeps its previous value. SelectedIds has already been
            // cleared, so NeedIterationData falls back to those older CycleIds, or to an empty
            // list.
            if (ids.Count > 0)
            {
                CycleIds = ids;
            }
        }

        /// <summary>
        /// Finds actions on the supports of the farm's plots and returns how many ids were found.
        /// The count is 0 when nothing matched or the query failed.
        /// </summary>
        public int InitCycleFromFarmId(Guid? farmId, Guid? harvestYearId)
        {
            //Reinit selected ids (evite l'initialisation CycleIds)
            SelectedIds = null;
            List<Guid> ids = new List<Guid>();
            SqlCommand getIds;

            List<Guid> plotIds = new List<Guid>();
            DateTime? startingDate = null;
            DateTime? endingDate = null;
            List<int> actionStatusIds = null;
            // The optional filters are read only when the parameters are
            // ActionIterationParameters; otherwise the plot list stays empty and the dates and
            // statuses stay null.
            if (IterationParameters as ActionIterationParameters != null)
            {
                plotIds = (IterationParameters as ActionIterationParameters).SelectedPlotIds;
                startingDate = (IterationParameters as ActionIterationParameters).StartingDate;
                endingDate = (IterationParameters as ActionIterationParameters).EndingDate;

                actionStatusIds = (IterationParameters as ActionIterationParameters).ActionStatusIds;
            }

            Progiciel.Data.Connect cnt = Connect;
            try
            {
                // Actions reach plots through ActionSupport, and each plot's own harvest year row
                // is joined for the year comparison added below.
                string cmdGetIds = @"SELECT DISTINCT
                                                    PV.Action.Id 'INTERV_IDT'
                                            FROM
                                                PV.Action                                                                     
                                                    INNER JOIN PV.ActionSupport ON  (PV.ActionSupport.DomainId = PV.Action.DomainId AND PV.ActionSupport.ActionId = PV.Action.Id)
                                                    INNER JOIN PV.Plot ON (PV.Plot.DomainId = PV.Action.DomainId AND PV.Plot.SupportId = PV.ActionSupport.SupportId) 
                                                    LEFT OUTER JOIN PV.HarvestYear  ON (PV.HarvestYear.DomainId = PV.Action.DomainId AND PV.HarvestYear.Id = PV.Plot.HarvestYearId) ";

                string commandeWhere = "";
                // The WHERE clause is appended only when a farm id or a harvest year id is
                // non-empty. With both empty, no WHERE is added at all, so none of the plot, date
                // or status filters apply.
                if (!GuidHelper.IsNullOrEmpty(farmId) || !GuidHelper.IsNullOrEmpty(harvestYearId))
                {
                    commandeWhere += " WHERE PV.Action.DomainId = @DomainId ";
                    if (!GuidHelper.IsNullOrEmpty(farmId))
                        commandeWhere += " AND (PV.Plot.FarmId = @FarmId) ";

                    if (plotIds != null && plotIds.Count > 0)
                        commandeWhere += " AND PV.Plot.Id IN (SELECT Id FROM @PlotIds) ";

                    if (!GuidHelper.IsNullOrEmpty(harvestYearId))
                    {
                        // The filter matches by year value, not by id. A second join fetches the
                        // row of @HarvestYearId, and plots whose harvest year has the same YearId
                        // are kept. Example: if that row has YearId 7, plots on any harvest year
                        // row with YearId 7 qualify. The join is added to cmdGetIds before the
                        // WHERE text is concatenated.
                        cmdGetIds += " LEFT OUTER JOIN PV.HarvestYear AS Current_HarvestYear  ON (Current_HarvestYear.Id = @HarvestYearId) ";

                        commandeWhere += " AND  (Current_HarvestYear.YearId = PV.HarvestYear.YearId)";
                    }

                    if (startingDate.HasValue && endingDate.HasValue)
                    {
                        // Applies only when both bounds are set. An action must start on or after
                        // the start and end on or before the end, compared without the CAST to
                        // DATE used in InitCycleFromFarmGroupFarmLaborId.
                        commandeWhere += " AND  (PV.Action.StartingDate >= @StartingDate AND PV.Action.EndingDate <= @EndingDate)";
                    }

                    if (actionStatusIds.IsNotNullOrEmpty())
                    {
                        commandeWhere += " AND PV.Action.ActionStatusId IN (SELECT Id FROM @ActionStatusIds) ";
                    }

                }

                // The WHERE text is added last so that it follows every join, including the
                // optional year join.
                cmdGetIds += commandeWhere;
                getIds = cnt.CreateSqlCommand(cmdGetIds);
                getIds.Parameters.Clear();
                getIds.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                // These two parameters are always added. The plot, date and status parameters
                // below are added under the same tests as their SQL fragments.
                getIds.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@FarmId", farmId));
                getIds.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@HarvestYearId", harvestYearId));

                if (plotIds != null && plotIds.Count > 0)
                    getIds.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", plotIds));

                if (startingDate.HasValue && endingDate.HasValue)
                {
                    getIds.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@StartingDate", startingDate));
                    getIds.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@EndingDate", endingDate));
                }

                if (actionStatusIds.IsNotNullOrEmpty())
                {
                    getIds.Parameters.Add(SqlQueryService.CreateIntTableParameter("@ActionStatusIds", actionStatusIds));
                }

                using (SqlDataReader dr = getIds.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        ids.Add(SqlQueryService.GetGuidFromDataReader(dr, "INTERV_IDT"));
                    }

                    dr.Close();
                }
            }
            catch (Exception ex)
            {
                IterationExceptionHandler exceptionHandler = new IterationExceptionHandler();
                exceptionHandler.Analyze(ex, this);
            }

            if (ids.Count > 0)
            {
                CycleIds = ids;
            }

            // The number of ids found, which may be 0 even when CycleIds still holds earlier ids.
            return ids.Count;
        }

        /// <summary>
        /// Initialise les ids des interventions en fonction de l'id de le groupe de farmer.
        /// </summary>
        /// <param name="farmGroupId">Id du groupe de farmer.</param>
        /// <param name="harvestYearId">Id de la campagne.</param>
        /// <returns></returns>
        public int InitCycleFromFarmGroupId(Guid? farmGroupId, Guid? harvestYearId)
        {
            //Reinit selected ids (evite l'initialisation CycleIds)
            SelectedIds = null;
            // Filters PV.Action directly on FarmGroupId and HarvestYearId. Each condition is added
            // only for a non-null, non-empty Guid, so with neither one every action in the domain
            // is returned.
            List<Guid> ids = new List<Guid>();
            Progiciel.Data.Connect cnt = Connect;
            try
            {
                string cmdGetIds = @"SELECT DISTINCT
                                            PV.Action.Id AS INTERV_IDT
                                       FROM
                                            PV.Action 
                                       WHERE
                                            PV.Action.DomainId = @DomainId ";

                if (farmGroupId.HasValue && farmGroupId != Guid.Empty)
                {
                    cmdGetIds += @" AND PV.Action.FarmGroupId = @FarmGroupId ";
                }

                if (harvestYearId.HasValue && harvestYearId != Guid.Empty)
                {
                    cmdGetIds += " AND PV.Action.HarvestYearId = @HarvestYearId ";
                }

                SqlCommand getIds = cnt.CreateSqlCommand(cmdGetIds);
                getIds.Parameters.Clear();
                getIds.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                // Both parameters are always added, even when the SQL does not reference them.
                getIds.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@FarmGroupId", farmGroupId));
                getIds.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@HarvestYearId", harvestYearId));

                using (SqlDataReader dr = getIds.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        ids.Add(SqlQueryService.GetGuidFromDataReader(dr, "INTERV_IDT"));
                    }

                    dr.Close();
                }
            }
            catch (Exception ex)
            {
                IterationExceptionHandler exceptionHandler = new IterationExceptionHandler();
                exceptionHandler.Analyze(ex, this);
            }

            if (ids.Count > 0)
            {
                CycleIds = ids;
            }

            // The count of ids found, 0 on no match or failure.
            return ids.Count;
        }

        /// <summary>
        /// Initialise les ids des interventions en fonction de l'id de la main d'oeuvre et de la période.
        /// </summary>
        /// <param name="farmLaborId">Id de la main d'oeuvre.</param>
        /// <param name="startingDate">Date de début.</param>
        /// <param name="endingDate">Date de fin.</param>
        /// <returns></returns>
        public int InitCycleFromFarmGroupFarmLaborId(Guid? farmLaborId, DateTime? startingDate, DateTime? endingDate)
        {
            //Reinit selected ids (evite l'initialisation CycleIds)
            SelectedIds = null;
            List<Guid> ids = new List<Guid>();

            // Stored so that NeedIterationData later passes this labor id to
            // ActionPrintingFilter.FarmLaborId, even when no action is found.
            FarmLaborId = farmLaborId;
            Progiciel.Data.Connect cnt = Connect;

            try
            {
                // Actions are tied to the labor through ActionSupport_Third.ThirdId.
                string cmdGetIds = @"SELECT DISTINCT
                                            PV.Action.Id AS INTERV_IDT
                                       FROM
                                            PV.Action 
                                            INNER JOIN PV.ActionSupport_Third ON (PV.Action.DomainId = PV.ActionSupport_Third.DomainId AND PV.Action.Id = PV.ActionSupport_Third.ActionId)
                                       WHERE
                                            PV.Action.DomainId = @DomainId ";

                if (!GuidHelper.IsNullOrEmpty(farmLaborId))
                {
                    cmdGetIds += " AND PV.ActionSupport_Third.ThirdId = @ThirdId ";
                }

                if (startingDate.HasValue && endingDate.HasValue)
                {
                    // Both sides are cast to DATE so the time of day is ignored: an action ending
                    // late on the last day still qualifies.
                    cmdGetIds += " AND CAST(PV.Action.StartingDate AS DATE) >= CAST(@StartingDate AS DATE) AND CAST(PV.Action.EndingDate AS DATE) <= CAST(@EndingDate AS DATE) ";
                }
                SqlCommand getIds = cnt.CreateSqlCommand(cmdGetIds);
                getIds.Parameters.Clear();
                getIds.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                getIds.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", farmLaborId));
                // The date parameters are always added, and may be null when the range filter is
                // not used.
                getIds.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@StartingDate", startingDate));
                getIds.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@EndingDate", endingDate));

                using (SqlDataReader dr = getIds.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        ids.Add(SqlQueryService.GetGuidFromDataReader(dr, "INTERV_IDT"));
                    }

                    dr.Close();
                }
            }
            catch (Exception ex)
            {
                IterationExceptionHandler exceptionHandler = new IterationExceptionHandler();
                exceptionHandler.Analyze(ex, this);
            }

            if (ids.Count > 0)
            {
                CycleIds = ids;
            }

            return ids.Count;
        }

        /// <summary>
        /// Returns null for every column name.
        /// </summary>
        public override string AliasFromColumnName(string columnName)
        {
            return null;
        }
    }
}
