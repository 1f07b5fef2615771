using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Advice;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Core.Analysis.SoilAnalysis;
using Lanlavik.PV.Core.Fertilizing.EffluentStock.InputEffluentStock;
using Lanlavik.PV.Core.Fertilizing.InputFerti;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.List.Operation;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.Rights;
using Lanlavik.ComponentModel;
using Lanlavik.Windows.Input;

namespace Lanlavik.PV.Core.Fertilizing
{
    /// <summary>
    /// The fields, events and value properties of the fertilizing screen's module that its other parts use: the advices
    /// of the current and previous harvest years, the business filter, the plot unit and harvest year, the state of the
    /// grid's sort and lookups, the effluent stocks and the data providers it reads.
    /// </summary>
    public partial class InputFertiModule
    {
        #region Fields

        /// <summary>The sort of the grid being applied, kept to be applied again after a reload.</summary>
        private SortDescriptionCollection _currentSortDescriptions;

        /// <summary>A sort of the grid is being applied.</summary>
        private bool _isSorting;

        /// <summary>The diagnosis results by ferti plot id (null until a diagnosis is run).</summary>
        private Dictionary<Guid, BusinessResult> _dicDiagnosticBRByFertiPlot;

        /// <summary>The advice of another harvest year (the previous one) among the active advices.</summary>
        private Lanlavik.PV.Common.Advice.Advice _previousAdvice;

        /// <summary>The action as it was before it was modified (its supplies are given back to the effluent stocks).</summary>
        private Lanlavik.PV.Common.Action.Action _actionBeforeUpdate;

        /// <summary>The plot surface unit whose symbol the dose label shows.</summary>
        private LookupUnit _lookupPlotUnit;

        /// <summary>The surface unit of the actions' plots (reset when the harvest year changes).</summary>
        private LookupUnit _actionPlotSurfaceUnit;

        /// <summary>The plots loaded but not shown by the filter.</summary>
        private HashSet<Guid> _invisiblePlotIds;

        private DelegateCommand _showPlotHistoryCommand;

        private DelegateCommand _showPKAnalyseInfoCommand;

        private DelegateCommand _showMethodInfoCommand;

        private DelegateCommand _showActionHistoryCommand;

        /// <summary>The screen is saved once the action being added is.</summary>
        private bool _saveAfterActionAdded;

        /// <summary>The operation of the last action entered, offered by default to the next one.</summary>
        private Guid? _lastActionOperationId;

        /// <summary>The ferti crop codes whose plots Farmstar manages (those the OAD rules of the grouped input know).</summary>
        private static readonly HashSet<string> _farmstarCropCodes = new HashSet<string> { "BTAH", "BDH", "BTH", "OHBR", "OH", "TRITIH", "COLZH" };

        /// <summary>The element and plot description whose method's user data the weather tab shows.</summary>
        private readonly MethodDataIdentifier _methodDataIdentifier = new MethodDataIdentifier();

        /// <summary>The kinds of list data already loaded.</summary>
        private List<FertiListDataKind> _loadedFertiListDataKinds = new List<FertiListDataKind>();

        /// <summary>The kinds of groups already loaded.</summary>
        private List<FertiGroupKind> _loadedFertiGroupKinds = new List<FertiGroupKind>();

        // A lookup of the plot's crops or yield units is opening (its selection is then the user's).
        private bool _isCropLookupOpening;
        private bool _isPreviousCropLookupOpening;
        private bool _isPenultimateCropLookupOpening;
        private bool _isNextCropLookupOpening;
        private bool _isPostNextCropLookupOpening;
        private bool _isUndersownCropLookupOpening;
        private bool _isYieldUnitLookupOpening;
        private bool _isResidueYieldUnitLookupOpening;
        private bool _isPreviousYieldUnitLookupOpening;
        private bool _isPenultimateYieldUnitLookupOpening;

        #endregion

        #region Events

        /// <summary>A confirmation is to be asked (the form shows it and puts the answer in <see cref="MessageBoxResult"/>).</summary>
        public event EventHandler<ShowModalEventArgs> ShowModal;

        /// <summary>The grouped input dialog box opened.</summary>
        public event EventHandler OpenedGroupedInputDialogBox;

        /// <summary>The grouped input dialog box closed.</summary>
        public event EventHandler ClosedGroupedInputDialogBox;

        /// <summary>A message about the generation of the fertilizing actions is to be shown.</summary>
        public event EventHandler<DialogBoxEventArgs> ShowMessageGenerateFertilizingActionsDialogBox;

        #endregion

        #region Properties

        /// <summary>The business filter of the screen (its default filter settings: farms, harvest year...).</summary>
        public FertiPlotFilter FertiPlotFilter { get; set; }

        /// <summary>The answer given to the last confirmation asked through <see cref="ShowModal"/>.</summary>
        public MessageBoxResult MessageBoxResult { get; set; }

        /// <summary>The grouped plots whose crop changed in the last update.</summary>
        public List<Guid> FertiPlotIdsWithCropChanged { get; set; }

        /// <summary>The effluent stocks of the farms, with what is left of them.</summary>
        public ObservableCollection<EffluentStockView> EffluentStockViews { get; } = new ObservableCollection<EffluentStockView>();

        /// <summary>The advice of the current harvest year.</summary>
        public Lanlavik.PV.Common.Advice.Advice CurrentAdvice
        {
            get { return GetValue(CurrentAdviceProperty); }
            set { SetValue(CurrentAdviceProperty, value); }
        }

        /// <summary>The harvest year of the filter.</summary>
        public LookupHarvestYear CurrentHarvestYear
        {
            get { return GetValue(CurrentHarvestYearProperty); }
            set { SetValue(CurrentHarvestYearProperty, value); }
        }

        /// <summary>The plot surface unit.</summary>
        public LookupUnit PlotUnit
        {
            get { return GetValue(PlotUnitProperty); }
            set { SetValue(PlotUnitProperty, value); }
        }

        /// <summary>The element whose tab is shown.</summary>
        public FertiElements CurrentFertiElement
        {
            get { return GetValue(CurrentFertiElementProperty); }
            set { SetValue(CurrentFertiElementProperty, value); }
        }

        public RightType CloseCurrentAdviceRightType
        {
            get { return GetValue(CloseCurrentAdviceRightTypeProperty); }
            set { SetValue(CloseCurrentAdviceRightTypeProperty, value); }
        }

        public RightType UncloseCurrentAdviceRightType
        {
            get { return GetValue(UncloseCurrentAdviceRightTypeProperty); }
            set { SetValue(UncloseCurrentAdviceRightTypeProperty, value); }
        }

        public RightType CalculateCurrentAdviceRightType
        {
            get { return GetValue(CalculateCurrentAdviceRightTypeProperty); }
            set { SetValue(CalculateCurrentAdviceRightTypeProperty, value); }
        }

        public RightType DisplaySpecificationDiagnosisColumn
        {
            get { return GetValue(DisplaySpecificationDiagnosisColumnProperty); }
            set { SetValue(DisplaySpecificationDiagnosisColumnProperty, value); }
        }

        /// <summary>The closing date of the current advice, when it is closed.</summary>
        public string AdviceClosingDateLabel
        {
            get { return GetValue(AdviceClosingDateLabelProperty); }
            set { SetValue(AdviceClosingDateLabelProperty, value); }
        }

        /// <summary>The warning shown while the previous harvest year's advice is not closed.</summary>
        public string UnclosePreviousAdvice
        {
            get { return GetValue(UnclosePreviousAdviceProperty); }
            set { SetValue(UnclosePreviousAdviceProperty, value); }
        }

        /// <summary>The kinds of diagnosis the fertilizing runs: those of the fertilizing category.</summary>
        public static Lanlavik.PV.Engine.Diagnosis.DiagnosisKind FertiDiagnosisKind
        {
            get
            {
                return (Lanlavik.PV.Engine.Diagnosis.DiagnosisKind)EnumHelperPV.LongEnumValuesOfMaster<Lanlavik.PV.Engine.Diagnosis.DiagnosisCategory, Lanlavik.PV.Engine.Diagnosis.DiagnosisKind>(
                    Lanlavik.PV.Engine.Diagnosis.DiagnosisCategory.Fertilizing);
            }
        }

        /// <summary>The right on the crop data of the plots: writable but in a grouped input of plots of different crops.</summary>
        [DependOn(nameof(GroupedFertiPlots))]
        public RightType DataCropRightType
        {
            get
            {
                return GroupedFertiPlots != null && GroupedFertiPlots.Count != 0 && !FertilizingRule.CheckIfSameCrop(GroupedFertiPlots)
                    ? RightType.Undefined
                    : RightType.Writable;
            }
        }

        /// <summary>The user data the method of the current element and plot uses (the weather tab shows them).</summary>
        [DependOn(nameof(CurrentFertiElement))]
        public List<string> DataUsedInCurrentMethod
        {
            get
            {
                _methodDataIdentifier.CurrentFertiElement = CurrentFertiElement;
                return _methodDataIdentifier.DataUsedInCurrentMethod;
            }
        }

        /// <summary>The header of the grid's diagnosis column (the kind of the diagnosis run).</summary>
        public string HeaderDiagnosisColumn
        {
            get { return GetValue(HeaderDiagnosisColumnProperty); }
            set { SetValue(HeaderDiagnosisColumnProperty, value); }
        }

        /// <summary>The label telling that the farms have no effluent stock: visible when no stock is shown.</summary>
        public RightType NoEffluentStockLabelRightType
        {
            get { return GetValue(NoEffluentStockLabelRightTypeProperty); }
            set { SetValue(NoEffluentStockLabelRightTypeProperty, value); }
        }

        /// <summary>The headers of the plot's specification grid: its column headers while the specifications are
        /// available.</summary>
        public Microsoft.Windows.Controls.DataGridHeadersVisibility SpecificationHeadersVisibility
        {
            get
            {
                return SpecificationRightType == RightType.NotAvailable
                    ? Microsoft.Windows.Controls.DataGridHeadersVisibility.None
                    : Microsoft.Windows.Controls.DataGridHeadersVisibility.Column;
            }
        }

        /// <summary>The headers of the plot's SPE grid: its column headers while the SPE are managed.</summary>
        public Microsoft.Windows.Controls.DataGridHeadersVisibility SpeHeadersVisibility
        {
            get
            {
                return SPERightType == RightType.NotAvailable
                    ? Microsoft.Windows.Controls.DataGridHeadersVisibility.None
                    : Microsoft.Windows.Controls.DataGridHeadersVisibility.Column;
            }
        }

        /// <summary>Opens the pages the screen links to (the specification diagnosis' results).</summary>
        public IProcessHelper ProcessHelper { get; set; } = new ProcessHelper();

        public LookupSoilAnalysisDataProvider LookupSoilAnalysisDataProvider => InstanceFor<LookupSoilAnalysisDataProvider>();

        public LookupVarietyOutletDataProvider LookupVarietyOutletDataProvider => InstanceFor<LookupVarietyOutletDataProvider>();

        public LookupHarvestYearDataProvider LookupHarvestYearDataProvider => InstanceFor<LookupHarvestYearDataProvider>();

        public Lanlavik.PV.Core.Supply.LookupSupplyDataProvider LookupSupplyDataProvider => InstanceFor<Lanlavik.PV.Core.Supply.LookupSupplyDataProvider>();

        public LookupAnalysisDataMethodDataProvider LookupAnalysisDataMethodDataProvider => InstanceFor<LookupAnalysisDataMethodDataProvider>();

        public Lanlavik.PV.Core.Parcels.Plot.LookupPlotDataProvider LookupPlotDataProvider => InstanceFor<Lanlavik.PV.Core.Parcels.Plot.LookupPlotDataProvider>();

        public Lanlavik.PV.Core.Parcels.Plot.LookupSpecificationDataProvider LookupSpecificationDataProvider => InstanceFor<Lanlavik.PV.Core.Parcels.Plot.LookupSpecificationDataProvider>();

        public LookupFarmDataProvider LookupFarmDataProvider => InstanceFor<LookupFarmDataProvider>();

        public LookupUnitDataProvider LookupUnitDataProvider => InstanceFor<LookupUnitDataProvider>();

        public LookupPlotSurfaceKindDataProvider LookupPlotSurfaceKindDataProvider => InstanceFor<LookupPlotSurfaceKindDataProvider>();

        public LookupOperationDataProvider LookupOperationDataProvider => InstanceFor<LookupOperationDataProvider>();

        public LookupVarietyDataProvider LookupVarietyDataProvider => InstanceFor<LookupVarietyDataProvider>();

        public LookupFertiBotanicalSpeciesDataProvider LookupFertiBotanicalSpeciesDataProvider => InstanceFor<LookupFertiBotanicalSpeciesDataProvider>();

        #endregion

        #region Methods

        /// <summary>The current plot waits for its actions to be computed again (and for nothing else).</summary>
        public bool IsActionComputeNeeded()
        {
            return CurrentItems.CurrentItem != null
                && CurrentItems.CurrentItem.FertiPlotDescription != null
                && CurrentItems.CurrentItem.FertiPlotDescription.IsActionComputeNeeded;
        }

        #endregion
    }
}
