using System;
using System.Collections.Generic;
using System.Linq;

using Lanlavik.Data;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Input;
using Lanlavik.PV;
using Lanlavik.PV.Common.Wanaka;
using Lanlavik.PV.Core.Wanaka.WanakaOrderBusinessFilter;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Lookups.Internal;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.Wanaka.Lookups;
using Lanlavik.PV.Common;

namespace Lanlavik.PV.Core.Wanaka
{
  /// <summary>
  /// Module that handles the business filter for plot fertilizer orders.
  /// </summary>
  public class InputWanakaOrderBusinessFilterModule : UIItemModule<WanakaOrderFilter, WanakaOrderFilterView>, BusinessFilter.IBusinessFilterModule
  {
    /// <summary>
    /// Supplies the harvest year and farm ids that scope the plot lookup; its FilterChanged event
    /// resets the current selections.
    /// </summary>
    public InputDefaultFilterSettingsModule DefaultFilterSettingsModule { get; set; }

    /// <summary>
    /// When set, IsAlive defers to this module, which must then be an InputWanakaOrderModule.
    /// </summary>
    public IPVModule HostModule { get; set; }

    /// <summary>
    /// Used to control the DisplayDataMode of a model module used by the business filter.
    /// </summary>
    public DisplayDataMode CurrentDisplayDataMode { get; set; }

    /// <summary>
    /// Defines the title of our filter
    /// </summary>
    public static string Title
    {
      get
      {
        return ApplicationResources.Instance.GetString("Core.Wanaka.InputWanakaOrderForm.FilterTitle");
      }
    }

    /// <summary>
    /// Initialize a new instance of InputWanakaOrderBusinessFilterModule.
    /// </summary>
    public InputWanakaOrderBusinessFilterModule(ISettingsService settingsService = null) :
      base(UIModuleBaseOptions.NotNotifyEditing, UIModuleBaseOptions.ReadOnly)
    {
      // Subscribes to the static plot lookup events so the plot list is scoped each time the
      // lookup initializes.
      InitLookupEvents();
      DefaultFilterSettingsModule = new InputDefaultFilterSettingsModule(settingsService);
      DefaultFilterSettingsModule.FilterChanged += DefaultFilterSettingsModule_FilterChanged;
    }

    private void DefaultFilterSettingsModule_FilterChanged(object sender, DefaultFilterSettingsChangedEventArgs e)
    {
      DefaultFilterSettingsChanged(e.ChangedFilters);
    }

    /// <summary>
    /// Initializes the event to be called when loading the data in the lookup list.
    /// </summary>
    private void InitLookupEvents()
    {
      // The handler is keyed by PlotIdsProperty, so it only applies to the plot lookup bound to
      // this filter view.
      LookupPlotModule.LookupEvents[WanakaOrderFilterView.PlotIdsProperty].Initialize += WanakaOrderBusinessFilterModule_Initialize;
    }

    /// <summary>
    /// Reads CurrentEntity.DefaultFilterSettings, so LoadFilter must have created CurrentEntity
    /// before the plot lookup opens.
    /// </summary>
    private void WanakaOrderBusinessFilterModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupPlotFilter> e)
    {
      // A module that is no longer alive detaches itself from the static event and leaves the parameters untouched.
      if (!IsAlive)
      {
        LookupPlotModule.LookupEvents[WanakaOrderFilterView.PlotIdsProperty].Initialize -= WanakaOrderBusinessFilterModule_Initialize;
        return;
      }
      e.Params.HarvestYearIds = new List<Guid>() { CurrentEntity.DefaultFilterSettings.HarvestYearId };
      e.Params.LoadingLevel = LoadingLevel.Sort;
      e.Params.FarmIds = CurrentEntity.DefaultFilterSettings.FarmIds; //filtrage des parcelles
      // Plots are restricted to the botanical species of all offers; if the offer call fails or
      // returns null, no species restriction is applied.
      var offersResult = InstanceFor<Lanlavik.PV.Core.Wanaka.Lookups.LookupOfferDataProvider>(Lanlavik.PV.Core.Wanaka.Lookups.LookupOfferDataProvider.Description).GetEntities(new WanakaOfferLookupFilter());
      if (CheckBusinessResult(offersResult) && offersResult.Value != null)
      {
        // SelectMany keeps duplicates, e.g. two offers sharing one species give that id twice in
        // the list.
        e.Params.BotanicalSpeciesIds = offersResult.Value.SelectMany(x => x.BotanicalSpeciesIds).ToList();
      }
      // Production plots are always included; secondary plots are added only when the setting
      // equals 1.
      e.Params.PVPlotKinds = Common.Parcels.Plot.PVPlotKinds.Prod;
      if (SettingsManager.GetSettings<PlotSettings>().IsSecondaryCropsManaged == 1)
      {
        e.Params.PVPlotKinds |= Common.Parcels.Plot.PVPlotKinds.Secondary;
      }
      e.Params.KeepPVPlotKindIds = true;

      // Plots without geometry never appear in this lookup.
      e.Params.OnlyWithGeometry = true;

      // On masque le libellé du type de parcelle
      e.Params.DisplayPlotKindColumn = false;
      //On masque les colonnes ilots - RO
      e.Params.DisplayIsletNameColumn = false;
      e.Params.DisplayIsletCodeColumn = false;
      e.Params.DisplayIsletCodeRoColumn = false;
      e.Params.DisplayCropNameColumn = false;
      e.Params.DisplaySoilKindColumn = false;
      e.Params.DisplayVarietyNameColumn = false;
    }

    /// <summary>
    /// Empty the parameter <see cref="WanakaOrderFilter.PlotIds"/> and the parameters <see cref="WanakaOrderFilter.OfferIds"/> in the filter <see cref="CurrentEntity"/>
    /// </summary>
    public void ClearFilter()
    {
      // Empty or null lists are left as they are; only populated lists are cleared in place.
      if (CurrentEntity.PlotIds != null && CurrentEntity.PlotIds.Any())
      {
        CurrentEntity.PlotIds.Clear();
      }

      if (CurrentEntity.OfferIds != null && CurrentEntity.OfferIds.Any())
      {
        CurrentEntity.OfferIds.Clear();
      }
    }

    public void LoadFilter()
    {
      // CurrentEntity is created once; later calls keep the existing DefaultFilterSettings and
      // only reset the selections to new empty lists.
      if (CurrentEntity == null)
      {
        CurrentEntity = new WanakaOrderFilter() { DefaultFilterSettings = DefaultFilterSettingsModule.CurrentEntity };
      }
      CurrentEntity.PlotIds = new List<Guid>();
      CurrentEntity.OfferIds = new List<Guid>();
    }

    public void SaveFilter()
    {
    }

    public void DefaultFilterSettingsChanged(DefaultFilterSettings defaultFilterSettings)
    {
      CurrentEntity.DefaultFilterSettings = defaultFilterSettings;
      // Drops the cached plot data so the next lookup reloads plots for the new harvest year and
      // farms.
      InstanceFor<LookupPlotDataProvider>(LookupPlotDataProvider.Description).Clear();

      // Selections made under the previous settings are discarded because they may no longer match
      // the new plot scope.
      if (CurrentItem.PlotIds != null && CurrentItem.PlotIds.Any())
      {
        CurrentItem.PlotIds.Clear();
      }

      if (CurrentItem.OfferIds != null && CurrentItem.OfferIds.Any())
      {
        CurrentItem.OfferIds.Clear();
      }
    }

    public override bool IsAlive
    {
      get
      {
        if (HostModule != null)
        {
          // Throws NullReferenceException if HostModule is set but is not an
          // InputWanakaOrderModule.
          return (HostModule as InputWanakaOrderModule).IsAlive;
        }
        return base.IsAlive;
      }
    }
  }
}
