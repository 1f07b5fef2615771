/*
 * Chooses each ferti plot's aspect id and legend label from its islet, looking the nullable
 * IsletId up in Islets, which must be set first. A missing or unknown islet gets DefaultAspectId
 * and the WithoutIslet text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Lanlavik.PV.Common.Parcels.Islet;
using Lanlavik.PV.Core.Fertilizing.InputFerti;
using Lanlavik.Rights;
using Lanlavik.Windows.Rights;

namespace Lanlavik.PV.Core.Map.Representation.Legend.FertiPlot
{
  public class IsletFertiPlotLegendMaker : FertiPlotLegendMaker
  {
    public Dictionary<Guid, LookupIslet> Islets { get; set; }

    protected override Guid GetAspectId(FertiPlotView inputItem)
    {
      LookupIslet islet = null;

      if (inputItem.FertiPlotDescription.IsletId.HasValue)
      {
        Islets.TryGetValue(inputItem.FertiPlotDescription.IsletId.Value, out islet);

        if (islet != null)
        {
          // A found islet's AspectId is returned unchanged.
          return islet.AspectId;
        }

        return DefaultAspectId;
      }

      return DefaultAspectId;
    }

    protected override string GetLabel(FertiPlotView inputItem)
    {
      LookupIslet islet = null;

      if (inputItem.FertiPlotDescription.IsletId.HasValue)
      {
        Islets.TryGetValue(inputItem.FertiPlotDescription.IsletId.Value, out islet);

        if (islet != null)
        {
          // Any right other than None on function 239 selects ANCode; otherwise Code is formatted
          // invariantly, and a null Code falls through to the WithoutIslet text.
          if (FunctionManager.Instance.GetFunction("239").RightType != RightType.None)
          {
            return islet.ANCode;
          }
          else if (islet.Code != null)
          {
            return islet.Code.Value.ToString(CultureInfo.InvariantCulture);
          }
        }
      }
      return ApplicationResources.Instance.GetString("Core.Fertilizing.InputFertiForm.WithoutIslet");
    }
  }
}
