/*
 * Backs a lookup of harvest years: entries come from a context-scoped data provider filtered by
 * the lookup parameters and are shown as their year number. Adding a year goes through a footer
 * notifier. The same event args are passed first at the Adding level, and their CanExecute value,
 * read after Notify, decides whether the add dialog opens. After the service saves the new year
 * without violations, the args are sent again at the Added level, carrying the new id and entity.
 * The add button's visibility joins the notifier's CanAdd answer with a creation-right check.
 */
using System;
using System.Windows;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Common.Right;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Lookups;
using Lanlavik.PV.Core.Contracts.List.HarvestYear;

namespace Lanlavik.PV.Core.List.HarvestYear
{
  public class AvailableLookupHarvestYearModule :
    UICustomLookupModule<AvailableLookupHarvestYearModule, LookupHarvestYear, Guid, AvailableLookupHarvestYearFilter>
  {
    public ViewCommand AddHarvestYearCommand { get { return(GetValue<ViewCommand>(AddHarvestYearCommandProperty)); } }
    /// <summary>
    /// The handler is static and gets the module's view through e.EntityView, so it reaches
    /// notifiers and providers only through that view.
    /// </summary>
    public static readonly ViewCommandProperty<AvailableLookupHarvestYearModule> AddHarvestYearCommandProperty = new ViewCommandProperty<AvailableLookupHarvestYearModule>("AddHarvestYearCommand", AddHarvestYearCommandProperty_Execute);
    static void AddHarvestYearCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<AvailableLookupHarvestYearModule> e)
    {
      // One args object serves both notifications, so whatever listeners set at the Adding level
      // is still on it when it is re-sent as Added.
      AvailableHarvestYearFooterNotifierEventArgs availableHarvestYearFooterNotifierEventArgs = new AvailableHarvestYearFooterNotifierEventArgs();
      availableHarvestYearFooterNotifierEventArgs.NotifierLevel = FooterNotifierLevel.Adding;
      e.EntityView.InstanceFor<UINotifier<AvailableHarvestYearFooterNotifierEventArgs>>(ListFooterNotifierDescriptions.AvailableHarvestYearFooterNotifierDescription).Notify(availableHarvestYearFooterNotifierEventArgs);
      if (availableHarvestYearFooterNotifierEventArgs.CanExecute)
      {
        AddHarvestYearForm addHarvestYearForm = new AddHarvestYearForm();
        // Only a Valid dialog result goes on; any other result ends the command without saving or
        // notifying.
        if(addHarvestYearForm.ShowDialog(false) == DialogResult.Valid)
        {
          Lanlavik.PV.Common.List.HarvestYear.HarvestYear addingHarvestYear = addHarvestYearForm.Module.AddingHarvestYear;
          if (addingHarvestYear != null)
          {
            // NavigationMode.None resolves the existing year that the new entry is placed against,
            // which is then loaded; if that entity is null, nothing is saved.
            Guid currentHarvestYearId = e.EntityView.InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).GetHarvestYear(addingHarvestYear.Id, NavigationMode.None);
            LookupHarvestYear currentHarvestYear = e.EntityView.InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).GetEntity(currentHarvestYearId);
            if (currentHarvestYear != null)
            {
              // A year added before a hidden year is saved hidden too: adding 2019 while 2020 has
              // IsVisible 0 stores 2019 with IsVisible 0, while adding 2021 keeps the value from
              // the form.
              if(addingHarvestYear.YearId < currentHarvestYear.YearId &&
                currentHarvestYear.IsVisible == 0)
              {
                addingHarvestYear.IsVisible = 0;
              }
              // The Added notification fires only when the service result has no violations; on
              // violations this handler sends nothing further.
              if (!ServiceProviderHelper<IInputHarvestYearService>.Instance.AddHarvestYear(addingHarvestYear).HasViolations())
              {
                availableHarvestYearFooterNotifierEventArgs.NotifierLevel = FooterNotifierLevel.Added;
                availableHarvestYearFooterNotifierEventArgs.AddedEntityId = addingHarvestYear.Id;
                availableHarvestYearFooterNotifierEventArgs.CreatedHarvestYear = addingHarvestYear;
                e.EntityView.InstanceFor<UINotifier<AvailableHarvestYearFooterNotifierEventArgs>>(ListFooterNotifierDescriptions.AvailableHarvestYearFooterNotifierDescription).Notify(availableHarvestYearFooterNotifierEventArgs);
              }
            }
          }
        }
      }
    }
    /// <summary>
    /// Evaluated on every read, and each read sends a CanAdd notification; it is Visible only when
    /// listeners allow adding and the user holds the creation right on "25".
    /// </summary>
    public Visibility CanAddOverrideVisibility
    {
      get
      {
        AvailableHarvestYearFooterNotifierEventArgs availableHarvestYearFooterNotifierEventArgs = new AvailableHarvestYearFooterNotifierEventArgs();
        availableHarvestYearFooterNotifierEventArgs.NotifierLevel = FooterNotifierLevel.CanAdd;
        this.InstanceFor<UINotifier<AvailableHarvestYearFooterNotifierEventArgs>>(ListFooterNotifierDescriptions.AvailableHarvestYearFooterNotifierDescription).Notify(availableHarvestYearFooterNotifierEventArgs);
        if(availableHarvestYearFooterNotifierEventArgs.CanExecute &&
          FunctionManagerClientHelper.IsRightTypeCreation(Windows.Rights.FunctionManager.Instance, "25"))
        {
          return Visibility.Visible;
        }
        return Visibility.Collapsed;
      }
    }
    protected override LookupHarvestYear KeyToEntity(Guid key)
    {
      return this.InstanceFor<AvailableLookupHarvestYearDataProvider>(AvailableLookupHarvestYearDataProvider.ContextDescription).GetEntity(key);
    }

    /// <summary>
    /// Violations are thrown through ThrowBusinessResult instead of returning whatever entities
    /// came back with them.
    /// </summary>
    protected override System.Collections.Generic.IEnumerable<LookupHarvestYear> LoadEntities()
    {
      BusinessResult entitiesBusinessResult;
      System.Collections.Generic.IEnumerable<LookupHarvestYear> result = this.InstanceFor<AvailableLookupHarvestYearDataProvider>(AvailableLookupHarvestYearDataProvider.ContextDescription).GetEntities(Params.Entity, out entitiesBusinessResult);
      if (entitiesBusinessResult.HasViolations())
      {
        this.ThrowBusinessResult(entitiesBusinessResult);
      }
      return result;
    }

    protected override string ViewToText(Lanlavik.Windows.Data.EntityViewBase<LookupHarvestYear> view)
    {
      // Invariant culture keeps the text a plain number, e.g. 2021 gives "2021" whatever the
      // user's locale.
      return view.Entity.YearId.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }
  }
}
