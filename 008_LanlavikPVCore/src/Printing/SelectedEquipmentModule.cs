/*
 * Loads the equipment list for a selected-equipment print and keeps its sort state. LoadData turns
 * SelectedIds into a LookupEquipmentFilter and fills CurrentEntities from
 * LookupEquipmentDataProvider, or leaves the list empty when nothing is selected; the overload
 * taking DefaultFilterSettings first refills SelectedIds from the input equipment service. When
 * the manager loads a format state, sort columns are taken from the printing format state, the
 * caller or the format service, and are written into the incoming format state's columns. A
 * handler on the view's SortDescriptions keeps a private copy of user sorts and reapplies it, with
 * _isSorting blocking re-entry. InitializeDocumentParametersBase builds print parameters for a set
 * of selected ids.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.FormatState;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Equipment;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Equipment;
using Lanlavik.PV.Core.UI;
using Lanlavik.PV.Engine.Printing;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;
using Lanlavik.Rights;
using Lanlavik.Windows;
using Lanlavik.Progiciel.Windows;



namespace Lanlavik.PV.Core.Printing
{
  /// <summary>
  /// Represent a UI shell for the selected equipment printing
  /// </summary>
  public class SelectedEquipmentModule : UIListModule<LookupEquipment, EntityViewBase<LookupEquipment>>, ISelectionModule
  {
    /// <summary>
    /// Null or empty means no selection; LoadData replaces either with an empty list.
    /// </summary>
    private List<Guid> _selectedIds;
    public List<Guid> SelectedIds { get => this._selectedIds; set => this._selectedIds = value; }

    private PV.Engine.Printing.DocumentParametersBase _documentParameters;
    public DocumentParametersBase DocumentParameters { get => this._documentParameters; set => this._documentParameters = value; }

    private Guid _harvestYearId;
    public Guid HarvestYearId { get => this._harvestYearId; set => this._harvestYearId = value; }

    /// <summary>
    /// Declared as a view value property so that CompagnyColumnRightType, marked DependOn IsExport,
    /// is re-evaluated when it changes.
    /// </summary>
    public static readonly ViewValueProperty<SelectedEquipmentModule, bool> IsExportProperty = new ViewValueProperty<SelectedEquipmentModule, bool>("IsExport");
    public bool IsExport { get => this.GetValue<bool>(SelectedEquipmentModule.IsExportProperty); set => this.SetValue(SelectedEquipmentModule.IsExportProperty, value); }

    private DocumentKinds _documentKind;
    public DocumentKinds DocumentKind { get => this._documentKind; set => this._documentKind = value; }

    private MainFormatState _mainFormatState;
    public MainFormatState MainFormatState { get => this._mainFormatState; set => this._mainFormatState = value; }

    private List<SortedColumn> _sortColumns;
    public List<SortedColumn> SortColumns { get => this._sortColumns; set => this._sortColumns = value; }

    private List<Guid> _farmGroupIds;
    public List<Guid> FarmGroupIds { get => _farmGroupIds; set => _farmGroupIds = value; }

    public int ControlWidth { get; set; }

    public bool NotShowCompanyEquipment { get; set; }

    /// <summary>
    /// Returns Deny only in export mode for an ASP customer; every other combination yields
    /// DenyForMasters.
    /// </summary>
    [DependOn(nameof(IsExport))]
    public RightType CompagnyColumnRightType
    {
      get
      {
        if (this.IsExport && FunctionManagerClientHelper.GetSolutionCustomerKind() == CustomerKind.ASP)
        {
          return RightType.Deny;
        }

        return RightType.DenyForMasters;
      }
    }

    #region Constructor

    /// <summary>
    /// Initializes a new instance of the <see cref="SelectedEquipmentModule"/> class.
    /// </summary>
    public SelectedEquipmentModule() : base()
    {
      // Both constructors pass through here, so the format-state and sort handlers are always
      // attached.
      this.Manager.LoadFormatState += new EventHandler<FormatStateEventArgs>(this.Manager_LoadFormatState);
      ((INotifyCollectionChanged)this.CurrentItems.SortDescriptions).CollectionChanged += this.SelectedEquipmentModule_CollectionChanged;
    }

    #region Constructor

    /// <summary>
    /// Initializes a new instance of the <see cref="SelectedEquipmentModule"/> class.
    /// </summary>
    public SelectedEquipmentModule(MainFormatState mainFormatState) : this()
    {
      // Read by Manager_LoadFormatState to derive the initial sort columns.
      MainFormatState = mainFormatState;
    }

    #endregion
    #endregion

    /// <summary>
    /// Reloads CurrentEntities from SelectedIds; with no selection it loads an empty list and makes
    /// no provider call.
    /// </summary>
    public void LoadData()
    {
      BusinessResult result = new BusinessResult();
      IEnumerable<LookupEquipment> lookupEquipmentEnumerable = null;

      var collection = new LookupEquipmentCollection();
      var filter = new LookupEquipmentFilter();

      // With ids, the Committed level plus IdsToLoad limits the query to exactly those equipments.
      if (this.SelectedIds.IsNullOrEmpty())
      {
        filter.LoadingLevel = LoadingLevel.ToLoad;
      }
      else
      {
        filter.LoadingLevel = LoadingLevel.Committed;
        filter.IdsToLoad = new HashSet<Guid>(this.SelectedIds);
      }

      filter.HarvestYearId = this.HarvestYearId;

      if (this.NotShowCompanyEquipment)
      {
        NotShowCompanyInfilter(filter);
      }

      // An empty selection yields an empty list and a non-null, empty SelectedIds, which the
      // form's lookup code relies on.
      if (this.SelectedIds.IsNullOrEmpty())
      {
        this.CurrentEntities.LoadFrom(collection);
        this._selectedIds = new List<Guid>();
      }
      else
      {
        LookupEquipmentDataProvider dataProvider = this.InstanceFor<LookupEquipmentDataProvider>();
        lookupEquipmentEnumerable = dataProvider.GetEntities(filter, out result);

        // On violations CurrentEntities keeps its previous content and the result is thrown below.
        if (!result.HasViolations())
        {
          foreach (LookupEquipment item in lookupEquipmentEnumerable)
          {
            collection.Add(item);
          }

          this.CurrentEntities.LoadFrom(collection);

          if (this._selectedIds.IsNullOrEmpty())
          {
            List<Guid> ids = new List<Guid>();
            foreach (LookupEquipment item in collection)
            {
              ids.Add(item.Id);
            }
            this._selectedIds = ids;
          }
        }
      }

      // On the empty-selection path result is still the fresh BusinessResult, so only a provider
      // failure reaches this throw.
      if (result.HasViolations())
      {
        this.ThrowBusinessResult(result);
      }
    }

    /// <summary>
    /// Static so the form's lookup Initialize handler can apply the same restriction: company names
    /// denied and InputKind widened to All.
    /// </summary>
    public static void NotShowCompanyInfilter(LookupEquipmentFilter filter)
    {
      filter.CompanyNameOverrideRightType = RightType.Deny;
      filter.InputKind = InputKinds.All;
    }

    /// <summary>
    /// With settings, SelectedIds becomes the ids of the unreported equipment matching them;
    /// LoadData runs in every case, including null settings.
    /// </summary>
    public void LoadData(DefaultFilterSettings defaultFilterSettings)
    {
      if (defaultFilterSettings != null)
      {
        EquipmentFilter selectedIdFilter = new EquipmentFilter
        {
          EquipmentMode = EquipmentMode.UnReported,
          EquipmentInfoLevels = EquipmentInfoLevels.None,
          DefaultFilterSettings = defaultFilterSettings
        };

        BusinessResult<EquipmentCollection> selectedEquipment = ServiceProviderHelper<IInputEquipmentService>.Instance.LoadEquipments(selectedIdFilter);

        // SelectedIds is replaced only when the call passes CheckBusinessResult, has no violations
        // and returns a collection; an empty collection gives an empty list, which LoadData treats
        // as no selection, and a failure keeps the previous ids.
        if (this.CheckBusinessResult(selectedEquipment) && !selectedEquipment.HasViolations() && selectedEquipment.Value != null)
        {
          this.SelectedIds = new List<Guid>();
          foreach (var selectedEq in selectedEquipment.Value)
          {
            this.SelectedIds.Add(selectedEq.Id);
          }
        }
      }
      this.LoadData();
    }
    /// <summary>
    /// With a printing format state, its sorted columns are re-read on every load, yielding null
    /// when none is sorted so that ApplySortFormatState queries the format service; without one,
    /// _sortColumns keeps its prior value.
    /// </summary>
    private void Manager_LoadFormatState(object sender, FormatStateEventArgs e)
    {
      if (this.MainFormatState != null)
      {
        this._sortColumns = this.InitSortedColumns(this.MainFormatState);
      }

      this._sortColumns = this.ApplySortFormatState(e.MainFormatState, this.MainFormatState, this._sortColumns, out BusinessResult businessResult);
      this.CheckBusinessResult(businessResult);
    }

    /// <summary>
    /// Picks the sort list from three sources: with no printing format state, the service's sort
    /// for "xFarmEquipmentForm"; with one but null sortColumns, the service's sort for its IdForm;
    /// otherwise a copy of sortColumns. businessResult stays empty when no service call is made.
    /// </summary>
    public List<SortedColumn> ApplySortFormatState(Lanlavik.Data.FormatState.MainFormatState inputMainFormatState, MainFormatState printingMainFormatState, List<SortedColumn> sortColumns, out BusinessResult businessResult)
    {
      List<SortedColumn> sortColumnList = new List<SortedColumn>();
      businessResult = new BusinessResult();

      if (printingMainFormatState is null)
      {
        sortColumnList = ServiceProviderHelper<IFormatService>.Instance.GetSortLookupFormat(PVContextManager.CurrentSettingMode, "xFarmEquipmentForm", out businessResult);
      }
      else
      {
        if (sortColumns is null)
        {
          sortColumnList = ServiceProviderHelper<IFormatService>.Instance.GetSortLookupFormat(PVContextManager.CurrentSettingMode, printingMainFormatState.IdForm, out businessResult);
        }
        else
        {
          sortColumnList.AddRange(sortColumns);
        }
      }

      // FormatHelperApplySort changes inputMainFormatState in place; an empty list leaves it
      // untouched.
      if (sortColumnList.Count > 0)
      {
        printingMainFormatState = this.FormatHelperApplySort(inputMainFormatState, sortColumnList);
      }

      return sortColumnList;
    }
    /// <summary>
    /// For every grid or combo-box format state, marks each column visible and copies SortOrder and
    /// direction from the sort column with the same name. For example, a sort entry Code, order 1,
    /// Desc gives column Code SortOrder 1 and Descending. Columns with no match keep their current
    /// sort, a repeated name lets the last entry win, and actualFormat must be non-null.
    /// </summary>
    public MainFormatState FormatHelperApplySort(MainFormatState actualFormat, List<SortedColumn> sortColumns)
    {
      for (int i = 0; i < actualFormat.FormatStates.Count; i++)
      {
        if ((actualFormat.FormatStates[i] is DisplayDataItemsControlFormatState) || (actualFormat.FormatStates[i] is UIComboBoxControlFormatState))
        {
          IList<ExtendedDataGridColumnFormatState> column;
          if (actualFormat.FormatStates[i] is DisplayDataItemsControlFormatState)
          {
            column = ((DisplayDataItemsControlFormatState)actualFormat.FormatStates[i]).ColumnFormatStates;
          }
          else
          {
            column = ((UIComboBoxControlFormatState)actualFormat.FormatStates[i]).ColumnFormatStates;
          }

          for (int j = 0; j < column.Count; j++)
          {
            column[j].IsVisible = true;

            for (int z = 0; z < sortColumns.Count; z++)
            {
              if (column[j].Name == sortColumns[z].Name)
              {
                column[j].SortOrder = sortColumns[z].SortOrder;
                column[j].SortDirection = sortColumns[z].Direction == SortDirection.Asc ? ListSortDirection.Ascending : ListSortDirection.Descending;
              }
            }
          }
        }
      }

      return actualFormat;
    }

    /// <summary>
    /// Collects each grid or combo-box column with a non-null SortDirection as a SortedColumn,
    /// ordered by SortOrder. Columns A (order 2, ascending) and B (order 1, descending) give B Desc
    /// then A Asc. Returns null, not an empty list, when the state is null or no column is sorted.
    /// </summary>
    public List<Lanlavik.Data.FormatState.SortedColumn> InitSortedColumns(Lanlavik.Data.FormatState.MainFormatState mainFormatState)
    {
      List<Lanlavik.Data.FormatState.SortedColumn> returnValue = null;
      List<Lanlavik.Data.FormatState.SortedColumn> returnValueResult = null;
      if (mainFormatState == null)
      {
        return returnValue;
      }
      for (int i = 0; i < mainFormatState.FormatStates.Count; i++)
      {
        if ((mainFormatState.FormatStates[i] is Lanlavik.Data.FormatState.DisplayDataItemsControlFormatState) || (mainFormatState.FormatStates[i] is Lanlavik.Data.FormatState.UIComboBoxControlFormatState))
        {
          System.Collections.Generic.IList<Lanlavik.Data.FormatState.ExtendedDataGridColumnFormatState> column;
          if (mainFormatState.FormatStates[i] is Lanlavik.Data.FormatState.DisplayDataItemsControlFormatState)
          {
            column = ((Lanlavik.Data.FormatState.DisplayDataItemsControlFormatState)mainFormatState.FormatStates[i]).ColumnFormatStates;
          }
          else
          {
            column = ((Lanlavik.Data.FormatState.UIComboBoxControlFormatState)mainFormatState.FormatStates[i]).ColumnFormatStates;
          }

          for (int j = 0; j < column.Count; j++)
          {
            if (column[j].SortDirection != null)
            {
              if (returnValue == null)
              {
                returnValue = new System.Collections.Generic.List<Lanlavik.Data.FormatState.SortedColumn>();

              }
              Lanlavik.Data.FormatState.SortedColumn sortedColumn = new Lanlavik.Data.FormatState.SortedColumn()
              {
                Name = column[j].Name,
                SortOrder = column[j].SortOrder,
                Direction = column[j].SortDirection == System.ComponentModel.ListSortDirection.Ascending ? Lanlavik.Data.FormatState.SortDirection.Asc : Lanlavik.Data.FormatState.SortDirection.Desc,
              };
              returnValue.Add(sortedColumn);
            }
          }
        }
      }

      if (returnValue != null)
      {
        returnValueResult = new System.Collections.Generic.List<Lanlavik.Data.FormatState.SortedColumn>();
        // OrderBy is stable, so columns sharing a SortOrder keep the order in which they were
        // found.
        foreach (Lanlavik.Data.FormatState.SortedColumn item in returnValue.OrderBy(delegate (Lanlavik.Data.FormatState.SortedColumn item)
        {
          return item.SortOrder;
        }))
        {
          returnValueResult.Add(item);
        }
        return returnValueResult;
      }

      return returnValue;
    }

    /// <summary>
    /// Holds the sorts last set by the user; AddSort restores this copy into the view.
    /// </summary>
    private SortDescriptionCollection _currentSortDescriptions;
    /// <summary>
    /// True while AddSort rewrites the view's SortDescriptions, so the change events it raises are
    /// ignored.
    /// </summary>
    private bool _isSorting = false;

    /// <summary>
    /// Tracks user sort changes: Reset clears the saved copy and Add appends only the first new
    /// item, while other actions leave the copy unchanged. When the view still has any sort,
    /// AddSort then reapplies the copy.
    /// </summary>
    private void SelectedEquipmentModule_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      if (this._currentSortDescriptions == null)
      {
        this._currentSortDescriptions = new SortDescriptionCollection();
      }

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

        if (this.CurrentItems.SortDescriptions.Count > 0)
        {
          this.AddSort();
        }
      }
    }

    /// <summary>
    /// A non-empty saved copy replaces the view's sorts; an empty copy is instead filled from the
    /// view's current sorts. DeferRefresh makes the view refresh once, when the using block ends,
    /// rather than after each change.
    /// </summary>
    public void AddSort()
    {
      this._isSorting = true;
      using (this.CurrentItems.DeferRefresh())
      {
        if (this._currentSortDescriptions == null)
        {
          this._currentSortDescriptions = new SortDescriptionCollection();
        }

        if (this._currentSortDescriptions.Count > 0)
        {
          this.CurrentItems.SortDescriptions.Clear();

          foreach (SortDescription d in this._currentSortDescriptions)
          {
            this.CurrentItems.SortDescriptions.Add(d);
          }
        }
        else
        {
          this._currentSortDescriptions.Clear();

          foreach (SortDescription d in this.CurrentItems.SortDescriptions)
          {
            _currentSortDescriptions.Add(d);
          }
        }
      }
      this._isSorting = false;
    }

    /// <summary>
    /// Builds print parameters with only a SelectedEquipment concept carrying the given ids, no
    /// sorted columns, no data context and an empty DocumentIds list.
    /// </summary>
    public DocumentParametersBase InitializeDocumentParametersBase(DocumentPrintingParameters documentPrintingParameters)
    {
      SelectedConceptParameters selectedConceptParameters = new SelectedConceptParameters()
      {
        ReportConceptKind = ReportConceptKinds.SelectedEquipment,
        SelectedIds = documentPrintingParameters.SelectedIds,
        SortedColumns = null
      };

      DocumentParametersBase documentParameters = new DocumentParametersBase();

      documentParameters.SelectedConceptDictionary = new Dictionary<ReportConceptKinds, SelectedConceptParameters>();

      documentParameters.DataContext = null;

      documentParameters.DocumentIds = new List<Guid>();
      documentParameters.UniqueFieldsParameters = new UniqueFieldsParameters();

      documentParameters.SelectedConceptDictionary.Add(ReportConceptKinds.SelectedEquipment, selectedConceptParameters);

      // The cast requires InputFilter to be an EquipmentFilter; its DefaultFilterSettings are used
      // when present.
      EquipmentFilter filter = Lanlavik.Data.CloneableManager.DeepCopy((EquipmentFilter)documentPrintingParameters.InputFilter);
      DefaultFilterSettings defaultFilterSettings = new DefaultFilterSettings();

      // se baser sur les filtres pour les arbres ou si l'on vient d'un contextuel
      if (filter != null && filter.DefaultFilterSettings != null)
      {
        defaultFilterSettings.FarmIds = filter.DefaultFilterSettings.FarmIds;
        defaultFilterSettings.HarvestYearId = filter.DefaultFilterSettings.HarvestYearId;
        defaultFilterSettings.CompanyIds = filter.DefaultFilterSettings.CompanyIds;
        defaultFilterSettings.FarmGroupIds = filter.DefaultFilterSettings.FarmGroupIds;
      }
      else
      {
        // With no filter settings on the input, the four values come from the global context
        // defaults instead.
        defaultFilterSettings.FarmIds = PVContextManager.DefaultFilterSettings.FarmIds;
        defaultFilterSettings.HarvestYearId = PVContextManager.DefaultFilterSettings.HarvestYearId;
        defaultFilterSettings.CompanyIds = PVContextManager.DefaultFilterSettings.CompanyIds;
        defaultFilterSettings.FarmGroupIds = PVContextManager.DefaultFilterSettings.FarmGroupIds;
      }

      documentParameters.DefaultFilterSettings = defaultFilterSettings;

      return documentParameters;
    }
  }
}
