/*
 * Lists and prints fertilizer delivery notes, and keeps their multi-column sort in step with a
 * saved display format. Loading a format state fills _sortColumns, either from the module's own
 * format or from the format service, and then writes that sort back into the incoming format's
 * columns. A handler on the view's SortDescriptions works with AddSort, using the _isSorting flag,
 * to keep an accumulated list of sort descriptions. InitializeDocumentParametersBase builds the
 * print parameters. The LoadData overloads then fetch the notes for the harvest year and farm
 * groups, select every loaded id, write the selection message and copy the filter into
 * DocumentParameters, so DocumentParameters must be set before LoadData runs.
 */
using Lanlavik.Data;
using Lanlavik.Data.FormatState;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Fertilizing.FertilizerDeliveryNote;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.Fertilizing.FertilizerDeliveryNote;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.PV.Engine.Printing;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Globalization;
using System.Linq;
using System.Windows;

namespace Lanlavik.PV.Core.Printing
{
    /// <summary>
    /// Module avec toutes les fonctionnalités pour imprimer les bons de livraison d'engrais
    /// </summary>
    public class SelectedFertilizerDeliveryNoteModule : UIListModule<LookupFertilizerDeliveryNote, EntityViewBase<LookupFertilizerDeliveryNote>>, Core.UI.ISelectionModule
    {
        #region Champs privés

        DocumentParametersBase _documentParameters;
        List<Guid> _selectedIds;
        DocumentKinds _documentKind;
        Guid _harvestYearId;
        List<Guid> _farmGroupIds;
        MainFormatState _mainFormatState;
        /// <summary>
        /// Sorted columns ordered by SortOrder; null when the format has no sorted column, which
        /// makes ApplySortFormatState ask the format service instead.
        /// </summary>
        List<SortedColumn> _sortColumns;
        /// <summary>
        /// Sort descriptions gathered by the collection-changed handler and replayed onto the view
        /// by AddSort; created lazily by either of them.
        /// </summary>
        SortDescriptionCollection _currentSortDescriptions;
        /// <summary>
        /// True while AddSort rewrites CurrentItems.SortDescriptions, so that the change events it
        /// raises are ignored instead of re-entering the handler.
        /// </summary>
        bool _isSorting;
        Visibility _selectedEntitiesOverrideVisibility;
        Rights.RightType _defaultFilterSettingEntitiesOverrideRightType;
        string _defaultFilterSettingEntities;
        List<Guid> _farmIds;
        DefaultFilterSettings _defaultFilterSettings;

        #endregion

        #region Constructeurs

        public SelectedFertilizerDeliveryNoteModule() : base()
        {
            // Both handlers are attached for the module's whole lifetime: one reacts to format
            // loading, the other to sort changes made on the view.
            Manager.LoadFormatState += Manager_LoadFormatState;
            ((System.Collections.Specialized.INotifyCollectionChanged)CurrentItems.SortDescriptions).CollectionChanged += SelectedFertilizerDeliveryNoteModule_CollectionChanged;
        }

        /// <summary>
        /// A null argument leaves the matching property at its default value instead of clearing
        /// it.
        /// </summary>
        public SelectedFertilizerDeliveryNoteModule(MainFormatState mainFormatState, DefaultFilterSettings defaultFilterSettings) : this()
        {
            if (mainFormatState != null)
            {
                MainFormatState = mainFormatState;
            }

            if (defaultFilterSettings != null)
            {
                DefaultFilterSettings = defaultFilterSettings;
            }
        }

        /// <summary>
        /// Evénement déclenché quand l'affichage du module est en cours.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Manager_LoadFormatState(object sender, FormatStateEventArgs e)
        {
            // _sortColumns is rebuilt from the module's own format only when one exists; otherwise
            // the previous value is passed on, and ApplySortFormatState ignores it in that case
            // because the printing format is null.
            if (MainFormatState != null)
            {
                _sortColumns = InitSortedColumns(MainFormatState);
            }

            // e.MainFormatState is the format being displayed; its columns are changed in place to
            // carry the chosen sort.
            _sortColumns = ApplySortFormatState(e.MainFormatState, MainFormatState, _sortColumns, out BusinessResult businessResult);

            CheckBusinessResult(businessResult);
        }

        /// <summary>
        /// retourne une liste contenant des informations uniquement sur les colonnes triées en tenant compte de l'ordre
        /// </summary>
        /// <param name="mainFormatState"></param>
        /// <returns></returns>
        public static List<SortedColumn> InitSortedColumns(MainFormatState mainFormatState)
        {
            // Stays null unless at least one column has a sort direction, so callers must treat
            // null as "no sort" and not as an empty list.
            List<SortedColumn> sortedColumns = null;

            if (mainFormatState == null)
            {
                return sortedColumns;
            }

            for (int i = 0; i < mainFormatState.FormatStates.Count; i++)
            {
                // Only grid and combo-box format states carry column formats; other entries in
                // FormatStates are skipped.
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
                        // A column is considered sorted only when SortDirection is set; SortOrder
                        // alone does not count.
                        if (columnFormatStates[j].SortDirection != null)
                        {
                            if (sortedColumns == null)
                            {
                                sortedColumns = new List<SortedColumn>();
                            }

                            SortedColumn sortedColumn = new SortedColumn();
                            sortedColumn.Name = columnFormatStates[j].Name;
                            sortedColumn.SortOrder = columnFormatStates[j].SortOrder;
                            // Every direction other than Ascending becomes Descending.
                            if (columnFormatStates[j].SortDirection == System.ComponentModel.ListSortDirection.Ascending)
                            {
                                sortedColumn.Direction = SortDirection.Ascending;
                            }
                            else
                            {
                                sortedColumn.Direction = SortDirection.Descending;
                            }

                            sortedColumns.Add(sortedColumn);
                        }
                    }
                }
            }

            if (sortedColumns == null)
            {
                return sortedColumns;
            }

            /// fonctionne en tri croissant seulement
            List<SortedColumn> sortedColumnsOrdered = new List<SortedColumn>();
            // OrderBy is stable, so columns with the same SortOrder keep their discovery order.
            // Example: A with order 2 and B with order 1 come out as B, A.
            foreach (SortedColumn item in sortedColumns.OrderBy(item => item.SortOrder))
            {
                sortedColumnsOrdered.Add(item);
            }

            return sortedColumnsOrdered;
        }

        /// <summary>
        /// Méthode permettant de récupérer le format d'affichage du module, et de le remettre dans le mainFormatState utilisé dans le printingMainFormat
        /// </summary>
        /// <param name="inputMainFormatState"></param>
        /// <param name="printingMainFormatState"></param>
        /// <returns></returns>
        public static  List<SortedColumn> ApplySortFormatState(MainFormatState inputMainFormatState, MainFormatState printingMainFormatState, List<SortedColumn> sortColumns, out BusinessResult businessResult)
        {
            // Starts empty so the Count check below is safe when the caller's list is copied.
            List<SortedColumn> sortedColumns = new List<SortedColumn>();
            businessResult = new BusinessResult();
            if (printingMainFormatState != null)
            {
                // A null list means the printing format has no sorted column, so the sort saved
                // for that form's IdForm is fetched from the service.
                if (sortColumns == null)
                {
                    sortedColumns = ServiceProviderHelper<IFormatService>.Instance.GetSortLookupFormat(PVContextManager.CurrentSettingMode, printingMainFormatState.IdForm, out businessResult);
                }
                else
                {
                    // The caller's list is copied, so later changes to the returned list do not
                    // touch it.
                    sortedColumns.AddRange(sortColumns);
                }
            }
            else
            {
                // Without a printing format, the sort saved for the input delivery note form is
                // used.
                sortedColumns = ServiceProviderHelper<IFormatService>.Instance.GetSortLookupFormat(PVContextManager.CurrentSettingMode, "xInputFertilizerDeliveryNoteForm", out businessResult);
            }

            if (sortedColumns.Count > 0)
            {
                // FormatHelperApplySort changes inputMainFormatState in place; that mutation is
                // what carries the sort to the caller.
                printingMainFormatState = FormatHelperApplySort(inputMainFormatState, sortedColumns);
            }

            return sortedColumns;
        }

        /// <summary>
        /// Applique le tri aux colonnes passées en paramètre dans le format actuel.
        /// </summary>
        /// <param name="actualFormat"></param>
        /// <param name="sortColumns"></param>
        /// <returns></returns>
        public static MainFormatState FormatHelperApplySort(MainFormatState actualFormat, List<SortedColumn> sortColumns)
        {
            // Mutates actualFormat and returns the same instance; nothing is copied.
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
                        // Every column of a grid or combo-box format is made visible, whether or
                        // not it is sorted.
                        columnFormatStates[j].IsVisible = true;
                        for (int k = 0; k < sortColumns.Count; k++)
                        {
                            // Names are compared with case-sensitive Equals. Columns that match no
                            // entry keep their previous sort settings, and if a name appears twice
                            // in sortColumns the last entry wins.
                            if (columnFormatStates[j].Name.Equals(sortColumns[k].Name))
                            {
                                columnFormatStates[j].SortOrder = sortColumns[k].SortOrder;
                                columnFormatStates[j].SortDirection = (sortColumns[k].Direction == SortDirection.Ascending ? System.ComponentModel.ListSortDirection.Ascending : System.ComponentModel.ListSortDirection.Descending);
                            }
                        }
                    }
                }
            }

            return actualFormat;
        }

        private void SelectedFertilizerDeliveryNoteModule_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // The saved list may not exist yet when the first sort event arrives before AddSort
            // has run.
            if (_currentSortDescriptions == null)
            {
                _currentSortDescriptions = new SortDescriptionCollection();
            }

            if (!_isSorting)
            {
                // A Reset starts a new sort, while an Add without a Reset appends to the saved
                // list. Example: Add A then Add B gives [A, B]; Reset then Add B gives [B].
                if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
                {
                    _currentSortDescriptions.Clear();
                }

                if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
                {
                    // Only the first new item is recorded, so an Add event that carries several
                    // descriptions keeps just one of them.
                    _currentSortDescriptions.Add((SortDescription)e.NewItems[0]);
                }

                // Skipped when the view has no sort left, so a plain reset does not trigger a
                // replay.
                if (CurrentItems.SortDescriptions.Count > 0)
                {
                    AddSort();
                }
            }
        }

        /// <summary>
        /// Ajout des colonnes triées pour le tri multi-colonne.
        /// </summary>
        public void AddSort()
        {
            // Set before touching SortDescriptions, because the Clear and Add calls below raise
            // CollectionChanged on this same collection.
            _isSorting = true;
            // DeferRefresh lets the view re-sort once, when the using block ends, instead of after
            // each Clear and Add.
            using (IDisposable disposable = CurrentItems.DeferRefresh())
            {
                if (_currentSortDescriptions == null)
                {
                    _currentSortDescriptions = new SortDescriptionCollection();
                }

                // When descriptions were saved, they replace the view's sorts so that all
                // accumulated columns apply together.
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
                    // With nothing saved, the view's current sorts become the saved list, so the
                    // next replay starts from them.
                    _currentSortDescriptions.Clear();
                    foreach (SortDescription sortDescription in CurrentItems.SortDescriptions)
                    {
                        _currentSortDescriptions.Add(sortDescription);
                    }
                }
            }
            _isSorting = false;
        }

        #endregion

        #region Propriétés publiques

        /// <summary>
        /// FromFertilizerDeliveryNoteForm
        /// </summary>
        /// <value>The from fertilizer delivery note form.</value>
        private bool _fromFertilizerDeliveryNoteForm;

        public bool FromFertilizerDeliveryNoteForm
        {
            get
            {
                return _fromFertilizerDeliveryNoteForm;
            }

            set
            {
                _fromFertilizerDeliveryNoteForm = value;
            }
        }

        /// <summary>
        /// SelectedEntitiesOverrideVisibility.
        /// </summary>
        /// <value>The selected entities override visibility.</value>
        public Visibility SelectedEntitiesOverrideVisibility
        {
            get
            {
                return _selectedEntitiesOverrideVisibility;
            }

            set
            {
                _selectedEntitiesOverrideVisibility = value;
            }
        }

        /// <summary>
        /// DefaultFilterSettingEntitiesOverrideRightType
        /// </summary>
        /// <value>The type of the default filter setting entities override right.</value>
        public Rights.RightType DefaultFilterSettingEntitiesOverrideRightType
        {
            get
            {
                return _defaultFilterSettingEntitiesOverrideRightType;
            }

            set
            {
                _defaultFilterSettingEntitiesOverrideRightType = value;
            }
        }

        /// <summary>
        /// DefaultFilterSettingEntities
        /// </summary>
        /// <value>The default filter setting entities.</value>
        public string DefaultFilterSettingEntities
        {
            get
            {
                return _defaultFilterSettingEntities;
            }

            set
            {
                _defaultFilterSettingEntities = value;
            }
        }

        /// <summary>
        /// Contient les paramètres du document.
        /// </summary>
        public DocumentParametersBase DocumentParameters
        {
            get { return _documentParameters; }
            set { _documentParameters = value; }
        }

        /// <summary>
        /// Représente les ids sélectionnés
        /// </summary>
        public List<Guid> SelectedIds
        {
            get { return _selectedIds; }
            set { _selectedIds = value; }
        }

        /// <summary>
        /// Type de document.
        /// </summary>
        public DocumentKinds DocumentKind
        {
            get { return _documentKind; }
            set { _documentKind = value; }
        }

        /// <summary>
        /// L'id de l'année culturale
        /// </summary>
        public Guid HarvestYearId
        {
            get { return _harvestYearId; }
            set { _harvestYearId = value; }
        }

        /// <summary>
        /// Les ids des groupes.
        /// </summary>
        public List<Guid> FarmGroupIds
        {
            get { return _farmGroupIds; }
            set { _farmGroupIds = value; }
        }

        /// <summary>
        /// Liste des ids des exploitations sélectionnées.
        /// </summary>
        public List<Guid> FarmIds
        {
            get { return _farmIds; }
            set { _farmIds = value; }
        }

        /// <summary>
        /// Contient le mainFormatState du module
        /// </summary>
        public MainFormatState MainFormatState
        {
            get { return _mainFormatState; }
            set { _mainFormatState = value; }
        }

        /// <summary>
        /// Contient les colonnes triées du module, aussi bien pour le power view que pour l'impression
        /// </summary>
        public List<SortedColumn> SortColumns
        {
            get { return _sortColumns; }
            set { _sortColumns = value; }
        }

        /// <summary>
        /// Paramètres par défaut du filtre.
        /// </summary>
        public DefaultFilterSettings DefaultFilterSettings
        {
            get { return _defaultFilterSettings; }
            set { _defaultFilterSettings = value; }
        }

        #endregion

        #region Méthodes publiques

        /// <summary>
        /// Initialiser dictionnaire de concepts avec pivot principal.
        /// </summary>
        public DocumentParametersBase InitializeDocumentParametersBase(DocumentPrintingParameters documentPrintingParameters)
        {
            #region Sélection du concept principal

            // The main concept is always LookupFertilizerDeliveryNote with the caller's selected
            // ids; SortedColumns is left null here.
            SelectedConceptParameters selectedConceptParameters = new SelectedConceptParameters
            {
                ReportConceptKind = ReportConceptKinds.LookupFertilizerDeliveryNote,
                SelectedIds = documentPrintingParameters.SelectedIds,
                SortedColumns = null
            };

            #endregion

            #region Sélection des concepts sélectionnés

            DocumentParametersBase documentParameters = new DocumentParametersBase();

            documentParameters.SelectedConceptDictionary = new Dictionary<ReportConceptKinds, SelectedConceptParameters>();
            documentParameters.DataContext = null;
            documentParameters.DocumentIds = new List<Guid>();
            documentParameters.UniqueFieldsParameters = new Lanlavik.PV.Engine.Printing.UniqueFieldsParameters();

            // The dictionary holds only this one concept entry.
            documentParameters.SelectedConceptDictionary.Add(ReportConceptKinds.LookupFertilizerDeliveryNote, selectedConceptParameters);

            // A new settings object is filled field by field, so when LoadData later assigns its
            // properties, the module's or the global settings object keeps its own values; the
            // lists themselves are shared by reference.
            DefaultFilterSettings defaultFilterSettings = new DefaultFilterSettings();

            // The module's own filter wins; the global PVContextManager filter is used only when
            // none was supplied.
            if (DefaultFilterSettings != null)
            {
                defaultFilterSettings.FarmIds = DefaultFilterSettings.FarmIds;
                defaultFilterSettings.HarvestYearId = DefaultFilterSettings.HarvestYearId;
                defaultFilterSettings.CompanyIds = DefaultFilterSettings.CompanyIds;
                defaultFilterSettings.FarmGroupIds = DefaultFilterSettings.FarmGroupIds;
            }
            else
            {
                defaultFilterSettings.FarmIds = PVContextManager.DefaultFilterSettings.FarmIds;
                defaultFilterSettings.HarvestYearId = PVContextManager.DefaultFilterSettings.HarvestYearId;
                defaultFilterSettings.CompanyIds = PVContextManager.DefaultFilterSettings.CompanyIds;
                defaultFilterSettings.FarmGroupIds = PVContextManager.DefaultFilterSettings.FarmGroupIds;
            }
            documentParameters.DefaultFilterSettings = defaultFilterSettings;

            #endregion

            return documentParameters;
        }

        /// <summary>
        /// Charger les données (projections et entité à éditer).
        /// </summary>
        public void LoadData()
        {
            IEnumerable<LookupFertilizerDeliveryNote> lookupFertilizerDeliveryNoteData = null;

            LookupFertilizerDeliveryNoteFilter filter = new LookupFertilizerDeliveryNoteFilter();
            LookupFertilizerDeliveryNoteCollection collection = new LookupFertilizerDeliveryNoteCollection();
            BusinessResult<IEnumerable<LookupFertilizerDeliveryNote>> businessResult = new BusinessResult<IEnumerable<LookupFertilizerDeliveryNote>>();

            // Opened from the delivery note form, the override is granted and shown; from
            // elsewhere it is forbidden and hidden. The zero-selection case below can still force
            // it off.
            if (FromFertilizerDeliveryNoteForm)
            {
                DefaultFilterSettingEntitiesOverrideRightType = Rights.RightType.AccessGranted;

                SelectedEntitiesOverrideVisibility = Visibility.Visible;
            }
            else
            {
                DefaultFilterSettingEntitiesOverrideRightType = Rights.RightType.AccessInterdicted;

                SelectedEntitiesOverrideVisibility = Visibility.Collapsed;
            }

            // Récupération de(s) FarmGroupId(s) pour les exploitations sélectionnées
            if (FarmGroupIds.IsNullOrEmpty() && FarmIds.IsNotNullOrEmpty())
            {
                LookupFarmGroupDataProvider lookupFarmGroupDataProvider = InstanceFor<LookupFarmGroupDataProvider>(LookupFarmGroupDataProvider.Description);
                LookupFarmGroupFilter lookupFarmGroupFilter = new LookupFarmGroupFilter()
                {
                    FarmIds = FarmIds,
                    LoadingLevel = Common.LoadingLevel.NoProperty
                };

                IEnumerable<LookupFarmGroup> lookupFarmGroup = lookupFarmGroupDataProvider.GetEntities(lookupFarmGroupFilter, out BusinessResult businessResultLookup);
                FarmGroupIds = new List<Guid>(lookupFarmGroup.Select(x => x.Id));

                businessResult.Merge(businessResultLookup);
            }

            // Without selected ids, every note matching the year and groups is loaded. With
            // selected ids, the filter loads only those ids.
            if (SelectedIds.IsNullOrEmpty())
            {
                filter.LoadingLevel = Common.LoadingLevel.NoProperty;
            }
            else
            {
                filter.LoadingLevel = Common.LoadingLevel.Id;
                filter.IdsToLoad = new HashSet<Guid>(SelectedIds);
            }

            filter.HarvestYearId = HarvestYearId;
            filter.FarmGroupIds = FarmGroupIds;

            // on seléctionne aucun bon de livraison s'il n'y a pas au moins un groupe d'exploitations.
            if (FarmGroupIds.IsNullOrEmpty())
            {
                CurrentEntities.LoadFrom(collection);
                _selectedIds = new List<Guid>();
            }
            else
            {
                // The earlier result, including what was merged from the farm group lookup, is
                // replaced by the result of this call.
                businessResult = InstanceFor<LookupFertilizerDeliveryNoteDataProvider>(LookupFertilizerDeliveryNoteDataProvider.Description).GetEntities(filter);
                CheckBusinessResult(businessResult);

                lookupFertilizerDeliveryNoteData = businessResult.Value;

                // On violations the list and the selection are left as they were before this call.
                if (!businessResult.HasViolations())
                {
                    foreach (LookupFertilizerDeliveryNote item in lookupFertilizerDeliveryNoteData)
                    {
                        collection.Add(item);
                    }

                    CurrentEntities.LoadFrom(collection);

                    List<Guid> ids = new List<Guid>();

                    foreach (LookupFertilizerDeliveryNote item in collection)
                    {
                        ids.Add(item.Id);
                    }

                    // After a successful load, the selection is every loaded note, so SelectedIds
                    // matches what is displayed.
                    _selectedIds = ids;
                }
            }

            // Message pour les défauts de sélection
            int farmCount = FarmIds == null ? 0 : FarmIds.Count;
            // SelectedIds now holds the ids set just above, so this checks what was actually
            // loaded. Zero farms and nothing loaded forces the override off, whatever the origin
            // form.
            if (farmCount == 0 && SelectedIds.Count == 0)
            {
                DefaultFilterSettingEntitiesOverrideRightType = Rights.RightType.AccessInterdicted;

                SelectedEntitiesOverrideVisibility = Visibility.Collapsed;
                DefaultFilterSettingEntities = ApplicationResources.Instance.GetString("Core.Printing.SelectedFertilizerDeliveryNoteForm.ZeroFarmSelection");
            }
            else if (farmCount == 1)
            {
                if (CurrentEntities.Count <= 1)
                {
                    DefaultFilterSettingEntities = ApplicationResources.Instance.GetString("Core.Printing.SelectedFertilizerDeliveryNoteForm.FarmDeliveryNoteSelection", CurrentEntities.Count.ToString(CultureInfo.CurrentCulture));
                }
                else
                {
                    DefaultFilterSettingEntities = ApplicationResources.Instance.GetString("Core.Printing.SelectedFertilizerDeliveryNoteForm.FarmDeliveriesNoteSelection", CurrentEntities.Count.ToString(CultureInfo.CurrentCulture));
                }
            }
            else
            {
                if (CurrentEntities.Count <= 1)
                {
                    DefaultFilterSettingEntities = ApplicationResources.Instance.GetString("Core.Printing.SelectedFertilizerDeliveryNoteForm.FarmsDeliveryNoteSelection", farmCount.ToString(CultureInfo.CurrentCulture), CurrentEntities.Count.ToString(CultureInfo.CurrentCulture));
                }
                else
                {
                    DefaultFilterSettingEntities = ApplicationResources.Instance.GetString("Core.Printing.SelectedFertilizerDeliveryNoteForm.FarmsDeliveriesNoteSelection", farmCount.ToString(CultureInfo.CurrentCulture), CurrentEntities.Count.ToString(CultureInfo.CurrentCulture));
                }
            }

            // The setters of these properties raise no notification, so the bindings are refreshed
            // explicitly here.
            RaisePropertyChanged("DefaultFilterSettingEntities");
            RaisePropertyChanged("DefaultFilterSettingEntitiesOverrideRightType");
            RaisePropertyChanged("SelectedEntitiesOverrideVisibility");
            // DocumentParameters and its DefaultFilterSettings must already exist, for example
            // from InitializeDocumentParametersBase, or these assignments fail.
            DocumentParameters.DefaultFilterSettings.FarmIds = FarmIds;
            DocumentParameters.DefaultFilterSettings.FarmGroupIds = FarmGroupIds;
            DocumentParameters.DefaultFilterSettings.HarvestYearId = HarvestYearId;

            // En dernier pour que ce soit le dernier avertissement
            CheckBusinessResult(businessResult);
        }

        /// <summary>
        /// Charger les données (projections et entité à éditer) avec les paramètres de filtre par défaut.
        /// </summary>
        /// <param name="defaultFilterSettings">Paramètres de filtre (année culturale, groupes et exploitations).</param>
        public void LoadData(Common.Settings.DefaultFilterSettings defaultFilterSettings)
        {
            // A null argument keeps the current year, groups and farms and reloads with them.
            if (defaultFilterSettings != null)
            {
                HarvestYearId = defaultFilterSettings.HarvestYearId;
                FarmGroupIds = defaultFilterSettings.FarmGroupIds;
                FarmIds = defaultFilterSettings.FarmIds;
                // The selection is emptied so the reload takes every note of the new filter
                // instead of only the previously selected ids.
                SelectedIds = new List<Guid>();
            }

            LoadData();
        }

        #endregion
    }
}
