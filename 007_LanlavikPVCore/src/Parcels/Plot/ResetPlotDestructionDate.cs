/*
 * Clears the destruction date of plot crops that are not perennial. Crops come from the Crops
 * cache, which a caller may pre-fill. Execute creates the cache if it is null and loads the crops
 * it needs before checking each plot. A plot crop with no crop id loses its date outright.
 * Otherwise the date is cleared only when ShouldResetDate holds and the crop's description is not
 * marked perennial.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.Parcels.Plot;
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.PV.Common.Entities;

namespace Lanlavik.PV.Core.Parcels.Plot
{
	public class ResetPlotDestructionDate
	{
		public ConnectBase Conn { get; set; }
		public BusinessResult Br { get; set; }
		public Dictionary<Guid, Crop> Crops { get; set; }

		public void Execute(IList<Common.Parcels.Plot.Plot> plots)
		{
			if (Crops == null)
			{
				Crops = new Dictionary<Guid, Crop>();
			}
			LoadMissingCrops(plots);
			foreach (var plot in plots)
			{
				if (plot.PlotCrop == null)
				{
					continue;
				}
				if (GuidHelper.IsNullOrEmpty(plot.PlotCrop.CropId))
				{
					plot.PlotCrop.DestructionDate = null;
				}
				else if (ShouldResetDate(plot.PlotCrop))
				{
					Crop crop;
					Crops.TryGetValue(plot.PlotCrop.CropId.Value, out crop);
					// Ticket #2139 
					if (crop.CropDescription.IsPerennial != (int)YesNo.Yes)
					{
						plot.PlotCrop.DestructionDate = null;
					}
				}
			}
		}

		private void LoadMissingCrops(IList<Common.Parcels.Plot.Plot> plots)
		{
			var ids = plots
				.Where(item => item.PlotCrop != null)
				.Where(item => (item.PlotCrop.CropId ?? Guid.Empty)!= Guid.Empty)
				.Where(item => ShouldResetDate(item.PlotCrop))
				.Select(item => item.PlotCrop.CropId.Value);

			InputPlotService.LoadCrops(ids, Crops, Conn, Br);
		}

		/// <summary>
		/// Plot-level test: the crop is not flagged perennial on the plot, and the kind is neither
		/// temporary crop nor seed culture school. LoadMissingCrops uses the same test, so only
		/// those crops are requested.
		/// </summary>
		private static bool ShouldResetDate(PlotCrop pc)
		{
			return pc.IsCropPerennial != (int)YesNo.Yes
							 // Ticket #2182
							 && pc.PVPlotKindId != (int)PlotKind.TemporaryCrop
							 && pc.PVPlotKindId != (int)PlotKind.SeedCultureSchool;
		}
	}
}
