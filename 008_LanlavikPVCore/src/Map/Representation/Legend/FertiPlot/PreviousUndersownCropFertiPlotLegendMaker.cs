/*
 * Chooses each ferti plot's aspect id and legend label from its undersown crop: UndersownCropId is
 * looked up in UndersownCrops, which must be set first, and a missing or unknown crop gets
 * DefaultAspectId and the WithoutPreviousUndersownCrop text.
 */
using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Core.Fertilizing.InputFerti;

namespace Lanlavik.PV.Core.Map.Representation.Legend.FertiPlot
{
  public class PreviousUndersownCropFertiPlotLegendMaker : FertiPlotLegendMaker
  {
    public Dictionary<Guid, LookupCrop> UndersownCrops { get; set; }

    protected override Guid GetAspectId(FertiPlotView inputItem)
    {
      LookupCrop crop = null;
      if (inputItem.FertiPlotDescription.UndersownCropId.HasValue)
      {
        UndersownCrops.TryGetValue(inputItem.FertiPlotDescription.UndersownCropId.Value, out crop);
      }
      // A found crop whose AspectId is null falls back to DefaultAspectId as well.
      if (crop?.AspectId != null)
      {
        return crop.AspectId.Value;
      }
      return DefaultAspectId;
    }

    protected override string GetLabel(FertiPlotView inputItem)
    {
      LookupCrop crop = null;
      if (inputItem.FertiPlotDescription.UndersownCropId.HasValue)
      {
        UndersownCrops.TryGetValue(inputItem.FertiPlotDescription.UndersownCropId.Value, out crop);
      }
      // A crop found with a null Name gets the same text, even though its AspectId may still pick
      // its aspect.
      if (crop?.Name == null)
      {
        return ApplicationResources.Instance.GetString("Core.Fertilizing.InputFertiForm.WithoutPreviousUndersownCrop");
      }
      return crop.Name;
    }
  }
}
