/*
 * Chooses each ferti plot's aspect id and legend label from its farm. FarmId is looked up in Farms
 * with no check on the id, so Farms must be set before either override runs; an unknown farm gets
 * DefaultAspectId and the WithoutFarm text.
 */
using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.Fertilizing.InputFerti;

namespace Lanlavik.PV.Core.Map.Representation.Legend.FertiPlot
{
  public class FarmFertiPlotLegendMaker : FertiPlotLegendMaker
  {
    public Dictionary<Guid, LookupFarm> Farms { get; set; }

    protected override Guid GetAspectId(FertiPlotView inputItem)
    {
      LookupFarm farm;
      Farms.TryGetValue(inputItem.FertiPlotDescription.FarmId, out farm);
      if (farm?.Aspect != null)
      {
        return farm.Aspect.Id;
      }
      return DefaultAspectId;
    }

    protected override string GetLabel(FertiPlotView inputItem)
    {
      LookupFarm farm;
      Farms.TryGetValue(inputItem.FertiPlotDescription.FarmId, out farm);
      // A known farm without an Aspect still shows its own name.
      if (farm == null)
      {
        return ApplicationResources.Instance.GetString("Core.Fertilizing.InputFertiForm.WithoutFarm");
      }
      return farm.Name;
    }
  }
}
