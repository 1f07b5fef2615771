/*
 * Supplies the "Parcelle_interventions_prod_recoltes" iteration, which holds harvest rows for
 * action supports. InitCycleWithParameters takes the action id and support id from the first
 * parent iteration it finds. The parents it tries are plot action, action plot, action, and plot
 * action calculated properties. It stores the ids through InitCycle with no harvest id. For
 * support-concept reports, InitDataCache loads all harvest rows of the support once into the
 * shared PlotDataCache. It then narrows them with a DataView row filter on the current action and
 * harvest, and places the result in DataTableFromCache. NeedIterationData instead queries the data
 * access service directly with all three ids.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Engine.DataAccess;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Lanlavik.Reporting.Data.ReportDescription;
using Microsoft.Data.SqlClient;
using System;
using System.Data;
using Lanlavik.Data.FormatState;
using System.Collections.Generic;
using Lanlavik.Reporting.Data.Behaviors.Request;
using Lanlavik.PV.Engine.Printing.IterationParameters;

namespace Lanlavik.PV.Engine.Printing
{
    public class PlotActionSupportHarvestIterationRequest : IterationRequestBase
    {
        #region "Iteration"

        /// <summary>
        /// Le nom de l'Iteration
        /// </summary>
        public override string Name => StaticName;

        /// <summary>
        /// Le nom statique de l'Iteration
        /// </summary>
        public static string StaticName => "Parcelle_interventions_prod_recoltes";

        /// <summary>
        /// A null value skips the cache in InitDataCache.
        /// </summary>
        public Guid? SupportId { get; set; } = null;

        /// <summary>
        /// When null, the cached rows are not filtered by action.
        /// </summary>
        public Guid? ActionId { get; set; } = null;

        /// <summary>
        /// When null, the cached rows are not filtered by harvest; InitCycleWithParameters always
        /// leaves it null.
        /// </summary>
        public Guid? HarvestId { get; set; } = null;

        #endregion


        #region "Iteration"

        public override void InitCycleWithParameters(Reporting.Data.ReportDescription.Iteration iteration, out Guid? idForDataContext)
        {
            idForDataContext = null;

            Guid? actionId = null;
            Guid? supportId = null;
            Guid? harvestId = null;
            var plotActionIteration = GetParentIterationInTree(PlotActionIterationRequest.StaticName, iteration);

            if (plotActionIteration != null && plotActionIteration.CurrentDataRecord != null)
            {
                // This branch unboxes with a direct cast, which throws on DBNull. The other
                // branches use "as Guid?", which turns DBNull into null.
                actionId = (Guid?)plotActionIteration.CurrentDataRecord["PINTERV_IDINTERV"];
                supportId = (Guid?)plotActionIteration.CurrentDataRecord["PINTERV_IDSUPPORT"];
            }
            else
            {
                var actionPlotIteration = GetParentIterationInTree(ActionPlotIterationRequest.StaticName, iteration);

                if (actionPlotIteration != null && actionPlotIteration.CurrentDataRecord != null)
                {
                    actionId = actionPlotIteration.CurrentDataRecord["INTERVPARC_INTERVIDT"] as Guid?;
                    supportId = actionPlotIteration.CurrentDataRecord["INTERVPARC_SUPPORTID"] as Guid?;
                }
                else
                {
                    var actionIteration = GetParentIterationInTree(ActionIterationRequest.StaticName, iteration);

                    if (actionIteration != null && actionIteration.CurrentDataRecord != null)
                    {
                        // Only the action id is available here, so SupportId stays null and
                        // InitDataCache will not use the cache.
                        actionId = actionIteration.CurrentDataRecord["INTERV_IDT"] as Guid?;                        
                    }
                    else
                    {
                        var plotActionIterationCalculatedProperties = GetParentIterationInTree(PlotActionCalculatedPropertiesIterationRequest.StaticName, iteration);

                        if (plotActionIterationCalculatedProperties != null &&
                            plotActionIterationCalculatedProperties.CurrentDataRecord != null)
                        {
                            actionId = plotActionIterationCalculatedProperties.CurrentDataRecord["PINTERV_IDINTERV"] as Guid?;
                            supportId = plotActionIterationCalculatedProperties.CurrentDataRecord["PINTERV_SUPPORTID"] as Guid?;
                        }
                    }
                }
            }

            // The harvest id is always null on this path.
            InitCycle(actionId, supportId, harvestId);
        }

        /// <summary>
        /// This only stores the three ids; it runs no query, and the ids take effect in
        /// InitDataCache and NeedIterationData.
        /// </summary>
        public void InitCycle(Guid? actionId, Guid? supportId, Guid? harvestId)
        {
            this.ActionId = actionId;

            this.SupportId = supportId;

            this.HarvestId = harvestId;
        }

        public override bool InitDataCache(Reporting.Data.ReportDescription.Iteration iteration)
        {
            // Caching needs a support-concept report and a known support.
            if(base.ReportingRequest.CurrentConceptKind == Common.Printing.ReportConceptKinds.Support && this.SupportId != null)
            {
                // A different support means the existing cache belongs to another entity, so it is
                // replaced by an empty PlotDataCache.
                if(!(base.ReportingRequest.ReportingDataCache.LastMainEntityKey == this.SupportId))
                {
                    base.ReportingRequest.ReportingDataCache.EntityDataCache = new PlotDataCache();
                }

                if (((PlotDataCache)base.ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionSupportHarvestsDataTable == null)
                {
                    try
                    {
                        PlotActionSupportHarvestIterationParameters parameters = (PlotActionSupportHarvestIterationParameters)this.IterationParameters;

                        bool isUndersownActionIncluded = false;

                        BusinessResult result = new BusinessResult();

                        isUndersownActionIncluded = parameters.IsUndersownActionIncluded == 1;

                        List<SortedColumn> columns = null;

                        // Action and harvest are left null so that one load covers every action
                        // and harvest of the support, which the row filter below then narrows.
                        PlotActionSupportHarvestPrintingFilter filter = new PlotActionSupportHarvestPrintingFilter()
                        {
                            SupportId = this.SupportId,
                            ActionId = null,
                            HarvestId = null,
                            IsUndersownActionIncluded = isUndersownActionIncluded
                        };


                        DataTable dt = SqlDataReaderToDataTable(
                            (SqlDataReader)DataAccessDalService.LoadPlotActionSupportHarvest(filter, GetOrderBy(iteration.SortDescriptions, columns, this), null, result), true);

                        ((PlotDataCache)base.ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionSupportHarvestsDataTable = dt;
                        // The key is set only after a successful load; on an exception the table
                        // stays null and the filter step below is skipped.
                        base.ReportingRequest.ReportingDataCache.LastMainEntityKey = this.SupportId;
                    }
                    catch (Exception exc)
                    {
                        new IterationExceptionHandler().Analyze(exc, this);
                    }
                }

                if (((PlotDataCache)base.ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionSupportHarvestsDataTable != null)
                {
                    // For example, with ActionId A and HarvestId H, the filter becomes
                    // "[PINTERVPRODREC_IDINTERV] = 'A' AND [PINTERVPRODREC_IDT] = 'H'". With only
                    // A, the filter keeps only the first clause. With neither id, the filter is
                    // empty and every current row is kept.
                    string filterCalc = "";

                    if (this.ActionId != null)
                    {
                        filterCalc += "[PINTERVPRODREC_IDINTERV] = '" + this.ActionId.ToString() + "'";
                        if (this.HarvestId != null) filterCalc += " AND ";
                    }
                    if (this.HarvestId != null)
                    {
                        filterCalc += "[PINTERVPRODREC_IDT] = '" + this.HarvestId.ToString() + "'";
                    }

                    // ToTable copies the filtered rows into a new table, so the cached table keeps
                    // all rows for later actions of the same support.
                    var dv = new DataView(((PlotDataCache)base.ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionSupportHarvestsDataTable,
                            filterCalc, "", DataViewRowState.CurrentRows);
                    this.DataTableFromCache = dv.ToTable();                    
                }
            }
            return true;
        }

        /// <summary>
        /// Méthode de mise à jour de l'itération
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
        {
            // Only this iteration's own name is served; other names go to NeedOtherIteration.
            if(e.Iteration.Name == Name)
            {
                try
                {
                    PlotActionSupportHarvestIterationParameters parameters = (PlotActionSupportHarvestIterationParameters)this.IterationParameters;

                    bool isUndersownActionIncluded = false;

                    PlotActionSupportHarvestPrintingFilter filter;

                    BusinessResult result = new BusinessResult();

                    isUndersownActionIncluded = parameters.IsUndersownActionIncluded == 1;

                    List<SortedColumn> columns = null;

                    filter = new PlotActionSupportHarvestPrintingFilter()
                    {
                        SupportId = this.SupportId,
                        ActionId = this.ActionId,
                        HarvestId = this.HarvestId,
                        IsUndersownActionIncluded = isUndersownActionIncluded
                    };

                    // This path does not read or fill the cache, and it passes all three ids to
                    // the loader.
                    e.DataSource = (SqlDataReader)DataAccessDalService.LoadPlotActionSupportHarvest(
                    filter, GetOrderBy(e.Iteration.SortDescriptions, columns, this), null, result);

                }
                catch (Exception exc)
                {
                    // The handler receives the exception and nothing is rethrown, so true is still
                    // returned.
                    new IterationExceptionHandler().Analyze(exc, this);
                }
            }
            else
            {
                this.NeedOtherIteration(this.Name, sender, e);
            }

            return true;
        }


        #endregion

    }
}
