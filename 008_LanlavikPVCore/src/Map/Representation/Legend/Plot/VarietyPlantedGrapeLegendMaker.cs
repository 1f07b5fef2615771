/*
 * Chooses each planted grape entry's aspect id and legend label from its variety, looking
 * VarietyId up in Varieties, which must be set first. An absent, empty or unknown VarietyId gets
 * DefaultAspectId and the WithoutVariety text.
 */
using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Core.Parcels.Plot.InputPlantedGrape;

namespace Lanlavik.PV.Core.Map.Representation.Legend.Plot
{
  public class VarietyPlantedGrapeLegendMaker : PlantedGrapeLegendMaker
  {
    public Dictionary<Guid, LookupVariety> Varieties { get; set; }

    protected override Guid GetAspectId(PlantedGrapeView inputItem)
    {
      LookupVariety lookupVariety = null;

      if (inputItem.VarietyId.HasValue)
      {
        // Guid.Empty is treated like a missing variety and skips the dictionary lookup.
        if (!GuidHelper.IsEqual(inputItem.VarietyId.Value, Guid.Empty))
        {
          Varieties.TryGetValue(inputItem.VarietyId.Value, out lookupVariety);
        }
      }

      if (lookupVariety?.Aspect != null)
      {
        return lookupVariety.Aspect.Id;
      }

      return DefaultAspectId;
    }

    protected override string GetLabel(PlantedGrapeView inputItem)
    {
      // Checked before reading VarietyId.Value, which would throw on a null id.
      if (!inputItem.VarietyId.HasValue)
      {
        return ApplicationResources.Instance.GetString("Core.Parcels.Plot.%Activity%.InputPlantedGrapeForm.WithoutVariety");
      }

      LookupVariety lookupVariety = null;

      if (!GuidHelper.IsEqual(inputItem.VarietyId.Value, Guid.Empty))
      {
        Varieties.TryGetValue(inputItem.VarietyId.Value, out lookupVariety);
      }

      // Reached for both an empty id and an id not in Varieties.
      if (lookupVariety == null)
      {
        return ApplicationResources.Instance.GetString("Core.Parcels.Plot.%Activity%.InputPlantedGrapeForm.WithoutVariety");
      }

      return lookupVariety.Name;
    }
  }
}
