/*
 * Drives the soil analysis lookup. It loads entries through LookupSoilAnalysisDataProvider, using
 * its own Params.Entity as the filter, and turns each entry into name-and-date text. The add
 * command and the add button's visibility both depend on a footer notifier. The command asks
 * ancestors for the farm group and a cancel flag, opens an InputSoilAnalysisModule in a modal
 * form, and after a confirmed save tells grand-children the new Id. Sort settings from the loaded
 * format state are kept in _sortColumns.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Analysis.SoilAnalysis;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core.Analysis.SoilAnalysis.InputSoilAnalysis;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Rights;

namespace Lanlavik.PV.Core.Analysis.SoilAnalysis
{
  /// <summary>
  /// <see cref="LookupSoilAnalysisModule" /> class.
  /// </summary>
  public class LookupSoilAnalysisModule : UICustomLookupModule<LookupSoilAnalysisModule, LookupSoilAnalysis, LookupSoilAnalysisView, Guid, LookupSoilAnalysisFilter>
  {
    #region fields


    /// <summary>Sort columns.</summary>
    private List<Data.FormatState.SortedColumn> _sortColumns = null;
    #endregion fields

    #region constructor

    /// <summary>Initializes a new instance of the <see cref="LookupSoilAnalysisModule"/> class.</summary>
    /// <inheritdoc cref="UICustomLookupModule{Module,TEntity,TEntityView,TEntityId,TLookupFilter}()"/>
    public LookupSoilAnalysisModule()
    {
      // Sort settings from a saved format state are captured into _sortColumns when the manager
      // loads them.
      this.Manager.LoadFormatState += Manager_LoadFormatState;
    }

    #endregion


    #region properties

    /// <summary>Gets the <see create="ViewCommand" /> AddSoilAnalysisCommand property.</summary>
    public ViewCommand AddSoilAnalysisCommand => GetValue(AddSoilAnalysisCommandProperty);

    /// <summary>The <see create="ViewCommand" /> AddSoilAnalysisCommand property.</summary>
    public static readonly ViewCommandProperty<LookupSoilAnalysisModule> AddSoilAnalysisCommandProperty = new ViewCommandProperty<LookupSoilAnalysisModule>("AddSoilAnalysisCommand", AddSoilAnalysisCommandProperty_Execute);

    #region AddSoilAnalysisCommandProperty

    /// <summary>Called when the AddSoilAnalysisCommand ViewCommand is executed.</summary>
    private static void AddSoilAnalysisCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<LookupSoilAnalysisModule> e)
    {
      var notifierEventArgs = new SoilAnalysisFooterNotifierEventArgs();
      // The first notification goes up to ancestors. They fill in the farm group, whether adding
      // is cancelled and whether the add comes from a plot. Without a farm group, no form opens.
      notifierEventArgs.NotifierLevel = FooterNotifierLevel.Ancestor;

      e.EntityView.InstanceFor(AnalysisFooterNotifierDescriptions.SoilAnalysisFooterNotifierDescription).Notify(notifierEventArgs);

      if (!notifierEventArgs.CancelAdd && !Lanlavik.GuidHelper.IsNullOrEmpty(notifierEventArgs.FarmGroupId))
      {
        var UIModule = new InputSoilAnalysisModule();
        UIModule.IsAddedFromPlot = notifierEventArgs.IsAddedFromPlot;
        UIModule.NewSoilAnalysis(notifierEventArgs);
        InputSoilAnalysisDetailControl view = new InputSoilAnalysisDetailControl()
        {
          DataContext = UIModule.CurrentItems,
        };
        UIModalForm form = new UIModalForm(UIModule, view,
          ApplicationResources.Instance.GetString("Core.Analysis.SoilAnalysis.InputSoilAnalysisForm.NewSoilAnalysisTitle"));

        // The new analysis counts as created only when the dialog returns OK and the current item
        // has a non-empty Id.
        if (form.ShowDialog(false) == Lanlavik.Windows.DialogResult.OK)
        {
          if (UIModule.CurrentItems.CurrentItem != null && UIModule.CurrentItems.CurrentItem.Id != Guid.Empty)
          {
            // The second notification goes down to grand-children and carries the new Id. It
            // reuses the same event args, so earlier answers such as the plot flag travel along.
            notifierEventArgs.NotifierLevel = FooterNotifierLevel.GrandChildren;
            notifierEventArgs.AddedEntityId = UIModule.CurrentItems.CurrentItem.Id;
            e.EntityView.InstanceFor(AnalysisFooterNotifierDescriptions.SoilAnalysisFooterNotifierDescription).Notify(notifierEventArgs);
          }
        }
        // Reset after the dialog closes, whether it was confirmed or not.
        UIModule.IsAddedFromPlot = false;
      }
    }
    #endregion AddSoilAnalysisCommandProperty

    #endregion properties


    #region methods

    /// <summary>
    /// Called when [load format state].
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="Data.FormatStateEventArgs" /> instance containing the event data.</param>
    private void Manager_LoadFormatState(object sender, Windows.Data.FormatStateEventArgs e)
    {

      Data.BusinessResult businessResult = null;

      // The helper reads the sort part of the main format state into _sortColumns and reports
      // problems through businessResult. Any violation there is thrown as a business result.
      FormatStateHelperPV.ApplySortFormatState(e.MainFormatState, ref _sortColumns, ref businessResult);

      if (businessResult.HasViolations())
      {
        this.ThrowBusinessResult(businessResult);
      }
    }

    protected override IEnumerable<LookupSoilAnalysis> LoadEntities()
    {
      // Params.Entity serves as the query filter, so the provider's cache comparison and its farm
      // group filtering apply to this load.
      var result = this.InstanceFor<LookupSoilAnalysisDataProvider>().GetEntities(Params.Entity, out var businessResult);
      ThrowBusinessResult(businessResult);
      return result;
    }

    protected override LookupSoilAnalysis KeyToEntity(Guid key)
    {
      return this.InstanceFor<LookupSoilAnalysisDataProvider>().GetEntity(key);
    }

    protected override string ViewToText(LookupSoilAnalysisView view)
    {
      // The text is the entity's name and its date in the current culture's short date pattern,
      // placed into a localized resource format.
      return ApplicationResources.Instance.GetString("Core.Analysis.SoilAnalysis.InputSoilAnalysisForm.SoilAnalysisNameAndDate",
        view.Entity.Name, string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0:d}", view.Entity.Date));
    }

    /// <summary>Filters the specified query parameters.</summary>
    /// <param name="param">The query parameters.</param>
    /// <param name="options">The query options.</param>
    /// <param name="autocompletion">The text used to autocomplete the search box.</param>
    /// <returns>See <see cref="UILookupModuleBase{Module, TEntity, TEntityView, TEntityId, TLookupFilter, TEntityFilterView}.Filter" /></returns>
    protected override IEnumerable<LookupSoilAnalysisView> Filter(Data.Query.QueryFilterParams param, Data.Query.QueryFilterOptions options, out string autocompletion)
    {
      // The error message is enabled only when the typed criteria reach the configured minimum
      // length. With a minimum of 3, "ab" gives false and "abc" gives true.
      options.WithErrorMessage = param.Criteria.ToString().Length >= Params.Entity.FilterValueMinLength;

      return base.Filter(param, options, out autocompletion);
    }

    #endregion methods

    #region properties for view

    public Visibility CanAddOverrideVisibility
    {
      get
      {
        var notifierEventArgs = new SoilAnalysisFooterNotifierEventArgs();
        notifierEventArgs.NotifierLevel = FooterNotifierLevel.Parent;

        this.InstanceFor(AnalysisFooterNotifierDescriptions.SoilAnalysisFooterNotifierDescription).Notify(notifierEventArgs);

        // Add is visible only when the parent answers CanExecute and the current user holds the
        // creation right checked here; otherwise the button is collapsed. The notification runs on
        // every read of this property.
        if (notifierEventArgs.CanExecute &&
            FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "6"))
        {
          return Visibility.Visible;
        }

        return Visibility.Collapsed;

      }
    }

    #endregion properties for view
  }
}
