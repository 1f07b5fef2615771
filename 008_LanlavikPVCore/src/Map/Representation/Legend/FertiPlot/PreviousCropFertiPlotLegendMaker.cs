/*
 * Chooses each ferti plot's aspect id and legend label from its previous crop, looking the
 * nullable PreviousCropId up in PreviousCrops, which must be set first. A missing or unknown crop
 * gets DefaultAspectId and the WithoutPreviousCrop text.
 */
using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Core.Fertilizing.InputFerti;

namespace Lanlavik.PV.Core.Map.Representation.Legend.FertiPlot
{
  public class PreviousCropFertiPlotLegendMaker : FertiPlotLegendMaker
  {
    public Dictionary<Guid, LookupCrop> PreviousCrops { get; set; }

    protected override Guid GetAspectId(FertiPlotView inputItem)
    {
      LookupCrop crop = null;
      if (inputItem.FertiPlotDescription.PreviousCropId.HasValue)
      {
        PreviousCrops.TryGetValue(inputItem.FertiPlotDescription.PreviousCropId.Value, out crop);
      }
      // AspectId is nullable on the crop, so a found crop without one also falls back to
      // DefaultAspectId.
      if (crop?.AspectId != null)
      {
        return crop.AspectId.Value;
      }
      return DefaultAspectId;
    }

    protected override string GetLabel(FertiPlotView inputItem)
    {
      LookupCrop crop = null;
      if (inputItem.FertiPlotDescription.PreviousCropId.HasValue)
      {
        PreviousCrops.TryGetValue(inputItem.FertiPlotDescription.PreviousCropId.Value, out crop);
      }
      // A found crop with a null Name gets the same text.
      if (crop?.Name == null)
      {
        return ApplicationResources.Instance.GetString("Core.Fertilizing.InputFertiForm.WithoutPreviousCrop");
      }
      return crop.Name;
    }
  }
}
