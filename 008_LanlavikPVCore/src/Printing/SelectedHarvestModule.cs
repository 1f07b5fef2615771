/*
 * Backs a selection step for printing harvests. It holds the document parameters and filter
 * context, and it loads lookup harvests in one of two ways: by explicit ids, or by default filter
 * settings (harvest year plus farm groups). In the default-filter case it also builds a summary
 * text counting farms and harvests. It keeps the list's sort order in step with format states:
 * when a format state loads, sorted columns are read from the printing format state (or fetched
 * from the format service) and written onto the incoming format's columns. A handler on the view's
 * sort descriptions records user sorting into a private copy that AddSort reapplies, while
 * SwitchDisplay toggles between the explicit selection view and the default-filter summary and
 * raises the bound property changes.
 */
using Lanlavik.Data;
using Lanlavik.Data.FormatState;
using Lanlavik.PV.Common.Harvest;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Harvest;
using Lanlavik.PV.Core.UI;
using Lanlavik.PV.Engine.Printing;
using Lanlavik.Rights;
using Lanlavik.Windows.Data;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;

namespace Lanlavik.PV.Core.Printing
{
    public class SelectedHarvestModule : UIListModule<LookupHarvest, LookupHarvestView>, ISelectionModule
    {
        #region Properties
        public DocumentKinds DocumentKind { get; set; }
        public string DocumentCode { get; set; }
        public DocumentParametersBase DocumentParameters { get; set; }
        public List<Guid> FarmIds { get; set; }
        public Guid HarvestYearId { get; set; }
        public Guid FarmGroupId { get; set; }
        public string DefaultFilterSettingEntities { get; set; }
        public List<Guid> SelectedIds { get; set; }
        public List<SortedColumn> SortColumns { get; set; }
        public bool IsFilterBase { get; set; }
        public bool IsExportMode { get; set; }
        public Visibility SelectedEntitiesOverrideVisibility { get; set; }
        public RightType DefaultFilterSettingEntitiesOverrideRightType { get; set; }
        public MainFormatState MainFormatState { get; set; }
        /// <summary>
        /// True only while AddSort rewrites the view's sort descriptions, so the collection-changed
        /// handler does not record those changes.
        /// </summary>
        private bool _isSorting;
        /// <summary>
        /// Private copy of the last user sort; it survives when the view's sort descriptions are
        /// cleared and is written back by AddSort.
        /// </summary>
        private SortDescriptionCollection _currentSortDescriptions;
        public HarvestFilter HarvestFilter { get; set; }
        public DefaultFilterSettings DefaultFilterSettings { get; set; }


        /// <summary>
        /// Computed from FarmIds on every read: Read when FarmIds is null or empty, All otherwise.
        /// SwitchDisplay raises a change for it so bindings re-read it.
        /// </summary>
        public RightType SelectionModificationOverrideRightType
        {
            get
            {
                if (FarmIds.IsNullOrEmpty())
                {
                    return RightType.Read;
                }

                return RightType.All;
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Null arguments leave MainFormatState or DefaultFilterSettings at their default (null).
        /// The constructor subscribes to format-state loading and to sort changes on the current
        /// view; the cast is needed because SortDescriptionCollection exposes CollectionChanged
        /// only through the INotifyCollectionChanged interface.
        /// </summary>
        public SelectedHarvestModule(MainFormatState mainFormatState,DefaultFilterSettings defaultFilterSettings)
        {
            if (mainFormatState != null)
            {
                MainFormatState = mainFormatState;
            }

            if (defaultFilterSettings != null)
            {
                DefaultFilterSettings = defaultFilterSettings;
            }

            Manager.LoadFormatState += Manager_LoadFormatState;
            ((System.Collections.Specialized.INotifyCollectionChanged)CurrentItems.SortDescriptions).CollectionChanged += SelectedHarvestModule_CollectionChanged;
        }
        #endregion

        /// <summary>
        /// Mirrors user sort changes into _currentSortDescriptions. A Reset clears the copy, and an
        /// Add appends only the first new item; Remove and Replace actions are not mirrored.
        /// Nothing is recorded while _isSorting is set.
        /// </summary>
        private void SelectedHarvestModule_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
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
        /// Two directions. If a saved sort exists, it replaces the view's sort descriptions;
        /// otherwise the saved copy is seeded from the view's current sorts. For example, a saved
        /// [Code asc] is put back after the view's sorts were cleared.
        /// </summary>
        public void AddSort()
        {
            // Without this flag, the Clear below would raise a Reset, the handler would empty
            // _currentSortDescriptions, and the loop would then copy nothing back.
            _isSorting = true;
            // Deferring the refresh makes the Clear and the Adds cause one refresh when the block
            // is disposed, instead of one per change.
            using (CurrentItems.DeferRefresh())
            {
                if (_currentSortDescriptions == null)
                {
                    _currentSortDescriptions = new SortDescriptionCollection();
                }
                if (_currentSortDescriptions.Count > 0)
                {
                    CurrentItems.SortDescriptions.Clear();
                    foreach (SortDescription sortDescription in _currentSortDescriptions)
                    {
                        CurrentItems.SortDescriptions.Add(sortDescription);
                    }
                }
                else
                {
                    _currentSortDescriptions.Clear();
                    foreach (SortDescription sortDescription in CurrentItems.SortDescriptions)
                    {
                        _currentSortDescriptions.Add(sortDescription);
                    }
                }
            }
            // Cleared only after the deferred refresh has run at dispose, so changes raised during
            // that refresh are not recorded either.
            _isSorting = false;
            
        }

        #region EventHandler(s)
        /// <summary>
        /// Re-reads SortColumns from MainFormatState when one is set, then pushes them onto the
        /// format state being loaded. When MainFormatState is null, the SortColumns value held at
        /// that point is passed through, and the business result is not inspected.
        /// </summary>
        private void Manager_LoadFormatState(object sender, FormatStateEventArgs e)
        {
            BusinessResult result;
            if (MainFormatState != null)
            {
                SortColumns = InitSortedColumns(MainFormatState);
            }
            SortColumns = ApplySortFormatState(e.MainFormatState, MainFormatState, SortColumns, out result);
        }
        #endregion


        /// <summary>
        /// Picks the sort source in three cases. With no printing format state, the service is
        /// asked for the sort lookup of the fixed form id "xInputCadastralPlotForm". With a
        /// printing state but null sortColumns, it is asked by that state's IdForm. Otherwise
        /// sortColumns is copied into a new list, and businessResult stays a fresh BusinessResult.
        /// Any non-empty result is then written in place onto inputMainFormatState, and the list
        /// itself is returned.
        /// </summary>
        public List<SortedColumn> ApplySortFormatState(MainFormatState inputMainFormatState, MainFormatState printingMainFormatState, List<SortedColumn> sortColumns, out BusinessResult businessResult)
        {
            List<SortedColumn> sortColumnsTemp = new List<SortedColumn>();
            businessResult = new BusinessResult();
            if (printingMainFormatState != null)
            {
                if (sortColumns == null)
                {
                    sortColumnsTemp = ServiceModel.ServiceProviderHelper<Common.IFormatService>.Instance.GetSortLookupFormat(Common.PVContextManager.CurrentSettingMode, printingMainFormatState.IdForm, out businessResult);
                }
                else
                {
                    sortColumnsTemp.AddRange(sortColumns);
                }
            }
            else
            {
                sortColumnsTemp = ServiceModel.ServiceProviderHelper<Common.IFormatService>.Instance.GetSortLookupFormat(Common.PVContextManager.CurrentSettingMode, "xInputCadastralPlotForm", out businessResult);
            }
            if (sortColumnsTemp.Count > 0)
            {
                printingMainFormatState = FormatHelperApplySort(inputMainFormatState, sortColumnsTemp);
            }
            return sortColumnsTemp;
        }

        /// <summary>
        /// Changes actualFormat in place and returns the same instance. Only grid-like and
        /// combo-box format states are handled; every one of their columns is made visible. Columns
        /// are matched to sort entries by Name. For example, an entry {Name "Code", SortOrder 1,
        /// Direction Ascending} gives column "Code" SortOrder 1 and ListSortDirection.Ascending.
        /// Unmatched columns keep their previous sort values.
        /// </summary>
        public MainFormatState FormatHelperApplySort(MainFormatState actualFormat, List<SortedColumn> sortColumns)
        {
            for (int i = 0; i < actualFormat.FormatStates.Count; i++)
            {
                if (actualFormat.FormatStates[i] is DisplayDataItemsControlFormatState || actualFormat.FormatStates[i] is UIComboBoxControlFormatState)
                {
                    IList<ExtendedDataGridColumnFormatState> columnFormatStates;
                    if (actualFormat.FormatStates[i] is DisplayDataItemsControlFormatState)
                    {
                        columnFormatStates = ((DisplayDataItemsControlFormatState)actualFormat.FormatStates[i]).ColumnFormatStates;
                    }
                    else
                    {
                        columnFormatStates = ((UIComboBoxControlFormatState)actualFormat.FormatStates[i]).ColumnFormatStates;
                    }
                    for (int j = 0; j < columnFormatStates.Count; j++)
                    {
                        columnFormatStates[j].IsVisible = true;
                        for (int h = 0; h < sortColumns.Count; h++)
                        {
                            // When several entries share a name, the last one in sortColumns wins,
                            // because each match overwrites the previous one.
                            if (columnFormatStates[j].Name == sortColumns[h].Name)
                            {
                                columnFormatStates[j].SortOrder = sortColumns[h].SortOrder;
                                // Any direction other than Ascending maps to Descending.
                                columnFormatStates[j].SortDirection = sortColumns[h].Direction == SortDirection.Ascending ? ListSortDirection.Ascending : ListSortDirection.Descending;
                            }
                        }
                    }
                }
            }
            return actualFormat;
        }


        /// <summary>
        /// The reverse of FormatHelperApplySort: it collects every grid or combo-box column with a
        /// non-null SortDirection and orders them by SortOrder. Returns null when mainFormatState
        /// is null or no column is sorted. For example, A (order 2, descending), B (order 1,
        /// ascending) and C (unsorted) yield [B, A].
        /// </summary>
        public List<SortedColumn> InitSortedColumns(MainFormatState mainFormatState)
        {
            if (mainFormatState == null)
            {
                return null;
            }
            List<SortedColumn> sortColumnsTemp = null;
            List<SortedColumn> sortColumns = null;
            for (int i = 0; i < mainFormatState.FormatStates.Count; i++)
            {
                if (mainFormatState.FormatStates[i] is DisplayDataItemsControlFormatState || mainFormatState.FormatStates[i] is UIComboBoxControlFormatState)
                {
                    IList<ExtendedDataGridColumnFormatState> columnFormatStates;
                    if (mainFormatState.FormatStates[i] is DisplayDataItemsControlFormatState)
                    {
                        columnFormatStates = ((DisplayDataItemsControlFormatState)mainFormatState.FormatStates[i]).ColumnFormatStates;
                    }
                    else
                    {
                        columnFormatStates = ((UIComboBoxControlFormatState)mainFormatState.FormatStates[i]).ColumnFormatStates;
                    }
                    for (int j = 0; j < columnFormatStates.Count; j++)
                    {
                        if (columnFormatStates[j].SortDirection != null)
                        {
                            if (sortColumnsTemp == null)
                            {
                                sortColumnsTemp = new List<SortedColumn>();
                            }
                            SortedColumn sortedColumn = new SortedColumn();
                            sortedColumn.Name = columnFormatStates[j].Name;
                            sortedColumn.SortOrder = columnFormatStates[j].SortOrder;
                            // Any SortDirection other than Ascending becomes
                            // SortDirection.Decending.
                            sortedColumn.Direction = columnFormatStates[j].SortDirection == ListSortDirection.Ascending ? SortDirection.Ascending : SortDirection.Decending;
                            sortColumnsTemp.Add(sortedColumn);
                        }
                    }
                }
            }
            if (sortColumnsTemp != null)
            {
                sortColumns = new List<SortedColumn>();
                // OrderBy is a stable sort, so columns with equal SortOrder keep the order in
                // which they were found across format states.
                foreach (SortedColumn item in sortColumnsTemp.OrderBy(item => item.SortOrder))
                {
                    sortColumns.Add(item);
                }
                return sortColumns;
            }
            return sortColumnsTemp;
        }

        /// <summary>
        /// Builds parameters whose concept dictionary holds only a Harvest entry carrying the
        /// selected ids, with no sorted columns. The input filter is deep-copied into HarvestFilter
        /// so later edits do not touch the caller's filter. A non-null InputFilter of another type
        /// makes the cast throw InvalidCastException.
        /// </summary>
        public DocumentParametersBase InitializeDocumentParametersBase(DocumentPrintingParameters documentPrintingParameters)
        {
            SelectedConceptParameters selectedConceptParameters = new SelectedConceptParameters()
            {
                ReportConceptKind = ReportConceptKinds.Harvest,
                SelectedIds = documentPrintingParameters.SelectedIds,
                SortedColumns = null
            };
            DocumentParametersBase documentParameters = new DocumentParametersBase();
            documentParameters.SelectedConceptDictionary = new Dictionary<ReportConceptKinds, SelectedConceptParameters>();
            documentParameters.DataContext = null;
            documentParameters.DocumentIds = new List<Guid>();
            documentParameters.UniqueFieldsParameters = new UniqueFieldsParameters();
            documentParameters.SelectedConceptDictionary.Add(ReportConceptKinds.Harvest, selectedConceptParameters);
            HarvestFilter = Data.CloneableManager.DeepCopy((HarvestFilter)documentPrintingParameters.InputFilter);
            DefaultFilterSettings defaultFilterSettings = new DefaultFilterSettings();
            // The filter's own default settings win and set IsFilterBase; otherwise the global
            // context settings are used. In both branches the id lists are assigned by reference,
            // not copied.
            if (HarvestFilter != null && HarvestFilter.DefaultFilterSettings != null)
            {
                defaultFilterSettings.FarmIds = HarvestFilter.DefaultFilterSettings.FarmIds;
                defaultFilterSettings.HarvestYearId = HarvestFilter.DefaultFilterSettings.HarvestYearId;
                defaultFilterSettings.CompanyIds = HarvestFilter.DefaultFilterSettings.CompanyIds;
                defaultFilterSettings.FarmGroupIds = HarvestFilter.DefaultFilterSettings.FarmGroupIds;
                IsFilterBase = true;
            }
            else
            {
                defaultFilterSettings.FarmIds = Common.PVContextManager.DefaultFilterSettings.FarmIds;
                defaultFilterSettings.HarvestYearId = Common.PVContextManager.DefaultFilterSettings.HarvestYearId;
                defaultFilterSettings.CompanyIds = Common.PVContextManager.DefaultFilterSettings.CompanyIds;
                defaultFilterSettings.FarmGroupIds = Common.PVContextManager.DefaultFilterSettings.FarmGroupIds;
                IsFilterBase = false;
            }
            documentParameters.DefaultFilterSettings = defaultFilterSettings;
            return documentParameters;
        }


        /// <summary>
        /// Explicit selection mode. With no SelectedIds, the list is emptied and SelectedIds
        /// becomes an empty list, so later Count reads do not fail. With ids, only those harvests
        /// are loaded, at Company level.
        /// </summary>
        public void LoadData()
        {
            BusinessResult result = null;
            SwitchDisplay(isSelectionVisible: true);
            List<LookupHarvest> collection = new List<LookupHarvest>();
            LookupHarvestFilter filter = new LookupHarvestFilter();
            if (SelectedIds.IsNullOrEmpty())
            {
                filter.LoadingLevel = Common.LoadingLevel.FarmGroup;
            }
            else
            {
                filter.LoadingLevel = Common.LoadingLevel.Company;
                filter.IdsToLoad = new HashSet<Guid>(SelectedIds);
            }

            if (SelectedIds.IsNullOrEmpty())
            {
                CurrentEntities.LoadFrom(collection);
                SelectedIds = new List<Guid>();
            }
            else
            {
                // The provider's result is fully enumerated by ToList before result.IsSuccess is
                // checked.
                var result1 = InstanceFor<LookupHarvestDataProvider>(LookupHarvestDataProvider.Description).GetEntities(filter, out result);
                List<LookupHarvest> LookupHarvestList = result1.ToList();
                // On failure, CurrentEntities keeps its previous contents; violations are then
                // raised through ThrowBusinessResult.
                if (result.IsSuccess)
                {
                    foreach (LookupHarvest item in LookupHarvestList)
                    {
                        collection.Add(item);
                    }
                    CurrentEntities.LoadFrom(collection);
                    if (SelectedIds.IsNullOrEmpty())
                    {
                        List<Guid> selectedIds = new List<Guid>();
                        foreach (LookupHarvest item in collection)
                        {
                            selectedIds.Add(item.Id);
                        }
                        SelectedIds = selectedIds;
                    }
                }
                if (result.HasViolations())
                {
                    ThrowBusinessResult(result);
                }
            }
        }
        /// <summary>
        /// The two display modes are opposites: with the selection list visible, the default-filter
        /// controls get RightType.None; in summary mode they get All.
        /// </summary>
        private void SwitchDisplay(bool isSelectionVisible)
        {
            SelectedEntitiesOverrideVisibility = isSelectionVisible ? Visibility.Visible : Visibility.Collapsed;
            DefaultFilterSettingEntitiesOverrideRightType = isSelectionVisible ? RightType.None : RightType.All;
            RaisePropertyChanged("SelectedEntitiesOverrideVisibility");
            RaisePropertyChanged("DefaultFilterSettingEntitiesOverrideRightType");
            RaisePropertyChanged("SelectionModificationOverrideRightType");
        }

        /// <summary>
        /// Default-filter mode using the global context: loads all harvests of the context's
        /// harvest year and farm groups, selects every loaded id, then stores FarmIds and
        /// HarvestYearId. SelectedIds and FarmIds must be set before SetDefaultFilterEntities,
        /// which counts both. If loading fails, SelectedIds keeps its previous value, but the
        /// summary is still rebuilt before violations are thrown.
        /// </summary>
        public void LoadDataDefaultFilterSettings()
        {
            BusinessResult result = null;
            LookupHarvestCollection harvestCollection = new LookupHarvestCollection();
            SwitchDisplay(false);
            LookupHarvestFilter filter = new LookupHarvestFilter();
            filter.HarvestYearId = Common.PVContextManager.DefaultFilterSettings.HarvestYearId;
            filter.FarmGroupIds = Common.PVContextManager.DefaultFilterSettings.FarmGroupIds;
            filter.LoadingLevel = Common.LoadingLevel.FarmGroup;
            var result1 = InstanceFor<LookupHarvestDataProvider>(LookupHarvestDataProvider.Description).GetEntities(filter, out result);
            if (result.IsSuccess)
            {
                foreach (LookupHarvest item in result1)
                {
                    harvestCollection.Add(item);
                }
                CurrentEntities.LoadFrom(harvestCollection);
                SelectedIds = harvestCollection.Select(item => item.Id).ToList();
            }
            FarmIds = Common.PVContextManager.DefaultFilterSettings.FarmIds;
            HarvestYearId = Common.PVContextManager.DefaultFilterSettings.HarvestYearId;
            SetDefaultFilterEntities();
            if (result.HasViolations())
            {
                ThrowBusinessResult(result);
            }
        }

        /// <summary>
        /// Same flow as LoadDataDefaultFilterSettings, but it reads the given settings, which must
        /// not be null.
        /// </summary>
        public void LoadData(DefaultFilterSettings defaultFilterSettings)
        {
            BusinessResult result = null;
            LookupHarvestCollection harvestCollection = new LookupHarvestCollection();
            SwitchDisplay(false);
            LookupHarvestFilter filter = new LookupHarvestFilter();
            filter.HarvestYearId = defaultFilterSettings.HarvestYearId;
            filter.FarmGroupIds = defaultFilterSettings.FarmGroupIds;
            filter.LoadingLevel = Common.LoadingLevel.FarmGroup;
            var result1 = InstanceFor<LookupHarvestDataProvider>(LookupHarvestDataProvider.Description).GetEntities(filter, out result);
            if (result.IsSuccess)
            {
                foreach (LookupHarvest item in result1)
                {
                    harvestCollection.Add(item);
                }
                CurrentEntities.LoadFrom(harvestCollection);
                SelectedIds = harvestCollection.Select(item => item.Id).ToList();
            }
            FarmIds = defaultFilterSettings.FarmIds;
            HarvestYearId = defaultFilterSettings.HarvestYearId;
            SetDefaultFilterEntities();
            if (result.HasViolations())
            {
                ThrowBusinessResult(result);
            }
        }

        /// <summary>
        /// Chooses one of four resource texts by farm count (exactly one, or any other count
        /// including zero) and by harvest count (more than one, or not). For example, 3 farms and 5
        /// harvests give parameters ["3", "5"] with the FarmGroupsHarvests key, while 1 farm and 1
        /// harvest give ["1"] with FarmGroupHarvest.
        /// </summary>
        private void SetDefaultFilterEntities()
        {
            if (FarmIds.Count == 1)
            {
                string[] parameters = [SelectedIds.Count.ToString(CultureInfo.InvariantCulture)];
                if (SelectedIds.Count > 1)
                {
                    DefaultFilterSettingEntities = ApplicationResources.Instance.GetString("Core.Printing.SelectedHarvestForm.FarmGroupHarvestsDFSSelection", parameters);
                }
                else
                {
                    DefaultFilterSettingEntities = ApplicationResources.Instance.GetString("Core.Printing.SelectedHarvestForm.FarmGroupHarvestDFSSelection", parameters);
                }
            }
            else
            {
                string[] parameters = [FarmIds.Count.ToString(CultureInfo.InvariantCulture), SelectedIds.Count.ToString(CultureInfo.InvariantCulture)];
                if (SelectedIds.Count > 1)
                {
                    DefaultFilterSettingEntities = ApplicationResources.Instance.GetString("Core.Printing.SelectedHarvestForm.FarmGroupsHarvestsDFSSelection", parameters);
                }
                else
                {
                    DefaultFilterSettingEntities = ApplicationResources.Instance.GetString("Core.Printing.SelectedHarvestForm.FarmGroupsHarvestDFSSelection", parameters);
                }
            }
            RaisePropertyChanged("DefaultFilterSettingEntities");
        }
        /// <summary>
        /// With an empty selection, it switches to the selection view, exactly as
        /// SwitchDisplay(true) does, and shows an empty list without calling LoadData. Otherwise it
        /// reloads the list by id. The returned result is always a fresh BusinessResult; load
        /// violations surface through ThrowBusinessResult instead.
        /// </summary>
        public BusinessResult UpdateSelectedHarvests()
        {
            BusinessResult result = new BusinessResult();
            if(SelectedIds.Count == 0)
            {
                SelectedEntitiesOverrideVisibility = Visibility.Visible;
                DefaultFilterSettingEntitiesOverrideRightType = RightType.None;
                RaisePropertyChanged("SelectedEntitiesOverrideVisibility");
                RaisePropertyChanged("DefaultFilterSettingEntitiesOverrideRightType");
                RaisePropertyChanged("SelectionModificationOverrideRightType");
                CurrentEntities.LoadFrom(new LookupHarvestCollection());
                return result;
            }

            LoadData();
            return result;
        }
    }
}
