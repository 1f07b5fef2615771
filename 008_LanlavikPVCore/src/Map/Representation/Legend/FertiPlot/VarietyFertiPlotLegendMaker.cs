/*
 * Chooses each ferti plot's aspect id and legend label from its variety, looking the nullable
 * VarietyId up in Varieties, which must be set first; a missing or unknown variety gets
 * DefaultAspectId.
 */
using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Core.Fertilizing.InputFerti;
using Lanlavik.PV.Common;

namespace Lanlavik.PV.Core.Map.Representation.Legend.FertiPlot
{
  public class VarietyFertiPlotLegendMaker : FertiPlotLegendMaker
  {
    public Dictionary<Guid, LookupVariety> Varieties { get; set; }

    protected override Guid GetAspectId(FertiPlotView inputItem)
    {
      LookupVariety lookupVariety = null;

      if (inputItem.FertiPlotDescription.VarietyId.HasValue)
      {
        Varieties.TryGetValue(inputItem.FertiPlotDescription.VarietyId.Value, out lookupVariety);
      }

      if (lookupVariety?.Aspect != null)
      {
        return lookupVariety.Aspect.Id;
      }

      return DefaultAspectId;
    }

    protected override string GetLabel(FertiPlotView inputItem)
    {
      LookupVariety lookupVariety = null;

      if (inputItem.FertiPlotDescription.VarietyId.HasValue)
      {
        Varieties.TryGetValue(inputItem.FertiPlotDescription.VarietyId.Value, out lookupVariety);
      }

      // The fallback text is resolved through ResourcesString from a key containing %Activity%,
      // unlike the ApplicationResources lookups of the sibling makers; a found variety shows its
      // Name even without an Aspect.
      if (lookupVariety == null)
      {
        return ResourcesString.GetString("Core.Fertilizing.%Activity%.InputFertiForm.WithoutVariety");
      }

      return lookupVariety.Name;
    }
  }
}
