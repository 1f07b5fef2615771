/*
 * Supplies the list and the parameters behind printing a selection of actions. It loads the chosen
 * actions into the list and keeps the list's sort tied to StartingDate and ActionOrder. It also
 * builds the DocumentParametersBase that is handed to printing. Selected ids come from one of two
 * places: the caller sets SelectedIds before LoadData, or either LoadDataDefaultFilterSettings
 * overload derives them from a farm and harvest-year filter and writes a summary text of that
 * selection. Sorting state is shared between the sort-change handler and AddSort through
 * _currentSortDescriptions and the _isSorting guard, while the format state given to the
 * constructor feeds InitSortedColumns through the LoadFormatState handler. The property setters
 * raise no change notification, so the load methods raise PropertyChanged by name after assigning.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using Lanlavik.Data;
using Lanlavik.Data.FormatState;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Engine.Printing;
using Lanlavik.Rights;
using Lanlavik.Resources;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Rights;

namespace Lanlavik.PV.Core.Printing
{
    /// <summary>
    /// Class implementing the business logic for the Selected actions printing
    /// </summary>
    /// <seealso cref="Lanlavik.Windows.Data.UIListModule{Lanlavik.PV.Common.Action.LookupAction, Lanlavik.PV.Core.Action.SelectedAction.LookupActionView}" />
    public class SelectedActionPrintingModule : UIListModule<LookupAction, Action.SelectedAction.LookupActionView>
    {
        #region Private Fields

        /// <summary>
        /// Format state given at construction. When it is null, InitSortedColumns returns null and
        /// the LoadFormatState handler does not rebuild the sort columns from it.
        /// </summary>
        private readonly MainFormatState _mainFormatState;
        /// <summary>
        /// Sort columns for printing. The LoadFormatState handler fills them from InitSortedColumns
        /// and then passes them by reference to the format-state helper.
        /// </summary>
        private List<SortedColumn> _sortColumns;
        private Visibility _selectedEntitiesOverrideVisibility;
        /// <summary>
        /// Starts at NoAccess. LoadData keeps that value and both LoadDataDefaultFilterSettings
        /// overloads switch it to ReadOnlyOwnLocations.
        /// </summary>
        private RightType _defaultFilterSettingEntitiesOverrideRightType = RightType.NoAccess;
        private List<Guid> _selectedIds;
        private List<Guid> _farmIds;
        private DocumentParametersBase _documentParameters;
        private ActionFilter _actionFilter;
        /// <summary>
        /// Sort chosen by the user, kept apart from CurrentItems.SortDescriptions so AddSort can
        /// restore it after adding its own tie-breaking entries. Whichever of the handler or
        /// AddSort runs first creates it.
        /// </summary>
        private SortDescriptionCollection _currentSortDescriptions;
        /// <summary>
        /// True only while AddSort rewrites CurrentItems.SortDescriptions. The change events from
        /// those edits are then neither recorded as user choices nor fed back into AddSort.
        /// </summary>
        private bool _isSorting;
        private string _defaultFilterSettingEntities;
        /// <summary>
        /// Fixed at construction; the parameterless constructor passes NoAccess, which gives the
        /// plain date label in ActionDateLabel.
        /// </summary>
        private readonly RightType _endingDateOverrideRightType;

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets a value indicating whether [selected entities override visibility].
        /// </summary>
        /// <value><c>true</c> if [selected entities override visibility]; otherwise, <c>false</c>.</value>
        public Visibility SelectedEntitiesOverrideVisibility
        {
            // Plain stored value with no change notification. LoadData and both filter-setting
            // loads raise PropertyChanged for it by name after assigning it.
            get { return _selectedEntitiesOverrideVisibility; }
            set { _selectedEntitiesOverrideVisibility = value; }
        }

        /// <summary>
        /// Gets or sets the default filter setting entities override right type.
        /// </summary>
        /// <value>The default filter setting entities override right type.</value>
        public RightType DefaultFilterSettingEntitiesOverrideRightType
        {
            get { return _defaultFilterSettingEntitiesOverrideRightType; }
            set { _defaultFilterSettingEntitiesOverrideRightType = value; }
        }

        /// <summary>
        /// Gets or sets the default filter setting entities.
        /// </summary>
        /// <value>The default filter setting entities.</value>
        public string DefaultFilterSettingEntities
        {
            get { return _defaultFilterSettingEntities; }
            set { _defaultFilterSettingEntities = value; }
        }

        /// <summary>
        /// Gets the selection modification override right type.
        /// </summary>
        /// <value>The selection modification override right type.</value>
        public RightType SelectionModificationOverrideRightType
        {
            get
            {
                // Worked out on each read from FarmIds: a null or empty list gives ReadOnly and
                // any farm gives ReadOnlyOwnLocations, so the result follows whichever
                // filter-setting load ran last.
                if ((FarmIds == null) || (FarmIds.Count == 0))
                {
                    return RightType.ReadOnly;
                }

                return RightType.ReadOnlyOwnLocations;
            }
        }

        /// <summary>
        /// Gets or sets the selected ids.
        /// </summary>
        /// <value>The selected ids.</value>
        public List<Guid> SelectedIds
        {
            get
            {
                // LoadData turns this list into the set of ids to load, so it must be non-null by
                // then. Both filter-setting loads replace it with the ids they find.
                return _selectedIds;
            }

            set
            {
                _selectedIds = value;
            }
        }

        /// <summary>
        /// Gets or sets the farm ids.
        /// </summary>
        /// <value>The farm ids.</value>
        public List<Guid> FarmIds
        {
            get
            {
                // Assigned by the filter-setting loads and can be null when the source settings
                // hold a null farm list. SelectionModificationOverrideRightType treats null and
                // empty alike.
                return _farmIds;
            }

            set
            {
                _farmIds = value;
            }
        }

        /// <summary>
        /// Gets or sets the harvest year id.
        /// </summary>
        /// <value>The harvest year id.</value>
        public Guid HarvestYearId { get; set; }

        /// <summary>
        /// Gets or sets the sort columns.
        /// </summary>
        /// <value>The sort columns.</value>
        public List<SortedColumn> SortColumns
        {
            get { return _sortColumns; }
            set { _sortColumns = value; }
        }

        /// <summary>
        /// Gets or sets the document parameters.
        /// </summary>
        /// <value>The document parameters.</value>
        public DocumentParametersBase DocumentParameters
        {
            // Must be assigned, with its DefaultFilterSettings set, before the overload of
            // LoadDataDefaultFilterSettings that takes settings runs, because that overload writes
            // farms and year into it.
            get { return _documentParameters;  }
            set { _documentParameters = value; }
        }

        /// <summary>
        /// Gets the right type the dates infos are displayed on.
        /// </summary>
        public RightType EndingDateOverrideRightType
        {
            get { return _endingDateOverrideRightType; }
        }

        /// <summary>
        /// Gets the action date label.
        /// </summary>
        public string ActionDateLabel
        {
            get
            {
                var dateLabel = ApplicationResources.Instance.GetString("Core.Action.InputActionForm.Date");

                // With ReadOnlyOwnLocations the label names a starting date. Every other right
                // type keeps the plain date label.
                if (EndingDateOverrideRightType == RightType.ReadOnlyOwnLocations)
                {
                    dateLabel = ApplicationResources.Instance.GetString("Core.Action.InputActionForm.StartingDate");
                }

                return dateLabel;
            }
        }

        /// <summary>
        /// Gets or sets the action filter.
        /// </summary>
        /// <value>The action filter.</value>
        public ActionFilter ActionFilter
        {
            // Replaced by InitializeDocumentParametersBase with the result of
            // CloneableManager.DeepCopy applied to the printing parameters' input filter.
            get { return _actionFilter; }
            set { _actionFilter = value; }
        }

        #endregion

        #region Constructor/Destructor

        /// <summary>
        /// Initializes a new instance of the <see cref="SelectedActionPrintingModule" /> class.
        /// </summary>
        public SelectedActionPrintingModule()
            : this(null, RightType.NoAccess)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SelectedActionPrintingModule" /> class.
        /// </summary>
        public SelectedActionPrintingModule(MainFormatState mainFormatState, RightType endingDateOverrideRightType)
        {
            // The two subscriptions that follow route format-state loading into
            // Manager_LoadFormatState and every change to CurrentItems' sort descriptions into the
            // handler that re-applies the tie-breaking sort.
            _mainFormatState = mainFormatState;
            _endingDateOverrideRightType = endingDateOverrideRightType;

            // Init format state
            Manager.LoadFormatState += Manager_LoadFormatState;

            ((System.Collections.Specialized.INotifyCollectionChanged)CurrentItems.SortDescriptions).CollectionChanged += SelectedActionPrintingModule_CollectionChanged;
        }

        /// <summary>
        /// Handles the CollectionChanged event of the SelectedActionPrintingModule control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Collections.Specialized.NotifyCollectionChangedEventArgs"/> instance containing the event data.</param>
        private void SelectedActionPrintingModule_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Created here as well as in AddSort because a sort event can arrive before AddSort
            // has ever run.
            if (_currentSortDescriptions == null)
            {
                _currentSortDescriptions = new SortDescriptionCollection();
            }

            // Events raised by AddSort's own edits arrive while _isSorting is true and are
            // ignored, which stops the handler from recursing into AddSort.
            if (!_isSorting)
            {
                // A Reset discards the remembered user sort, so the next added description starts
                // a new order instead of extending the old one.
                if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
                {
                    _currentSortDescriptions.Clear();
                }

                // Only the first new item of an Add is kept. Removals and other actions leave the
                // stored sort unchanged.
                if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
                {
                    _currentSortDescriptions.Add((SortDescription)e.NewItems[0]);
                }

                // Example: a Reset followed by an Add of Name ascending makes the stored sort
                // [Name asc]. AddSort then turns the view into Name asc, StartingDate asc,
                // ActionOrder asc.
                if (CurrentItems.SortDescriptions.Count > 0)
                {
                    AddSort();
                }
            }
        }

        /// <summary>
        /// Adds the sort.
        /// </summary>
        public void AddSort()
        {
            // Set before any edit so the CollectionChanged events from the clears and adds below
            // are ignored. It is reset only after the using block is left, so it also covers the
            // deferred refresh.
            _isSorting = true;

            // DeferRefresh batches the edits so the view re-sorts once, when the block is
            // disposed, rather than after every clear and add.
            using (CurrentItems.DeferRefresh())
            {
                if (_currentSortDescriptions == null)
                {
                    _currentSortDescriptions = new SortDescriptionCollection();
                }

                // When a user sort is stored it wins: the view's descriptions are replaced with
                // it, which drops any tie-breakers from an earlier pass before they are worked out
                // again below.
                if (_currentSortDescriptions.Count > 0)
                {
                    CurrentItems.SortDescriptions.Clear();

                    foreach (var item in _currentSortDescriptions)
                    {
                        CurrentItems.SortDescriptions.Add(item);
                    }
                }
                else
                {
                    // Otherwise the view's current descriptions become the stored user sort, so a
                    // later call restores them.
                    _currentSortDescriptions.Clear();

                    foreach (var item in CurrentItems.SortDescriptions)
                    {
                        _currentSortDescriptions.Add(item);
                    }
                }

                // SortDescription equality compares both the property name and the direction,
                // which is why each Contains check below tests ascending and descending
                // separately.
                if (CurrentItems.SortDescriptions.Count > 0)
                {
                    // When the user already sorts by StartingDate in either direction, only
                    // ActionOrder ascending is added as a tie-breaker, and only if no ActionOrder
                    // entry is present. Example: [StartingDate desc] becomes [StartingDate desc,
                    // ActionOrder asc].
                    if (CurrentItems.SortDescriptions.Contains(new SortDescription("StartingDate", ListSortDirection.Ascending))
                        || CurrentItems.SortDescriptions.Contains(new SortDescription("StartingDate", ListSortDirection.Descending)))
                    {
                        if (!CurrentItems.SortDescriptions.Contains(new SortDescription("ActionOrder", ListSortDirection.Ascending))
                            && !CurrentItems.SortDescriptions.Contains(new SortDescription("ActionOrder", ListSortDirection.Descending)))
                        {
                            CurrentItems.SortDescriptions.Add(new SortDescription("ActionOrder", ListSortDirection.Ascending));
                        }
                    }
                    else
                    {
                        // For any other sort, ActionOrder entries are removed first so ActionOrder
                        // can be added again last, after StartingDate. Example: [ActionOrder desc,
                        // Name asc] becomes [Name asc, StartingDate asc, ActionOrder asc].
                        if (CurrentItems.SortDescriptions.Contains(new SortDescription("ActionOrder", ListSortDirection.Ascending)))
                        {
                            var index = CurrentItems.SortDescriptions.IndexOf(new SortDescription("ActionOrder", ListSortDirection.Ascending));
                            CurrentItems.SortDescriptions.RemoveAt(index);
                        }

                        if (CurrentItems.SortDescriptions.Contains(new SortDescription("ActionOrder", ListSortDirection.Descending)))
                        {
                            var index = CurrentItems.SortDescriptions.IndexOf(new SortDescription("ActionOrder", ListSortDirection.Descending));
                            CurrentItems.SortDescriptions.RemoveAt(index);
                        }

                        // Both are added at the end, so they only break ties left by the user's
                        // own columns.
                        CurrentItems.SortDescriptions.Add(new SortDescription("StartingDate", ListSortDirection.Ascending));
                        CurrentItems.SortDescriptions.Add(new SortDescription("ActionOrder", ListSortDirection.Ascending));
                    }
                }
            }

            _isSorting = false;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Loads data
        /// </summary>
        public void LoadData()
        {
            // In selected-ids mode the selected-entities part is visible and the default-filter
            // part gets NoAccess, the reverse of what the filter-setting loads set.
            SelectedEntitiesOverrideVisibility = Visibility.Visible;
            DefaultFilterSettingEntitiesOverrideRightType = RightType.NoAccess;

            // The setters raise no notification, so bound controls are told about both changes by
            // property name here.
            RaisePropertyChanged("SelectedEntitiesOverrideVisibility");
            RaisePropertyChanged("DefaultFilterSettingEntitiesOverrideRightType");

            // Loads exactly the ids in SelectedIds at NewView level. The HashSet constructor
            // throws on a null list, and duplicate ids collapse into one entry.
            var filter = new LookupActionFilter
                {
                    LoadingLevel = LoadingLevel.NewView,
                    IdsToLoad = new HashSet<Guid>(SelectedIds)
                };

            BusinessResult result;
            var loadedEntities = ServiceProviderHelper<ILoadActionService>.Instance.LoadActions(filter, out result);

            // On success the loaded actions go into CurrentEntities. Any violation is passed to
            // ThrowBusinessResult instead, and CurrentEntities is not touched.
            if (!result.HasViolations())
            {
                CurrentEntities.LoadFrom(loadedEntities);
            }
            else
            {
                ThrowBusinessResult(result);
            }
        }

        /// <summary>
        /// Loads the data default filter settings.
        /// </summary>
        public void LoadDataDefaultFilterSettings()
        {
            // Starting values, kept when the filter gives no farms or the id lookup fails: an
            // empty selection and an empty year id.
            var farmIds = new List<Guid>();
            var harvestYearId = Guid.Empty;
            var selectedIds = new List<Guid>();

            // In filter mode the selected-entities part is collapsed and the filter summary is
            // shown as ReadOnlyOwnLocations.
            SelectedEntitiesOverrideVisibility = Visibility.Collapsed;
            DefaultFilterSettingEntitiesOverrideRightType = RightType.ReadOnlyOwnLocations;

            RaisePropertyChanged("SelectedEntitiesOverrideVisibility");
            RaisePropertyChanged("DefaultFilterSettingEntitiesOverrideRightType");

            // Farms and year come from PVContextManager.DefaultFilterSettings. farmIds can become
            // null here if those settings hold no list.
            farmIds = PVContextManager.DefaultFilterSettings.FarmIds;
            harvestYearId = PVContextManager.DefaultFilterSettings.HarvestYearId;
            BusinessResult result;
            // Company-level action filter settings decide which action statuses are requested.
            // Only a null return or a None status changes the path below.
            var actionFilterSettings = ServiceProviderHelper<ISettingsService>.Instance.LoadActionFilter(PVContextLevel.Company, out result);

            if ((farmIds != null) && (farmIds.Count > 0))
            {
                BusinessResult<List<Guid>> businessResult;
                // With no settings or a None status, Forced and Planned together are requested, so
                // the lookup never receives an empty status set.
                if ((actionFilterSettings != null) && (actionFilterSettings.ActionStatuses != ActionStatuses.None))
                {
                    businessResult = ServiceProviderHelper<IInputActionService>.Instance.LoadActionIds(farmIds, harvestYearId, actionFilterSettings.ActionStatuses);
                }
                else
                {
                    businessResult = ServiceProviderHelper<IInputActionService>.Instance.LoadActionIds(farmIds, harvestYearId, ActionStatuses.Forced | ActionStatuses.Planned);
                }

                // A failed lookup leaves selectedIds as the empty list created above, and the
                // summary then reports zero actions.
                if (businessResult.IsSuccess)
                {
                    selectedIds = businessResult.Value;
                }
            }
            else
            {
                selectedIds = new List<Guid>();
            }

            // The summary has three forms chosen by farm count: none, one, or several. The
            // one-farm and several-farm forms each pick a singular or plural resource key from the
            // number of action ids.
            if ((farmIds == null) || (farmIds.Count == 0))
            {
                DefaultFilterSettingEntities = ApplicationResources.Instance.GetString("Core.Printing.SelectedActionPrintingForm.ZeroFarmDefaultFilterSettingsSelection");
            }
            else if (farmIds.Count == 1)
            {
                // Example: one farm with three distinct action ids gives args ["3"] and the plural
                // FarmPlots text. With a single id the singular FarmPlot text shows "1", and with
                // no ids it shows "0".
                var args = new[]
                {
                    selectedIds.Distinct().Count().ToString(CultureInfo.CurrentCulture)
                };

                if (selectedIds.Count > 1)
                {
                    DefaultFilterSettingEntities = ApplicationResources.Instance.GetString("Core.Printing.SelectedActionPrintingForm.FarmPlotsDefaultFilterSettingsSelection", args);
                }
                else
                {
                    DefaultFilterSettingEntities = ApplicationResources.Instance.GetString("Core.Printing.SelectedActionPrintingForm.FarmPlotDefaultFilterSettingsSelection", args);
                }
            }
            else
            {
                // Example: four farms and seven distinct action ids give args ["4", "7"] with the
                // plural FarmsPlots text. The farm count always comes first.
                var args = new[]
                {
                    farmIds.Count.ToString(CultureInfo.CurrentCulture),
                    selectedIds.Distinct().Count().ToString(CultureInfo.CurrentCulture)
                };

                if (selectedIds.Count > 1)
                {
                    DefaultFilterSettingEntities = ApplicationResources.Instance.GetString("Core.Printing.SelectedActionPrintingForm.FarmsPlotsDefaultFilterSettingsSelection", args);
                }
                else
                {
                    DefaultFilterSettingEntities = ApplicationResources.Instance.GetString("Core.Printing.SelectedActionPrintingForm.FarmsPlotDefaultFilterSettingsSelection", args);
                }
            }

            // The three properties are assigned together only after the summary is built from the
            // local values.
            FarmIds = farmIds;
            HarvestYearId = harvestYearId;
            SelectedIds = selectedIds;

            // Only the summary raises a change here; FarmIds, HarvestYearId and SelectedIds change
            // without notification.
            RaisePropertyChanged("DefaultFilterSettingEntities");
        }

        /// <summary>
        /// Loads the data default filter settings.
        /// </summary>
        /// <param name="defaultFilterSettings">The default filter settings.</param>
        public void LoadDataDefaultFilterSettings(DefaultFilterSettings defaultFilterSettings)
        {
            // Same flow as the parameterless overload, except that farms and year come from the
            // argument and the result is also written into DocumentParameters.
            var farmIds = new List<Guid>();
            var harvestYearId = Guid.Empty;
            var selectedIds = new List<Guid>();

            SelectedEntitiesOverrideVisibility = Visibility.Collapsed;
            DefaultFilterSettingEntitiesOverrideRightType = RightType.ReadOnlyOwnLocations;

            RaisePropertyChanged("SelectedEntitiesOverrideVisibility");
            RaisePropertyChanged("DefaultFilterSettingEntitiesOverrideRightType");

            // A null argument keeps the empty farm list, so no action ids are requested and the
            // summary uses the zero-farm text.
            if (defaultFilterSettings != null)
            {
                farmIds = defaultFilterSettings.FarmIds;
                harvestYearId = defaultFilterSettings.HarvestYearId;
            }

            BusinessResult result;
            var actionFilterSettings = ServiceProviderHelper<ISettingsService>.Instance.LoadActionFilter(PVContextLevel.Company, out result);

            // The status choice, and the fallback to Forced and Planned, match the parameterless
            // overload.
            if ((farmIds != null) && (farmIds.Count > 0))
            {
                BusinessResult<List<Guid>> businessResult;
                if ((actionFilterSettings != null) && (actionFilterSettings.ActionStatuses != ActionStatuses.None))
                {
                    businessResult = ServiceProviderHelper<IInputActionService>.Instance.LoadActionIds(farmIds, harvestYearId, actionFilterSettings.ActionStatuses);
                }
                else
                {
                    businessResult = ServiceProviderHelper<IInputActionService>.Instance.LoadActionIds(farmIds, harvestYearId, ActionStatuses.Forced | ActionStatuses.Planned);
                }

                if (businessResult.IsSuccess)
                {
                    selectedIds = businessResult.Value;
                }
            }
            else
            {
                selectedIds = new List<Guid>();
            }

            if ((farmIds == null) || (farmIds.Count == 0))
            {
                DefaultFilterSettingEntities = ApplicationResources.Instance.GetString("Core.Printing.SelectedActionPrintingForm.ZeroFarmDefaultFilterSettingsSelection");
            }
            else if (farmIds.Count == 1)
            {
                var args = new[]
                {
                    selectedIds.Distinct().Count().ToString(CultureInfo.CurrentCulture)
                };

                if (selectedIds.Count > 1)
                {
                    DefaultFilterSettingEntities = ApplicationResources.Instance.GetString("Core.Printing.SelectedActionPrintingForm.FarmPlotsDefaultFilterSettingsSelection", args);
                }
                else
                {
                    DefaultFilterSettingEntities = ApplicationResources.Instance.GetString("Core.Printing.SelectedActionPrintingForm.FarmPlotDefaultFilterSettingsSelection", args);
                }
            }
            else
            {
                var args = new[]
                {
                    farmIds.Count.ToString(CultureInfo.CurrentCulture),
                    selectedIds.Distinct().Count().ToString(CultureInfo.CurrentCulture)
                };

                if (selectedIds.Count > 1)
                {
                    DefaultFilterSettingEntities = ApplicationResources.Instance.GetString("Core.Printing.SelectedActionPrintingForm.FarmsPlotsDefaultFilterSettingsSelection", args);
                }
                else
                {
                    DefaultFilterSettingEntities = ApplicationResources.Instance.GetString("Core.Printing.SelectedActionPrintingForm.FarmsPlotDefaultFilterSettingsSelection", args);
                }
            }

            FarmIds = farmIds;
            HarvestYearId = harvestYearId;
            SelectedIds = selectedIds;

            // DocumentParameters and its DefaultFilterSettings are dereferenced here and must
            // already exist; the object returned by InitializeDocumentParametersBase sets
            // DefaultFilterSettings. The printed document then uses the same farms and year as
            // this selection.
            DocumentParameters.DefaultFilterSettings.FarmIds = FarmIds;
            DocumentParameters.DefaultFilterSettings.HarvestYearId = harvestYearId;

            RaisePropertyChanged("DefaultFilterSettingEntities");
        }

        /// <summary>
        /// Handles the LoadFormatState event of the Manager control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="FormatStateEventArgs"/> instance containing the event data.</param>
        private void Manager_LoadFormatState(object sender, FormatStateEventArgs e)
        {
            // With an in-memory format state, the sort columns are rebuilt from its column format
            // states. Without one, _sortColumns keeps its previous value.
            if (_mainFormatState != null)
            {
                // Use in-memory format if available
                _sortColumns = InitSortedColumns();
            }

            // _sortColumns is passed by reference so the helper can replace it from the format
            // state carried by the event. businessResult starts null for the helper to fill.
            BusinessResult businessResult = null;
            FormatStateHelperPV.ApplySortFormatState(e.MainFormatState, ref _sortColumns, ref businessResult);
        }

        /// <summary>
        /// Initializes the document parameters base.
        /// </summary>
        /// <param name="documentPrintingParameters">The document printing parameters.</param>
        /// <returns>The initialized document parameters</returns>
        public DocumentParametersBase InitializeDocumentParametersBase(DocumentPrintingParameters documentPrintingParameters)
        {
            // The selected-action concept carries the caller's ids. Its SortedColumns is left
            // null, so this method attaches no column sort to it.
            var selectedConceptParameter = new SelectedConceptParameters
                {
                    ReportConceptKind = ReportConceptKinds.SelectedAction,
                    SelectedIds = documentPrintingParameters.SelectedIds
                };

            selectedConceptParameter.SortedColumns = null;
            // New, empty containers are created so the concept registration and the flag settings
            // below have somewhere to go.
            var documentParameters = new DocumentParametersBase
                {
                    SelectedConceptDictionary = new Dictionary<ReportConceptKinds, SelectedConceptParameters>(),
                    DataContext = null,
                    DocumentIds = new List<Guid>(),
                    UniqueFieldsParameters = new UniqueFieldsParameters()
                };

            // SelectedAction is the only concept registered, keyed by its own kind.
            documentParameters.SelectedConceptDictionary.Add(ReportConceptKinds.SelectedAction, selectedConceptParameter);
            // The cast requires InputFilter to be an ActionFilter or null; any other type throws
            // InvalidCastException. The result in _actionFilter then chooses the source of the
            // year and of the filter settings below.
            _actionFilter = CloneableManager.DeepCopy((ActionFilter)documentPrintingParameters.InputFilter);

            LookupHarvestYear year;
            // The filter's own default settings take precedence over PVContextManager's. The same
            // choice is made again for the year reload and for the copied filter settings.
            if ((_actionFilter != null) && (_actionFilter.DefaultFilterSettings != null))
            {
                year = InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).GetEntity(_actionFilter.DefaultFilterSettings.HarvestYearId);
            }
            else
            {
                year = InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).GetEntity(PVContextManager.DefaultFilterSettings.HarvestYearId);
            }

            // When the provider does not hold the year yet, that single id is loaded into it at
            // NewView level and the lookup is retried with the same id.
            if (year == null)
            {
                var yearIds = new List<Guid>();
                if ((_actionFilter != null) && (_actionFilter.DefaultFilterSettings != null))
                {
                    yearIds.Add(_actionFilter.DefaultFilterSettings.HarvestYearId);
                }
                else
                {
                    yearIds.Add(PVContextManager.DefaultFilterSettings.HarvestYearId);
                }

                var harvestYearlist = InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription);
                var harvestYearFilter = new LookupHarvestYearFilter()
                {
                    LoadingLevel = LoadingLevel.NewView,
                    IdsToLoad = new HashSet<Guid>(yearIds)
                };

                BusinessResult workResult;
                harvestYearlist.InitEntities(harvestYearFilter, out workResult);

                // yearIds holds exactly one id, so index 0 is the year requested above.
                year = InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).GetEntity(yearIds[0]);
            }

            // Only the year's YearId goes into the document parameters, not the entity itself.
            documentParameters.UniqueFieldsParameters.HarvestYear = year.YearId;

            // Four fields are copied one by one from the same source chosen for the year, so the
            // farms, companies and farm groups match that year's filter.
            var defaultFilterSettings = new DefaultFilterSettings();
            if ((_actionFilter != null) && (_actionFilter.DefaultFilterSettings != null))
            {
                defaultFilterSettings.FarmIds = _actionFilter.DefaultFilterSettings.FarmIds;
                defaultFilterSettings.HarvestYearId = _actionFilter.DefaultFilterSettings.HarvestYearId;
                defaultFilterSettings.CompanyIds = _actionFilter.DefaultFilterSettings.CompanyIds;
                defaultFilterSettings.FarmGroupIds = _actionFilter.DefaultFilterSettings.FarmGroupIds;
            }
            else
            {
                defaultFilterSettings.FarmIds = PVContextManager.DefaultFilterSettings.FarmIds;
                defaultFilterSettings.HarvestYearId = PVContextManager.DefaultFilterSettings.HarvestYearId;
                defaultFilterSettings.CompanyIds = PVContextManager.DefaultFilterSettings.CompanyIds;
                defaultFilterSettings.FarmGroupIds = PVContextManager.DefaultFilterSettings.FarmGroupIds;
            }

            documentParameters.DefaultFilterSettings = defaultFilterSettings;

            // Check Managed units to show generic header unit columns
            var plotSettings = SettingsManager.GetSettings<PlotSettings>();
            var actionSettings = SettingsManager.GetSettings<ActionSettings>();

            // The managed-unit flags are copied straight from the plot settings, with no right
            // check.
            documentParameters.UniqueFieldsParameters.IsUndersownCropsManaged = plotSettings.IsUndersownCropsManaged;
            documentParameters.UniqueFieldsParameters.IsSPEManureManaged = plotSettings.IsSPEManureManaged;
            documentParameters.UniqueFieldsParameters.IsSPELiquidManureManaged = plotSettings.IsSPELiquidManureManaged;
            documentParameters.UniqueFieldsParameters.IsSPEOtherManaged = plotSettings.IsSPEOtherManaged;

            // Each gated flag below follows one rule: the function looked up by its key must exist
            // and have a right other than NoAccess. A function that is not found counts the same
            // as NoAccess and gives the off value.
            if ((FunctionManager.Instance.GetFunction("95") != null) && (FunctionManager.Instance.GetFunction("95").RightType != RightType.NoAccess))
            {
                documentParameters.UniqueFieldsParameters.IsZNTManaged = plotSettings.IsZNTManaged;
            }
            else
            {
                documentParameters.UniqueFieldsParameters.IsZNTManaged = 0;
            }

            if ((FunctionManager.Instance.GetFunction("10486") != null) && (FunctionManager.Instance.GetFunction("10486").RightType != RightType.NoAccess))
            {
                documentParameters.UniqueFieldsParameters.IsDairyCowsGrazingPressureManaged = plotSettings.IsDairyCowsGrazingPressureManaged;
            }
            else
            {
                documentParameters.UniqueFieldsParameters.IsDairyCowsGrazingPressureManaged = false;
            }

            // Unlike the flags around it, this one depends only on the action domain settings and
            // on no function right.
            documentParameters.UniqueFieldsParameters.IsActionEndingDateManaged = Convert.ToInt16(actionSettings.ActionDomainSettings.EndingDateInput);

            if ((FunctionManager.Instance.GetFunction("24") != null) && (FunctionManager.Instance.GetFunction("24").RightType != RightType.NoAccess))
            {
                documentParameters.UniqueFieldsParameters.IsRightIslet = 1;
            }
            else
            {
                documentParameters.UniqueFieldsParameters.IsRightIslet = 0;
            }

            if ((FunctionManager.Instance.GetFunction("6") != null) && (FunctionManager.Instance.GetFunction("6").RightType != RightType.NoAccess))
            {
                documentParameters.UniqueFieldsParameters.IsRightSoilAnalysis = 1;
            }
            else
            {
                documentParameters.UniqueFieldsParameters.IsRightSoilAnalysis = 0;
            }

            if ((FunctionManager.Instance.GetFunction("35") != null) && (FunctionManager.Instance.GetFunction("35").RightType != RightType.NoAccess))
            {
                documentParameters.UniqueFieldsParameters.IsRightHarvest = 1;
            }
            else
            {
                documentParameters.UniqueFieldsParameters.IsRightHarvest = 0;
            }

            // The supply flag is tested the other way round: it is 0 only when all seven functions
            // exist and each has NoAccess. Example: if function "112" is not found, the condition
            // fails and IsRightSupply becomes 1, whereas the other flags become 0 when their
            // function is missing.
            if ((FunctionManager.Instance.GetFunction("41") != null) && (FunctionManager.Instance.GetFunction("41").RightType == RightType.NoAccess) &&
                (FunctionManager.Instance.GetFunction("42") != null) && (FunctionManager.Instance.GetFunction("42").RightType == RightType.NoAccess) &&
                (FunctionManager.Instance.GetFunction("43") != null) && (FunctionManager.Instance.GetFunction("43").RightType == RightType.NoAccess) &&
                (FunctionManager.Instance.GetFunction("44") != null) && (FunctionManager.Instance.GetFunction("44").RightType == RightType.NoAccess) &&
                (FunctionManager.Instance.GetFunction("45") != null) && (FunctionManager.Instance.GetFunction("45").RightType == RightType.NoAccess) &&
                (FunctionManager.Instance.GetFunction("111") != null) && (FunctionManager.Instance.GetFunction("111").RightType == RightType.NoAccess) &&
                (FunctionManager.Instance.GetFunction("112") != null) && (FunctionManager.Instance.GetFunction("112").RightType == RightType.NoAccess))
            {
                documentParameters.UniqueFieldsParameters.IsRightSupply = 0;
            }
            else
            {
                documentParameters.UniqueFieldsParameters.IsRightSupply = 1;
            }

            // The remaining flags use the same existence and NoAccess test, each stored as 1 or 0.
            if ((FunctionManager.Instance.GetFunction("21") != null) && (FunctionManager.Instance.GetFunction("21").RightType != RightType.NoAccess))
            {
                documentParameters.UniqueFieldsParameters.IsRightFarmLabor = 1;
            }
            else
            {
                documentParameters.UniqueFieldsParameters.IsRightFarmLabor = 0;
            }

            if ((FunctionManager.Instance.GetFunction("30") != null) && (FunctionManager.Instance.GetFunction("30").RightType != RightType.NoAccess))
            {
                documentParameters.UniqueFieldsParameters.IsRightFarmEquipment = 1;
            }
            else
            {
                documentParameters.UniqueFieldsParameters.IsRightFarmEquipment = 0;
            }

            if ((FunctionManager.Instance.GetFunction("29") != null) && (FunctionManager.Instance.GetFunction("29").RightType != RightType.NoAccess))
            {
                documentParameters.UniqueFieldsParameters.IsRightCompanyEquipment = 1;
            }
            else
            {
                documentParameters.UniqueFieldsParameters.IsRightCompanyEquipment = 0;
            }

            if ((FunctionManager.Instance.GetFunction("23") != null) && (FunctionManager.Instance.GetFunction("23").RightType != RightType.NoAccess))
            {
                documentParameters.UniqueFieldsParameters.IsRightExternalThird = 1;
            }
            else
            {
                documentParameters.UniqueFieldsParameters.IsRightExternalThird = 0;
            }

            // The result is returned without being stored in DocumentParameters, so the caller
            // decides whether to assign it there.
            return documentParameters;
        }

        /// <summary>
        /// Initializes the sorted columns.
        /// </summary>
        /// <returns>Le ta liste de selection des colonnes a trier</returns>
        public List<SortedColumn> InitSortedColumns()
        {
            // Returns null rather than an empty list when there is no format state or no column is
            // sorted, so callers must handle null.
            List<SortedColumn> sort = null;

            if (_mainFormatState == null)
            {
                return sort;
            }

            var isVisibles = new Dictionary<string, bool>();
            // Only data-items and combo-box format states carry column format states; other kinds
            // are skipped.
            for (int i = 0; i < _mainFormatState.FormatStates.Count; i++)
            {
                if ((_mainFormatState.FormatStates[i] is DisplayDataItemsControlFormatState) || (_mainFormatState.FormatStates[i] is UIComboBoxControlFormatState))
                {
                    IList<ExtendedDataGridColumnFormatState> columnFormatStates;

                    if (_mainFormatState.FormatStates[i] is DisplayDataItemsControlFormatState)
                    {
                        columnFormatStates = ((DisplayDataItemsControlFormatState)_mainFormatState.FormatStates[i]).ColumnFormatStates;
                    }
                    else
                    {
                        columnFormatStates = ((UIComboBoxControlFormatState)_mainFormatState.FormatStates[i]).ColumnFormatStates;
                    }

                    for (int j = 0; j < columnFormatStates.Count; j++)
                    {
                        // Column names must be unique across all scanned format states, because
                        // Dictionary.Add throws on a repeated key.
                        isVisibles.Add(columnFormatStates[j].Name, columnFormatStates[j].IsVisible);

                        // on recupere les donnees de tri
                        if (columnFormatStates[j].SortDirection != null)
                        {
                            if (sort == null)
                            {
                                sort = new List<SortedColumn>();
                            }

                            var column = new SortedColumn();
                            column.Name = columnFormatStates[j].Name;
                            column.SortOrder = columnFormatStates[j].SortOrder;

                            // Any direction other than Ascending becomes Descending.
                            if (columnFormatStates[j].SortDirection == ListSortDirection.Ascending)
                            {
                                column.Direction = SortDirection.Ascending;
                            }
                            else
                            {
                                column.Direction = SortDirection.Descending;
                            }

                            sort.Add(column);
                        }
                    }
                }
            }

            // Re-Validate sort the sort column
            List<SortedColumn> sortedColumns = null;
            if (sort == null)
            {
                return sortedColumns;
            }

            sortedColumns = new List<SortedColumn>();
            // OrderBy is stable, so columns with equal SortOrder keep their scan order. Example: A
            // with order 2 descending and B with order 1 ascending give [B ascending, A
            // descending].
            var query = sort.OrderBy(item => item.SortOrder);

            foreach (var item in query)
            {
                sortedColumns.Add(item);
            }

            return sortedColumns;
        }

        #endregion
    }
}
