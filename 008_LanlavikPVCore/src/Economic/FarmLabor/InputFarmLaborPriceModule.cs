/*
 * Module behind the farm labor price form. It loads prices from IInputFarmLaborPriceService with
 * the default filter, saves the current item back through the same service, and refuses deletes
 * from its lists. A data-changed notification only sets NeedRefresh; the form reads that flag on
 * its next Loaded event, reloads, and clears it. Static properties supply the rights and header
 * text taken from the function manager. PrintingSelectedIds gives the printer the ThirdId of each
 * selected row.
 */
using System;
using System.Collections.Generic;

using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Economic.FarmLabor;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core.Economic.FarmLabor.InputFarmLabor;
using Lanlavik.PV.Core.Third;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Rights;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Rights;
using Lanlavik.PV.Common.Settings;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Economic.FarmLabor
{
  public class InputFarmLaborPriceModule : PVModule<FarmLaborPrice, FarmLaborPriceView>
  {
    public InputFarmLaborPriceModule()
      : base(UIListModuleOptions.ItemSaveMode, UIModuleBaseOptions.ValidationScopeStable)
    {
      Manager.PreviewCommandCanExecute += Manager_PreviewCommandCanExecute;
      Manager.SaveExecuted += Manager_SaveExecuted;
      InstanceFor(ThirdDataChangedNotifierDescriptions.FarmLaborDataNotifierChangedDescription).Notified += InputFarmLaborPriceModule_Notified;
    }

    /// <summary>
    /// Set by the farm labor data-changed notifier and reset by the form after it reloads.
    /// </summary>
    public bool NeedRefresh { get; set; }

    /// <summary>
    /// Exploitation customers always get WriteReadNoDelete. For other customers, the farm group
    /// right of the ThirdInputFarmLaborSaisieHeuresChantiers function decides: WriteReadNoDelete is
    /// passed through, and any other right becomes WriteReadUpdate.
    /// </summary>
    public static RightType FarmGroupRightType
    {
      get
      {
        if (FunctionManagerClientHelper.GetSolutionCustomerKind() == CustomerKind.Exploitation)
        {
          return RightType.WriteReadNoDelete;
        }

        FarmGroupDisplayInfo farmGroupDisplayInfo = FunctionManagerClientHelper.GetFarmGroupDisplayInfo(FunctionManager.Instance, FunctionTag.ThirdInputFarmLaborSaisieHeuresChantiers);
        if (farmGroupDisplayInfo.FarmGroupRightType == RightType.WriteReadNoDelete)
        {
          return RightType.WriteReadNoDelete;
        }

        return RightType.WriteReadUpdate;
      }
    }

    public static string FarmGroupLabel
    {
      get
      {
        FarmGroupDisplayInfo farmGroupDisplayInfo = FunctionManagerClientHelper.GetFarmGroupDisplayInfo(FunctionManager.Instance, "21");
        return farmGroupDisplayInfo.FarmGroupHeaderLabel;
      }
    }

    #region Events
    private void InputFarmLaborPriceModule_Notified(object sender, DataChangedNotifierEventArgs e)
    {
      NeedRefresh = true;
    }
    #endregion

    #region Manager Specific Methods Implementations
    /// <summary>
    /// Only the current item's UpdatingEntity is sent, wrapped in a one-element collection. On
    /// violations, the item receives the result for display and e.Success is set to false. Without
    /// violations, e.Success is left as it was.
    /// </summary>
    private void Manager_SaveExecuted(object sender, ExecutedEventArgs e)
    {
      IInputFarmLaborPriceService inputFarmLaborPriceService = ServiceProviderHelper<IInputFarmLaborPriceService>.Instance;

      var farmLaborPriceCollection = new FarmLaborPriceCollection();
      farmLaborPriceCollection.Add(CurrentItems.CurrentItem.UpdatingEntity);

      BusinessResult businessResult = inputFarmLaborPriceService.UpdateFarmLaborPrice(farmLaborPriceCollection);

      if (businessResult.HasViolations())
      {
        CurrentItems.CurrentItem.CheckBusinessResult(businessResult);
        e.Success = false;
      }
    }

    /// <summary>
    /// Only the delete command is vetoed here. It is refused for a ListView of
    /// ItemFarmLaborPriceView holding exactly one element, and for any ListView of
    /// FarmLaborPriceView. For any other parameter, CanExecute is left untouched.
    /// </summary>
    private void Manager_PreviewCommandCanExecute(object sender, PreviewCommandEventArgs e)
    {
      if (e.Command != UIModuleManager.DeleteCommand)
        return;
      
      var itemFarmLaborPriceViewCollection = e.Parameter as ListView<ItemFarmLaborPriceView>;
      if (itemFarmLaborPriceViewCollection != null && itemFarmLaborPriceViewCollection.Count == 1)
      {
        e.CanExecute = false;
        return;
      }

      if (e.Parameter is ListView<FarmLaborPriceView>)
      {
        e.CanExecute = false;
      }
    }

    public static string HourlyPriceHeader
    {
      // Formats the price label resource with the solution's main currency symbol.
      get { return ApplicationResources.Instance.GetString("Core.Economic.FarmLabor.InputFarmLaborPriceForm.PriceLabel", FunctionManagerClientHelper.GetSolutionMainCurrencySymbol(FunctionManager.Instance).CurrencySymbol); }
    }
    #endregion


    #region Methods Public
    /// <summary>
    /// CurrentEntities is replaced only when the call succeeded without violations, while
    /// CheckBusinessResult runs in every case so problems are reported. The return value reflects
    /// IsSuccess alone, so a successful call with violations returns true and keeps the previous
    /// entities.
    /// </summary>
    public bool LoadData()
    {
      Wait.ShowWaitStatus();

      BusinessResult<FarmLaborPriceCollection> businessResult = ServiceProviderHelper<IInputFarmLaborPriceService>.Instance.LoadFarmLaborPrices(this.DefaultFilter);
      if (businessResult.IsSuccess && !businessResult.HasViolations())
      {
        this.CurrentEntities.LoadFrom(businessResult.Value);
      }
      CheckBusinessResult(businessResult);

      return businessResult.IsSuccess;
    }

    /// <summary>
    /// Returns an empty list when nothing is selected. A ThirdId shared by several selected rows
    /// appears once per row.
    /// </summary>
    public List<Guid> PrintingSelectedIds()
    {
      List<Guid> guids = new List<Guid>();
      if (!EnumerableHelper.IsNullOrEmpty(this.CurrentItems.SelectedItems))
      {
        foreach (var item in this.CurrentItems.SelectedItems)
        {
          guids.Add(item.ThirdId);
        }
      }

      return guids;
    }
    #endregion

  }
}
