/*
 * Shared base for the ferti plot legend makers: subclasses supply GetAspectId and GetLabel from
 * their own lookup dictionaries, while this class takes the surface from the plot's PlotSurfaces
 * and reports every plot as a polygon.
 */
using System;
using System.Globalization;
using System.Linq;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Core.Fertilizing.InputFerti;
using Lanlavik.PV.Core.Settings;

namespace Lanlavik.PV.Core.Map.Representation.Legend.FertiPlot
{
  public abstract class FertiPlotLegendMaker : LegendMaker<FertiPlotView>
  {
    /// <summary>
    /// Calls SettingsManager.GetSettings on every access.
    /// </summary>
    public static UnitSettings UnitSettings
    {
      get { return SettingsManager.GetSettings<UnitSettings>(); }
    }

    /// <summary>
    /// Hides the base DecimalNumber; yields the DecimalNumber of the first surface unit whose
    /// PlotKindId matches the Ferti kind, or 0 when none matches.
    /// </summary>
    public static new int DecimalNumber
    {
      get
      {
        PlotKindSurfaceUnit item = UnitSettings.PlotKindSurfaceUnitCollection.FirstOrDefault(
            delegate (PlotKindSurfaceUnit plot)
            {
              return plot.PlotKindId == Convert.ToInt32(EnumHelperPV.StringValueOf(PlotKindSurfaceUnitType.Ferti), CultureInfo.CurrentCulture);
            }
        );
        if (item == null)
          return 0;
        return item.DecimalNumber;
      }
    }

    protected abstract override Guid GetAspectId(FertiPlotView inputItem);

    protected override decimal GetSurface(FertiPlotView inputItem)
    {
      return inputItem.PlotSurfaces.Surface.Value;
    }

    protected override GeometryType GetGeometryType(FertiPlotView inputItem)
    {
      return GeometryType.Polygon;
    }

    protected abstract override string GetLabel(FertiPlotView inputItem);
  }
}
