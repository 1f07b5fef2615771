/*
 * Adds specifications to plots without removing any. Execute loads plots matching a filter and
 * attaches a given list of specifications. CompleteWithFarmSpecifications attaches each plot's
 * farm specifications in memory only. Both paths use Update, which skips a specification the plot
 * already has or one that excludes the plot's crop, and returns only the plots that gained
 * something. Execute then saves those additions and stamps the plots' modification date.
 * CompleteWithFarmSpecifications saves nothing but records the new lists in the given changes.
 * Only plots whose kind shares a bit with ValidPlotKinds are considered.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Parcels.Plot.Specification;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.Map.Representation;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Parcels.Plot
{
	public class AddSpecifications
	{
		/// <summary>
		/// Connection used by every load and save here; Br is handed to the plot, farm and save
		/// calls but not to the specification loads.
		/// </summary>
		public ConnectBase Conn { get; set; }
		public BusinessResult Br { get; set; }

		public AddSpecifications(ConnectBase conn, BusinessResult br)
		{
			Conn = conn;
			Br = br;
		}

		/// <summary>
		/// Returns how many plots gained at least one specification; plots that already had them
		/// all, or whose crop is excluded, are neither saved nor counted. Specifications are loaded
		/// only for the ids in toAffect, together with their excluded crops.
		/// </summary>
		public int Execute(PlotFilter filter, List<PlotSpecification> toAffect)
		{
			List<Common.Parcels.Plot.Plot> plots = LoadPlots(filter);

			BusinessResult<SpecificationCollection> result = SpecificationDalService.Load(new SpecificationFilter()
			{
				LoadingLevel = LoadingLevel.Minimum,
				Ids = new HashSet<Guid>(toAffect.Select(item => item.SpecificationId))
			}, SpecificationInfoLevel.ExcludedCrops, Conn);

			List<Common.Parcels.Plot.Plot> updated = Update(plots, toAffect, result.Value);

			// Saved with DalOperations.Add because updated holds only plots that gained entries;
			// the modification date is then stamped on the same plots.
			PlotDalService.SaveSpecifications(updated, DalOperations.Add, Conn, Br);
			PlotDalService.UpdateLastModificationUTCDate(updated.Select(item => item.Id), Conn, Br);

			return updated.Count;
		}

		/// <summary>
		/// Each farm's specifications become plot specifications carrying only the id and contract
		/// number, and every valid plot of that farm is passed through Update with them. The plots'
		/// lists are extended in place.
		/// </summary>
		public void CompleteWithFarmSpecifications(IReadOnlyCollection<Common.Parcels.Plot.Plot> plots, PlotChanges changes)
		{
			List<Common.Parcels.Plot.Plot> valid = plots
				.Where(item => (item.PlotCrop.PVPlotKindId & (int)ValidPlotKinds) != 0)
				.ToList();
			if (valid.Count == 0)
			{
				return;
			}

			// Distinct so each farm is loaded once and added to farmSpecsById once; a repeated key
			// would make Add throw.
			List<Guid> farmIds = valid.Select(item => item.PlotDescription.FarmId).Distinct().ToList();
			List<Farm> farms = LoadFarms(farmIds);

			BusinessResult<SpecificationCollection> result = SpecificationDalService.Load(new SpecificationFilter()
			{
				LoadingLevel = LoadingLevel.Minimum,
				Ids = new HashSet<Guid>(farms.SelectMany(farm => farm.Specifications).Select(spec => spec.SpecificationId))
			}, SpecificationInfoLevel.ExcludedCrops, Conn);

			var farmSpecsById = new Dictionary<Guid, List<PlotSpecification>>();
			foreach (var farm in farms)
			{
				farmSpecsById.Add(farm.Id, farm.Specifications.Select(item => ToPlotSpecification(item)).ToList());
			}

			foreach (var grp in valid.GroupBy(item => item.PlotDescription.FarmId))
			{
				Guid key = grp.Key;
				List<PlotSpecification> toAffect = farmSpecsById[key];
				List<Common.Parcels.Plot.Plot> updated = Update(grp, toAffect, result.Value);

				// When changes is null the plots are still updated in place; only the change
				// record is skipped.
				if (changes != null)
				{
					foreach (Common.Parcels.Plot.Plot tmp in updated)
					{
						changes.Get(tmp.Id).Specifications = tmp.PlotSpecifications;
					}
				}
			}
		}

		private static PlotSpecification ToPlotSpecification(FarmSpecification farmSpec)
		{
			return new PlotSpecification
			{
				SpecificationId = farmSpec.SpecificationId,
				ContractNumber = farmSpec.ContractNumber,
			};
		}

		/// <summary>
		/// Flag combination; a plot kind passes when its bitwise AND with this value is non-zero,
		/// and LoadPlots intersects the requested kinds with it.
		/// </summary>
		private static PVPlotKinds ValidPlotKinds
		{
			get
			{
				return PVPlotKinds.Reversed | PVPlotKinds.SeedCulture;
			}
		}

		private List<Farm> LoadFarms(IEnumerable<Guid> ids)
		{
			FarmFilter loadFilter = new FarmFilter();

			loadFilter.RespectThreshold = false;
			loadFilter.LoadingLevel = LoadingLevel.Minimum;
			loadFilter.FarmInfoLevels = FarmInfoLevels.SpecificationDetails;
			loadFilter.Ids = new HashSet<Guid>(ids);

			// Stub farms holding only their ids; LoadSpecifications fills their specifications in
			// place, so the list keeps the order of ids.
			List<Farm> farms = ids.Select(item => new Farm { Id = item }).ToList();
			Core.Third.Farm.FarmDalService.LoadSpecifications(farms, Conn, Br);
			return farms;
		}

		private List<Common.Parcels.Plot.Plot> LoadPlots(PlotFilter filter)
		{
			var plots = new List<Common.Parcels.Plot.Plot>();

			// Cloned so the threshold, unit mode and kind restriction set below stay off the
			// caller's filter.
			filter = (PlotFilter)filter.Clone();

			filter.RespectThreshold = false;
			filter.UnitConversionMode = UnitConversionMode.ToCurrentUnit;

			// Ticket #2099
			filter.PlotFilterSettings.SetKinds(filter.PlotFilterSettings.GetKinds() & ValidPlotKinds);

			new PlotLoader
			{
				Connect = this.Conn as Progiciel.Data.Connect,
				Br = Br

			}.LoadNoSync(filter, PlotInfoLevels.Location, plots);

			return plots;
		}

		/// <summary>
		/// Mutates each plot: a null PlotSpecifications becomes an empty list even when nothing is
		/// added. Excluded crops are indexed by specification id for the check below.
		/// </summary>
		private static List<Common.Parcels.Plot.Plot> Update(
			IEnumerable<Common.Parcels.Plot.Plot> plots,
			List<PlotSpecification> toAffect,
			IReadOnlyCollection<Common.Parcels.Plot.Specification.Specification> specifications)
		{
			var updated = new List<Common.Parcels.Plot.Plot>();

			Dictionary<Guid, HashSet<Guid>> excludedCropsBySpecId = specifications
				.Where(item => item.ExcludedCrops != null)
				.ToDictionary(
					item => item.Id,
					item => new HashSet<Guid>(item.ExcludedCrops.Select(a => a.Id)));

			foreach (var plot in plots)
			{
				if (plot.PlotSpecifications == null)
				{
					plot.PlotSpecifications = new List<PlotSpecification>();
				}
				var existingSpecificationIds = new HashSet<Guid>(plot.PlotSpecifications.Select(item => item.SpecificationId));

				// Example: a plot holding spec A, given A and B where B excludes the plot's crop,
				// gains nothing and is left out of the result.
				var toAdd = toAffect
					.Where(item => !existingSpecificationIds.Contains(item.SpecificationId))
					.Where(spec => !excludedCropsBySpecId[spec.SpecificationId].Contains(plot.PlotCrop.CropId ?? Guid.Empty))
					.ToList();
				if (toAdd.Count == 0)
				{
					continue;
				}

				plot.PlotSpecifications.AddRange(toAdd);
				updated.Add(plot);
			}
			return updated;
		}
	}
}
