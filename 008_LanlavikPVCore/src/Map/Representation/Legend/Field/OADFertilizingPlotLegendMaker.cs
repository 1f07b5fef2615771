/*
 * Groups plot views by the OAD fertilizing entry referenced from their PlotDescription.
 * OADFertilizings, keyed by Guid, supplies the aspect id and the name. A plot with no id, or with
 * an id not in the dictionary, falls back to DefaultAspectId and the localized "without" label.
 */
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Map.Representation.Legend.Field
{
	public class OADFertilizingPlotLegendMaker : PlotLegendMaker
	{
		public Dictionary<Guid, LookupOADFertilizing> OADFertilizings { get; set; }

		protected override Guid GetAspectId(PlotView inputItem)
		{
			LookupOADFertilizing oadFertilizing = null;

			if (inputItem.PlotDescription.OADFertilizingId.HasValue)
			{
				this.OADFertilizings.TryGetValue(inputItem.PlotDescription.OADFertilizingId.Value, out oadFertilizing);
			}

			// A known entry without an Aspect is still grouped under DefaultAspectId, while
			// GetLabel returns its name.
			if (oadFertilizing != null && oadFertilizing.Aspect != null)
			{
				return oadFertilizing.Aspect.Id;
			}

			return this.DefaultAspectId;
		}

		protected override string GetLabel(PlotView inputItem)
		{
			LookupOADFertilizing oadFertilizing = null;

			if (inputItem.PlotDescription.OADFertilizingId.HasValue)
			{
				this.OADFertilizings.TryGetValue(inputItem.PlotDescription.OADFertilizingId.Value, out oadFertilizing);
			}

			if (oadFertilizing == null)
			{
				return ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.WithoutOADFertilizing");
			}

			return oadFertilizing.Name;
		}
	}
}
