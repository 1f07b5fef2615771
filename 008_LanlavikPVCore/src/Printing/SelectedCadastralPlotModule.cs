/*
 * Backs a list of cadastral plots chosen for printing. It loads the plots whose ids are in
 * SelectedIds into the module's entity list; those ids are either given directly or gathered from
 * default filter settings through the cadastral plot service. Sort settings are read from a saved
 * format state into SortedColumn lists, and when the manager raises LoadFormatState they are
 * written back onto a format state's grid and combo box columns. Separately, the view's sort
 * descriptions are mirrored into a private copy so they can be reapplied after the view changes
 * them. InitializeDocumentParametersBase packages the selection and the filter scope into document
 * parameters for the report.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Collections.Specialized;

using Lanlavik.Data;
using Lanlavik.Data.FormatState;
using Lanlavik.Windows.Data;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Parcels.Plot.CadastralPlot;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Common.Parcel;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.CadastralPlot;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Lookup;

using Lanlavik.PV.Core.Parcels.CadastralPlot;
using Lanlavik.PV.Core.Printing;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.UI;
using Lanlavik.PV.Engine.Printing;


namespace Lanlavik.PV.Core.Printing
{
    /// <summary>
    /// UI list module for selected cadastral plot concept.
    /// </summary>
    public class SelectedCadastralPlotModule : UIListModule<LookupCadastralPlot, EntityViewBase<LookupCadastralPlot>>, ISelectionModule
    {
        #region Property

        /// <summary>
        /// Ids of the plots to show. LoadData queries only these; a null or empty list makes
        /// LoadData show nothing and reset this to an empty list.
        /// </summary>
        private List<Guid> _selectedIds;
        /// <summary>
        /// Farm group and harvest year that LoadData puts into its query filter, with exactly one
        /// farm group per query.
        /// </summary>
        private Guid _farmGroupId;
        private Guid _harvestYearId;

        private DocumentKinds _documentKind;
        /// <summary>
        /// Printing form's format state given to the constructor. When set, it supplies the
        /// starting sort columns in Manager_LoadFormatState and the form id used to fetch saved
        /// sort settings.
        /// </summary>
        MainFormatState _mainFormatState;
        /// <summary>
        /// Sort columns last worked out in Manager_LoadFormatState and exposed through SortColumns.
        /// </summary>
        private List<SortedColumn> _sortColumns;
        /// <summary>
        /// Private copy of the view's sort descriptions, kept so AddSort can put them back; created
        /// on first use.
        /// </summary>
        private SortDescriptionCollection _currentSortDescriptions;
        /// <summary>
        /// True while AddSort edits the view's sort descriptions, so the collection-changed handler
        /// ignores the events those edits raise instead of re-entering AddSort.
        /// </summary>
        private bool _isSorting;
        private DocumentParametersBase _documentParameters;
        /// <summary>
        /// Copy of the printing parameters' input filter, set by InitializeDocumentParametersBase.
        /// </summary>
        private CadastralPlotFilter _cadastralPlotFilter;

        private List<Guid> _farmIds;



        /// <summary>
        /// Reads the unit settings from the settings manager on each access; nothing is cached
        /// here.
        /// </summary>
        public static UnitSettings UnitSettings
        {
            get
            {
                return SettingsManager.GetSettings<UnitSettings>();
            }
        }

        public String GetSurfaceWithUnitHeader()
        {
            // Starts from the plain surface header, which is kept when the unit lookup finds
            // nothing.
            String Header = ApplicationResources.Instance.GetString("Core.Printing.SelectedCadastralPlotForm.Surface");

            // Picks the surface unit configured for the specific-printing plot kind, matched by
            // the enum's string value converted to an integer. First throws
            // InvalidOperationException if no entry matches.
            PlotKindSurfaceUnit PlotKindSurfaceUnit = SettingsManager.GetSettings<UnitSettings>().PlotKindSurfaceUnitCollection.First
                (unit => unit.PlotKindId == Convert.ToInt32(EnumHelperPV.StringValueOf(PlotKindSurfaceUnitType.SpecificPrinting), CultureInfo.InvariantCulture));

            LookupUnit lookupUnit = this.InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription)
                                               .GetEntity(PlotKindSurfaceUnit.UnitId);

            if (lookupUnit != null)
            {
                // The header becomes the resource text formatted with the unit symbol as its
                // argument.
                Header = ApplicationResources.Instance.GetString("Core.Printing.SelectedCadastralPlotForm.SurfaceWithUnit", lookupUnit.Symbol);
            }

            return Header;
        }

        public String SurfaceFormat
        {
            get
            {
                // Computed once and cached; an empty result is not cached, so it is computed again
                // on the next read.
                if (string.IsNullOrEmpty(_surfaceFormat))
                {
                    _surfaceFormat = ParcelRule.SurfaceFormat(SettingsManager.GetSettings<UnitSettings>(), PlotKindSurfaceUnitType.SpecificPrinting);
                }
                return _surfaceFormat;
            }
        }
        private string _surfaceFormat;

        public List<Guid> FarmIds
        {
            get { return _farmIds; }
            set { _farmIds = value; }
        }

        public CadastralPlotFilter CadastralPlotFilter
        {
            get { return _cadastralPlotFilter; }
            set { _cadastralPlotFilter = value; }
        }

        /// <summary>
        /// DocumentParameter
        /// </summary>
        public DocumentParametersBase DocumentParameters
        {
            get { return _documentParameters; }
            set { _documentParameters = value; }
        }

        /// <summary>
        /// Selected cadastral plot ids.
        /// </summary>
        public List<Guid> SelectedIds
        {
            get { return _selectedIds; }
            set { _selectedIds = value; }
        }

        public Guid FarmGroupId
        {
            get { return _farmGroupId; }
            set { _farmGroupId = value; }
        }

        public Guid HarvestYearId
        {
            get { return _harvestYearId; }
            set { _harvestYearId = value; }
        }

        /// <summary>
        /// DocumentKind
        /// </summary>
        public DocumentKinds DocumentKind
        {
            get { return _documentKind; }
            set { _documentKind = value; }
        }

        public MainFormatState MainFormatState
        {
            get { return _mainFormatState; }
            set { _mainFormatState = value; }
        }

        public List<SortedColumn> SortColumns
        {
            get { return _sortColumns; }
            set { _sortColumns = value; }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Create a new instance of SelectedCadastralPlotModule.
        /// </summary>
        public SelectedCadastralPlotModule(MainFormatState mainFormatState)
        {
            // A null format state leaves MainFormatState unset. Manager_LoadFormatState then
            // starts from no sort columns, and ApplySortFormatState falls back to the input
            // cadastral plot form's saved sort.
            if (mainFormatState != null)
            {
                MainFormatState = mainFormatState;
            }
            // The format state handler fills SortColumns, and the sort description handler keeps
            // the private copy of the view's sorting in step with the view.
            this.Manager.LoadFormatState += new EventHandler<FormatStateEventArgs>(Manager_LoadFormatState);
            ((System.Collections.Specialized.INotifyCollectionChanged)CurrentItems.SortDescriptions).CollectionChanged += new NotifyCollectionChangedEventHandler(SelectedCadastralPlotModule_CollectionChanged);            
        }
        #endregion

        #region Load Data

        /// <summary>
        /// Load data.
        /// </summary>
        public void LoadData()
        {
            BusinessResult businessResult = new BusinessResult();
            IEnumerable<LookupCadastralPlot> lookupCadastralPlots = null;
            LookupCadastralPlotCollection lookupCadastralPlotsCollection = new LookupCadastralPlotCollection();

            LookupCadastralPlotFilter filter = new LookupCadastralPlotFilter();
            // A null or empty selection and a non-empty one get different loading levels; only the
            // non-empty case sends the filter to the data provider.
            if (EnumerableHelper.IsNullOrEmpty(SelectedIds))
                filter.LoadingLevel = LoadingLevel.AllWithoutCultureGCValueCalendarPlan;
            else
            {
                filter.LoadingLevel = LoadingLevel.OnlyIdsToLoad;
                filter.IdsToLoad = new HashSet<Guid>(SelectedIds);
            }

            filter.HarvestYearId = this.HarvestYearId;
            // Queries are scoped to the current harvest year and to the single farm group in
            // FarmGroupId.
            filter.FarmGroupIds = new List<Guid>() { this.FarmGroupId };

            if (EnumerableHelper.IsNullOrEmpty(SelectedIds))
            {
                // With nothing selected, the list is cleared by loading an empty collection, and
                // SelectedIds becomes an empty list rather than null.
                this.CurrentEntities.LoadFrom(lookupCadastralPlotsCollection);
                this._selectedIds = new List<Guid>();
            }
            else
            {
                // Fetches only the selected plots. On violations nothing is loaded into the list,
                // and the result is thrown below.
                lookupCadastralPlots = InstanceFor<LookupCadastralPlotDataProvider>(LookupCadastralPlotDataProvider.Description)
                                    .GetEntities(filter, out businessResult);
                if (!businessResult.HasViolations())
                {
                    foreach (LookupCadastralPlot lookupCadastralPlot in lookupCadastralPlots)
                    {
                        lookupCadastralPlotsCollection.Add(lookupCadastralPlot);
                    }

                    // Replaces the list's entities with the plots the provider returned.
                    this.CurrentEntities.LoadFrom(lookupCadastralPlotsCollection);
                    if (EnumerableHelper.IsNullOrEmpty(this._selectedIds))
                    {
                        List<Guid> selectedCadastralPlotIds = new List<Guid>();
                        foreach (var lookupCadastralPlot in lookupCadastralPlotsCollection)
                        {
                            selectedCadastralPlotIds.Add(lookupCadastralPlot.Id);
                        }
                        this._selectedIds = selectedCadastralPlotIds;
                    }
                }
            }
            // Violations are raised only after the list state is settled, so a failed query leaves
            // the previous entities in place.
            if (businessResult.HasViolations())
            {
                this.ThrowBusinessResult(businessResult);
            }
        
        }


        /// <summary>
        /// Replaces SelectedIds with the ids of every plot the cadastral plot service returns for
        /// the given default filter, then loads them through LoadData. A null settings object, a
        /// failed service call or a null result keeps the current SelectedIds, while an empty
        /// result empties it and so clears the list. Example: three returned plots give a three-id
        /// selection and one provider query for those three ids.
        /// </summary>
        public void LoadData(DefaultFilterSettings defaultFilterSettings)
        {
            if (defaultFilterSettings != null)
            {
                CadastralPlotFilter cadastralPlotFilter = new CadastralPlotFilter() { DefaultFilterSettings = defaultFilterSettings };
                BusinessResult<CadastralPlotCollection> businessResult = ServiceProviderHelper<IInputCadastralPlotService>.Instance.LoadCadastralPlots(cadastralPlotFilter);
                if (!businessResult.HasViolations())
                {
                    if (businessResult.Value != null)
                    {
                        SelectedIds = new List<Guid>();
                        foreach (var cp in businessResult.Value)
                        {
                            SelectedIds.Add(cp.Id);
                        }
                    }
                }
            }
            // Runs whether or not the service call succeeded; service violations are not thrown
            // here.
            LoadData();
        }

        /// <summary>
        /// On load format state.
        /// </summary>
        private void Manager_LoadFormatState(object sender, FormatStateEventArgs e)
        {
            // Rebuilds the sort columns from the printing format state each time.
            // InitSortedColumns returns null when no column has a sort direction, and
            // ApplySortFormatState then fetches saved sort settings from the format service.
            if (MainFormatState != null)
            {
                this._sortColumns = InitSortedColumns(MainFormatState);
            }
            BusinessResult businessResult;
            // The event's format state is the one whose columns receive the sort; the business
            // result from the format service is discarded here.
            this._sortColumns = ApplySortFormatState(e.MainFormatState, MainFormatState, this._sortColumns, out businessResult);
        }

        /// <summary>
        /// Works out the sort columns and, if there are any, writes them onto the columns of
        /// inputMainFormatState. With a printing format state, given columns are copied, or fetched
        /// from the format service by that state's form id when null. Without one, the saved sort
        /// of the input cadastral plot form is fetched. The returned list is new, so the caller's
        /// list is not shared.
        /// </summary>
        public List<SortedColumn> ApplySortFormatState(MainFormatState inputMainFormatState, MainFormatState printingMainFormatState, List<SortedColumn> sortColumns, out BusinessResult businessResult)
        {
            List<SortedColumn> internalSortColumns = new List<SortedColumn>();
            businessResult = new BusinessResult();
            if (printingMainFormatState != null)
            {
                if (sortColumns == null)
                {
                    internalSortColumns = ServiceProviderHelper<IFormatService>.Instance.GetSortLookupFormat(PVContextManager.CurrentSettingMode,printingMainFormatState.IdForm, out businessResult);
                }
                else
                {
                    internalSortColumns.AddRange(sortColumns);
                }
            }
            else
            {
                internalSortColumns = ServiceProviderHelper<IFormatService>.Instance.GetSortLookupFormat(PVContextManager.CurrentSettingMode,"xInputCadastralPlotForm", out businessResult);
            }

            if (internalSortColumns.Count > 0)
            {
                // The sort reaches the caller through the column objects of inputMainFormatState,
                // which FormatHelperApplySort edits in place and returns.
                printingMainFormatState = FormatHelperApplySort(inputMainFormatState, internalSortColumns);
            }
            return internalSortColumns;
        }
        /// <summary>
        /// Copies sort order and direction, matched by column name, onto the columns of every data
        /// items control and combo box format state, and makes every column of those controls
        /// visible. Columns with no matching name keep their current sort settings, and if two sort
        /// columns share a name the later one wins. Example: a sort column A with order 1 and DESC
        /// sets column A to SortOrder 1, Descending. The same instance is returned.
        /// </summary>
        public MainFormatState FormatHelperApplySort(MainFormatState actualFormat, List<SortedColumn> sortColumns)
        {
            for (int i = 0; i < actualFormat.FormatStates.Count; i++)
            {
                if ((actualFormat.FormatStates[i] is DisplayDataItemsControlFormatState) || (actualFormat.FormatStates[i] is UIComboBoxControlFormatState))
                {
                    IList<ExtendedDataGridColumnFormatState> columnFormats;
                    if (actualFormat.FormatStates[i] is DisplayDataItemsControlFormatState)
                    {
                        columnFormats = (((DisplayDataItemsControlFormatState)actualFormat.FormatStates[i]).ColumnFormatStates);
                    }
                    else
                    {
                        columnFormats = (((UIComboBoxControlFormatState)actualFormat.FormatStates[i]).ColumnFormatStates);
                    }

                    for (int j = 0; j < columnFormats.Count; j++)
                    {
                        // Every column of these controls is forced visible, whether sorted or not.
                        columnFormats[j].IsVisible = true;

                        for (int k = 0; k < sortColumns.Count; k++)
                        {
                            if (columnFormats[j].Name == sortColumns[k].Name)
                            {
                                columnFormats[j].SortOrder = sortColumns[k].SortOrder;
                                // ASC maps to Ascending; every other direction maps to Descending.
                                columnFormats[j].SortDirection = ((sortColumns[k].Direction == SortDirection.ASC ? ListSortDirection.Ascending : ListSortDirection.Descending));
                            }
                        }
                    }
                }
            }
            return actualFormat;
        }

        /// <summary>
        /// Collects the columns that carry a sort direction from the data items control and combo
        /// box format states and returns them ordered by SortOrder. It returns null, never an empty
        /// list, for a null state or when no column is sorted. Example: A (order 2, Ascending), B
        /// (order 1, Descending) and C with no direction give [B DESC, A ASC].
        /// </summary>
        public List<SortedColumn> InitSortedColumns(MainFormatState mainFormatState)
        {
            List<SortedColumn> sortedColumns = null;
            if (mainFormatState == null)
                return sortedColumns;

            for (int i = 0; i < mainFormatState.FormatStates.Count; i++)
            {
                if ((mainFormatState.FormatStates[i] is DisplayDataItemsControlFormatState) || (mainFormatState.FormatStates[i] is UIComboBoxControlFormatState))
                {
                    IList<ExtendedDataGridColumnFormatState> columnFormats;
                    if (mainFormatState.FormatStates[i] is DisplayDataItemsControlFormatState)
                    {
                        columnFormats = (((DisplayDataItemsControlFormatState)mainFormatState.FormatStates[i]).ColumnFormatStates);
                    }
                    else
                    {
                        columnFormats = (((UIComboBoxControlFormatState)mainFormatState.FormatStates[i]).ColumnFormatStates);
                    }

                    for (int j = 0; j < columnFormats.Count; j++)
                    {
                        if (columnFormats[j].SortDirection != null)
                        {
                            if (sortedColumns == null)
                            {
                                sortedColumns = new List<SortedColumn>();
                            }
                            SortedColumn sortedColumn = new SortedColumn();
                            sortedColumn.Name = columnFormats[j].Name;
                            sortedColumn.SortOrder = columnFormats[j].SortOrder;
                            // Any direction other than Ascending becomes DESC.
                            if (columnFormats[j].SortDirection == ListSortDirection.Ascending)
                                sortedColumn.Direction = SortDirection.ASC;
                            else
                                sortedColumn.Direction = SortDirection.DESC;
                            sortedColumns.Add(sortedColumn);
                        }
                    }
                }
            }
            if (sortedColumns == null)
                return sortedColumns;

            List<SortedColumn> subListSortedColumns = new List<SortedColumn>();
            // LINQ orderby is a stable sort, so columns with equal SortOrder keep the order they
            // were read in.
            foreach (var item in from item in sortedColumns orderby item.SortOrder select item)
            {
                subListSortedColumns.Add(item);
            }

            return subListSortedColumns;
        }

        /// <summary>
        /// Mirrors the view's sort descriptions into the private copy and then reapplies it. A
        /// Reset clears the copy and an Add appends only its first new item; other actions leave
        /// the copy unchanged. Example: after a Reset followed by an Add of one description, the
        /// copy holds that one description and AddSort writes it back to the view.
        /// </summary>
        void SelectedCadastralPlotModule_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (this._currentSortDescriptions == null)
            {
                this._currentSortDescriptions = new SortDescriptionCollection();
            }

            // Events raised by AddSort's own edits are skipped; otherwise each Clear and Add there
            // would re-enter this handler.
            if (!this._isSorting)
            {
                if (e.Action == NotifyCollectionChangedAction.Reset)
                {
                    this._currentSortDescriptions.Clear();

                }
                if (e.Action == NotifyCollectionChangedAction.Add)
                {
                    this._currentSortDescriptions.Add((SortDescription)e.NewItems[0]);
                }

                // When the view has no sort descriptions AddSort is not called, so a Reset that
                // empties the view leaves it empty.
                if (CurrentItems.SortDescriptions.Count > 0)
                {
                    AddSort();
                }
            }
        }

        /// <summary>
        /// Makes the view's sort descriptions and the private copy agree: a non-empty copy replaces
        /// the view's descriptions, and an empty copy is filled from the view. DeferRefresh holds
        /// the view's refresh until the using block ends, so clearing and re-adding cause one
        /// re-sort rather than one per step.
        /// </summary>
        public void AddSort()
        {
            this._isSorting = true;
            using (CurrentItems.DeferRefresh())
            {
                if (this._currentSortDescriptions == null)
                {
                    this._currentSortDescriptions = new SortDescriptionCollection();
                }

                if (this._currentSortDescriptions.Count > 0)
                {
                    CurrentItems.SortDescriptions.Clear();
                    foreach (SortDescription sortDescription in this._currentSortDescriptions)
                    {
                        CurrentItems.SortDescriptions.Add(sortDescription);
                    }
                }
                else
                {
                    this._currentSortDescriptions.Clear();
                    foreach (SortDescription sortDescription in CurrentItems.SortDescriptions)
                    {
                        this._currentSortDescriptions.Add(sortDescription);
                    }
                }
            }
            this._isSorting = false;
        }
        #endregion

        #region Initializations
        /// <summary>
        /// Builds document parameters for printing the selected plots. It holds one
        /// selected-concept entry, keyed by the cadastral plot report concept, with the given
        /// selected ids and no sort columns, plus default filter settings. Those settings come from
        /// the input filter's defaults when it has them, and otherwise from the application
        /// context's defaults.
        /// </summary>
        public DocumentParametersBase InitializeDocumentParametersBase(DocumentPrintingParameters documentPrintingParameters)
        {
            SelectedConceptParameters selectedConceptParameters = new SelectedConceptParameters();
            DocumentParametersBase result = new DocumentParametersBase();
            result.SelectedConceptDictionary = new Dictionary<ReportConceptKinds, SelectedConceptParameters>();
            result.DataContext = null;
            result.DocumentIds = new List<Guid>();
            result.UniqueFieldsParameters = new UniqueFieldsParameters();
          
            // key id SelectedConcept (reglement, placement ...etc)
            selectedConceptParameters.ReportConceptKind = ReportConceptKinds.XSC_CadastralPlot;
            selectedConceptParameters.SelectedIds = documentPrintingParameters.SelectedIds;
            selectedConceptParameters.SortedColumns = null;
            result.SelectedConceptDictionary.Add(selectedConceptParameters.ReportConceptKind, selectedConceptParameters);

            // The direct cast throws InvalidCastException if the input filter is of another type;
            // a null input filter gives a null filter here and falls to the context defaults
            // below.
            _cadastralPlotFilter = CloneableManager.DeepCopy<CadastralPlotFilter>((CadastralPlotFilter)documentPrintingParameters.InputFilter);

            DefaultFilterSettings defaultFilterSettings = new DefaultFilterSettings();
            // Only four scope fields are taken over: farms, harvest year, companies and farm
            // groups.
            if ((_cadastralPlotFilter != null) && (_cadastralPlotFilter.DefaultFilterSettings != null))
            {
                defaultFilterSettings.FarmIds = _cadastralPlotFilter.DefaultFilterSettings.FarmIds;
                defaultFilterSettings.HarvestYearId = _cadastralPlotFilter.DefaultFilterSettings.HarvestYearId;
                defaultFilterSettings.CompanyIds = _cadastralPlotFilter.DefaultFilterSettings.CompanyIds;
                defaultFilterSettings.FarmGroupIds = _cadastralPlotFilter.DefaultFilterSettings.FarmGroupIds;
            }
            else
            {
                defaultFilterSettings.FarmIds = PVContextManager.DefaultFilterSettings.FarmIds;
                defaultFilterSettings.HarvestYearId = PVContextManager.DefaultFilterSettings.HarvestYearId;
                defaultFilterSettings.CompanyIds = PVContextManager.DefaultFilterSettings.CompanyIds;
                defaultFilterSettings.FarmGroupIds = PVContextManager.DefaultFilterSettings.FarmGroupIds;
            }
            result.DefaultFilterSettings = defaultFilterSettings;
           
            return result;
        }
        #endregion

    }
}
