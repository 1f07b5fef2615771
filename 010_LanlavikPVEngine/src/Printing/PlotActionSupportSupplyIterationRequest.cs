/*
 * Supplies the rows for a report iteration that lists supply lines linked to plot actions and
 * supports, reading them either from a per-support cache or directly from
 * PlotActionSupportSupplyDalService. InitCycleWithParameters runs first for each cycle. It walks
 * the enclosing iterations, takes action, support, supply or crop identifiers from the first one
 * that has a current record, and stores them through InitCycle. For the PlotActionSupportCrop
 * concept kind, InitDataCache loads every supply row of the current support once and narrows it in
 * memory. NeedIterationData instead queries the service directly with all stored identifiers, and
 * CanComputeTfi sets one filter flag from country, customer and user kind.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.FormatState;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Lanlavik.PV.Engine.Printing.IterationRequests;
using Lanlavik.PV.Engine.DataAccess;
using Lanlavik.Reporting.Data.Behaviors.Request;
using Lanlavik.Reporting.Data.ReportDescription;
using Lanlavik.Reporting.Data;
using Lanlavik.PV.Engine.Printing.IterationParameters;
using Iteration = Lanlavik.Reporting.Data.ReportDescription.Iteration;

namespace Lanlavik.PV.Engine.Printing;

/// <summary>
/// Holds the per-cycle keys (SupportId, ActionId, SupplyId, CropId, PlotKindUsed and the crop-less
/// flag) that InitCycleWithParameters sets. InitDataCache and NeedIterationData both copy these
/// keys into a PlotActionSupportSupplyPrintingFilter, and the keys persist between cycles until
/// overwritten.
/// </summary>
public class PlotActionSupportSupplyIterationRequest : IterationRequestBase
{
    #region Champs

    /// <summary>
    /// Passed to the filter as IsOnlyPlotWithoutCrop. Cleared at the start of each
    /// InitCycleWithParameters call, then set to true either when GuidHelper.IsNullOrEmpty reports
    /// the enclosing crop record's IDT, or when one of the two main/secondary crop iterations
    /// supplies the crop.
    /// </summary>
    private bool _isOnlyPlotsWithoutCrop;

    #endregion

    #region Propriétés publiques

    /// <summary>
    /// NeedIterationData compares the requested iteration's name against this value to decide
    /// whether to answer the request itself or pass it on.
    /// </summary>
    public override string Name => StaticName;

    public static string StaticName => "Parcelle_interventions_appros";

    public System.Nullable<System.Guid> SupportId { get; set; }

    public System.Nullable<System.Guid> ActionId { get; set; }

    public System.Nullable<System.Guid> SupplyId { get; set; }

    public System.Nullable<System.Guid> CropId { get; set; }

    /// <summary>
    /// Not reset by InitCycleWithParameters, so it keeps the last int read from a
    /// CULT_TYPE_PARCELLE column until a later cycle finds a non-null one.
    /// </summary>
    public int PlotKindUsed { get; set; }

    #endregion

    #region Méthodes

    /// <summary>
    /// Tries eleven enclosing iteration kinds in a fixed order and uses only the first that exists
    /// and has a current record; the rest are not consulted. Each kind fills only the keys it
    /// carries and leaves the others null, e.g. a plot iteration yields only supportId. CropId is
    /// filled only in the final fallback, reached when none of the listed iterations matched.
    /// idForDataContext is always returned as null.
    /// </summary>
    public override void InitCycleWithParameters(Iteration iteration, out System.Nullable<System.Guid> idForDataContext)
    {
        idForDataContext = null;
        System.Nullable<System.Guid> actionId = null;
        System.Nullable<System.Guid> supportId = null;
        System.Nullable<System.Guid> supplyId = null;
        System.Nullable<System.Guid> cropId = null;
        // Reset here so a flag set in a previous cycle does not carry into this one; the crop
        // check below and the two crop helpers are the only places that set it again.
        _isOnlyPlotsWithoutCrop = false;
        // This crop check runs before the branch chain and independently of it, so the flag can be
        // true even when a later action or plot branch returns early.
        var cropIteration = GetIterationInTree(CropIterationRequest.StaticName, iteration);
        if (cropIteration != null
            && cropIteration.CurrentDataRecord != null
            && GuidHelper.IsNullOrEmpty((System.Guid)cropIteration.CurrentDataRecord["IDT"]))
        {
            _isOnlyPlotsWithoutCrop = true;
        }

        var actionPlotEquipmentIteration = GetParentIterationInTree(PlotActionIterationRequest.StaticName, iteration);
        if (actionPlotEquipmentIteration != null && actionPlotEquipmentIteration.CurrentDataRecord != null)
        {
            // Only this branch also reads a supply: supplyId comes from the supply iteration's
            // IDT_APPRO when one is found, otherwise the null-conditional leaves it null.
            var supply = GetIterationInTree(ItemStockPriceSupplyIterationRequest.StaticName, iteration);
            // The `as` casts yield null instead of throwing when the column holds DBNull or a
            // non-Guid value, so a missing key is stored as null rather than failing the cycle.
            actionId = actionPlotEquipmentIteration.CurrentDataRecord["PINTERV_IDINTERV"] as System.Nullable<System.Guid>;
            supportId = actionPlotEquipmentIteration.CurrentDataRecord["PINTERV_IDSUPPORT"] as System.Nullable<System.Guid>;
            supplyId = supply?.CurrentDataRecord["IDT_APPRO"] as System.Nullable<System.Guid>;

            InitCycle(actionId, supportId, supplyId, cropId);
            return;
        }

        var actionGraphicalIteration = GetParentIterationInTree(ActionPlotIterationRequest.StaticName, iteration);
        if (actionGraphicalIteration != null && actionGraphicalIteration.CurrentDataRecord != null)
        {
            // Same two keys as the previous branch, but this iteration names its columns
            // INTERVPARC_INTERVIDT and INTERVPARC_SUPPORTID.
            actionId = actionGraphicalIteration.CurrentDataRecord["INTERVPARC_INTERVIDT"] as System.Nullable<System.Guid>;
            supportId = actionGraphicalIteration.CurrentDataRecord["INTERVPARC_SUPPORTID"] as System.Nullable<System.Guid>;

            InitCycle(actionId, supportId, supplyId, cropId);
            return;
        }

        var ftActionPlotIteration = GetParentIterationInTree(FertiPlotActionIterationRequest.StaticName, iteration);
        if (ftActionPlotIteration != null && ftActionPlotIteration.CurrentDataRecord != null)
        {
            actionId = ftActionPlotIteration.CurrentDataRecord["PARC_FUM_INTERV_IDINTERV"] as System.Nullable<System.Guid>;
            supportId = ftActionPlotIteration.CurrentDataRecord["PARC_FUM_INTERV_IDSUPPORT"] as System.Nullable<System.Guid>;

            InitCycle(actionId, supportId, supplyId, cropId);
            return;
        }

        // The support column here is PINTERV_SUPPORTID, not PINTERV_IDSUPPORT as in the first
        // branch.
        var actionPlotCalculatedPropertiesIteration = GetParentIterationInTree(PlotActionCalculatedPropertiesIterationRequest.StaticName, iteration);
        if (actionPlotCalculatedPropertiesIteration != null && actionPlotCalculatedPropertiesIteration.CurrentDataRecord != null)
        {
            actionId = actionPlotCalculatedPropertiesIteration.CurrentDataRecord["PINTERV_IDINTERV"] as System.Nullable<System.Guid>;
            supportId = actionPlotCalculatedPropertiesIteration.CurrentDataRecord["PINTERV_SUPPORTID"] as System.Nullable<System.Guid>;

            InitCycle(actionId, supportId, supplyId, cropId);
            return;
        }


        var plotActionSupportEquipmentIteration = GetParentIterationInTree(PlotActionSupportEquipmentIterationRequest.StaticName, iteration);
        if (plotActionSupportEquipmentIteration != null && plotActionSupportEquipmentIteration.CurrentDataRecord != null)
        {
            actionId = plotActionSupportEquipmentIteration.CurrentDataRecord["IDT_ACTION"] as System.Nullable<System.Guid>;
            supportId = plotActionSupportEquipmentIteration.CurrentDataRecord["IDT_SUPPORT"] as System.Nullable<System.Guid>;

            InitCycle(actionId, supportId, supplyId, cropId);
            return;
        }

        // The two supply-driven branches set only supplyId; action and support stay null.
        var supplyFertiPlotActionIteration = GetParentIterationInTree(SupplyFertiPlotActionIterationRequest.StaticName, iteration);
        if (supplyFertiPlotActionIteration != null && supplyFertiPlotActionIteration.CurrentDataRecord != null)
        {
            supplyId = supplyFertiPlotActionIteration.CurrentDataRecord["IDT_APPRO"] as System.Nullable<System.Guid>;

            InitCycle(actionId, supportId, supplyId, cropId);
            return;
        }

        var supplyPlotActionIteration = GetParentIterationInTree(SupplyPlotActionIterationRequest.StaticName, iteration);
        if (supplyPlotActionIteration != null && supplyPlotActionIteration.CurrentDataRecord != null)
        {
            supplyId = supplyPlotActionIteration.CurrentDataRecord["IDT"] as System.Nullable<System.Guid>;

            InitCycle(actionId, supportId, supplyId, cropId);
            return;
        }

        // Plot-level iterations give only the support, so InitDataCache's in-memory filter later
        // keeps every cached row of that support.
        var plotIteration = GetParentIterationInTree(PlotIterationRequest.StaticName, iteration);
        if (plotIteration != null && plotIteration.CurrentDataRecord != null)
        {
            supportId = plotIteration.CurrentDataRecord["PARC_SUPPORTID"] as System.Nullable<System.Guid>;

            InitCycle(actionId, supportId, supplyId, cropId);
            return;
        }

        var ftPlotIteration = GetParentIterationInTree(FertiPlotIterationRequest.StaticName, iteration);
        if (ftPlotIteration != null && ftPlotIteration.CurrentDataRecord != null)
        {
            supportId = ftPlotIteration.CurrentDataRecord["PARC_FUM_SUPPORTID"] as System.Nullable<System.Guid>;

            InitCycle(actionId, supportId, supplyId, cropId);
            return;
        }

        // Action-level iterations give only the action key; support and supply stay null.
        var actionCastIteration = GetParentIterationInTree(ActionIterationRequest.StaticName, iteration);
        if (actionCastIteration != null && actionCastIteration.CurrentDataRecord != null)
        {
            actionId = actionCastIteration.CurrentDataRecord["INTERV_IDT"] as System.Nullable<System.Guid>;

            InitCycle(actionId, supportId, supplyId, cropId);
            return;
        }

        var actionEquipmentIteration = GetParentIterationInTree(ActionEquipmentIterationRequest.StaticName, iteration);
        if (actionEquipmentIteration != null && actionEquipmentIteration.CurrentDataRecord != null)
        {
            actionId = actionEquipmentIteration.CurrentDataRecord["ACTIONID"] as System.Nullable<System.Guid>;

            InitCycle(actionId, supportId, supplyId, cropId);
            return;
        }
        // Reached only when no earlier branch matched. Both helpers run in turn, so if both crop
        // iterations are present, the ferti one's IDT_CULTURE and CULT_TYPE_PARCELLE win.
        GetCurrentCropFromCropPlotsMainSecondaryIteration(iteration, ref cropId);
        GetCurrentCropFromCropFertiPlotsMainSecondaryIteration(iteration, ref cropId);

        InitCycle(actionId, supportId, supplyId, cropId);
    }

    /// <summary>
    /// When an enclosing CropPlotsMainSecondary iteration has a current record, takes its
    /// IDT_CULTURE as the crop, marks the cycle as crop-less plots, and copies CULT_TYPE_PARCELLE
    /// into PlotKindUsed when it is an int. Otherwise currentCrop is left as passed in.
    /// </summary>
    private void GetCurrentCropFromCropPlotsMainSecondaryIteration(Iteration iteration, ref System.Nullable<System.Guid> currentCrop)
    {
        var cropPlotsMainSecondary = GetParentIterationInTree(CropPlotsMainSecondaryIterationRequest.StaticName, iteration);
        if (cropPlotsMainSecondary != null && cropPlotsMainSecondary.CurrentDataRecord != null)
        {
            currentCrop = cropPlotsMainSecondary.CurrentDataRecord["IDT_CULTURE"] as System.Nullable<System.Guid>;
            _isOnlyPlotsWithoutCrop = true;
            var plotKindUsed = cropPlotsMainSecondary.CurrentDataRecord["CULT_TYPE_PARCELLE"] as System.Nullable<int>;
            if (plotKindUsed != null)
            {
                PlotKindUsed = (int)plotKindUsed;
            }
        }
    }

    /// <summary>
    /// Same steps for the CropFertiPlotsMainSecondary iteration; because it is called second, it
    /// overwrites whatever the previous helper set.
    /// </summary>
    private void GetCurrentCropFromCropFertiPlotsMainSecondaryIteration(Iteration iteration, ref System.Nullable<System.Guid> currentCrop)
    {
        var cropPlotsMainSecondary = GetParentIterationInTree(CropFertiPlotsMainSecondaryIterationRequest.StaticName, iteration);
        if (cropPlotsMainSecondary != null && cropPlotsMainSecondary.CurrentDataRecord != null)
        {
            currentCrop = cropPlotsMainSecondary.CurrentDataRecord["IDT_CULTURE"] as System.Nullable<System.Guid>;
            _isOnlyPlotsWithoutCrop = true;
            var plotKindUsed = cropPlotsMainSecondary.CurrentDataRecord["CULT_TYPE_PARCELLE"] as System.Nullable<int>;
            if (plotKindUsed != null)
            {
                PlotKindUsed = (int)plotKindUsed;
            }
        }
    }

    /// <summary>
    /// Stores the four keys as given, nulls included, replacing every value from the previous
    /// cycle; it does not touch PlotKindUsed or the crop-less flag.
    /// </summary>
    public void InitCycle(System.Nullable<System.Guid> actionId, System.Nullable<System.Guid> supportId, System.Nullable<System.Guid> supplyId, System.Nullable<System.Guid> cropId)
    {
        this.ActionId = actionId;
        this.SupportId = supportId;
        this.SupplyId = supplyId;
        this.CropId = cropId;
    }

    /// <summary>
    /// Serves rows from a cache keyed by support. The first cycle for a support loads every supply
    /// row of that support in one query, with ActionId and SupplyId sent as null, and keeps the
    /// table in a PlotDataCache. Each later cycle narrows that table in memory to the current
    /// action and supply. Nothing happens unless the concept kind is PlotActionSupportCrop,
    /// SupportId is set and no ActionPlot iteration is in the tree; true is returned in every case.
    /// </summary>
    public override bool InitDataCache(Iteration iteration)
    {
        if (ReportingRequest.CurrentConceptKind == ReportConceptKinds.PlotActionSupportCrop)
        {
            if (this.SupportId != null &&
                GetIterationInTree(ActionPlotIterationRequest.StaticName, iteration) == null)
            {
                // A different support replaces the whole entity cache, discarding the previous
                // support's table; for the same support the existing cache and its table are
                // reused.
                if (ReportingRequest.ReportingDataCache.LastMainEntityKey != this.SupportId)
                {
                    ReportingRequest.ReportingDataCache.EntityDataCache = new PlotDataCache();
                }
                // The table is null only on the first cycle for a support or after a failed load,
                // so the query runs once per support.
                if (((PlotDataCache)this.ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionSupportSuppliesDataTable == null)
                {
                    try
                    {
                        var usedFields = iteration.Fields.Select(item => item.Name).ToList();
                        // The parameter is numeric; only the value 1 counts as true.
                        var isUndersownActionIncluded = this.IterationParameters.As<PlotActionSupportSupplyIterationParameters>().IsUndersownActionIncluded == 1;
                        var actionStatus = this.IterationParameters.As<PlotActionSupportSupplyIterationParameters>().ActionStatus;

                        var farmIteration = GetIterationInTree(FarmIterationRequest.StaticName, iteration);
                        System.Nullable<System.Guid> farmId = null;
                        if (farmIteration != null)
                        {
                            // The hard cast requires EXPLOIT_IDT to hold a Guid whenever a farm
                            // iteration is found.
                            farmId = (System.Guid)farmIteration.CurrentDataRecord["EXPLOIT_IDT"];
                        }

                        System.Nullable<System.Guid> cropId = GetCropIdInitDataCache(iteration);
                        var periodKindId = this.IterationParameters.As<PlotActionSupportSupplyIterationParameters>().PeriodKindId;
                        var startingDate = this.IterationParameters.As<PlotActionSupportSupplyIterationParameters>().StartingDate;
                        var endingDate = this.IterationParameters.As<PlotActionSupportSupplyIterationParameters>().EndingDate;
                        var harvestYearId = this.IterationParameters.As<PlotActionSupportSupplyIterationParameters>().HarvestYearId;
                        var supplyCostKindId = this.IterationParameters.As<PlotActionSupportSupplyIterationParameters>().SupplyCostKindId;

                        var harvestYearValue = this.IterationParameters.As<PlotActionSupportSupplyIterationParameters>().HarvestYearValue;
                        var nextHarvestYearId = this.IterationParameters.As<PlotActionSupportSupplyIterationParameters>().NextHarvestYearId;

                        System.Collections.Generic.List<SortedColumn> sortedColumns = null;

                        // Unlike NeedIterationData, this filter leaves ActionId and SupplyId null
                        // so one load serves every action and supply of the support, and it sends
                        // no selected plot ids or NFlux flag.
                        var filter = new PlotActionSupportSupplyPrintingFilter
                        {
                            UsedFields = usedFields,
                            SupportId = this.SupportId,
                            ActionId = null,
                            SupplyId = null,
                            IsUndersownActionIncluded = isUndersownActionIncluded,
                            ActionStatus = actionStatus,
                            PeriodKindId = periodKindId,
                            StartingDate = startingDate,
                            EndingDate = endingDate,
                            HarvestYearId = harvestYearId,
                            FarmId = farmId,
                            SupplyCostKindId = supplyCostKindId,
                            CropId = cropId,
                            PlotKindUsed = PlotKindUsed,
                            IsOnlyPlotWithoutCrop = _isOnlyPlotsWithoutCrop,
                            HarvestYearValue = harvestYearValue,
                            NextHarvestYearId = nextHarvestYearId,
                            CanComputeTfi = CanComputeTfi()
                        };

                        var result = new BusinessResult();
                        IDataReader reader = PlotActionSupportSupplyDalService.Load(filter, GetOrderBy(iteration.SortDescriptions, sortedColumns, this), null, result);
                        // The reader is materialised into a DataTable so its rows can be filtered
                        // again in later cycles for the same support.
                        DataTable table = SqlDataReaderToDataTable((Microsoft.Data.SqlClient.SqlDataReader)reader, true);
                        ((PlotDataCache)this.ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionSupportSuppliesDataTable = table;
                        // The key is recorded only after the table is stored, so a load that
                        // throws leaves it unchanged and the next cycle for the same support
                        // builds a fresh cache and tries again.
                        ReportingRequest.ReportingDataCache.LastMainEntityKey = this.SupportId;
                    }
                    catch (System.Exception ex)
                    {
                        // The exception is handed to IterationExceptionHandler instead of
                        // propagating; the check below then finds no table, and DataTableFromCache
                        // is not set in this call.
                        var iterExHandler = new IterationExceptionHandler();
                        iterExHandler.Analyze(ex, this);
                    }
                }

                if (((PlotDataCache)this.ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionSupportSuppliesDataTable != null)
                {
                    // Builds a DataView row filter from the non-null keys. Example: ActionId A and
                    // SupplyId S give "[PINTERVAPPRO_IDINTERV] = 'A' AND [PINTERVAPPRO_IDAPPRO] =
                    // 'S'"; only A gives the first clause with no AND; neither gives an empty
                    // filter, which keeps all rows.
                    var filter = "";
                    if (this.ActionId != null)
                    {
                        filter += "[PINTERVAPPRO_IDINTERV] = '" + this.ActionId + "'";
                        if (this.SupplyId != null)
                        {
                            filter += " AND ";
                        }
                    }

                    if (this.SupplyId != null)
                    {
                        filter += "[PINTERVAPPRO_IDAPPRO] = '" + this.SupplyId + "'";
                    }

                    // Only current rows pass, and ToTable copies the matches into a new table, so
                    // the cached table itself is never narrowed and still serves later cycles of
                    // the same support.
                    var dataView = new System.Data.DataView
                    (
                        this.ReportingRequest.ReportingDataCache.EntityDataCache.As<PlotDataCache>().PlotActionSupportSuppliesDataTable,
                        filter,
                        "",
                        System.Data.DataViewRowState.CurrentRows
                    );
                    base.DataTableFromCache = dataView.ToTable(); 
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Looks for the crop in a fixed order and returns null when none is found: the crop
    /// iteration's IDT first, then IDT_CULTURE from the main/secondary crop iteration, then from
    /// the ferti one. It ignores the CropId property and uses hard casts, so a found record must
    /// hold a Guid.
    /// </summary>
    private static System.Nullable<System.Guid> GetCropIdInitDataCache(Iteration iteration)
    {
        Iteration iterationInTree;
        System.Nullable<System.Guid> cropId = null;
        iterationInTree = GetIterationInTree(CropIterationRequest.StaticName, iteration);
        if (iterationInTree != null)
        {
            cropId = (System.Guid)iterationInTree.CurrentDataRecord["IDT"];
        }
        else
        {
            iterationInTree = GetParentIterationInTree(CropPlotsMainSecondaryIterationRequest.StaticName, iteration);
            if (iterationInTree != null)
            {
                cropId = (System.Guid)iterationInTree.CurrentDataRecord["IDT_CULTURE"];
            }
            else
            {
                iterationInTree = GetParentIterationInTree(CropFertiPlotsMainSecondaryIterationRequest.StaticName, iteration);
                if (iterationInTree != null)
                {
                    cropId = (System.Guid)iterationInTree.CurrentDataRecord["IDT_CULTURE"];
                }
            }
        }
        return cropId;
    }
    /// <summary>
    /// Answers a data request only for this iteration's name and forwards any other name to
    /// NeedOtherIteration. The reader returned by PlotActionSupportSupplyDalService becomes
    /// e.DataSource directly and is not closed here. Always returns true, including after an
    /// exception has been handled.
    /// </summary>
    public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
    {
        if (e.Iteration.Name == Name)
        {
            try
            {
                var isUndersownActionIncluded = false;
                var isNFluxDeclarationReport = false;
                isUndersownActionIncluded = this.IterationParameters.As<PlotActionSupportSupplyIterationParameters>().IsUndersownActionIncluded == 1;
                var actionStatus = this.IterationParameters.As<PlotActionSupportSupplyIterationParameters>().ActionStatus;

                var selectedIds = this.IterationParameters.As<PlotActionSupportSupplyIterationParameters>().SelectedIds;
                var iter = GetIterationInTree(FarmIterationRequest.StaticName, e.Iteration);
                System.Nullable<System.Guid> farmId = null;
                if (iter != null)
                {
                    farmId = (System.Guid)iter.CurrentDataRecord["EXPLOIT_IDT"];
                }
                // Same crop order as GetCropIdInitDataCache, except the two main/secondary
                // fallbacks use `as`, giving null instead of throwing for a non-Guid IDT_CULTURE.
                var cropIteration = GetIterationInTree(CropIterationRequest.StaticName, e.Iteration);
                System.Nullable<System.Guid> cropId = null;
                if (cropIteration != null)
                {
                    cropId = (System.Guid)cropIteration.CurrentDataRecord["IDT"];
                }
                else
                {
                    var cropPlotsMainSecondary = GetParentIterationInTree(CropPlotsMainSecondaryIterationRequest.StaticName, e.Iteration);
                    if (cropPlotsMainSecondary != null)
                    {
                        cropId = cropPlotsMainSecondary.CurrentDataRecord["IDT_CULTURE"] as System.Nullable<System.Guid>;
                    }
                    else
                    {
                        var cropFertiPlotsMainSecondary = GetParentIterationInTree(CropFertiPlotsMainSecondaryIterationRequest.StaticName, e.Iteration);
                        if (cropFertiPlotsMainSecondary != null)
                        {
                            cropId = cropFertiPlotsMainSecondary.CurrentDataRecord["IDT_CULTURE"] as System.Nullable<System.Guid>;
                        }
                    }
                }                

                var result = new BusinessResult();
                IDataReader reader;
                var periodKindId = this.IterationParameters.As<PlotActionSupportSupplyIterationParameters>().PeriodKindId;
                var startingDate = this.IterationParameters.As<PlotActionSupportSupplyIterationParameters>().StartingDate;
                var endingDate = this.IterationParameters.As<PlotActionSupportSupplyIterationParameters>().EndingDate;
                var harvestYearId = this.IterationParameters.As<PlotActionSupportSupplyIterationParameters>().HarvestYearId;
                var supplyCostKindId = this.IterationParameters.As<PlotActionSupportSupplyIterationParameters>().SupplyCostKindId;
                isNFluxDeclarationReport = this.IterationParameters.As<PlotActionSupportSupplyIterationParameters>().IsNFluxDeclarationReport;

                var harvestYearValue = this.IterationParameters.As<PlotActionSupportSupplyIterationParameters>().HarvestYearValue;
                var nextHarvestYearId = this.IterationParameters.As<PlotActionSupportSupplyIterationParameters>().NextHarvestYearId;
                System.Collections.Generic.List<SortedColumn> sortedColumns = null;

                var usedFields = e.Iteration.Fields.Select(
                    item => item.Name).ToList();
                // Unlike the cached load, this filter carries the stored ActionId and SupplyId as
                // well as SelectedPlotIds and IsNFluxDeclarationReport, so each call queries with
                // the full set of current keys.
                var filter = new PlotActionSupportSupplyPrintingFilter
                {
                    UsedFields = usedFields,
                    SupportId = this.SupportId,
                    ActionId = this.ActionId,
                    SupplyId = this.SupplyId,
                    IsUndersownActionIncluded = isUndersownActionIncluded,
                    ActionStatus = actionStatus,
                    SelectedPlotIds = selectedIds,
                    FarmId = farmId,
                    PeriodKindId = periodKindId,
                    StartingDate = startingDate,
                    EndingDate = endingDate,
                    HarvestYearId = harvestYearId,
                    SupplyCostKindId = supplyCostKindId,
                    CropId = cropId,
                    IsNFluxDeclarationReport = isNFluxDeclarationReport,
                    PlotKindUsed = PlotKindUsed,
                    IsOnlyPlotWithoutCrop = _isOnlyPlotsWithoutCrop,
                    HarvestYearValue = harvestYearValue,
                    NextHarvestYearId = nextHarvestYearId,
                    CanComputeTfi = CanComputeTfi(),
                };

                reader = PlotActionSupportSupplyDalService.Load(filter, IterationRequestBase.GetOrderBy(e.Iteration.SortDescriptions, sortedColumns, this),
                                                                null, result);
                // If Load throws, this assignment is skipped and e.DataSource keeps whatever it
                // held before the call.
                e.DataSource = reader;
            }
            catch (System.Exception ex)
            {
                var iterExHandler = new IterationExceptionHandler();
                iterExHandler.Analyze(ex, this);
            }
        }
        else
        {
            NeedOtherIteration(this.Name, sender, e);
        }
        return true;
    }

    /// <summary>
    /// Reads the four inputs from the document's unique field parameters and delegates to the
    /// static overload; it is evaluated again each time a filter is built.
    /// </summary>
    public bool CanComputeTfi()
    {
        return CanComputeTfi(ReportingRequest.DocumentParameters.UniqueFieldsParameters.ManagedCountry
            , ReportingRequest.DocumentParameters.UniqueFieldsParameters.CustomerKind
            , ReportingRequest.DocumentParameters.UniqueFieldsParameters.UserKind
            , ReportingRequest.DocumentParameters.UniqueFieldsParameters.CurrentOrganismMobilityMode);
    }

    /// <summary>
    /// Returns true only for France combined with one of three cases: a Farmer customer, an
    /// Organism customer whose user is an Agriculturer, or an Organism Advisor whose mobility mode
    /// is anything but ByFarmerRight. Every other path gives false, including the break cases that
    /// reach the final return. Example: France, Organism, Advisor, ByFarmerRight returns false; the
    /// same with another mode returns true.
    /// </summary>
    public static bool CanComputeTfi(ManagedCountry managedCountry, CustomerKind customerKind, UserKind userKind, OrganismMobilityMode currentOrganismMobilityMode)
    {
        // Pour le moment les TFI ne sont calculés que pour la France
        if (managedCountry != ManagedCountry.France)
        {
            return false;
        }
        // Unkwown and InternalProduct break out to the final return false; any unlisted customer
        // kind returns false through default.
        switch (customerKind)
        {
            case CustomerKind.Unkwown:
                break;
            case CustomerKind.Farmer:
                return true;
            case CustomerKind.Organism:
                switch (userKind)
                {
                    case UserKind.Agriculturer:
                        return true;
                    case UserKind.Advisor:
                        if (currentOrganismMobilityMode != OrganismMobilityMode.ByFarmerRight)
                        {
                            return true;
                        }
                        return false;
                    // These user kinds break out of the inner switch and then the outer one,
                    // ending at the final return false.
                    case UserKind.NFluxAdvisor:
                        break;
                    case UserKind.Salesman:
                        break;
                    case UserKind.Siberien:
                        break;
                    case UserKind.None:
                        break;
                    default:
                        return false;
                }

                break;
            case CustomerKind.InternalProduct:
                break;
            default:
                return false;
        }

        return false;
    }

    #endregion
}
