/*
 * Builds the data for the 'Detail_operation' report iteration in two stages that share instance
 * state. InitCycleWithParameters reads the farm and the operation kind from surrounding iterations
 * and calls InitCycle. InitCycle queries plots joined to their actions and operations, keeps the
 * distinct operation ids as the cycle, and stores the support and action ids in private sets.
 * NeedIterationData then combines those ids with the document and iteration parameters into an
 * OperationDetailFilter and loads the rows through OperationDetailDalService. InitCycle has to run
 * first, because the filter reads the support and action sets it fills.
 */
namespace Lanlavik.PV.Engine.Printing.IterationRequests
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Lanlavik.Data;
    using PV.Common.Printing;
    using Lanlavik.Data.FormatState;
    using Lanlavik.IC.Common.Linq;
    using Lanlavik.PV.Common.DalTools;
    using Lanlavik.PV.Engine.Printing.DalFilters;
    using Lanlavik.PV.Engine.Printing.IterationParameters;
    using Lanlavik.Progiciel.Data;
    using Lanlavik.Reporting.Data;
    using Lanlavik.Reporting.Data.Behaviors.Request;
    using Lanlavik.Reporting.Data.ReportDescription;
    using Lanlavik.PV.Engine.DataAccess;
    
    /// <summary>
    /// Class overriding Iteration 'Detail_operation'
    /// </summary>
    public class OperationDetailIterationRequest : IterationRequestBase
    {
        #region Private Fields
        /// <summary>
        /// Selected Farm Id used to present all children(PACKAGE & PLOT)
        /// </summary>
        private Guid? _farmId = default;
        /// <summary>
        /// List of Supports Ids in the data 
        /// </summary> 
        private HashSet<Guid> _supportIds;
        /// <summary>
        /// List of action ids in the data
        /// </summary>
        private HashSet<Guid> _actionIds;
        #endregion

        #region Properties
        /// <summary>
        ///  Overriding of 'Name'
        /// </summary>
        public override string Name
        {
            get
            {
                // Returns the static name, so the instance name matches the key other requests
                // use, as when PlotOperationCostIterationRequest looks up this iteration by
                // StaticName.
                return StaticName;
            }
        }

        /// <summary>
        /// StaticName
        /// </summary>
        public static string StaticName
        {
            get
            {
                return "Detail_operation";
            }
        }
        #endregion        

        #region Public Properties
        /// <summary>
        /// overriding
        /// </summary>
        /// <param name="iteration"></param>
        /// <param name="idForDataContext"></param>
        public override void InitCycleWithParameters(Iteration iteration, out Guid? idForDataContext)
        {
            // IdForDataContext retourné.
            idForDataContext = default(Guid?);

            // REQUETE FARM
            Iteration iterationFarm = GetIterationInTree(FarmIterationRequest.StaticName, iteration);
            // When no farm iteration is found, _farmId is not reset and keeps any value it already
            // held.
            if (iterationFarm != default(Iteration))
            {
                // The value becomes the farm filter of each InitCycle call below and the FarmId of
                // the filter built in NeedIterationData.
                _farmId = (Guid?)iterationFarm.CurrentDataRecord["EXPLOIT_IDT"];
            }

            // REQUETE PARENTE TYPE DE TRAVAIL
            Iteration iterationOperationKind = GetParentIterationInTree(OperationKindIterationRequest.StaticName, iteration);
            if (iterationOperationKind != default(Iteration))
            {
                // Under an operation-kind parent, the cycle is restricted to operations of the
                // kind read from TYPE_OPERATION_ID in the parent's current record.
                this.InitCycle((int)iterationOperationKind.CurrentDataRecord["TYPE_OPERATION_ID"], _farmId);
            }

            //iteration Action1 parente iteration farm PLOT
            Iteration iterationFarmPARENT = GetParentIterationInTree(FarmIterationRequest.StaticName, iteration);
            // This test does not depend on the one above, so with both parents present InitCycle
            // runs twice. The second call has no kind filter, rebuilds the support and action
            // sets, and replaces CycleIds if it finds any operation.
            if (iterationFarmPARENT != default(Iteration))
            {
                this.InitCycle(null, _farmId);
            }
        }

        /// <summary>
        /// Initialise le cycle de la requête à partir de l'iteration grand parent
        /// </summary>
        /// <param name="operationKindId">Operation Kind ID</param>
        /// <param name="farmId">Farm Id </param>
        private void InitCycle(int? operationKindId, Guid? farmId)
        {
            // TJRS définir les IDS de sélection à null
            this.SelectedIds = null;
            // Hash sets collapse repeats: the join returns one row per action-support link, so an
            // operation with several actions or supports appears in many rows.
            var operationIds = new HashSet<Guid>();

            // Both sets are replaced on every call, so they hold only the latest query's ids;
            // NeedIterationData passes them on as SelectedSupportIds and ActionIds.
            _supportIds = new HashSet<Guid>();
            _actionIds = new HashSet<Guid>();

            List<Guid> plotIds = new List<Guid>();
            Guid? harvestYearId = Guid.Empty;
            DateTime? startingDate = null;
            DateTime? endingDate = null;
            int? periodKindId = null;
            Guid? operationId = null;

            // Dates and period kind come from whichever document parameter type the request
            // carries, and only the ongoing-work parameters supply an operation id. With any other
            // type all four stay null, so no date or operation filter is added.
            if (ReportingRequest.SpecificParameters is ComparisonOperationDocumentParameters)
            {
                startingDate = ((ComparisonOperationDocumentParameters)ReportingRequest.SpecificParameters).StartingDate;
                endingDate = ((ComparisonOperationDocumentParameters)ReportingRequest.SpecificParameters).EndingDate;
                periodKindId = ((ComparisonOperationDocumentParameters)ReportingRequest.SpecificParameters).PeriodKindId;
            }
            else if (ReportingRequest.SpecificParameters is OngoingWorkDocumentParameters)
            {
                startingDate = ((OngoingWorkDocumentParameters)ReportingRequest.SpecificParameters).StartingDate;
                endingDate = ((OngoingWorkDocumentParameters)ReportingRequest.SpecificParameters).EndingDate;
                periodKindId = ((OngoingWorkDocumentParameters)ReportingRequest.SpecificParameters).PeriodKindId;
                operationId = ((OngoingWorkDocumentParameters)ReportingRequest.SpecificParameters).OperationId;
            }

            // The harvest year and plot list come from the iteration's own parameters, cast to
            // OperationDetailIterationParameters when present. SelectedPlotIds may be null, which
            // the plot test below allows for.
            if (this.IterationParameters != default)
            {
                harvestYearId = ((OperationDetailIterationParameters)this.IterationParameters).HarvestYearId;
                plotIds = ((OperationDetailIterationParameters)this.IterationParameters).SelectedPlotIds;
            }

            Connect connect = Connect;
            try
            {
                // Base query: each row links a plot's support to an action on that support and to
                // the action's operation, all joined within one domain, and is limited to the
                // current domain and ActionStatusId 1. Each optional filter below is appended to
                // this text and declared under the same test in the parameter block; if the two
                // tests diverge, SQL Server rejects the undeclared variable.
                string sqlTxt = new string(@"
SELECT
    PV.Plot.SupportId AS SUPPORT_IDT,
    PV.Operation.Id AS OPERATION_IDT,
    PV.Action.Id AS ACTION_IDT
FROM PV.Plot
    INNER JOIN PV.ActionSupport ON (PV.Plot.DomainId = PV.ActionSupport.DomainId AND PV.Plot.SupportId = PV.ActionSupport.SupportId)
        INNER JOIN PV.Action ON (PV.ActionSupport.DomainId = PV.Action.DomainId AND PV.ActionSupport.ActionId = PV.Action.Id)
            INNER JOIN PV.Operation ON (PV.Action.DomainId = PV.Operation.DomainId AND PV.Action.OperationId = PV.Operation.Id) 
WHERE 
    PV.Plot.DomainId = @DomainId 
    AND PV.Action.ActionStatusId = 1 ");

                if (operationKindId != null)
                {
                    sqlTxt += new string(@"
    AND PV.Operation.OperationKindId = @OperationKindId ");
                }

                // Without a usable farm id no farm filter is added, so plots of every farm in the
                // domain are read.
                if (!Lanlavik.GuidHelper.IsNullOrEmpty(farmId))
                {
                    sqlTxt += new string(@" 
    AND PV.Plot.FarmId = @FarmId ");
                }

                // The plot subquery opens two parentheses here and closes both in the last append,
                // so the optional OR branch stays inside the Id test.
                if (plotIds != default(List<Guid>) && plotIds.Count > 0)
                {
                    sqlTxt += new string(@"
    AND PV.Plot.Id IN (
        SELECT Id 
        FROM PV.Plot AS P 
        WHERE P.DomainId = @DomainId
        AND (P.Id IN (SELECT Id FROM @PlotIds) ");

                    // Reads, by reflection, the EnumValueDescriptionAttribute on the
                    // AnnualActivityIndicatorsDocument member of DocumentCodes; its DataValue is
                    // the code compared with the current document.
                    EnumValueDescriptionAttribute attribute = (EnumValueDescriptionAttribute)typeof(DocumentCodes).GetField(DocumentCodes.AnnualActivityIndicatorsDocument.ToString())
                        .GetCustomAttributes(typeof(EnumValueDescriptionAttribute), false).FirstOrDefault();
                    // For every document except the annual activity indicators one, and also when
                    // the attribute is missing, the query also takes plots whose MainPlotId is
                    // among the selected plots and whose kind is PreviousUndersownPlot.
                    if (attribute == default(EnumValueDescriptionAttribute) || (ReportingRequest.CurrentDocumentCode != attribute.DataValue))
                    {
                        sqlTxt += new string(@"
            OR (P.MainPlotId IN (SELECT Id FROM @PlotIds) AND (P.PVPlotKindId = @PreviousUndersownPlot)) ");
                    }

                    sqlTxt += new string(@"        
        )
    ) ");
                }

                // Restricts actions to the harvest year from the iteration parameters when
                // IsNullOrEmpty reports a value.
                if (!Lanlavik.GuidHelper.IsNullOrEmpty(harvestYearId))
                {
                    sqlTxt += new string(@" 
    AND PV.Action.HarvestYearId = @HarvestYearId");
                }

                // Dates are applied only for the service-period kind. An action must lie wholly
                // inside the range, with its start on or after the start date and its end on or
                // before the end date. The same test declares the date parameters below.
                bool filterOnServicePeriodDates = periodKindId == (int)enumPeriodKind.ServicePeriod && endingDate != default(DateTime?) && startingDate != default(DateTime?);
                if (filterOnServicePeriodDates)
                {
                    sqlTxt += new string(@" 
    AND PV.Action.StartingDate >= @StartingDate
    AND PV.Action.EndingDate <= @EndingDate ");
                }

                // Only ongoing-work parameters set this id, and it narrows the result to that
                // single operation.
                if (!Lanlavik.GuidHelper.IsNullOrEmpty(operationId))
                {
                    sqlTxt += new string(@" 
    AND PV.Operation.Id = @OperationId ");
                }

                // DAL
                using (var cmd = connect.CreateSqlCommand(sqlTxt))
                {
                    // The domain id parameter is added unconditionally, matching the unconditional
                    // @DomainId in the base query and in the plot subquery.
                    cmd.Parameters.Clear();
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                    if (operationKindId != null)
                    {
                        cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@OperationKindId", operationKindId));
                    }

                    if (!Lanlavik.GuidHelper.IsNullOrEmpty(farmId))
                    {
                        cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", (Guid)farmId));
                    }

                    if (plotIds != default(List<Guid>) && plotIds.Count > 0)
                    {
                        // @PlotIds is sent as a table-valued parameter, matching the SELECT Id
                        // FROM @PlotIds subqueries; @PreviousUndersownPlot is added whenever plots
                        // are given, even when the OR branch was left out.
                        cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", plotIds));
                        cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@PreviousUndersownPlot", (int)enumPVPlotKind.PreviousUndersownPlot));
                    }

                    if (!Lanlavik.GuidHelper.IsNullOrEmpty(harvestYearId))
                    {
                        cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@HarvestYearId", harvestYearId));
                    }

                    if (filterOnServicePeriodDates)
                    {
                        cmd.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@StartingDate", startingDate));
                        cmd.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@EndingDate", endingDate));
                    }

                    if (!Lanlavik.GuidHelper.IsNullOrEmpty(operationId))
                    {
                        cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@OperationId", operationId));
                    }

                    using (var reader = cmd.ExecuteReader())
                    {
                        // Each row feeds all three sets.
                        while (reader.Read())
                        {
                            _supportIds.Add(SqlQueryService.GetGuidFromDataReader(reader, "SUPPORT_IDT"));
                            operationIds.Add(SqlQueryService.GetGuidFromDataReader(reader, "OPERATION_IDT"));
                            _actionIds.Add(SqlQueryService.GetGuidFromDataReader(reader, "ACTION_IDT"));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors go to IterationExceptionHandler instead of propagating from here, so
                // execution reaches the cycle copy with whatever ids were read before the failure.
                IterationExceptionHandler exep = new IterationExceptionHandler();
                exep.Analyze(ex, this, null);
            }

            // On copie les opérations trouvées dans le cycle
            if (operationIds.Count > 0)
            {
                // With no operation found, CycleIds is left as it was rather than emptied.
                this.CycleIds = operationIds.ToList();
            }
        }

        /// <summary>
        /// Initialise une iteration à partir de données Piloté en fonction de sa requête et déclenche le Get du Lanlavik.Reporting Data
        /// </summary>
        /// <param name="sender">L'objet appelant l'évènement (l'iteration Parent en cours de traitement)</param>
        /// <param name="e">Arguments de l'évènement</param>
        /// <returns>Retourne True si la donnée a été demandée</returns>
        public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
        {
            // Only requests for this iteration's name are served here; any other name is passed to
            // NeedOtherIteration.
            if (e.Iteration.Name == this.Name)
            {
                try
                {
                    BusinessResult BR = new BusinessResult();


                    // Recuperation des parametres piloté transmis à la request
                    List<Guid> actionIds = new List<Guid>();
                    // Defaults used when the document parameters are neither comparison nor
                    // ongoing-work ones: service period, Excluding amounts and Detailed supply
                    // costs.
                    int periodKindId = (int)enumPeriodKind.ServicePeriod;
                    int amountKindId = (int)enumAmountKind.Excluding;
                    int supplyCostKindId = (int)enumSupplyCostKind.Detailed;
                    DateTime? startingDate = null;
                    DateTime? endingDate = null;
                    Guid? harvestYearId = default;
                    List<Guid> plotIds = null;
                    List<SortedColumn> orderByList = default;

                    // Operation ids come from SelectedIds when it is non-empty, otherwise from the
                    // cycle. InitCycle clears SelectedIds, so after it the cycle is used unless
                    // SelectedIds is set again later.
                    if (this.SelectedIds != null && this.SelectedIds.Count > 0)
                    {
                        actionIds = this.SelectedIds;
                    }
                    else if (this.CycleIds != null && this.CycleIds.Count > 0)
                    {
                        actionIds = this.CycleIds;
                    }

                    // Comparison parameters override all five defaults. Ongoing-work parameters
                    // override only the period kind and the dates, leaving the amount and
                    // supply-cost kinds at their defaults.
                    if (ReportingRequest.SpecificParameters is ComparisonOperationDocumentParameters)
                    {
                        periodKindId = ((ComparisonOperationDocumentParameters)ReportingRequest.SpecificParameters).PeriodKindId;
                        startingDate = ((ComparisonOperationDocumentParameters)ReportingRequest.SpecificParameters).StartingDate;
                        endingDate = ((ComparisonOperationDocumentParameters)ReportingRequest.SpecificParameters).EndingDate;
                        amountKindId = ((ComparisonOperationDocumentParameters)ReportingRequest.SpecificParameters).AmountKindId;
                        supplyCostKindId = ((ComparisonOperationDocumentParameters)ReportingRequest.SpecificParameters).SupplyCostKindId;
                    }
                    else if (ReportingRequest.SpecificParameters is OngoingWorkDocumentParameters)
                    {
                        periodKindId = ((OngoingWorkDocumentParameters)ReportingRequest.SpecificParameters).PeriodKindId;
                        startingDate = ((OngoingWorkDocumentParameters)ReportingRequest.SpecificParameters).StartingDate;
                        endingDate = ((OngoingWorkDocumentParameters)ReportingRequest.SpecificParameters).EndingDate;
                    }

                    if (this.IterationParameters != default)
                    {
                        harvestYearId = ((OperationDetailIterationParameters)this.IterationParameters).HarvestYearId;
                        plotIds = ((OperationDetailIterationParameters)this.IterationParameters).SelectedPlotIds;
                    }

                    // Création du filtre
                    OperationDetailFilter filter = new OperationDetailFilter
                    {
                        UsedFields = e.Iteration.Fields.Select(item => item.Name).ToList(),
                        AmountKindId = amountKindId,
                        EndingDate = endingDate,
                        HarvestYearId = harvestYearId,
                        OperationIds = actionIds,
                        PeriodKindId = periodKindId,
                        SelectedPlotIds = plotIds,
                        StartingDate = startingDate,
                        SupplyCostKindId = supplyCostKindId,
                        FarmId = Lanlavik.GuidHelper.IsNullOrEmpty(_farmId) ? Guid.Empty : _farmId.Value,
                        SelectedSupportIds = _supportIds.ToList(),
                        ActionIds = _actionIds.ToList()
                    };

                    // The filter sends the operation ids as OperationIds and the InitCycle sets as
                    // SelectedSupportIds and ActionIds, and a missing farm as Guid.Empty. With no
                    // operation ids, Load is not called and e.DataSource is left untouched.
                    if (actionIds != null && actionIds.Count > 0)
                    {
                        // GetOrderBy receives the iteration's sort descriptions and a null column
                        // list.
                        e.DataSource = OperationDetailDalService.Load(filter, null, GetOrderBy(e.Iteration.SortDescriptions, orderByList, this), BR);
                    }
                }
                catch (Exception ex)
                {
                    var exep = new IterationExceptionHandler();
                    exep.Analyze(ex, this, null);
                }
            }
            else
            {
                this.NeedOtherIteration(this.Name, sender, e);
            }

            // Returns true in every branch, including after a handled exception or when no data
            // was loaded.
            return true;
        }
        #endregion
    }
}
