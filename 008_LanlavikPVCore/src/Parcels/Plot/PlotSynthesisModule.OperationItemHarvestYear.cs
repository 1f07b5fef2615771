/*
 * Builds and opens print dialogs, a stock price form and harvest-year operation data for the plot
 * synthesis cockpit, all driven by the module's current PlotFilter. Each printing handler fills a
 * DocumentPrintingParameters with an empty id list and the filter, then shows a modal form that is
 * disposed on close. LoadOperationItemHarvestYear queries the plot synthesis service up to three
 * times: for the filtered harvest year, the next one and the one after that. It stops early when
 * the year lookup returns the same id, meaning there is no following year. All results merge into
 * one BusinessResult, and ManageTimeOutViolation turns a timeout violation into
 * DisplayTimeOutMessage and ends the load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Lanlavik.Data;
using Lanlavik.Data.FormatState;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Rights;
using Lanlavik.PV.Core.Parcels.Plot.Synthesis;
using Lanlavik.PV.Core.Printing;
using Lanlavik.PV.Core.Printing.EconomicMargin;
using Lanlavik.PV.Core.Printing.OngoingWork;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.List;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Parcels.Plot.Synthesis;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Core.Economic.Harvest;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Map.UIMapForm;
using Lanlavik.PV.Core.Printing.ComparisonOperations;
using Lanlavik.PV.Core.Printing.IFT;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Windows.Input;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    #region PlotSynthesisModule

    public partial class PlotSynthesisModule : UIItemModule<Cockpit, CockpitView>, IPVModule
    {
        /// <summary>
        /// Prints the signed supply IFT plot document: SelectedIds stays empty and
        /// InputKinds.WorkSelection with the current PlotFilter as InputFilter supplies the
        /// selection instead.
        /// </summary>
        private static void PlotSupplySignedIFTPrintingCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<PlotSynthesisModule> e)
        {
            DocumentPrintingParameters printingParameters = new DocumentPrintingParameters
            {
                SelectedIds = new List<Guid>(),
                DocumentCode = DocumentCodes.PlotSupplySignedIFTPrinting,
                DetailPrintingParameters = new PlotSelectionPrintingParameters
                {
                    PlotPrinting = PlotPrintings.PlotSupplySignedIFTPrinting
                },
                InputFilter = e.EntityView.PlotFilter,
                InputKind = InputKinds.WorkSelection
            };

            // The form gets null as its first argument and the filter's DefaultFilterSettings; the
            // using block disposes it once the modal dialog returns.
            using (IFTPrintingForm printingForm = new IFTPrintingForm(null, e.EntityView.PlotFilter.DefaultFilterSettings))
            {
                printingForm.ShowDialog(printingParameters);
            }
        }

        /// <summary>
        /// Gets the MarginCropDataTablePrintingCommand.
        /// </summary>
        public ViewCommand MarginCropDataTablePrintingCommand => GetValue(MarginCropDataTablePrintingCommandProperty);

        /// <summary>
        /// Same pattern as the IFT handler above, for the economic margin plot document and its own
        /// printing form.
        /// </summary>
        private static void MarginCropDataTablePrintingCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<PlotSynthesisModule> e)

        {
            DocumentPrintingParameters printingParameters = new DocumentPrintingParameters
            {
                SelectedIds = new List<Guid>(),
                DocumentCode = DocumentCodes.EconomicMarginPlot,
                DetailPrintingParameters = new PlotSelectionPrintingParameters
                {
                    PlotPrinting = PlotPrintings.EconomicMarginPlot
                },
                InputKind = InputKinds.WorkSelection,
                InputFilter = e.EntityView.PlotFilter
            };

            using (EconomicMarginPrintingForm printingForm = new EconomicMarginPrintingForm(null, e.EntityView.PlotFilter.DefaultFilterSettings))
            {
                printingForm.ShowDialog(printingParameters);
            }
        }

        /// <summary>
        /// Gets the HarvestStockCommand.
        /// </summary>
        public ViewCommand HarvestStockCommand => GetValue(HarvestStockCommandProperty);

        /// <summary>
        /// Acts only when the command parameter is a HarvestCockpitItemView; any other parameter,
        /// null included, does nothing.
        /// </summary>
        private static void HarvestStockCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<PlotSynthesisModule> e)
        {
            if (e.Parameter is HarvestCockpitItemView harvestCockpitView)
            {
                // Opens the stock price input form for that harvest, scoped by the current default
                // filter settings.
                OpenParams @params = new OpenParams
                {
                    HarvestId = harvestCockpitView.HarvestId,
                    Filter = e.EntityView.PlotFilter.DefaultFilterSettings
                };

                InputStockPriceHarvestFormProxy.Instance.Show(@params);
            }
        }

        /// <summary>
        /// Gets or sets the OperationGroupingKind.
        /// </summary>
        public OperationGroupingKind OperationGroupingKind
        {
            get => GetValue(OperationGroupingKindProperty);
            set => SetValue(OperationGroupingKindProperty, value);
        }

        /// <summary>
        /// Gets or sets the OperationDisplayedDataKind.
        /// </summary>
        public OperationDisplayedDataKind OperationDisplayedDataKind
        {
            get => GetValue(OperationDisplayedDataKindProperty);
            set => SetValue(OperationDisplayedDataKindProperty, value);
        }

        /// <summary>
        /// Gets or sets the CanDisplayOperationCharts.
        /// </summary>
        public bool CanDisplayOperationCharts
        {
            get => GetValue(CanDisplayOperationChartsProperty);
            set => SetValue(CanDisplayOperationChartsProperty, value);
        }

        /// <summary>
        /// Gets or sets the DisplayTimeOutMessage.
        /// </summary>
        public bool DisplayTimeOutMessage
        {
            get => GetValue(DisplayTimeOutMessageProperty);
            set => SetValue(DisplayTimeOutMessageProperty, value);
        }

        /// <summary>
        /// Gets the OperationDisplayedDataKindCommand.
        /// </summary>
        public ViewCommand OperationDisplayedDataKindCommand => GetValue(OperationDisplayedDataKindCommandProperty);

        /// <summary>
        /// Delegates to UpdateOperationItemData on the module that owns the command.
        /// </summary>
        private static void OperationDisplayedDataKindCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<PlotSynthesisModule> e)
        {
            e.EntityView.UpdateOperationItemData();
        }

        /// <summary>
        /// Gets the ComparisonOperationPrintingCommand.
        /// </summary>
        public ViewCommand ComparisonOperationPrintingCommand => GetValue(ComparisonOperationPrintingCommandProperty);

        /// <summary>
        /// Same printing pattern, for the comparison operations report.
        /// </summary>
        private static void ComparisonOperationPrintingCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<PlotSynthesisModule> e)
        {
            DocumentPrintingParameters printingParameters = new DocumentPrintingParameters
            {
                SelectedIds = new List<Guid>(),
                DocumentCode = DocumentCodes.ComparisonOperationsReport,
                DetailPrintingParameters = new PlotSelectionPrintingParameters
                {
                    PlotPrinting = PlotPrintings.ComparisonOperationsReport
                },
                InputKind = InputKinds.WorkSelection,
                InputFilter = e.EntityView.PlotFilter
            };

            using (ComparisonOperationsPrintingForm printingForm = new ComparisonOperationsPrintingForm(null, e.EntityView.PlotFilter.DefaultFilterSettings))
            {
                printingForm.ShowDialog(printingParameters);
            }
        }

        /// <summary>
        /// Gets the OngoingWorkPrintingCommand.
        /// </summary>
        public ViewCommand OngoingWorkPrintingCommand => GetValue(OngoingWorkPrintingCommandProperty);

        /// <summary>
        /// Same printing pattern, for the ongoing work document.
        /// </summary>
        private static void OngoingWorkPrintingCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<PlotSynthesisModule> e)
        {
            DocumentPrintingParameters printingParameters = new DocumentPrintingParameters
            {
                SelectedIds = new List<Guid>(),
                DocumentCode = DocumentCodes.OngoingWorkPrinting,
                DetailPrintingParameters = new PlotSelectionPrintingParameters
                {
                    PlotPrinting = PlotPrintings.OngoingWorkPrinting
                },
                InputKind = InputKinds.WorkSelection,
                InputFilter = e.EntityView.PlotFilter
            };

            using (OngoingWorkPrintingForm printingForm = new OngoingWorkPrintingForm(null, e.EntityView.PlotFilter.DefaultFilterSettings))
            {
                printingForm.ShowDialog(printingParameters);
            }
        }

        /// <summary>
        /// Resolves the resource text with the main currency symbol from the current country info
        /// as its format argument, recomputed on every read.
        /// </summary>
        public static string OperationDisplayedDataCostKindLabel => ResourcesString.GetString(
            "Core.Parcels.Plot.%Activity%.PlotSynthesisForm.DisplayedDataCostKind", PVContextManager.GetCountryInfoFunction()
                                                                                                   .MainCurrency.CurrencySymbol);
        
        /// <summary>
        /// Maps each crop id to the set of its variety ids; LoadOperationItemHarvestYear replaces
        /// it with an empty dictionary and fills it only from the filtered year's result.
        /// </summary>
        public Dictionary<Guid, HashSet<Guid>> CropIdsAndVarietyIds { get; set; }

        /// <summary>
        /// Visible only when ChartKind is HarvestCost, collapsed for every other chart kind.
        /// </summary>
        [DependOn(nameof(ChartKind))]
        public Visibility LookupPlotSynthesisGroupingKindVisibility => ChartKind == ChartKind.HarvestCost ? Visibility.Visible : Visibility.Collapsed;
        /// <summary>
        /// Collapsed only when both rights "143" and "276" are of type none; if either right has
        /// any other type the lookup is visible.
        /// </summary>
        public static Visibility LookupChartKindVisibility => FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "143") 
                                                              && FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "276") 
                                                              ? Visibility.Collapsed : Visibility.Visible;


        /// <summary>
        /// Does nothing without a current item or operation item. A null view with a detail that is
        /// the harvest-year one refreshes that detail instead of clearing it; otherwise the view,
        /// null included, becomes the detail and legend trends are recomputed from
        /// operationKindViewAndIds.
        /// </summary>
        public void UpdateCurrentOperationItemDetail(object view, Dictionary<object, Guid> operationKindViewAndIds)
        {
            if (CurrentItem?.OperationItem == null) return;

            if (view == null && CurrentItem.OperationItem.IsCurrentOperationItemDetailHarvestYear())
            {
                CurrentItem.OperationItem.RefreshCurrentOperationItemDetail();
            }
            else
            {
                CurrentItem.OperationItem.CurrentOperationItemDetail = view;
                ComputeOperationItemLegendTrends(operationKindViewAndIds);
            }
        }

        /// <summary>
        /// Does nothing without a current harvest cockpit; the view is stored before
        /// UpdateDisplayClickInformation is called.
        /// </summary>
        public void UpdateCurrentHarvestCockpitItem(object view)
        {
            if (CurrentItem?.HarvestCockpit == null) return;

            CurrentItem.HarvestCockpit.CurrentHarvestCockpitItem = view;
            CurrentItem.HarvestCockpit.UpdateDisplayClickInformation();
        }

        /// <summary>
        /// Rebuilds CurrentItem.OperationItem and CropIdsAndVarietyIds from the service, then
        /// passes the filtered year and up to two following years to
        /// CompleteAndSetOperationItemHarvestYears.
        /// </summary>
        void LoadOperationItemHarvestYear()
        {
            // Defaults to 1, so surfaces are sent unconverted when no plot surface unit is set.
            decimal plotSurfaceConversion = 1;
            if (_plotSurfaceUnit != null)
            {
                plotSurfaceConversion = _plotSurfaceUnit.Conversion;
            }

            // Necessary to call beginEdit for operationItem for the following test :
            // A transversal operation is open, then filter with a year when the transversal operation did not exist, a new operationItem is created
            // We need to endEdit the old operationItem
            // Bug #72462
            if (CurrentItem?.OperationItem?.IsEditing == true)
            {
                CurrentItem.OperationItem.EndEdit();
            }

            // The cockpit parcels analysis has no edition mode, therefore SetValueWithoutEdit must be used here.
            CurrentItem.SetValueWithoutEdit(CockpitView.OperationItemProperty, new OperationItem());
            // Later queries change CropIds and HarvestYearId, so they work on a clone and leave
            // the module's PlotFilter untouched.
            PlotFilter filter = (PlotFilter)PlotFilter.Clone();

            // A single BusinessResult collects every query, so each later CheckBusinessResult also
            // sees violations merged from earlier queries.
            BusinessResult br = new BusinessResult();

            CropIdsAndVarietyIds = new Dictionary<Guid, HashSet<Guid>>();

            try
            {
                BusinessResult<OperationItemHarvestYear> harvestResult = ServiceProviderHelper<IPlotSynthesisService>
                    .Instance.LoadOperationItemHarvestYear(filter, YieldUnitConversion, plotSurfaceConversion);
                br.Merge(harvestResult);
                // A timeout violation ends the load with _isOperationDataLoaded unset and the
                // empty OperationItem left in place.
                if (ManageTimeOutViolation(br))
                {
                    return;
                }

                if (CheckBusinessResult(br))
                {
                    // No data for the filtered year counts as a finished load; the empty
                    // OperationItem set above stays.
                    if (harvestResult.Value == null)
                    {
                        _isOperationDataLoaded = true;
                        return; // operation harvest year will remain NULL
                    }

                    OperationItemHarvestYear filterHarvestYearItem = harvestResult.Value;
                    foreach (OperationItemCrop operationItemCrop in filterHarvestYearItem.OperationItemCrops)
                    {
                        // Add throws if two OperationItemCrops share a CropId; repeated variety
                        // ids within one crop collapse into the HashSet.
                        CropIdsAndVarietyIds.Add(operationItemCrop.CropId, new HashSet<Guid>(operationItemCrop.OperationItemVarieties.Select(oiv => oiv.VarietyId)));
                    }


                    // Asks for the year after the filtered one; getting the same id back is read
                    // below as "no next year".
                    Guid staticHarvestYearId = InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription)
                        .GetHarvestYear(filter.DefaultFilterSettings.HarvestYearId, NavigationMode.Next);

                    // does the actual next harvest year exists ?
                    if (filter.DefaultFilterSettings.HarvestYearId.Equals(staticHarvestYearId))
                    {
                        // Only the filtered year exists, so the two later years are passed as
                        // null.
                        CompleteAndSetOperationItemHarvestYears(filterHarvestYearItem, null, null);
                        _isOperationDataLoaded = true;
                        return; // operation harvest year will remain NULL
                    }

                    // The second query is limited to crops found in the filtered year and moved to
                    // the next year.
                    filter.CropIds = filterHarvestYearItem.OperationItemCrops.Select(oic => oic.CropId).ToList();
                    filter.DefaultFilterSettings.HarvestYearId = staticHarvestYearId;
                    // compute statique values
                    harvestResult = ServiceProviderHelper<IPlotSynthesisService>
                        .Instance.LoadOperationItemHarvestYear(filter, YieldUnitConversion, plotSurfaceConversion);
                    br.Merge(harvestResult);
                    if (ManageTimeOutViolation(br))
                    {
                        return;
                    }

                    if (CheckBusinessResult(br))
                    {
                        // The value is passed on as returned, without a null check.
                        OperationItemHarvestYear staticHarvestYear = harvestResult.Value;

                        // Looks up the year after the second one with the same same-id-means-none
                        // rule.
                        Guid nextHarvestYearId =
                            InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription)
                                .GetHarvestYear(staticHarvestYearId, NavigationMode.Next);

                        // does the actual next harvest year exists ?
                        if (nextHarvestYearId.Equals(staticHarvestYearId))
                        {
                            // Two years available; the third slot is null.
                            CompleteAndSetOperationItemHarvestYears(filterHarvestYearItem, staticHarvestYear, null);
                            _isOperationDataLoaded = true;
                            return;
                        }

                        // The third query keeps the crop restriction from the second one; only the
                        // year changes.
                        filter.DefaultFilterSettings.HarvestYearId = nextHarvestYearId;
                        // compute don items values
                        harvestResult = ServiceProviderHelper<IPlotSynthesisService>
                            .Instance.LoadOperationItemHarvestYear(filter, YieldUnitConversion, plotSurfaceConversion);
                        br.Merge(harvestResult);
                        if (ManageTimeOutViolation(br))
                        {
                            return;
                        }

                        if (CheckBusinessResult(br))
                        {
                            OperationItemHarvestYear donItemHarvestYear = harvestResult.Value;
                            // All three years are passed. If any CheckBusinessResult above fails,
                            // the method falls through with _isOperationDataLoaded unset.
                            CompleteAndSetOperationItemHarvestYears(filterHarvestYearItem, staticHarvestYear, donItemHarvestYear);
                            _isOperationDataLoaded = true;
                        }
                    }
                }
            }
            catch (TimeoutException)
            {
                // A TimeoutException from any of the three calls ends the load like a timeout
                // violation: the message flag is set and the loaded flag is not.
                DisplayTimeOutMessage = true;
            }
        }

        /// <summary>
        /// Removes only the first violation whose error kind is the database timeout, sets
        /// DisplayTimeOutMessage and returns true; with none found it changes nothing and returns
        /// false.
        /// </summary>
        private bool ManageTimeOutViolation(BusinessResult br)
        {
            var timeOutViolation = br.Violations.FirstOrDefault(
                v => v.ErrorKind == BusinessErrorKinds.DatabaseRef.Timeout);
            var ret = false;
            if (timeOutViolation != null)
            {
                br.Violations.Remove(timeOutViolation);
                DisplayTimeOutMessage = true;
                ret = true;
            }

            return ret;
        }

        /// <summary>
        /// Maps crop ids to a surface value; nothing in this file writes it.
        /// </summary>
        public Dictionary<Guid, decimal> CropsIdsAndSurface { get; set; }
    }

    #endregion
}
