/*
 * Chooses each ferti plot's aspect id and legend label from its crop, looking the nullable CropId
 * up in Crops, which must be set before the overrides run. A plot with no crop, or a crop missing
 * from the dictionary, gets DefaultAspectId and the WithoutCrop text.
 */
using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Core.Fertilizing.InputFerti;

namespace Lanlavik.PV.Core.Map.Representation.Legend.FertiPlot
{
  public class CropFertiPlotLegendMaker : FertiPlotLegendMaker
  {
    public Dictionary<Guid, LookupCrop> Crops { get; set; }

    protected override Guid GetAspectId(FertiPlotView inputItem)
    {
      LookupCrop crop = null;
      if (inputItem.FertiPlotDescription.CropId.HasValue)
      {
        Crops.TryGetValue(inputItem.FertiPlotDescription.CropId.Value, out crop);
      }
      if (crop?.AspectId != null)
      {
        return crop.AspectId.Value;
      }
      return DefaultAspectId;
    }

    protected override string GetLabel(FertiPlotView inputItem)
    {
      LookupCrop crop = null;
      if (inputItem.FertiPlotDescription.CropId.HasValue)
      {
        Crops.TryGetValue(inputItem.FertiPlotDescription.CropId.Value, out crop);
      }
      // A crop that is found but has a null Name also gets the WithoutCrop text.
      if (crop?.Name == null)
      {
        return ApplicationResources.Instance.GetString("Core.Fertilizing.InputFertiForm.WithoutCrop");
      }
      return crop.Name;
    }
  }
}
