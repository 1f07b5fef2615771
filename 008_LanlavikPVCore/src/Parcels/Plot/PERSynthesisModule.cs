/*
 * Drives a PER synthesis screen. It keeps the selected chart kind and harvest year, loads a
 * CockpitPER summary for one farm, and exposes commands that open printing and related input
 * forms. Construction checks that the chart kind lookup loads, hooks a change handler that records
 * a trace event, and seeds an empty entity. LoadData trims the default filter to a single farm,
 * resolves the harvest year label, then asks the synthesis service for that year and farm.
 * DefaultFilterChanging runs the same load for a proposed filter and keeps that filter for
 * printing.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using Lanlavik.Data;
using Lanlavik.Diagnostics;
using Lanlavik.Diagnostics.Tracing;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Rights;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Parcels.Plot.PERSynthesis;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Core.Parcels.Plot.PERSynthesis;
using Lanlavik.PV.Core.Printing.PER;
using Lanlavik.PV.Core.Settings;
using Lanlavik.Rights;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Core.Fertilizing.AverageLivestock;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.PV.Core.Analysis.SoilAnalysis;
using Lanlavik.PV.Core.Fertilizing.EffluentStock;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Core.Fertilizing.Fodder;
using Lanlavik.PV.Core.Fertilizing.Methanation;
using Lanlavik.PV.Common.Settings;
using System.Linq;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Common;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    public partial class PERSynthesisModule : UIItemModule<CockpitPER, CockpitPERView>
    {
        #region Fields

        /// <summary>
        /// Each command field is created on the first access of its property and then reused.
        /// </summary>
        private DelegateCommand _printCommand;
        private DelegateCommand _refreshCommand;
        private DelegateCommand _farmCommand;
        private DelegateCommand _plotCommand;
        private DelegateCommand _actionDiaryCommand;
        private DelegateCommand _averageLiveStockCommand;
        private DelegateCommand _soilAnalysisCommand;
        private DelegateCommand _effluentStockCommand;
        private DelegateCommand _methanationCommand;
        private DelegateCommand _inputFodderCommand;

        #endregion

        #region Properties

        /// <summary>
        /// Must be assigned before LoadData runs, because LoadData reads its CurrentItem without a
        /// null check and rewrites its farm list.
        /// </summary>
        public InputDefaultFilterSettingsModule DefaultFilterModule { get; set; }
        /// <summary>
        /// Set only by DefaultFilterChanging when the proposed filter has a farm.
        /// PrintCommand_Execute copies it into the print filter when it is present.
        /// </summary>
        public DefaultFilterSettings DefaultFilterSettings { get; set; }
        /// <summary>
        /// Id of the harvest year last read from the default filter, kept alongside the display
        /// string in CurrentHarvestYear.
        /// </summary>
        public Guid CurrentHarvestYearId { get; set; }

        public string CurrentHarvestYear
        {
            get => base.GetValue<string>(CurrentHarvestYearProperty);
            set => base.SetValue<string>(CurrentHarvestYearProperty, value);
        }

        public PERChartKind PERChartKind
        {
            get => base.GetValue<PERChartKind>(PERChartKindProperty);
            set => base.SetValue<PERChartKind>(PERChartKindProperty, value);
        }

        /// <summary>
        /// The chart kind selector is hidden only when the function looked up by this code exists
        /// and its right is NotAccessible. If the function is missing, the selector stays visible.
        /// </summary>
        public static Visibility LookupPERChartKindVisibility
        {
            get
            {
                var functionLookuPERChartKind = FunctionManager.Instance.GetFunction("275");

                return functionLookuPERChartKind != null &&
                       functionLookuPERChartKind.RightType == RightType.NotAccessible
                    ? Visibility.Collapsed
                    : Visibility.Visible;
                }
        }

        /// <summary>
        /// Built lazily like the other commands. Each one passes its own name and PERSynthesisForm
        /// as the owning form type.
        /// </summary>
        public DelegateCommand PrintCommand => _printCommand ?? (_printCommand = new DelegateCommand(nameof(PrintCommand), typeof(PERSynthesisForm),
                                                                                                    PrintCommand_Execute));

        private void PrintCommand_Execute(object parameter)
        {
            // Prints with no input kind, limited to farms assigned to at least one selected
            // rotation.
            DocumentPrintingParameters printingParameters = new DocumentPrintingParameters()
            {
                InputKind = InputKinds.None,
                DetailPrintingParameters = new FarmSelectionPrintingParameters()
                {
                    FarmPrinting = FarmPrintings.AssignedToAtLeastOneSelectedRotation,
                },
            };

            // Without stored filter settings, the print runs with no input filter at all.
            // Otherwise an empty filter is created if needed so that the defaults can be attached
            // to it.
            if (DefaultFilterSettings != null)
            {
                // Apply selection of default filters
                if (printingParameters.InputFilter == null) printingParameters.InputFilter = new FilterBase();

                printingParameters.InputFilter.DefaultFilterSettings = DefaultFilterSettings;
            }

            //Form must be instantiated with proxy
            UIFormProxy<PERPrintingFormProxy>.Instance.ShowDialog(printingParameters);
        }

        /// <summary>
        /// Reloads through LoadData, so the farm trimming and the harvest year lookup run again
        /// before the cockpit is fetched.
        /// </summary>
        public DelegateCommand RefreshCommand => _refreshCommand ?? (_refreshCommand = new DelegateCommand(nameof(RefreshCommand), typeof(PERSynthesisForm),
                                                                                                    _ => LoadData()));

        /// <summary>
        /// This command and the ones after it only open another input form and pass no state from
        /// this module.
        /// </summary>
        public DelegateCommand FarmCommand => _farmCommand ?? (_farmCommand = new DelegateCommand(nameof(FarmCommand), typeof(PERSynthesisForm),
                                                                                                     _ => UIFormProxy<InputFarmFormProxy>.Instance.Show()));


        public DelegateCommand PlotCommand => _plotCommand ?? (_plotCommand = new DelegateCommand(nameof(PlotCommand), typeof(PERSynthesisForm),
                                                                                                     _ => UIFormProxy<InputPlotFormProxy>.Instance.Show()));

        public DelegateCommand ActionDiaryCommand => _actionDiaryCommand ?? (_actionDiaryCommand = new DelegateCommand(nameof(ActionDiaryCommand), typeof(PERSynthesisForm),
                                                                                                     _ => UIFormProxy<InputActionFormProxy>.Instance.Show()));

        public DelegateCommand AverageLiveStockCommand => _averageLiveStockCommand ?? (_averageLiveStockCommand = new DelegateCommand(nameof(AverageLiveStockCommand), typeof(PERSynthesisForm),
                                                                                                     _ => UIFormProxy<InputAverageLivestockFormProxy>.Instance.Show()));

        public DelegateCommand SoilAnalysisCommand => _soilAnalysisCommand ?? (_soilAnalysisCommand = new DelegateCommand(nameof(SoilAnalysisCommand), typeof(PERSynthesisForm),
                                                                                                     _ => UIFormProxy<InputSoilAnalysisFormProxy>.Instance.Show()));

        public DelegateCommand EffluentStockCommand => _effluentStockCommand ?? (_effluentStockCommand = new DelegateCommand(nameof(EffluentStockCommand), typeof(PERSynthesisForm),
                                                                                                         _ => UIFormProxy<InputEffluentStockFormProxy>.Instance.Show()));

        public DelegateCommand MethanationCommand => _methanationCommand ?? (_methanationCommand = new DelegateCommand(nameof(MethanationCommand), typeof(PERSynthesisForm),
                                                                                                         _ => UIFormProxy<InputPERMethanationFormProxy>.Instance.Show()));

        public DelegateCommand InputFodderCommand => _inputFodderCommand ?? (_inputFodderCommand = new DelegateCommand(nameof(InputFodderCommand), typeof(PERSynthesisForm),
                                                                                                         _ => UIFormProxy<InputFodderFormProxy>.Instance.Show()));
        #endregion Properties

        #region Constructors
        /// <summary>
        /// Editing notifications are turned off through the base options.
        /// </summary>
        public PERSynthesisModule() : base(UIModuleBaseOptions.NotNotifyEditing)
        {
            // Loading the chart kind lookup is checked only for its business result; the loaded
            // entities are not kept here.
            CheckBusinessResult(InitializeLookupPERChartKind());

            //Add local handler
            PERChartKindProperty.Changed += PERChartKindProperty_Changed;
               
            // Assigned after the handler is attached, so if this assignment raises Changed, the
            // initial chart kind is traced as well.
            PERChartKind = PERChartKind.GHGEmissionsCock;

            // A placeholder with its three synthesis parts already created, so the view has
            // non-null sections until LoadCockpitPER replaces the whole entity.
            CurrentEntity = new CockpitPER()
            {
                PLVHSynthesis = new PLVHSynthesis(),
                OFAGCropSynthesis = new OFAGCropSynthesis(),
                SuissBilanzSynthesis = new SuissBilanzSynthesis(),
            };
        }
        #endregion Constructors

        #region Events
        /// <summary>
        /// PERChartKind changed event handler.
        /// 
        /// This is called whenever the PERChartKind field is set - eg, when a user selects
        /// a different PERChartKind in the chart type combo box.
        /// 
        /// The PERChartKind is added to the trace event parameters with this call. 
        /// </summary>
        private void PERChartKindProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<ItemOfEntity<CockpitPER>, PERSynthesisModule, PERChartKind> e)
        {
            TraceEventParameters traceEventParameters = new TraceEventParameters();
            // The enum member name is sent, for example GHGEmissionsCock for the initial value.
            traceEventParameters.SetProperty("Screen", e.CurrentValue.ToString());

            Trace.TrackEvent("PERSynthesis", traceEventParameters);
        }

        #endregion

        #region Methods

        private BusinessResult InitializeLookupPERChartKind()
        {
            // The lookup is requested at the basic loading level.
            LookupPERChartKindDataProvider dataProvider = InstanceFor<LookupPERChartKindDataProvider>(LookupPERChartKindDataProvider.Description);

            LookupPERChartKindFilter filter = new LookupPERChartKindFilter {LoadingLevel = LoadingLevel.Basic};
            dataProvider.GetEntities(filter, out BusinessResult businessResult);

            return businessResult;
        }

        /// <summary>
        /// Returns true whenever it completes, because no path in the method returns false.
        /// </summary>
        public bool LoadData()
        {
            // Before loading, check that no case are missing
            BeforeLoadData();

            // Reads the year from the filter after BeforeLoadData has cut the farm list down to at
            // most one entry.
            CurrentHarvestYearId = DefaultFilterModule.CurrentItem.HarvestYearId;
            
            // Formatted with the invariant culture, so the year text does not depend on the user's
            // locale.
            CurrentHarvestYear = InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription)
                                                 .GetEntity(DefaultFilterModule.CurrentItem.HarvestYearId)
                                                 .YearId.ToString(CultureInfo.InvariantCulture);

            // CurrentItem has already been dereferenced above, so only a null or empty farm list
            // skips the load. When farms are present, the single remaining farm is used.
            if (DefaultFilterModule.CurrentItem?.FarmIds != null)
            {
                if (DefaultFilterModule.CurrentItem?.FarmIds.Count > 0)
                {
                    LoadCockpitPER(DefaultFilterModule.CurrentItem.HarvestYearId, DefaultFilterModule.CurrentItem.FarmIds.FirstOrDefault());
                }
            }

            return true;
        }


        /// <summary>
        /// Replaces CurrentEntity with the cockpit that the synthesis service computes for the
        /// given harvest year and farm.
        /// </summary>
        public void LoadCockpitPER(Guid harvestYearId, Guid farmId)
        {
            // Load KPI
            var cockpitPERBusinessResult = ServiceProviderHelper<IPERSynthesisService>.Instance.ComputeCockpitPER(harvestYearId, farmId);
            // The result is checked before its value is taken into the module.
            CheckBusinessResult(cockpitPERBusinessResult);

            CurrentEntity = cockpitPERBusinessResult.Value;
        }

        /// <summary>
        /// A null proposal, or one with no farms, is ignored and leaves both the stored settings
        /// and the displayed cockpit unchanged. Otherwise only the first farm is loaded.
        /// </summary>
        public void DefaultFilterChanging(DefaultFilterSettings proposedDefaultFilterSettings)
        {
            if (proposedDefaultFilterSettings?.FarmIds.Count > 0)
            {
                DefaultFilterSettings = proposedDefaultFilterSettings;

                LoadCockpitPER(proposedDefaultFilterSettings.HarvestYearId, proposedDefaultFilterSettings.FarmIds[0]);
            }
        }

        /// <summary>
        /// Changes the shared default filter in place: a farm list A, B, C becomes just A, and a
        /// null list stays null.
        /// </summary>
        private void BeforeLoadData()
        {
            // Only one farm must be selected
            DefaultFilterModule.CurrentItem.FarmIds = DefaultFilterModule.CurrentItem.FarmIds?.Take(1).ToList();
            ComputeHarvestYear();
        }

        /// <summary>
        /// Looks up the harvest year entity by its id and keeps both the id and the year number as
        /// text.
        /// </summary>
        private void ComputeHarvestYear()
        {
            CurrentHarvestYearId = DefaultFilterModule.CurrentItem.HarvestYearId;
            CurrentHarvestYear = InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription)
                                                 .GetEntity(DefaultFilterModule.CurrentItem.HarvestYearId)
                                                 .YearId.ToString(CultureInfo.InvariantCulture);
        }
        #endregion Methods
    }


}
