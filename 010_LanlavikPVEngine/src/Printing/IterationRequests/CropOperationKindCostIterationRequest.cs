/*
 * Supplies the "Culture_couts_categorie_operation" iteration: operation-kind costs for the
 * supports of one crop's plots. InitCycleWithParameters takes the farm id from the farm iteration
 * and the crop id from the enclosing crop iteration. InitCycleFromCropId then reads the support
 * and action ids of that crop's selected plots and their undersown plots: the supports go into
 * CycleIds and the actions into the private _actionIds set. NeedIterationData later combines those
 * ids with the comparison document's period and cost settings and the harvest year into a
 * SupportOperationKindCostFilter, and loads the rows through DataAccessDalService. Because
 * _actionIds is shared between the two methods, NeedIterationData depends on an earlier
 * InitCycleFromCropId call on this instance.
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
    public class CropOperationKindCostIterationRequest : IterationRequestBase
    {
        /// <summary>
        /// Action ids found for the current crop's supports; Guid.Empty stands for supports that
        /// have no action. It is rebuilt by InitCycleFromCropId and read by NeedIterationData.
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
                return "Culture_couts_categorie_operation";
            }
        }

        /// <summary>
        /// Rebuilt from the iteration's field names on each NeedIterationData call for this
        /// iteration.
        /// </summary>
        public List<string> UsedFields { get; set; }

        /// <summary>
        /// Init the data cycle of the iteration from a parent dataRecord
        /// </summary>
        /// <param name="iteration">Iteration who needs data/param>
        /// <param name="idForDataContext">Id to check relevant data provided to iteration</param>
        public override void InitCycleWithParameters(Lanlavik.Reporting.Data.ReportDescription.Iteration iteration, out Guid? idForDataContext)
        {
            idForDataContext = null;
            Lanlavik.Reporting.Data.ReportDescription.Iteration nodeFarm = null;
            Guid? farmId = null;

            // The farm is optional: when no farm iteration is found, farmId stays null and the
            // query below leaves out its farm clause.
            nodeFarm = GetIterationInTree(FarmIterationRequest.StaticName, iteration);
            if (nodeFarm != null)
            {
                // Casting to Guid? accepts a null record value but not DBNull.
                farmId = (Guid?)nodeFarm.CurrentDataRecord["EXPLOIT_IDT"];
            }

            Lanlavik.Reporting.Data.ReportDescription.Iteration parentIteration = GetParentIterationInTree(CropIterationRequest.StaticName, iteration);
            if (parentIteration != null)
            {
                // The crop id comes from the IDT column of the enclosing crop record and also
                // becomes the data-context id.
                idForDataContext = (Guid)parentIteration.CurrentDataRecord["IDT"];
                InitCycleFromCropId(idForDataContext.Value, farmId);
            }
        }

        public int InitCycleFromCropId(Guid cropId, Guid? farmId)
        {
            // Clearing SelectedIds makes NeedIterationData fall back on the CycleIds set below.
            SelectedIds = null;
            var supportIds = new HashSet<Guid>();

            var req = String.Empty;
            SqlCommand cmd;
            List<Guid> plotIds = new List<Guid>();
            Guid? harvestYearId = null;

            // On récupère la contrainte sur la campagne de récoltes s'il y en a une
            if (IterationParameters != null)
            {
                // When IterationParameters is null, plotIds stays an empty list. Because the plot
                // restriction is part of every query below, an empty or absent plot list matches
                // no plot and so finds no support.
                plotIds = ((CropComparisonOperationKindCostIterationParameters)IterationParameters).SelectedPlotIds;
                harvestYearId = ((CropComparisonOperationKindCostIterationParameters)IterationParameters).HarvestYearId;
            }
            var connect = Connect;
            try
            {
                // When IsNullOrEmpty treats the crop id as empty, the else branch selects plots
                // with no crop (CropId IS NULL) instead of plots of a given crop.
                if (!cropId.IsNullOrEmpty())
                {
                    // The first half lists the supports of the matching plots themselves; the LEFT
                    // JOIN keeps a support with no action as a row with a null ActionId.
                    req = @"SELECT 
                                            PV.Plot.SupportId,
                                            PV.ActionSupport.ActionId
                                        FROM
                                            PV.Plot
                                            LEFT OUTER JOIN PV.ActionSupport ON (PV.ActionSupport.DomainId = PV.Plot.DomainId AND PV.ActionSupport.SupportId = PV.Plot.SupportId)
                                        WHERE
                                            PV.Plot.DomainId = @DomainId
                                            AND
                                            PV.Plot.Id IN (Select Id From @SelectedPlotIds)
                                            AND
                                            PV.Plot.CropId = @CropId ";
                    // The farm and harvest year clauses are appended to each half of the UNION
                    // separately, because each half filters the main plot on its own.
                    if (!farmId.IsNullOrEmpty())
                    {
                        req += " AND PV.Plot.FarmId = @FarmId ";
                    }
                    if (!harvestYearId.IsNullOrEmpty())
                    {
                        req += " AND PV.Plot.HarvestYearId = @HarvestYearId ";
                    }
                    // The second half lists the undersown plots whose MainPlotId is a matching
                    // plot. A main plot with no undersown plot still gives a row, with null
                    // SupportId and ActionId. UNION drops duplicate pairs. Example: plot P with
                    // support S1, actions A1 and A2, and undersown support S2 without action gives
                    // (S1,A1), (S1,A2) and (S2,null).
                    req += @" UNION

                                        SELECT
                                            UndersownPlot.SupportId,
                                            PV.ActionSupport.ActionId
                                        FROM
                                            PV.Plot
                                            LEFT OUTER JOIN PV.Plot as UndersownPlot ON (UndersownPlot.MainPlotId = PV.Plot.Id 
                                                                                            AND UndersownPlot.PVPlotKindId = @PVPlotKindId 
                                                                                            AND UndersownPlot.DomainId = PV.Plot.DomainId)
                                            LEFT OUTER JOIN PV.ActionSupport ON (PV.ActionSupport.DomainId = UndersownPlot.DomainId AND PV.ActionSupport.SupportId = UndersownPlot.SupportId)
                                        WHERE 
                                            PV.Plot.DomainId = @DomainId
                                            AND
                                            PV.Plot.CropId = @CropId
                                            AND
                                            PV.Plot.Id IN (SELECT Id FROM @SelectedPlotIds) ";
                    if (!farmId.IsNullOrEmpty())
                    {
                        req += " AND PV.Plot.FarmId = @FarmId ";
                    }
                    if (!harvestYearId.IsNullOrEmpty())
                    {
                        req += " AND PV.Plot.HarvestYearId = @HarvestYearId ";
                    }
                }
                else
                {
                    // This branch has the same two-part shape for plots without a crop; @CropId is
                    // not referenced, so it is not bound below.
                    req = @"SELECT 
                                            PV.Plot.SupportId,
                                            PV.ActionSupport.ActionId
                                        FROM
                                            PV.Plot
                                            LEFT OUTER JOIN PV.ActionSupport ON (PV.ActionSupport.DomainId = PV.Plot.DomainId AND PV.ActionSupport.SupportId = PV.Plot.SupportId)
                                        WHERE
                                            PV.Plot.DomainId = @DomainId
                                            AND
                                            PV.Plot.Id IN (Select Id From @SelectedPlotIds)
                                            AND
                                            PV.Plot.CropId IS NULL ";
                    if (!farmId.IsNullOrEmpty())
                    {
                        req += " AND PV.Plot.FarmId = @FarmId ";
                    }
                    if (!harvestYearId.IsNullOrEmpty())
                    {
                        req += " AND PV.Plot.HarvestYearId = @HarvestYearId ";
                    }
                    req += @" UNION

                                        SELECT
                                            UndersownPlot.SupportId,
                                            PV.ActionSupport.ActionId
                                        FROM
                                            PV.Plot
                                            LEFT OUTER JOIN PV.Plot as UndersownPlot ON (UndersownPlot.MainPlotId = PV.Plot.Id 
                                                                                            AND UndersownPlot.PVPlotKindId = @PVPlotKindId 
                                                                                            AND UndersownPlot.DomainId = PV.Plot.DomainId)
                                            LEFT OUTER JOIN PV.ActionSupport ON (PV.ActionSupport.DomainId = UndersownPlot.DomainId AND PV.ActionSupport.SupportId = UndersownPlot.SupportId)
                                        WHERE 
                                            PV.Plot.DomainId = @DomainId
                                            AND
                                            PV.Plot.CropId IS NULL
                                            AND
                                            PV.Plot.Id IN (SELECT Id FROM @SelectedPlotIds) ";
                    if (!farmId.IsNullOrEmpty())
                    {
                        req += " AND PV.Plot.FarmId = @FarmId ";
                    }
                    if (!harvestYearId.IsNullOrEmpty())
                    {
                        req += " AND PV.Plot.HarvestYearId = @HarvestYearId ";
                    }
                }

                // Each optional parameter is added under the same condition that appended its
                // clause, so the bound names match the SQL text.
                cmd = connect.CreateSqlCommand(req);
                cmd.Parameters.Clear();
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SelectedPlotIds", plotIds));
                // The undersown plot kind is passed as the integer value of
                // SupportTypeCode.Undersown.
                cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@PVPlotKindId", (int)Lanlavik.PV.Common.SupportTypeCode.Undersown));
                if (!cropId.IsNullOrEmpty())
                {
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@CropId", cropId));
                }
                if (!harvestYearId.IsNullOrEmpty())
                {
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId.Value));
                }
                if (!farmId.IsNullOrEmpty())
                {
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", farmId.Value));
                }

                // Recreated on each call, just before the reader runs, so actions from a previous
                // crop are not carried over.
                this._actionIds = new HashSet<Guid>();
                using (var reader = cmd.ExecuteReader(System.Data.CommandBehavior.Default))
                {
                    while (reader.Read())
                    {
                        // A null ActionId is stored as Guid.Empty; the HashSet keeps a single such
                        // entry however many supports lack an action. For the P example, this
                        // gives {A1, A2, Empty}.
                        this._actionIds.Add(SqlQueryService.GetNullableGuidFromDataReader(reader, "ActionId").IsNullOrEmpty() ? Guid.Empty : SqlQueryService.GetNullableGuidFromDataReader(reader, "ActionId").Value);
                        var supportId = SqlQueryService.GetNullableGuidFromDataReader(reader, "SupportId");
                        // Null support ids come from main plots without an undersown plot and are
                        // skipped; for the P example, supportIds ends as {S1, S2}.
                        if (!supportId.IsNullOrEmpty())
                        {
                            supportIds.Add(supportId.Value);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                new IterationExceptionHandler().Analyze(exc, this, null);
            }

            // With no support found, CycleIds is not replaced and keeps whatever value it held
            // before this call.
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
                        // CropComparisonOperationKindCostIterationParameters; any other type
                        // throws into the catch.
                        harvestYearId = ((CropComparisonOperationKindCostIterationParameters)IterationParameters).HarvestYearId;
                    }

                    // InitCycleFromCropId clears SelectedIds, so CycleIds is normally used here.
                    // If both are empty, the filter gets an empty support list.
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

                    // The supports and the action set collected by InitCycleFromCropId are sent
                    // together, so costs are limited to both.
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
            // Returns true on every path, whether the data was loaded, the iteration was forwarded
            // or an exception was handled.
            return true;
        }
    }
}
