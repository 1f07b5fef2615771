/*
 * Adds crop, variety and surface values to the order plot view, read from a lookup plot that is
 * fetched through the module's LookupPlotDataProvider and cached until PlotId changes.
 */
using System;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.Parcels.Plot;


namespace Lanlavik.PV.Core.Wanaka.InputWanakaOrder
{
  public partial class WanakaOrderPlotView : EntityViewBase<PV.Common.Wanaka.WanakaOrderPlot>
  {
    private LookupPlot _lookupPlot;
    private System.Guid _lookupPlotId;

    public LookupPlot LookupPlot
    {
      get
      {
        // Refetches when nothing is cached or PlotId differs from the id of the last fetch.
        if (_lookupPlot == null || _lookupPlotId != PlotId)
        {
          _lookupPlotId = PlotId;
          _lookupPlot = ((IObjectProvider)Module).InstanceFor<LookupPlotDataProvider>(LookupPlotDataProvider.Description).GetEntity(PlotId);
        }

        return _lookupPlot;
      }
      set
      {
        // Keeps _lookupPlotId, so an assigned value is replaced once PlotId differs from it.
        _lookupPlot = value;
      }
    }

    [DependOn(nameof(PlotId))]
    public string CropName
    {
      get
      {
        // Null when no lookup plot is found.
        return LookupPlot?.CropName;
      }
    }

    [DependOn(nameof(PlotId))]
    public string VarietyName
    {
      get
      {
        return LookupPlot?.VarietyName;
      }
    }

    [DependOn(nameof(PlotId))]
    public decimal? Surface
    {
      get
      {
        return LookupPlot?.Surface;
      }
    }
  }
}
