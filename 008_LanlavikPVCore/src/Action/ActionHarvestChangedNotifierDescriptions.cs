/*
 * Exposes two application-scoped notifier descriptions, one for action harvest data changes and
 * one for harvest invoice data changes, each carrying plain EventArgs.
 */
using Lanlavik.ComponentModel;// Namespace of UINotifier
using System;

namespace Lanlavik.PV.Core.Action
{
  public static class ActionHarvestChangedNotifierDescriptions
  {
    #region ActionHarvestDataChangedNotifierDescription
    private static ObjectDescription<UINotifier<EventArgs>> _actionHarvestDataChangedNotifierDescription;

    public static ObjectDescription<UINotifier<EventArgs>> ActionHarvestDataChangedNotifierDescription
    {
      get
      {
        // Created on the first get only, so every later get returns the same description object.
        if (_actionHarvestDataChangedNotifierDescription == null)
          _actionHarvestDataChangedNotifierDescription = new ObjectDescription<UINotifier<EventArgs>>(ObjectScope.Application);
        return _actionHarvestDataChangedNotifierDescription;
      }
    }
    #endregion
    #region HarvestInvoiceDataChangedNotifierDescription
    private static ObjectDescription<UINotifier<EventArgs>> _harvestInvoiceDataChangedNotifierDescription;

    public static ObjectDescription<UINotifier<EventArgs>> HarvestInvoiceDataChangedNotifierDescription
    {
      get
      {
        // Same lazy rule as above, kept in a separate field so the two notifications remain
        // distinct descriptions.
        if (_harvestInvoiceDataChangedNotifierDescription == null)
          _harvestInvoiceDataChangedNotifierDescription = new ObjectDescription<UINotifier<EventArgs>>(ObjectScope.Application);
        return _harvestInvoiceDataChangedNotifierDescription;
      }
    }
    #endregion
  }
}
