/*
 * Chooses each ferti plot's aspect id and legend label from its city: both overrides parse the
 * plot's string CityId into a Guid and look it up in Cities, which must be set before they run. A
 * missing or unknown city falls back to DefaultAspectId and the WithoutCity text.
 */
using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.List.City;
using Lanlavik.PV.Core.Fertilizing.InputFerti;

namespace Lanlavik.PV.Core.Map.Representation.Legend.FertiPlot
{
  public class CityFertiPlotLegendMaker : FertiPlotLegendMaker
  {
    public Dictionary<Guid, CityPV> Cities { get; set; }

    protected override Guid GetAspectId(FertiPlotView inputItem)
    {
      CityPV city = null;
      // A non-empty CityId that is not GUID text makes the Guid constructor throw FormatException.
      if (!string.IsNullOrEmpty(inputItem.FertiPlotDescription.CityId))
      {
        Cities.TryGetValue(new Guid(inputItem.FertiPlotDescription.CityId), out city);
      }
      if (city?.Aspect != null)
      {
        return city.Aspect.Id;
      }
      return DefaultAspectId;
    }

    protected override string GetLabel(FertiPlotView inputItem)
    {
      CityPV city = null;
      if (!string.IsNullOrEmpty(inputItem.FertiPlotDescription.CityId))
      {
        Cities.TryGetValue(new Guid(inputItem.FertiPlotDescription.CityId), out city);
      }
      if (city == null)
      {
        return ApplicationResources.Instance.GetString("Core.Fertilizing.InputFertiForm.WithoutCity");
      }
      return city.Name;
    }
  }
}
