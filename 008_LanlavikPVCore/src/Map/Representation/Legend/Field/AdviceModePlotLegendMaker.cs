/*
 * Groups plot views by the advice mode in their PlotDescription, taking the aspect and label from
 * AdviceModes, which is keyed by the integer AdviceModeId. A plot with no id, or with an id
 * missing from the dictionary, falls into DefaultAspectId and gets the localized "without advice
 * mode" label.
 */
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Map.Representation.Legend.Field
{
	public class AdviceModePlotLegendMaker : PlotLegendMaker
	{
		public Dictionary<int, LookupAdviceMode> AdviceModes { get; set; }

		protected override Guid GetAspectId(PlotView inputItem)
		{
			LookupAdviceMode adviceMode = null;

            if(inputItem.PlotDescription.AdviceModeId.HasValue)
            {
				this.AdviceModes.TryGetValue(inputItem.PlotDescription.AdviceModeId.Value, out adviceMode);
			}			

			// A mode that is found but has no Aspect still yields DefaultAspectId.
			if (adviceMode != null && adviceMode.Aspect != null)
			{
				return adviceMode.Aspect.Id;
			}

			return this.DefaultAspectId;
		}

		protected override string GetLabel(PlotView inputItem)
		{
			LookupAdviceMode adviceMode = null;

			if (inputItem.PlotDescription.AdviceModeId.HasValue)
			{
				this.AdviceModes.TryGetValue(inputItem.PlotDescription.AdviceModeId.Value, out adviceMode);
			}

			if (adviceMode == null)
			{
				return ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.WithoutAdviceMode");
			}

			return adviceMode.Name;
		}
	}
}
