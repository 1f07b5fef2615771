using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Lanlavik.Data;
using Lanlavik.PV.Common.Parcels.Plot.Synthesis;
using Lanlavik.PV.Core.BusinessFilter;
using Lanlavik.PV.Core.Parcels.Plot.Synthesis;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// The synthesis screen's module: its making on the plots' business filter, its display settings read and saved
    /// for the user, and the loading of its cockpit (crop economics, TFI, operations and yield evolutions).
    /// </summary>
    public partial class PlotSynthesisModule
    {
        /// <summary>
        /// A change of the operations' grouping is handled by the module whose grouping changed.
        /// </summary>
        static PlotSynthesisModule()
        {
            OperationGroupingKindProperty.Changed += (sender, e) => e.EntityView?.OperationGroupingKindProperty_Changed(sender, e);
        }

        /// <summary>
        /// Makes the module on the business filter module of the plots shown; the chart kinds are loaded and the user's
        /// display settings applied.
        /// </summary>
        /// <param name="businessFilterModule">The plots' business filter module.</param>
        public PlotSynthesisModule(IBusinessFilterModule businessFilterModule)
        {
            BusinessFilterModule = businessFilterModule;
            CheckBusinessResult(InitializeLookupChartKind());
            LoadPlotSynthesisSettings();
        }

        /// <summary>
        /// Reads the user's display settings (amounts, chart, operation grouping and data shown) and applies them; the
        /// module keeps its defaults when the user has none saved.
        /// </summary>
        private void LoadPlotSynthesisSettings()
        {
            BusinessResult<PlotSynthesisSettings> result = ServiceProviderHelper<IPlotSynthesisService>.Instance.LoadPlotSynthesisSettings();
            if (!CheckBusinessResult(result) || result.Value == null)
            {
                return;
            }

            PlotSynthesisSettingsLoaded = result.Value;
            AmountKind = result.Value.AmountKind;
            ChartKind = result.Value.ChartKind;
            OperationGroupingKind = result.Value.OperationGroupingKind;
            OperationDisplayedDataKind = result.Value.OperationDisplayedDataKind;
        }

        /// <summary>
        /// Saves the display settings the screen shows for the user (when it closes), under the id of those read.
        /// </summary>
        public void UpdatePlotSynthesisSettings()
        {
            PlotSynthesisSettings settings = new PlotSynthesisSettings
            {
                Id = PlotSynthesisSettingsLoaded?.Id ?? Guid.Empty,
                AmountKind = AmountKind,
                ChartKind = ChartKind,
                OperationGroupingKind = OperationGroupingKind,
                OperationDisplayedDataKind = OperationDisplayedDataKind
            };
            if (CheckBusinessResult(ServiceProviderHelper<IPlotSynthesisService>.Instance.UpdatePlotSynthesisSettings(settings)))
            {
                PlotSynthesisSettingsLoaded = settings;
            }
        }

        /// <summary>
        /// Loads the cockpit for the plots of the filter (trace and undersown plots left out): the crop economics of the
        /// harvest year and the one before, then the TFI in the background, the operations and the yield evolutions.
        /// </summary>
        /// <returns>True when the economics were loaded.</returns>
        public bool LoadData()
        {
            _plotFilterForLoading = ClonePlotFilterForLoading(PlotFilter);
            LookupHarvestYearInstance = null;
            _isOperationDataLoaded = false;
            DisplayTimeOutMessage = false;
            DoLoadCropYieldEvolutions = true;
            DoLoadHarvestDatas = true;

            CropEconomicItemCollection cropEconomicItems = LoadCropEconomicData();
            CurrentEntity = new Cockpit
            {
                CropEconomic = new CropEconomic { CropEconomicItems = cropEconomicItems },
                HarvestCockpit = new HarvestCockpit(),
                OperationItem = new OperationItem()
            };

            AsyncLoadCropIFTData(cropEconomicItems).ContinueWith(task =>
            {
                if (task.Status == TaskStatus.RanToCompletion && CurrentItem?.CropEconomic != null)
                {
                    CurrentItem.CropEconomic.SetValueWithoutEdit(CropEconomicView.CropTFIsProperty, task.Result);
                }
            }, CancellationToken.None, TaskContinuationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());

            LoadOperationData();
            LoadCropYieldEvolutions();
            return true;
        }

        /// <summary>
        /// Computes again, from the data loaded, what the screen shows for its current display settings (the operations'
        /// figures and charts).
        /// </summary>
        public void ComputeAllData()
        {
            ComputeOperationData();
        }

        /// <summary>
        /// The operation charts are shown when the operations of the harvest year hold some operation kind.
        /// </summary>
        private void UpdateOperationChartsVisibility()
        {
            CanDisplayOperationCharts = CurrentItem?.OperationItem?.OperationItemHarvestYearN?.OperationItemKinds?.Any() == true;
        }
    }
}
