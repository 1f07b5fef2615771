/*
 * Chooses each ferti plot's aspect id and legend label from its soil kind, looking the nullable
 * SoilKindId up in SoilKinds, which must be set first; a missing or unknown soil kind gets
 * DefaultAspectId.
 */
using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.List.SoilKind;
using Lanlavik.PV.Core.Fertilizing.InputFerti;

namespace Lanlavik.PV.Core.Map.Representation.Legend.FertiPlot
{
  public class SoilKindFertiPlotLegendMaker : FertiPlotLegendMaker
  {
    public Dictionary<Guid, LookupSoilKind> SoilKinds { get; set; }

    protected override Guid GetAspectId(FertiPlotView inputItem)
    {
      LookupSoilKind soilKind = null;
      if (inputItem.FertiPlotDescription.SoilKindId.HasValue)
      {
        SoilKinds.TryGetValue(inputItem.FertiPlotDescription.SoilKindId.Value, out soilKind);
      }
      if (soilKind?.Aspect != null)
      {
        return soilKind.Aspect.Id;
      }
      return DefaultAspectId;
    }

    protected override string GetLabel(FertiPlotView inputItem)
    {
      LookupSoilKind soilKind = null;
      if (inputItem.FertiPlotDescription.SoilKindId.HasValue)
      {
        SoilKinds.TryGetValue(inputItem.FertiPlotDescription.SoilKindId.Value, out soilKind);
      }
      // The fallback text comes from the plot input form's WithoutSoilKind key, not a ferti form
      // key; a found soil kind shows its Name even without an Aspect.
      if (soilKind == null)
      {
        return ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.WithoutSoilKind");
      }
      return soilKind.Name;
    }
  }
}
