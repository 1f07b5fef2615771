using System;
using System.ComponentModel;
using System.ServiceModel;

using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Core.BusinessFilter;
using Lanlavik.PV.Common.Wanaka;
using Lanlavik.PV.Core.Wanaka;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Wanaka.WanakaOrderBusinessFilter
{
  /// <summary>
  /// filter for plot fertilizer orders.
  /// </summary>
  public class WanakaOrderFilterView : FilterBaseView<WanakaOrderFilter>
  {
    #region Constructor

    /// <summary>
    /// Define a new instance of WanakaOrderFilterView with default values.
    /// </summary>
    public WanakaOrderFilterView()
    {
    }

    #endregion

    #region PropertyDescriptors

    /// <summary>
    /// Instance description used to retrieve the view using the model.
    /// </summary>
    public static readonly EntityInstanceProperty<WanakaOrderFilter, WanakaOrderFilterView> WanakaOrderFilterViewInstance = new EntityInstanceProperty<WanakaOrderFilter, WanakaOrderFilterView>();

    /// <summary>
    /// Description of the plots.
    /// </summary>
    public static readonly EntityListPrimitiveProperty<WanakaOrderFilter, WanakaOrderFilterView, Guid> PlotIdsProperty = new EntityListPrimitiveProperty<WanakaOrderFilter, WanakaOrderFilterView, Guid>("PlotIds");

    /// <summary>
    /// Description of the offers.
    /// </summary>
    public static readonly EntityListPrimitiveProperty<WanakaOrderFilter, WanakaOrderFilterView, Guid> OfferIdsProperty = new EntityListPrimitiveProperty<WanakaOrderFilter, WanakaOrderFilterView, Guid>(nameof(WanakaOrderFilter.OfferIds));
    #endregion 

    #region Properties

    /// <summary>
    /// Get or set the list of Ids of the selected plots
    /// </summary>
    public IList<Guid> PlotIds
    {
      // Returns the list held by the model; callers may clear it in place rather than replacing
      // it.
      get
      {
        // Values are stored through the property descriptors, so the view and model share the same
        // PlotIds list.
        return GetValue(PlotIdsProperty);
      }
      set
      {
        SetValue(PlotIdsProperty, value);
      }
    }

    /// <summary>
    /// Get or set the list of Ids of the selected offers
    /// </summary>
    public IList<Guid> OfferIds
    {
      // May be null before LoadFilter runs; the module's null checks guard against that.
      get
      {
        // Same storage pattern as PlotIds, backed by OfferIdsProperty.
        return GetValue(OfferIdsProperty);
      }
      set
      {
        SetValue(OfferIdsProperty, value);
      }
    }
    #endregion
  }
}
