/*
 * Supplies the filter panel that narrows a map's SIE records by islet, SIE kind and IAE kind,
 * scoped by farms and harvest year taken from the injected default filter settings module. The
 * constructor wires the three lookups' initialize events, the filter view's initialized event, a
 * notifier and the settings module's change event. When settings change or the view initializes,
 * the farm count is refreshed, and that count drives IsletRightType. LoadFilter must run before
 * the filter is used, because it creates CurrentEntity when none exists and resets its lists.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Map.SIE;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Islet;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.BusinessFilter;
using Lanlavik.PV.Core.Map.SIE.InputSIE;
using Lanlavik.PV.Core.Parcels;
using Lanlavik.PV.Core.Parcels.Islet;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Rights;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Rights;

namespace Lanlavik.PV.Core.Map.SIE
{
  public class SIEBusinessFilterModule : UIItemModule<SIEFilter, SIEFilterView>, IBusinessFilterModule
  {
    private bool _isLoad;
    public static readonly ViewValueProperty<SIEBusinessFilterModule, int> DefaultFilterSettingsFarmIdsCountProperty = new ViewValueProperty<SIEBusinessFilterModule, int>("DefaultFilterSettingsFarmIdsCount");

    public InputDefaultFilterSettingsModule DefaultFilterSettingsModule { get; set; }

    public SIEBusinessFilterModule(InputDefaultFilterSettingsModule defaultFilterSettingsModule)
      : base(Lanlavik.Windows.Data.UIModuleBaseOptions.NotNotifyEditing, Lanlavik.Windows.Data.UIModuleBaseOptions.ReadOnly)
    {
      // The same handler name is overloaded on the event-args type, so each lookup gets the
      // overload that matches its query or filter type.
      LookupIsletModule.LookupEvents[SIEFilterView.IsletIdsProperty].Initialize += SIEBusinessFilterModule_Initialize;
      LookupSIEKindModule.LookupEvents[SIEFilterView.SIEKindIdsProperty].Initialize += SIEBusinessFilterModule_Initialize;
      LookupIAEKindModule.LookupEvents[SIEFilterView.IAEKindIdsProperty].Initialize += SIEBusinessFilterModule_Initialize;

      FilterBaseView<SIEFilter>.FilterBaseViewInstance.Initialized += FilterBaseViewInstance_Initialized;

      // When the SIE business filter is notified, the islet lookup's data provider is cleared.
      InstanceFor<UINotifier<SIEBusinessFilterNotifierEventArgs>>(ParcelsBusinessFilterNotifierDescriptions.SieBusinessFilterNotifierDescription).Notified += SIEBusinessFilterModule_Notified;
      DefaultFilterSettingsModule = defaultFilterSettingsModule;
      DefaultFilterSettingsModule.FilterChanged += DefaultFilterSettingsModule_FilterChanged;
    }

    private void SIEBusinessFilterModule_Notified(object sender, SIEBusinessFilterNotifierEventArgs e)
    {
      InstanceFor<LookupIsletDataProvider>(LookupIsletDataProvider.Description).Clear();
    }

    private void DefaultFilterSettingsModule_FilterChanged(object sender, DefaultFilterSettingsChangedEventArgs e)
    {
      DefaultFilterSettingsChanged(e.ChangedFilters);
    }

    public int DefaultFilterSettingsFarmIdsCount
    {
      get
      {
        return GetValue(DefaultFilterSettingsFarmIdsCountProperty);
      }
      set
      {
        SetValue(DefaultFilterSettingsFarmIdsCountProperty, value);
      }
    }

    /// <summary>
    /// Restricts islets to the default settings' farms and harvest year and to islets used by SIE,
    /// with adding disabled. Only a view-triggered load asks for complete data and preselects the
    /// islets already in the filter.
    /// </summary>
    private void SIEBusinessFilterModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupIsletQuery> e)
    {
      e.Params.FarmIds = DefaultFilterSettingsModule.CurrentEntity.FarmIds;
      e.Params.HarvestYearId = DefaultFilterSettingsModule.CurrentEntity.HarvestYearId;
      e.Params.UsedSIEOnly = true;
      e.Params.CanUserAddIslet = false;
      if(e.CurrentTrigger == InitializeTrigger.View)
      {
        e.Params.LoadingLevel = LoadingLevel.Complete;
        if(CurrentEntity.IsletIds != null)
        {
          // Copies into a HashSet, so duplicate islet ids appear once.
          e.Params.SelectedKeys = new HashSet<Guid>(CurrentEntity.IsletIds);
        }
      }
    }

    void SIEBusinessFilterModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupSIEKindFilter> e)
    {
      e.Params.SIEKindSheet = SIEKindSheet.SIE;
    }

    void SIEBusinessFilterModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupIAEKindFilter> e)
    {
      e.Params.SIEKindSheet = SIEKindSheet.SIE;
      e.Params.ShowVisible = true;
      e.Params.ShowHidden = false;
    }

    /// <summary>
    /// Defers to the host module when one is set; the cast throws InvalidCastException if the host
    /// does not implement IIsAliveProvider.
    /// </summary>
    public override bool IsAlive
    {
      get
      {
        if (HostModule != null)
        {
          return ((IIsAliveProvider)HostModule).IsAlive;
        }
        return base.IsAlive;
      }
    }

    /// <summary>
    /// DependOn ties this value to the farm count, so the right is re-evaluated when the count
    /// changes.
    /// </summary>
    [DependOn("DefaultFilterSettingsFarmIdsCount")]
    public RightType IsletRightType
    {
      get
      {
        // No function right returns None before the farm count is looked at. Otherwise exactly one
        // farm gives Write, and 0 or 2 farms give Read.
        if (FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "24"))
        {
          return RightType.None;
        }

        if (DefaultFilterSettingsFarmIdsCount == 1)
        {
          return RightType.Write;
        }
        else
        {
          return RightType.Read;
        }
      }
    }

    private void FilterBaseViewInstance_Initialized(object sender, EntityInstancePropertyInitializedEventArgs<SIEFilter, FilterBaseView<SIEFilter>> e)
    {
      // A save-triggered initialization leaves the farm count as it is.
      if (e.Trigger == EntityInstancePropertyInitializedTrigger.Save)
      {
        return;
      }
      DefaultFilterSettingsFarmIdsCount = DefaultFilterSettingsModule.CurrentEntity.FarmIds.Count;
    }

    /// <summary>
    /// Lists are emptied in place rather than replaced. The edit is committed only when validation
    /// for the current culture passes.
    /// </summary>
    public void ClearFilter()
    {
      if (CurrentItem.IsletIds != null)
      {
        CurrentItem.IsletIds.Clear();
      }
      if (CurrentItem.SIEKindIds != null)
      {
        CurrentItem.SIEKindIds.Clear();
      }
      if (CurrentItem.IAEKindIds != null)
      {
        CurrentItem.IAEKindIds.Clear();
      }
      if (Validate(CultureInfo.CurrentCulture))
      {
        EndEdit();
      }
    }

    /// <summary>
    /// The _isLoad guard makes initialization run once; later calls return at once.
    /// </summary>
    public void LoadFilter()
    {
      if (_isLoad)
      {
        return;
      }
      _isLoad = true;
      InitializeAdditionalFilter();
    }

    private void InitializeAdditionalFilter()
    {
      if (CurrentEntity == null)
      {
        CurrentEntity = new SIEFilter();
        CurrentEntity.DefaultFilterSettings = DefaultFilterSettingsModule.CurrentEntity;
      }
      // IsletIds and SIEKindIds are replaced with empty lists even when the entity already
      // existed.
      CurrentEntity.IsletIds = new List<Guid>();
      CurrentEntity.SIEKindIds = new List<int>();
    }

    public void SaveFilter()
    {
    }

    public IPVModule HostModule
    {
      get;
      set;
    }

    public void DefaultFilterSettingsChanged(DefaultFilterSettings defaultFilterSettings)
    {
      this.CurrentEntity.DefaultFilterSettings = defaultFilterSettings;
      // The count is read from the settings module rather than from the argument.
      DefaultFilterSettingsFarmIdsCount = DefaultFilterSettingsModule.CurrentEntity.FarmIds.Count;
      // Selected islets are dropped because the islet lookup is scoped by FarmIds, which may have
      // changed.
      if (this.CurrentItem.IsletIds != null)
      {
        this.CurrentItem.IsletIds.Clear();
      }
    }
  }

  public class SIEBusinessFilterNotifierEventArgs : BusinessFilterNotifierEventArgs
  {
  }
}
