/*
 * Groups plot views by the PAC crop found on their PlotPAC. PACCrops, keyed by Guid, supplies the
 * aspect id and the name, with DefaultAspectId and the localized "without PAC crop" text as
 * fallbacks.
 */
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Map.Representation.Legend.Field
{
	public class PACCropPlotLegendMaker : PlotLegendMaker
	{
		public Dictionary<Guid, LookupPACCrop> PACCrops { get; set; }

		protected override Guid GetAspectId(PlotView inputItem)
		{
			LookupPACCrop pacCrop = null;

			// A plot without PlotPAC, or with no PACCropId, skips the lookup and ends in the
			// default group.
			if (inputItem.PlotPAC != null)
			{
				if (inputItem.PlotPAC.PACCropId.HasValue)
				{
					this.PACCrops.TryGetValue(inputItem.PlotPAC.PACCropId.Value, out pacCrop);
				}
			}

			if (pacCrop != null && pacCrop.Aspect != null)
			{
				return pacCrop.Aspect.Id;
			}

			return this.DefaultAspectId;
		}

		protected override string GetLabel(PlotView inputItem)
		{
			LookupPACCrop pacCrop = null;

			if (inputItem.PlotPAC != null)
			{
				if (inputItem.PlotPAC.PACCropId.HasValue)
				{
					this.PACCrops.TryGetValue(inputItem.PlotPAC.PACCropId.Value, out pacCrop);
				}
			}

			if (pacCrop == null)
			{
				return ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.WithoutPACCrop");
			}

			return pacCrop.Name;
		}
	}
}
