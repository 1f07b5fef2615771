/*
 * Supplies the "Parcelle_couts_categorie_operation" iteration: operation-kind costs for one plot
 * and the plots undersown in it. InitCycleWithParameters reads the plot id from the enclosing plot
 * iteration. InitCycleFromPlotId then collects the support ids into CycleIds and the action ids
 * into the private _actionIds set. NeedIterationData later builds a SupportOperationKindCostFilter
 * from those ids, the comparison document's period and cost settings and the harvest year, and
 * loads the rows through DataAccessDalService. _actionIds is shared between the two methods, so
 * InitCycleFromPlotId has to run on this instance before NeedIterationData.
 */
#region Usings
using Lanlavik.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Engine.DataAccess;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Lanlavik.Reporting.Data.Behaviors.Request;
using Lanlavik.Reporting.Data.ReportDescription;
using Lanlavik.Reporting.Data;
using Lanlavik.PV.Engine.Printing;
using Lanlavik.PV.Engine.Printing.IterationParameters;
using Microsoft.Data.SqlClient;
using Lanlavik.PV.Engine.Printing.DalFilters;
#endregion

namespace Lanlavik.PV.Engine.Printing.IterationRequests
{
    public class PlotOperationKindCostIterationRequest : IterationRequestBase
    {
        /// <summary>
        /// Action ids of the current plot's supports, with Guid.Empty for a row without action;
        /// rebuilt by InitCycleFromPlotId.
        /// </summary>
        private HashSet<Guid> _actionIds;

        /// <summary>
        /// Get the name of the iteration
        /// </summary>
        public override string Name
        {
            get { return StaticName; }
        }

        public static string StaticName
        {
            get
            {
                return "Parcelle_couts_categorie_operation";
            }
        }

        public List<string> UsedFields { get; set; }

        /// <summary>
        /// Init the data cycle of the iteration from a parent dataRecord
        /// </summary>
        /// <param name="iteration">Iteration who needs data/param>
        /// <param name="idForDataContext">Id to check relevant data provided to iteration</param>
        public override void InitCycleWithParameters(Lanlavik.Reporting.Data.ReportDescription.Iteration iteration, out Guid? idForDataContext)
        {
            idForDataContext = null;
            Lanlavik.Reporting.Data.ReportDescription.Iteration parentIteration = GetParentIterationInTree(PlotIterationRequest.StaticName, iteration);

            if (parentIteration != null)
            {
                // PARC_IDT and PARC_SUPPORTID of the parent plot record must both hold Guids,
                // because both unboxing casts fail on null or DBNull.
                idForDataContext = (Guid)parentIteration.CurrentDataRecord["PARC_IDT"];
                var supportId = ((Guid)parentIteration.CurrentDataRecord["PARC_SUPPORTID"]);
                this.InitCycleFromPlotId(idForDataContext.Value);
            }
        }

        public int InitCycleFromPlotId(Guid plotId)
        {
            // Clearing SelectedIds makes NeedIterationData fall back on the CycleIds set below.
            SelectedIds = null;
            var supportIds = new HashSet<Guid>();
            var connect = Connect;
            try
            {
                // The subquery selects the plot itself and its plots of the undersown kind.
                // SupportId is read from ActionSupport, not from Plot, so a plot with no action
                // row yields null for both columns. Example: plot P (support S1, action A1) with
                // undersown U (support S2, action A3) gives (A1,S1) and (A3,S2). No harvest year
                // or plot selection applies here.
                string req = @"SELECT PV.ActionSupport.ActionId, PV.ActionSupport.SupportId
                                        FROM PV.Plot 
                                            LEFT OUTER JOIN PV.ActionSupport ON (PV.ActionSupport.DomainId = PV.Plot.DomainId AND PV.ActionSupport.SupportId = PV.Plot.SupportId)
                                        WHERE PV.Plot.DomainId = @DomainId 
                                            AND PV.Plot.Id IN (SELECT Id FROM PV.Plot AS P
                                                                    WHERE P.DomainId = @DomainId AND (P.Id = @PlotId
                                                                        OR (P.MainPlotId = @PlotId AND P.PVPlotKindId = @PVPlotKindId))) ";

                SqlCommand cmd = connect.CreateSqlCommand(req);
                cmd.Parameters.Clear();
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@PlotId", plotId));
                // The undersown plot kind is passed as the integer value of
                // SupportTypeCode.Undersown.
                cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@PVPlotKindId", (int)Lanlavik.PV.Common.SupportTypeCode.Undersown));

                // Recreated on each call, just before the reader runs, so a previous plot's
                // actions are not kept.
                this._actionIds = new HashSet<Guid>();
                using (var reader = cmd.ExecuteReader(System.Data.CommandBehavior.Default))
                {
                    while (reader.Read())
                    {
                        // A null ActionId is stored once as Guid.Empty, so for P only {A1, A3} is
                        // kept, and Empty is added only when some plot lacks an action.
                        this._actionIds.Add(SqlQueryService.GetNullableGuidFromDataReader(reader, "ActionId").IsNullOrEmpty() ? Guid.Empty : SqlQueryService.GetNullableGuidFromDataReader(reader, "ActionId").Value);
                        supportIds.Add(SqlQueryService.GetGuidFromDataReader(reader, "SupportId"));
                    }
                }
                
            }
            catch (Exception exc)
            {
                new IterationExceptionHandler().Analyze(exc, this, null);
            }

            // With no support found, CycleIds keeps whatever value it held before this call.
            if (supportIds.Count > 0)
            {
                this.CycleIds = supportIds.ToList();
            }

            return supportIds.Count;
        }

        /// <summary>
        /// Get the data source from the server
        /// </summary>
        /// <param name="e">The event object of the request</param>
        /// <returns>True : DataSource is not null; 
        /// False : The iteration must get the data on local (often by the parent)</returns>
        public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
        {
            if (e.Iteration.Name == this.Name)
            {
                try
                {
                    SupportOperationKindCostFilter filter;
                    BusinessResult br = new BusinessResult();
                    // Period kind and supply cost kind default to 1, and the dates stay null,
                    // unless the document parameters are ComparisonOperationDocumentParameters.
                    int periodKindId = 1;
                    DateTime? startDate = null, endDate = null;
                    Guid? harvestYearId = null;
                    int supplyCostKindId = 1;
                    List<Guid> ids = new List<Guid>();

                    this.UsedFields = new List<string>();
                    foreach (Field field in e.Iteration.Fields)
                    {
                        this.UsedFields.Add(field.Name);
                    }
                    if (this.ReportingRequest.SpecificParameters is ComparisonOperationDocumentParameters)
                    {
                        periodKindId = ((ComparisonOperationDocumentParameters)this.ReportingRequest.SpecificParameters).PeriodKindId;
                        startDate = ((ComparisonOperationDocumentParameters)this.ReportingRequest.SpecificParameters).StartingDate;
                        endDate = ((ComparisonOperationDocumentParameters)this.ReportingRequest.SpecificParameters).EndingDate;
                        supplyCostKindId = ((ComparisonOperationDocumentParameters)this.ReportingRequest.SpecificParameters).SupplyCostKindId;
                    }
                    if (IterationParameters != null)
                    {
                        // The harvest year cast requires
                        // PlotComparisonOperationKindCostIterationParameters; any other type
                        // throws into the catch.
                        harvestYearId = ((PlotComparisonOperationKindCostIterationParameters)IterationParameters).HarvestYearId;
                    }

                    // SelectedIds was cleared by InitCycleFromPlotId, so CycleIds normally
                    // supplies the support ids; if both are empty, the filter gets an empty list.
                    if (SelectedIds != null && SelectedIds.Count > 0)
                    {
                        ids = SelectedIds;
                    }
                    else if (CycleIds != null && CycleIds.Count > 0)
                    {
                        ids = CycleIds;
                    }
                    filter = new SupportOperationKindCostFilter()
                    {
                        UsedFields = this.UsedFields,
                        PeriodKindId = periodKindId,
                        StartingDate = startDate,
                        EndingDate = endDate,
                        HarvestYearId = harvestYearId,
                        SupplyCostKindId = supplyCostKindId,
                        SupportIds = ids,
                        ActionIds = this._actionIds.ToList()
                    };

                    // Costs are limited both to the supports and to the action set gathered by
                    // InitCycleFromPlotId.
                    e.DataSource = DataAccessDalService.LoadSupportOperationKindCost(filter, String.Empty, null, br);
                }
                catch (Exception exc)
                {
                    new IterationExceptionHandler().Analyze(exc, this, null);
                }
            }
            else
            {
                this.NeedOtherIteration(this.Name, sender, e);
            }
            // Returns true on every path, including forwarded iterations and handled exceptions.
            return true;
        }
    }
}
