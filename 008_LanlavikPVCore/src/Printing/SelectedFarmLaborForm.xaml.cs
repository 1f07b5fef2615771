/*
 * Lets the user pick farm labor third parties for printing, and turns that choice into printing
 * parameters. The form owns a command, created on first use, that opens a multi-selection lookup.
 * The lookup is seeded from the module's selected ids, harvest year and farm groups, and the
 * module reloads only when the returned key list differs. The module loads the chosen entries
 * through a data provider, can build a first selection from default filter settings through a farm
 * labor service, and maps sort columns between format states and the format service. It keeps its
 * own copy of the view's sort descriptions and puts that copy back under a guard flag.
 */
namespace Lanlavik.PV.Core.Printing
{
    #region Usings

    using System;
    using System.Windows;
    using Lanlavik.Windows.Lookups;
    using Lanlavik.Windows.Controls;
    using Lanlavik.Progiciel.Windows;
    using Lanlavik.Data.FormatState;
    using System.Windows.Controls;
    using Lanlavik.Windows.Input;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.Third;
    using Lanlavik.PV.Common.Lookup;
    using Lanlavik.Windows.Data.Internal;
    using Lanlavik.Windows.Data;
    using Lanlavik.PV.Core.Third;
    using Lanlavik.PV.Core.UI;
    using Lanlavik.PV.Engine.Printing;
    using Lanlavik.PV.Common.Printing;
    using Lanlavik.Data;
    using System.Collections.Generic;
    using Lanlavik.PV.Common.Settings;
    using System.Collections;
    using System.Linq;

    #endregion

    /// <summary>
    /// Classe SelectedFarmLaborForm.
    /// </summary>
    /// <remarks>Où est utilisé ce type : module de la fenêtre</remarks>
    public partial class SelectedFarmLaborForm : Lanlavik.Progiciel.Windows.UIForm
    {
        #region Variables

        /// <summary>_show selection lookup command</summary>
        private Lanlavik.Windows.Input.DelegateCommand _showSelectionLookupCommand;

        #endregion

        #region Constructeurs

        /// <summary>
        /// Constructeur de classe
        /// </summary>
        public SelectedFarmLaborForm() : this(null)
        {
        }

        /// <summary>
        /// Constructeur de classe
        /// </summary>
        public SelectedFarmLaborForm(Lanlavik.Data.FormatState.MainFormatState mainFormatState)
        {
            // The parameterless constructor passes null here, so the module starts without a
            // format state. In that case Manager_LoadFormatState skips InitSortedColumns, and
            // ApplySortFormatState asks the format service for the "xInputFarmLaborForm" sort
            // format.
            this.InitializeComponent();
            this.InitializeModule(mainFormatState);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Get or set the Module component
        /// </summary>
        public SelectedFarmLaborModule Module
        {
            get
            {
                // This is a direct cast, so it throws InvalidCastException if InternalModule holds
                // anything other than a SelectedFarmLaborModule; InitializeModule always assigns
                // one.
                return (SelectedFarmLaborModule)this.InternalModule;
            }
            set
            {
                this.InternalModule = value;
            }
        }

        /// <summary>
        /// Gets the ShowSelectionLookupCommand attached command.
        /// </summary>
        /// <value>The ShowSelectionLookupCommand attached command.</value>
        public Lanlavik.Windows.Input.DelegateCommand ShowSelectionLookupCommand
        {
            get
            {
                // The command is built once, on first access, and the same instance is returned
                // afterwards; executing it runs ShowSelectionLookupCommand_Execute.
                if(this._showSelectionLookupCommand == null)
                {
                    this._showSelectionLookupCommand = new Lanlavik.Windows.Input.DelegateCommand("ShowSelectionLookupCommand", typeof(SelectedFarmLaborForm), new Action<object>(this.ShowSelectionLookupCommand_Execute));
                }
                return this._showSelectionLookupCommand;
            }
        }

        #endregion

        #region Methodes

        /// <summary>
        /// Méthode d'écoute de l'événement ShowSelectionLookupCommand.Execute
        /// </summary>
        /// <param name="parameter">Paramètre de l'événement</param>
        private void ShowSelectionLookupCommand_Execute(object parameter)
        {
            // The helper is bound to this form's module and set up for multi-selection, with the
            // module's current ids as the starting keys.
            Lanlavik.Windows.Controls.LookupHelper helper = Lanlavik.Windows.Controls.LookupHelper.CreateHelper(this.Module);
            helper.KindId = "FarmLaborModalLookupKind";
            helper.IsMultiSelection = true;
            // The helper receives the module's list itself rather than a copy. SelectedIds must
            // not be null when the command runs, because SequenceEqual and the HashSet built in
            // SelectedFarmLaborForm_Initialize both throw on a null list; LoadData turns a null
            // selection into an empty list.
            helper.SelectedKeys = this.Module.SelectedIds;
            // The initialize handler is attached just before Show and detached as soon as it
            // returns, so running the command again does not stack a second handler on the same
            // event entry.
            LookupThirdModule.LookupEvents[helper].Initialize += this.SelectedFarmLaborForm_Initialize;
            helper.Show();
            LookupThirdModule.LookupEvents[helper].Initialize -= this.SelectedFarmLaborForm_Initialize;
            // SequenceEqual is order-sensitive, so [A, B] against [B, A] counts as a change and
            // triggers a reload. The cast requires the helper to hand back a List<Guid>; any other
            // collection type throws InvalidCastException.
            if (this.Module.SelectedIds.SequenceEqual((List<Guid>)helper.SelectedKeys) == false)
            {
                // The new ids are stored before LoadData runs, because LoadData builds its id
                // filter from SelectedIds.
                this.Module.SelectedIds = (List<Guid>)helper.SelectedKeys;
                this.Module.LoadData();
            }
        }

        /// <summary>
        /// Initialisation des filtres
        /// </summary>
        private void SelectedFarmLaborForm_Initialize(object sender, InitializeLookupModuleEventArgs<LookupThirdFilter> e)
        {
            // These lookup parameters show the filter panel, limit results to the FarmLabor
            // category, and scope them to the module's harvest year and farm groups.
            e.Params.LoadingLevel = LoadingLevel.NoPriorityDocumentLoading;
            e.Params.IsFilterShown = true;
            e.Params.InputKind = InputKinds.Main;
            e.Params.HarvestYearId = this.Module.HarvestYearId;
            e.Params.FarmGroupIds = this.Module.FarmGroupIds;
            //selection
            e.Params.SelectedKeys = new System.Collections.Generic.HashSet<Guid>(this.Module.SelectedIds);
            e.Params.ThirdCategories = ThirdCategories.FarmLabor;
        }

        /// <summary>
        /// Initializes the module.
        /// </summary>
        /// <param name="mainFormatState">new format of window</param>
        private void InitializeModule(Lanlavik.Data.FormatState.MainFormatState mainFormatState)
        {
            // Assigning through Module stores the new module in InternalModule, where the Module
            // getter casts it back.
            this.Module = new SelectedFarmLaborModule(mainFormatState);
        }
        #endregion
    }

    /// <summary>
    /// Modèle composant de données de la vue SelectedFarmLaborView (xSelectedFarmLaborForm.xaml)
    /// </summary>
    /// <remarks>Où est utilisé ce type : modèle de la fenêtre</remarks>
    public class SelectedFarmLaborModule: UIListModule<LookupThird, EntityViewBase<LookupThird>>, ISelectionModule
    {
        #region variables
        private Lanlavik.Data.FormatState.MainFormatState _mainFormatState;
        /// <summary>
        /// Filled by Manager_LoadFormatState, first from the module's own format state and then
        /// from the result of ApplySortFormatState.
        /// </summary>
        private List<SortedColumn> _sortColumns;
        /// <summary>
        /// Private copy of the view's sort descriptions, created lazily by the CollectionChanged
        /// handler or by AddSort; AddSort uses it to restore the view's sorting.
        /// </summary>
        private System.ComponentModel.SortDescriptionCollection _currentSortDescriptions;
        /// <summary>
        /// True only while AddSort is rewriting the view's sort descriptions, so the
        /// CollectionChanged handler ignores the events that AddSort itself raises.
        /// </summary>
        private bool _isSorting = false;
        private DocumentParametersBase _documentParameters;

        /// <summary>
        /// Null until a setter, LoadData or LoadData(defaultFilterSettings) assigns it; LoadData
        /// replaces a null or empty value with an empty list.
        /// </summary>
        private List<Guid> _selectedIds;

        /// <summary>
        /// Ids sélectionnés
        /// </summary>
        public List<Guid> SelectedIds
        {
            get { return _selectedIds; }
            set { this._selectedIds = value; }
        }

        /// <summary>
        /// Copied both into the lookup parameters and into the LoadData filter.
        /// </summary>
        private Guid _harvestYearId;
        /// <summary>
        /// Année de récolte.
        /// </summary>
        public Guid HarvestYearId
        {
            get { return this._harvestYearId; }
            set { this._harvestYearId = value; }
        }

        /// <summary>
        /// Passed only to the lookup parameters; LoadData does not filter on farm groups.
        /// </summary>
        private List<Guid> _farmGroupIds;
        /// <summary>
        /// FarmGroupIds
        /// </summary>
        public List<Guid> FarmGroupIds
        {
            get { return _farmGroupIds; }
            set { this._farmGroupIds = value; }
        }
        #endregion
        #region properties
        /// <summary>
        /// Paramètres d'impression
        /// </summary>
        public DocumentParametersBase DocumentParameters
        {
            get { return this._documentParameters; }
            set { this._documentParameters = value; }
        }

        private DocumentKinds _documentKind;
        /// <summary>
        /// Type de document.
        /// </summary>
        public DocumentKinds DocumentKind
        {
            get { return this._documentKind; }
            set { this._documentKind = value; }
        }

        /// <summary>
        /// Gets or sets the value of MainFormatState.
        /// </summary>
        public Lanlavik.Data.FormatState.MainFormatState MainFormatState
        {
            get
            {
                return this._mainFormatState;
            }
            set
            {
                this._mainFormatState = value;
            }
        }

        /// <summary>
        /// Liste des colonnes triées.
        /// </summary>
        public List<SortedColumn> SortColumns
        {
            get
            {
                return this._sortColumns;
            }
            set
            {
                this._sortColumns = value;
            }
        }
        #endregion

        #region Constructeurs
        /// <summary>
        /// SelectedFarmLaborModule
        /// </summary>
        public SelectedFarmLaborModule()
        {
            // Both handlers are attached here. The cast to INotifyCollectionChanged reaches the
            // CollectionChanged event that the sort description collection exposes through that
            // interface.
            this.Manager.LoadFormatState += this.Manager_LoadFormatState;
            ((System.Collections.Specialized.INotifyCollectionChanged)this.CurrentItems.SortDescriptions).CollectionChanged += this.SelectedFarmLaborModule_CollectionChanged;
        }

        /// <summary>
        /// SelectedFarmLaborModule
        /// </summary>
        /// <param name="mainFormatState">new format of window</param>
        public SelectedFarmLaborModule(Lanlavik.Data.FormatState.MainFormatState mainFormatState) : this()
        {
            // Chaining to the parameterless constructor attaches the handlers before the format
            // state is stored.
            this.MainFormatState = mainFormatState;
        }
        #endregion

        #region Methodes
        /// <summary>
        /// Loads the module's data.
        /// </summary>
        public void LoadData()
        {
            Lanlavik.Data.BusinessResult result = new Lanlavik.Data.BusinessResult();
            IEnumerable<LookupThird> loadedLookupThird = null;
            LookupThirdCollection entities = new LookupThirdCollection();
            LookupThirdFilter lookupThirdFilter = new LookupThirdFilter();
            // If there is nothing to load, the provider is never called; the filter built here is
            // used only in the non-empty branch, where it targets exactly the selected ids.
            if (EnumerableHelper.IsNullOrEmpty(this.SelectedIds))
            {
                //Rien à charger.
                lookupThirdFilter.LoadingLevel = LoadingLevel.NoPriorityDocumentLoading;   
            }
            else
            {
                lookupThirdFilter.LoadingLevel = LoadingLevel.TargetedDocumentLoading;
                lookupThirdFilter.IdsToLoad = new System.Collections.Generic.HashSet<Guid>(this.SelectedIds);
            }
            // The harvest year and the FarmLabor category narrow the targeted load, so a selected
            // id outside that year or category is not returned.
            lookupThirdFilter.HarvestYearId = this.HarvestYearId;
            lookupThirdFilter.ThirdCategories = ThirdCategories.FarmLabor;

            if (EnumerableHelper.IsNullOrEmpty(this.SelectedIds))
            {
                // With no selection, the visible entities are cleared by loading an empty
                // collection, and a null selection becomes an empty list.
                this.CurrentEntities.LoadFrom(entities);
                this._selectedIds = new List<System.Guid>();
            }
            else
            {
                // result is replaced by the provider's out value, and this is the only business
                // result that can carry violations back to the check below.
                loadedLookupThird = this.InstanceFor<Lanlavik.PV.Core.Third.LookupThirdDataProvider>().GetEntities(lookupThirdFilter, out result);
                if (result.HasViolations() == false)
                {
                    foreach (var element in loadedLookupThird)
                    {
                        entities.Add(element);
                    }
                    // The entities are replaced only when the provider reports no violations; on a
                    // violation the previous items stay in view.
                    this.CurrentEntities.LoadFrom(entities);
                    if (EnumerableHelper.IsNullOrEmpty(this._selectedIds))
                    {
                        List<Guid> ids = new List<Guid>();
                        foreach (var item in (List<LookupThird>)entities)
                        {
                            ids.Add(item.Id);
                        }
                        this._selectedIds = ids;
                    }
                }
            }
            // Provider violations are raised through ThrowBusinessResult after both branches have
            // finished.
            if (result.HasViolations())
            {
                this.ThrowBusinessResult(result);
            }
        }

        /// <summary>
        /// Loads module's data.
        /// </summary>
        /// <param name="defaultFilterSettings">Default filter settings.</param>
        public void LoadData(Lanlavik.PV.Common.Settings.DefaultFilterSettings defaultFilterSettings)
        {
            // With settings present, the farm labor service loads the matching farm labors at
            // MINIMAL info level with no-priority loading, and SelectedIds becomes their ids in
            // the order the service returns them. If the check fails, or the result has violations
            // or no value, SelectedIds stays as it was.
            if (defaultFilterSettings != null)
            {
                Lanlavik.PV.Common.Third.FarmLabor.FarmLaborFilter farmLaborFilter = new Lanlavik.PV.Common.Third.FarmLabor.FarmLaborFilter()
                {
                    FarmLaborInfoLevels = Lanlavik.PV.Common.Third.FarmLabor.FarmLaborInfoLevels.MINIMAL,
                    DefaultFilterSettings = defaultFilterSettings,
                    LoadingLevel = LoadingLevel.NoPriorityDocumentLoading
                };
                var inputFarmLaborResult = Lanlavik.ServiceModel.ServiceProviderHelper<Lanlavik.PV.Core.Third.FarmLabor.IInputFarmLaborService>.Instance.LoadFarmLabors(farmLaborFilter);
                if (this.CheckBusinessResult(inputFarmLaborResult) && inputFarmLaborResult.HasViolations() == false && inputFarmLaborResult.Value != null)
                {
                    this.SelectedIds = new System.Collections.Generic.List<Guid>();
                    foreach (Lanlavik.PV.Common.Third.FarmLabor.FarmLabor farmLabor in inputFarmLaborResult.Value)
                    {
                        this.SelectedIds.Add(farmLabor.Id);
                    }
                }
            }
            // The module reloads in every case, including when defaultFilterSettings is null, so
            // the current selection is shown again.
            this.LoadData();
        }

        /// <summary>
        /// Format printing
        /// </summary>
        private void Manager_LoadFormatState(object sender, Lanlavik.Windows.Data.FormatStateEventArgs e)
        {
            // When the module has its own format state, its sort columns are rebuilt from that
            // state, overwriting any earlier list. InitSortedColumns returns null when no column
            // is sorted, which then sends ApplySortFormatState to the format service.
            if (this.MainFormatState != null)
            {
                this._sortColumns = this.InitSortedColumns(this.MainFormatState);
            }
            Lanlavik.Data.BusinessResult result;
            // The sort columns are applied onto the format state carried by the event, and the
            // returned list becomes the module's sort columns.
            this._sortColumns = this.ApplySortFormatState(e.MainFormatState, this.MainFormatState, this._sortColumns, out result);
            // A violation from the format service is passed to CheckBusinessResult, and the
            // returned list is stored in _sortColumns before that check.
            this.CheckBusinessResult(result);
        }

        /// <summary>
        /// Apply sort format state.
        /// </summary>
        /// <returns>The list of sorted columns.</returns>
        public List<SortedColumn> ApplySortFormatState(MainFormatState inputMainFormatState, MainFormatState printingMainFormatState, List<SortedColumn> sortColumns, out Lanlavik.Data.BusinessResult businessResult)
        {
            // There are three cases. With a printing state and existing columns, the columns are
            // copied. With a printing state and no columns, the service is asked using that
            // state's IdForm. Without a printing state, the service is asked for
            // "xInputFarmLaborForm". Only the two service calls produce a business result other
            // than the fresh one created here.
            List<SortedColumn> sortColumnNames = new List<SortedColumn>();
            businessResult = new Lanlavik.Data.BusinessResult();;
            if (printingMainFormatState != null)
            {
                if (sortColumns == null)
                {
                    sortColumnNames = Lanlavik.ServiceModel.ServiceProviderHelper<Lanlavik.PV.Common.IFormatService>.Instance.GetSortLookupFormat(Lanlavik.PV.Common.PVContextManager.CurrentSettingMode, printingMainFormatState.IdForm, out businessResult);
                }
                else
                {
                    sortColumnNames.AddRange(sortColumns);
                }
            }
            else
            {
                sortColumnNames = Lanlavik.ServiceModel.ServiceProviderHelper<Lanlavik.PV.Common.IFormatService>.Instance.GetSortLookupFormat(Lanlavik.PV.Common.PVContextManager.CurrentSettingMode, "xInputFarmLaborForm", out businessResult);
            }
            // The sort is written straight into inputMainFormatState, which FormatHelperApplySort
            // changes in place and returns, so callers see the new sorting through that object.
            if (sortColumnNames.Count > 0)
            {
                printingMainFormatState = this.FormatHelperApplySort(inputMainFormatState, sortColumnNames);
            }
            return sortColumnNames;
        }

        /// <summary>
        /// Integrated the sort format state.
        /// </summary>
        /// <param name="actualFormat">new format of window</param>
        /// <param name="sortColumns">sort colums</param>
        /// <returns>The<see cref="MainFormatState"/> printingMainFormatState.</returns>
        public MainFormatState FormatHelperApplySort(MainFormatState actualFormat, List<SortedColumn> sortColumns)
        {
            // Every grid or combo column is made visible, whether or not it is sorted. A column
            // whose Name matches a sort column takes that column's order and direction; for
            // example {Name "Code", SortOrder 1, Asc} gives column "Code" order 1 Ascending. Any
            // direction other than Asc maps to Descending, and columns with no match keep their
            // earlier sort settings.
            for (int i = 0; i < actualFormat.FormatStates.Count; i++)
            {
                if (actualFormat.FormatStates[i] is DisplayDataItemsControlFormatState || actualFormat.FormatStates[i] is UIComboBoxControlFormatState)
                {
                    IList<ExtendedDataGridColumnFormatState> columnFormatState;
                    if (actualFormat.FormatStates[i] is DisplayDataItemsControlFormatState)
                    {
                        columnFormatState = ((DisplayDataItemsControlFormatState)actualFormat.FormatStates[i]).ColumnFormatStates;
                    }
                    else
                    {
                        columnFormatState = ((UIComboBoxControlFormatState)actualFormat.FormatStates[i]).ColumnFormatStates;
                    }
                    for (int j = 0; j < columnFormatState.Count; j++)
                    {
                        columnFormatState[j].IsVisible = true;
                        for (int l = 0; l < sortColumns.Count; l++)
                        {
                            if (columnFormatState[j].Name == sortColumns[l].Name)
                            {
                                columnFormatState[j].SortOrder = sortColumns[l].SortOrder;
                                columnFormatState[j].SortDirection = (System.ComponentModel.ListSortDirection?)((sortColumns[l].Direction == SortDirection.Asc) ? System.ComponentModel.ListSortDirection.Ascending : System.ComponentModel.ListSortDirection.Descending);
                            }
                        }
                    }
                }
            }
            return actualFormat;
        }

        /// <summary>
        /// Initialized the sorted columns.
        /// </summary>
        /// <returns>The list of <see cref="SortedColumn"/>.</returns>
        public List<SortedColumn> InitSortedColumns(MainFormatState mainFormatState)
        {
            // Every column that has a direction, in any grid or combo state, is collected, with
            // Ascending mapped to Asc and anything else to Desc. The list is then ordered by
            // SortOrder; for example B(order 2, Desc) and A(order 1, Asc) come out as [A Asc, B
            // Desc]. OrderBy is stable, so columns with equal orders keep the order they were
            // found in. The method returns null, not an empty list, when the state is null or no
            // column is sorted.
            List<SortedColumn> sortColumns = null;
            List<SortedColumn> sortCols = null;
            if (mainFormatState == null)
            {
                return sortColumns;
            }
            for (int i = 0; i < mainFormatState.FormatStates.Count; i++)
            {
                if (mainFormatState.FormatStates[i] is DisplayDataItemsControlFormatState || mainFormatState.FormatStates[i] is UIComboBoxControlFormatState)
                {
                    IList<ExtendedDataGridColumnFormatState> columnFormatState;
                    if (mainFormatState.FormatStates[i] is DisplayDataItemsControlFormatState)
                    {
                        columnFormatState = ((DisplayDataItemsControlFormatState)mainFormatState.FormatStates[i]).ColumnFormatStates;
                    }
                    else
                    {
                        columnFormatState = ((UIComboBoxControlFormatState)mainFormatState.FormatStates[i]).ColumnFormatStates;
                    }
                    for (int j = 0; j < columnFormatState.Count; j++)
                    {
                        if (columnFormatState[j].SortDirection != null)
                        {
                            if (sortColumns == null)
                            {
                                sortColumns = new List<SortedColumn>();
                            }
                            SortedColumn sortCol = new SortedColumn();
                            sortCol.Name = columnFormatState[j].Name;
                            sortCol.SortOrder = columnFormatState[j].SortOrder;
                            if (columnFormatState[j].SortDirection == System.ComponentModel.ListSortDirection.Ascending)
                            {
                                sortCol.Direction = SortDirection.Asc;
                            }
                            else
                            {
                                sortCol.Direction = SortDirection.Desc;
                            }
                            sortColumns.Add(sortCol);
                        }
                    }
                }
            }
            if (sortColumns != null)
            {
                sortCols = new List<SortedColumn>();
                foreach (var sortedColumn in sortColumns.OrderBy(item => item.SortOrder))
                {
                    sortCols.Add(sortedColumn);
                }
                return sortCols;
            }
            return sortColumns;
        }

        /// <summary>
        /// Sorted SortDescriptionCollection of this collection changed.
        /// </summary>
        /// <param name="sender">the sender.</param>
        /// <param name="e">event data <see cref="NotifyCollectionChangedEventArgs"/></param>
        private void SelectedFarmLaborModule_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // A Reset clears the private copy, and an Add appends only the first new item. Other
            // actions, such as Remove, leave the copy as it is, so if the view still has sort
            // descriptions, AddSort puts the copied set back.
            if (this._currentSortDescriptions == null)
            {
                this._currentSortDescriptions = new System.ComponentModel.SortDescriptionCollection();
            }
            if (!this._isSorting)
            {
                if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
                {
                    this._currentSortDescriptions.Clear();
                }
                if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
                {
                    this._currentSortDescriptions.Add((System.ComponentModel.SortDescription)e.NewItems[0]);
                }
                if (this.CurrentItems.SortDescriptions.Count > 0)
                {
                    this.AddSort();
                }
            }
        }

        /// <summary>
        /// Add the sort.
        /// </summary>
        public void AddSort()
        {
            // The flag is raised before the view changes so that the CollectionChanged handler
            // ignores the Clear and Add events caused here. DeferRefresh holds off the view's
            // refresh until its scope is disposed, so the view refreshes once.
            this._isSorting = true;
            using (this.CurrentItems.DeferRefresh())
            {
                if (this._currentSortDescriptions == null)
                {
                    this._currentSortDescriptions = new System.ComponentModel.SortDescriptionCollection();
                }
                // A non-empty copy replaces the view's sort descriptions. An empty copy is instead
                // filled from the view, so whichever side already holds descriptions becomes the
                // source.
                if (this._currentSortDescriptions.Count > 0)
                {
                    this.CurrentItems.SortDescriptions.Clear();
                    foreach (var element in this._currentSortDescriptions)
                    {
                        this.CurrentItems.SortDescriptions.Add(element);
                    }
                }
                else
                {
                    this._currentSortDescriptions.Clear();
                    foreach (var element in this.CurrentItems.SortDescriptions)
                    {
                        this._currentSortDescriptions.Add(element);
                    }
                }
            }
            this._isSorting = false;
        }

        /// <summary>
        /// Initialize DocumentParametersBase
        /// </summary>
        public DocumentParametersBase InitializeDocumentParametersBase(Lanlavik.PV.Common.Printing.DocumentPrintingParameters documentPrintingParameters)
        {
            // The FarmLabor concept takes its selected ids straight from the printing parameters
            // and leaves SortedColumns null; it is the only entry in the concept dictionary.
            SelectedConceptParameters selectedConceptParameter = new SelectedConceptParameters
            {
                ReportConceptKind = Lanlavik.PV.Common.Printing.ReportConceptKinds.FarmLabor,
                SelectedIds = documentPrintingParameters.SelectedIds,
                SortedColumns = null,
            };

            DocumentParametersBase result = new DocumentParametersBase
            {
                SelectedConceptDictionary = new Dictionary<Lanlavik.PV.Common.Printing.ReportConceptKinds, SelectedConceptParameters>(),
                DataContext = null,
                DocumentIds = new List<Guid>(),
                UniqueFieldsParameters = new UniqueFieldsParameters()
            };

            //selection
            result.SelectedConceptDictionary.Add(Lanlavik.PV.Common.Printing.ReportConceptKinds.FarmLabor, selectedConceptParameter);

            //Printing with Default filter persistence.
            Lanlavik.PV.Common.Third.FarmLabor.FarmLaborFilter farmLaborFilter = Lanlavik.Data.CloneableManager.DeepCopy((Lanlavik.PV.Common.Third.FarmLabor.FarmLaborFilter)documentPrintingParameters.InputFilter);
            // A fresh settings object gets four fields: farms, harvest year, companies and farm
            // groups. They come from the deep-copied input filter when it carries default filter
            // settings, and from the context's defaults otherwise. A non-null InputFilter that is
            // not a FarmLaborFilter makes the cast above throw InvalidCastException.
            DefaultFilterSettings defaultFilterSettings = new DefaultFilterSettings();
            if (farmLaborFilter != null && farmLaborFilter.DefaultFilterSettings != null)
            {
                defaultFilterSettings.FarmIds = farmLaborFilter.DefaultFilterSettings.FarmIds;
                defaultFilterSettings.HarvestYearId = farmLaborFilter.DefaultFilterSettings.HarvestYearId;
                defaultFilterSettings.CompanyIds = farmLaborFilter.DefaultFilterSettings.CompanyIds;
                defaultFilterSettings.FarmGroupIds = farmLaborFilter.DefaultFilterSettings.FarmGroupIds;
            }
            else
            {
                defaultFilterSettings.FarmIds = Lanlavik.PV.Common.PVContextManager.DefaultFilterSettings.FarmIds;
                defaultFilterSettings.HarvestYearId = Lanlavik.PV.Common.PVContextManager.DefaultFilterSettings.HarvestYearId;
                defaultFilterSettings.CompanyIds = Lanlavik.PV.Common.PVContextManager.DefaultFilterSettings.CompanyIds;
                defaultFilterSettings.FarmGroupIds = Lanlavik.PV.Common.PVContextManager.DefaultFilterSettings.FarmGroupIds;
            }
            result.DefaultFilterSettings = defaultFilterSettings;
            return result;
        }
        #endregion
    }
}
