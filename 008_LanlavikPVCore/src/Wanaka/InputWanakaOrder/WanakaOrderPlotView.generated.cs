#pragma warning disable 1591
using System;
using System.CodeDom.Compiler;

using Lanlavik.Windows.Data;
using Lanlavik.Data;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Wanaka.InputWanakaOrder
{
  public partial class WanakaOrderPlotView
  {
    [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public static readonly EntityInstanceProperty<PV.Common.Wanaka.WanakaOrderPlot, WanakaOrderPlotView> WanakaOrderPlotViewInstance = new EntityInstanceProperty<PV.Common.Wanaka.WanakaOrderPlot, WanakaOrderPlotView>();

    [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public static readonly EntityValueProperty<PV.Common.Wanaka.WanakaOrderPlot, WanakaOrderPlotView, System.Guid> PlotIdProperty = new EntityValueProperty<PV.Common.Wanaka.WanakaOrderPlot, WanakaOrderPlotView, System.Guid>(
      nameof(PlotId));

    [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public static readonly EntityValueProperty<PV.Common.Wanaka.WanakaOrderPlot, WanakaOrderPlotView, System.Nullable<int>> OrganicIntakeFreqIdProperty = new EntityValueProperty<PV.Common.Wanaka.WanakaOrderPlot, WanakaOrderPlotView, System.Nullable<int>>(
      nameof(OrganicIntakeFreqId));

    [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public static readonly EntityValueProperty<PV.Common.Wanaka.WanakaOrderPlot, WanakaOrderPlotView, System.Nullable<int>> MainOrganicFertilizerIdProperty = new EntityValueProperty<PV.Common.Wanaka.WanakaOrderPlot, WanakaOrderPlotView, System.Nullable<int>>(
      nameof(MainOrganicFertilizerId));

    [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public static readonly EntityValueProperty<PV.Common.Wanaka.WanakaOrderPlot, WanakaOrderPlotView, System.Nullable<decimal>> PlotSurfaceProperty = new EntityValueProperty<PV.Common.Wanaka.WanakaOrderPlot, WanakaOrderPlotView, System.Nullable<decimal>>(
      nameof(PlotSurface));

    [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public System.Guid PlotId
    {
      get
      {
        return GetValue(PlotIdProperty);
      }
      set
      {
        SetValue(PlotIdProperty, value);
      }
    }

    [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public System.Nullable<int> OrganicIntakeFreqId
    {
      get
      {
        return GetValue(OrganicIntakeFreqIdProperty);
      }
      set
      {
        SetValue(OrganicIntakeFreqIdProperty, value);
      }
    }

    [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public System.Nullable<int> MainOrganicFertilizerId
    {
      get
      {
        return GetValue(MainOrganicFertilizerIdProperty);
      }
      set
      {
        SetValue(MainOrganicFertilizerIdProperty, value);
      }
    }

    [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    public System.Nullable<decimal> PlotSurface
    {
      get
      {
        return GetValue(PlotSurfaceProperty);
      }
      set
      {
        SetValue(PlotSurfaceProperty, value);
      }
    }
  }
}
#pragma warning restore 1591
