/*
 * Chooses each ferti plot's aspect id and legend label from its OAD fertilizing, read from
 * OADDescription rather than FertiPlotDescription as the sibling makers do. The nullable
 * OADFertilizingId is looked up in OADFertilizings, which must be set first; a missing or unknown
 * entry gets DefaultAspectId and the WithoutOADFertilizing text.
 */
using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.Fertilizing.InputFerti;

namespace Lanlavik.PV.Core.Map.Representation.Legend.FertiPlot
{
  public class OADFertilizingFertiPlotLegendMaker : FertiPlotLegendMaker
  {
    public Dictionary<Guid, LookupOADFertilizing> OADFertilizings { get; set; }

    protected override Guid GetAspectId(FertiPlotView inputItem)
    {
      LookupOADFertilizing OADFertilizing = null;
      if (inputItem.OADDescription.OADFertilizingId.HasValue)
      {
        OADFertilizings.TryGetValue(inputItem.OADDescription.OADFertilizingId.Value, out OADFertilizing);
      }
      if (OADFertilizing?.Aspect != null)
      {
        return OADFertilizing.Aspect.Id;
      }
      return DefaultAspectId;
    }

    protected override string GetLabel(FertiPlotView inputItem)
    {
      LookupOADFertilizing OADFertilizing = null;
      if (inputItem.OADDescription.OADFertilizingId.HasValue)
      {
        OADFertilizings.TryGetValue(inputItem.OADDescription.OADFertilizingId.Value, out OADFertilizing);
      }
      // A found entry without an Aspect still shows its own Name beside the default aspect.
      if (OADFertilizing == null)
      {
        return ApplicationResources.Instance.GetString("Core.Fertilizing.InputFertiForm.WithoutOADFertilizing");
      }
      return OADFertilizing.Name;
    }
  }
}
