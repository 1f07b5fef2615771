/*
 * Groups plot views by the irrigation kind in their PlotDescription. IrrigationKinds, keyed by the
 * integer IrrigationKindId, supplies the aspect and the label. A missing id or an unknown id leads
 * to DefaultAspectId and the localized "without irrigation kind" label.
 */
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Map.Representation.Legend.Field
{
	public class IrrigationKindPlotLegendMaker : PlotLegendMaker
	{
		public Dictionary<int, LookupIrrigationKind> IrrigationKinds { get; set; }

		protected override Guid GetAspectId(PlotView inputItem)
		{
			LookupIrrigationKind irrigationKind = null;

			// PlotDescription is read without a null check, so every input must carry one.
			if (inputItem.PlotDescription.IrrigationKindId.HasValue)
			{
				this.IrrigationKinds.TryGetValue(inputItem.PlotDescription.IrrigationKindId.Value, out irrigationKind);
			}

			if (irrigationKind != null && irrigationKind.Aspect != null)
			{
				return irrigationKind.Aspect.Id;
			}

			return this.DefaultAspectId;
		}

		protected override string GetLabel(PlotView inputItem)
		{
			LookupIrrigationKind irrigationKind = null;

			if (inputItem.PlotDescription.IrrigationKindId.HasValue)
			{
				this.IrrigationKinds.TryGetValue(inputItem.PlotDescription.IrrigationKindId.Value, out irrigationKind);
			}

			if (irrigationKind == null)
			{
				return ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.WithoutIrrigationKind");
			}

			return irrigationKind.Name;
		}
	}
}
