using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Lanlavik.Data;
using Lanlavik.Data.FormatState;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.UI;
using Lanlavik.PV.Engine.Printing;
using Lanlavik.Rights;
using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Core.Printing
{
    /// <summary>
    /// Selection module behind the plot selection of the print screens (<see cref="SelectedPlotForm"/>). It loads the
    /// plots of the ids chosen, or those of the default filter, keeps the filter and the document parameters the
    /// printing was asked with, and the rights the plot lookup opens its columns and filters with.
    /// </summary>
    public class SelectedPlotModule : UIListModule<LookupPlot, LookupPlotView>, ISelectionModule
    {
        #region Attributes

        private PlotFilterSettings _plotFilterSettings;
        private bool _isSorting;
        private SortDescriptionCollection _currentSortDescriptions;

        #endregion

        #region Properties

        public DocumentKinds DocumentKind { get; set; }

        /// <summary>The code of the document chosen.</summary>
        public string DocumentCode { get; set; }

        public DocumentParametersBase DocumentParameters { get; set; }

        public List<Guid> SelectedIds { get; set; }

        public List<Guid> FarmIds { get; set; }

        public Guid HarvestYearId { get; set; }

        public List<SortedColumn> SortColumns { get; set; }

        public MainFormatState MainFormatState { get; set; }

        public DefaultFilterSettings DefaultFilterSettings { get; set; }

        /// <summary>The plot filter of the screen the printing was asked from (a copy).</summary>
        public PlotFilter PlotFilter { get; set; }

        /// <summary>Whether the settings came from the filter of that screen (true) or from the default filter (false).</summary>
        public bool IsFilterBase { get; set; }

        /// <summary>Whether the printing was asked from the fertilizing screen.</summary>
        public bool IsFertiInput { get; set; }

        /// <summary>The kinds of plots the selection offers; the user's plot filter settings unless a print module sets its own.</summary>
        public PlotFilterSettings PlotFilterSettings
        {
            get { return _plotFilterSettings ?? (_plotFilterSettings = SettingsManager.GetSettings<PlotFilterSettings>()); }
            set { _plotFilterSettings = value; }
        }

        /// <summary>The plot settings (whether secondary and undersown crops are managed).</summary>
        public Lanlavik.PV.Common.Settings.PlotSettings PlotSettings
        {
            get { return SettingsManager.GetSettings<Lanlavik.PV.Common.Settings.PlotSettings>(); }
        }

        /// <summary>Whether the document leaves the undersown crops out.</summary>
        public bool IsUndersownCropNotManaged { get; set; }

        /// <summary>Whether the print module keeps the user from changing the selection.</summary>
        public bool HideSelectionModification { get; set; }

        // The rights the plot lookup of the selection opens its columns and filters with.
        public RightType HarvestingDateColumnOverrideRightType { get; set; }

        public RightType HarvestYearColumnOverrideRightType { get; set; }

        public RightType HarvestYearFilterOverrideRightType { get; set; }

        public RightType FarmColumnOverrideRightType { get; set; }

        public RightType FarmFilterOverrideRightType { get; set; }

        /// <summary>Whether the list of the plots chosen is shown (else the default filter's summary is).</summary>
        public Visibility SelectedEntitiesOverrideVisibility { get; set; }

        /// <summary>The right on the default filter's summary: none while the list of the plots chosen is shown.</summary>
        public RightType DefaultFilterSettingEntitiesOverrideRightType { get; set; }

        #endregion

        #region Construction

        /// <summary>
        /// Null arguments leave the matching properties unset.
        /// </summary>
        public SelectedPlotModule(MainFormatState mainFormatState, DefaultFilterSettings defaultFilterSettings)
        {
            if (mainFormatState != null)
            {
                MainFormatState = mainFormatState;
            }

            if (defaultFilterSettings != null)
            {
                DefaultFilterSettings = defaultFilterSettings;
            }

            ((System.Collections.Specialized.INotifyCollectionChanged)CurrentItems.SortDescriptions).CollectionChanged += SelectedPlotModule_CollectionChanged;
        }

        #endregion

        #region Methods

        /// <summary>Whether the plots are printed without their undersown crops.</summary>
        public bool IsPrintingWithoutUndersownCrop()
        {
            return IsUndersownCropNotManaged;
        }

        /// <summary>Whether the selection shows the fertilizing data of the plots (asked from the fertilizing screen).</summary>
        public bool DisplayFertiData()
        {
            return IsFertiInput;
        }

        /// <summary>
        /// Builds the parameters of a plot selection. The filter is deep-copied so later edits here do not change the
        /// caller's filter; its default filter settings are used, else the context's.
        /// </summary>
        public DocumentParametersBase InitializeDocumentParametersBase(DocumentPrintingParameters documentPrintingParameters)
        {
            SelectedConceptParameters selectedConceptParameters = new SelectedConceptParameters
            {
                ReportConceptKind = ReportConceptKinds.Plot,
                SelectedIds = documentPrintingParameters.SelectedIds,
                SortedColumns = null
            };
            DocumentParametersBase documentParameters = new DocumentParametersBase();
            documentParameters.SelectedConceptDictionary = new Dictionary<ReportConceptKinds, SelectedConceptParameters>();
            documentParameters.DataContext = null;
            documentParameters.DocumentIds = new List<Guid>();
            documentParameters.UniqueFieldsParameters = new UniqueFieldsParameters();
            documentParameters.SelectedConceptDictionary.Add(ReportConceptKinds.Plot, selectedConceptParameters);

            IsFertiInput = documentPrintingParameters.InputKind == InputKinds.InputFerti;
            FilterBase inputFilter = CloneableManager.DeepCopy(documentPrintingParameters.InputFilter);
            PlotFilter = inputFilter as PlotFilter;

            DefaultFilterSettings defaultFilterSettings = new DefaultFilterSettings();
            if (inputFilter != null && inputFilter.DefaultFilterSettings != null)
            {
                defaultFilterSettings.FarmIds = inputFilter.DefaultFilterSettings.FarmIds;
                defaultFilterSettings.HarvestYearId = inputFilter.DefaultFilterSettings.HarvestYearId;
                defaultFilterSettings.CompanyIds = inputFilter.DefaultFilterSettings.CompanyIds;
                defaultFilterSettings.FarmGroupIds = inputFilter.DefaultFilterSettings.FarmGroupIds;
                IsFilterBase = true;
            }
            else
            {
                defaultFilterSettings.FarmIds = PVContextManager.DefaultFilterSettings.FarmIds;
                defaultFilterSettings.HarvestYearId = PVContextManager.DefaultFilterSettings.HarvestYearId;
                defaultFilterSettings.CompanyIds = PVContextManager.DefaultFilterSettings.CompanyIds;
                defaultFilterSettings.FarmGroupIds = PVContextManager.DefaultFilterSettings.FarmGroupIds;
                IsFilterBase = false;
            }
            documentParameters.DefaultFilterSettings = defaultFilterSettings;
            return documentParameters;
        }

        /// <summary>
        /// Loads the plots of <see cref="SelectedIds"/> and shows the list of the plots chosen. With no ids the list is
        /// emptied and SelectedIds becomes an empty list.
        /// </summary>
        public void LoadData()
        {
            SwitchDisplay(isSelectionVisible: true);
            if (SelectedIds.IsNullOrEmpty())
            {
                CurrentEntities.LoadFrom(new List<LookupPlot>());
                SelectedIds = new List<Guid>();
                return;
            }

            LookupPlotFilter filter = NewFilter();
            filter.IdsToLoad = new HashSet<Guid>(SelectedIds);
            LoadPlots(filter, selectAll: false);
        }

        /// <summary>
        /// Loads the plots of the default filter of the module (else the context's) and selects them all; the summary
        /// of the default filter is shown in place of the list.
        /// </summary>
        public void LoadDataDefaultFilterSettings()
        {
            LoadDataDefaultFilterSettings(DefaultFilterSettings ?? DocumentParameters?.DefaultFilterSettings ?? PVContextManager.DefaultFilterSettings);
        }

        /// <summary>
        /// Loads the plots of the given default filter settings and selects them all; the summary of the default filter
        /// is shown in place of the list.
        /// </summary>
        public void LoadDataDefaultFilterSettings(DefaultFilterSettings defaultFilterSettings)
        {
            SwitchDisplay(isSelectionVisible: false);
            FarmIds = defaultFilterSettings.FarmIds;
            HarvestYearId = defaultFilterSettings.HarvestYearId;

            LookupPlotFilter filter = NewFilter();
            LoadPlots(filter, selectAll: true);
        }

        /// <summary>
        /// Loads the plots of the farm whose workable surfaces are changed up to the ending date (the soil advances the
        /// plot service gives) and shows their list: the ids given stay selected where they are among them, with none
        /// given every plot loaded is selected.
        /// </summary>
        public void LoadSoilAdvances(DateTime endingDate, Guid farmId, IEnumerable<Guid> selectedIds)
        {
            SwitchDisplay(isSelectionVisible: true);
            BusinessResult<List<Guid>> plotIds = Lanlavik.ServiceModel.ServiceProviderHelper<IInputPlotService>.Instance.SoilAdvancesPlotIds(farmId, endingDate);
            if (plotIds.HasViolations())
            {
                ThrowBusinessResult(plotIds);
            }
            if (plotIds.Value.IsNullOrEmpty())
            {
                CurrentEntities.LoadFrom(new List<LookupPlot>());
                SelectedIds = new List<Guid>();
                return;
            }

            LookupPlotFilter filter = NewFilter();
            filter.IdsToLoad = new HashSet<Guid>(plotIds.Value);
            LoadPlots(filter, selectAll: selectedIds == null);
            if (selectedIds != null)
            {
                SelectedIds = selectedIds.Where(filter.IdsToLoad.Contains).ToList();
            }
        }

        /// <summary>
        /// The selection was changed in the plot lookup: an empty selection shows the empty list without loading,
        /// otherwise the plots chosen are loaded.
        /// </summary>
        public BusinessResult UpdateSelectedPlots()
        {
            if (SelectedIds.IsNullOrEmpty())
            {
                SwitchDisplay(isSelectionVisible: true);
                CurrentEntities.LoadFrom(new List<LookupPlot>());
                return new BusinessResult();
            }

            LoadData();
            return new BusinessResult();
        }

        /// <summary>The filter of the plots of the module's farms and harvest year, of the kinds its settings show.</summary>
        private LookupPlotFilter NewFilter()
        {
            LookupPlotFilter filter = new LookupPlotFilter
            {
                FarmIds = FarmIds == null ? new List<Guid>() : new List<Guid>(FarmIds),
                HarvestYearIds = new List<Guid> { HarvestYearId },
                IsPrintingWithoutUndersownCrop = IsPrintingWithoutUndersownCrop(),
                MainFormatState = MainFormatState
            };
            if (PlotFilterSettings.IsMainPlotVisible == 1)
            {
                filter.PVPlotKinds |= PVPlotKinds.MainPlot;
            }
            if (PlotFilterSettings.IsSecondaryPlotVisible == 1 && PlotSettings.IsSecondaryCropsManaged == 1)
            {
                filter.PVPlotKinds |= PVPlotKinds.SecondaryPlot;
            }
            if (!IsPrintingWithoutUndersownCrop() && PlotFilterSettings.IsUndersownPlotVisible == 1 && PlotSettings.IsUndersownCropsManaged == 1)
            {
                filter.PVPlotKinds |= PVPlotKinds.UndersownPlot;
            }
            return filter;
        }

        /// <summary>
        /// Loads the plots of the filter into the list; with <paramref name="selectAll"/> they all become the selection.
        /// Violations are raised once the list is loaded.
        /// </summary>
        private void LoadPlots(LookupPlotFilter filter, bool selectAll)
        {
            IEnumerable<LookupPlot> plots = InstanceFor<LookupPlotDataProvider>(LookupPlotDataProvider.Description).GetEntities(filter, out BusinessResult businessResult);
            if (businessResult.IsSuccess)
            {
                List<LookupPlot> collection = plots == null ? new List<LookupPlot>() : plots.ToList();
                CurrentEntities.LoadFrom(collection);
                if (selectAll)
                {
                    SelectedIds = collection.Select(item => item.PlotId).ToList();
                }
                AddSort();
            }
            if (businessResult.HasViolations())
            {
                ThrowBusinessResult(businessResult);
            }
        }

        /// <summary>
        /// The list of the plots chosen and the default filter's summary are shown one at a time.
        /// </summary>
        private void SwitchDisplay(bool isSelectionVisible)
        {
            SelectedEntitiesOverrideVisibility = isSelectionVisible ? Visibility.Visible : Visibility.Collapsed;
            DefaultFilterSettingEntitiesOverrideRightType = isSelectionVisible ? RightType.None : RightType.All;
            RaisePropertyChanged(nameof(SelectedEntitiesOverrideVisibility));
            RaisePropertyChanged(nameof(DefaultFilterSettingEntitiesOverrideRightType));
        }

        /// <summary>
        /// Remembers the user's sort changes, so a reload keeps them (changes made by AddSort itself are ignored).
        /// </summary>
        private void SelectedPlotModule_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (_currentSortDescriptions == null)
            {
                _currentSortDescriptions = new SortDescriptionCollection();
            }

            if (!_isSorting)
            {
                if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
                {
                    _currentSortDescriptions.Clear();
                }

                if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
                {
                    _currentSortDescriptions.Add((SortDescription)e.NewItems[0]);
                }
            }
        }

        /// <summary>
        /// Puts the remembered sort back on the list.
        /// </summary>
        private void AddSort()
        {
            if (_currentSortDescriptions == null || _currentSortDescriptions.Count == 0)
            {
                return;
            }

            _isSorting = true;
            using (CurrentItems.DeferRefresh())
            {
                CurrentItems.SortDescriptions.Clear();
                foreach (SortDescription sortDescription in _currentSortDescriptions)
                {
                    CurrentItems.SortDescriptions.Add(sortDescription);
                }
            }
            _isSorting = false;
        }

        #endregion
    }
}
