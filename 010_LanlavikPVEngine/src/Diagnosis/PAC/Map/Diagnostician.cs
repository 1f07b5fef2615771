/*
 * Loads plot or islet geometries from the database and runs the requested map diagnosis codes on
 * them, collecting violations by id. Connect and Br must be set first: every query opens its
 * session with them and commits only while Br.IsSuccess. Both entry points load the targets plus
 * their neighbours, flag each geometry's validity on a snapped copy, then snap and node the
 * geometries together. They fill a spatial index with the whole neighbourhood and run each code
 * only on the requested ids. Violations is cleared at the start of each entry point, so it holds
 * the results of the last call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.IC.Common;
using Lanlavik.IC.Common.Linq;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.IC.Core.Geometries.Operations;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Parcels.Islet;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.Progiciel.Data;

namespace Lanlavik.PV.Engine.Diagnosis.PAC.Map
{
	public class Diagnostician
	{
		/// <summary>
		/// Shared by the validity checks and SnapAndNode.
		/// </summary>
		private const double _tolerance = 0.001;
		private readonly PlotIndex _plotIndex;
		private readonly IsletIndex _isletIndex;

		public Connect Connect { get; set; }

		public BusinessResult Br { get; set; }

		public List<Violation> Violations { get; private set; }

		public Diagnostician()
		{
			Violations = new List<Violation>();
			_plotIndex = new PlotIndex();
			_isletIndex = new IsletIndex();
		}

		/// <summary>
		/// Neighbours are loaded through the islets: plot ids give islet ids, those Parcel islets
		/// give all their plots, and only plots in plotIds are diagnosed at the end.
		/// </summary>
		public void Plots(IEnumerable<string> codes, IList<Guid> plotIds)
		{
			Violations.Clear();

			var isletIds = GetIsletIds(plotIds);
			var islets = GetIslets(isletIds, PVIsletKinds.Parcel).ToDictionary(item => item.Id);
			var plots = GetPlots(islets);

			// Validity is computed on snapped clones before SnapAndNode works on the same geometry
			// objects.
			CheckIsValid(islets.Values, _tolerance);
			CheckIsValid(plots, _tolerance);

			// Each islet outline is snapped together with the geometries of its own plots.
			foreach (var islet in plots.GroupBy(item => item.Islet))
			{
				SnapAndNode(islet.Key.Geometry.Yield().Concat(islet.Select(item => item.Geometry)));
			}

			// The index holds every plot of the loaded islets, not only the requested ones, so
			// T117 can compare a plot with its neighbours.
			_plotIndex.Reset(plots);

			// Only diagnose the plots with the right ids.
			var plotsToCheck = GetPlotsToCheck(plotIds, plots);

			DoCheck(codes, plotsToCheck);
		}

		/// <summary>
		/// Codes run in the given order; an unknown code throws NotImplementedException after
		/// earlier codes have already added their violations.
		/// </summary>
		private void DoCheck(IEnumerable<string> codes, IList<Plot> plots)
		{
			foreach (var code in codes)
			{
				switch (code)
				{
					case "G16":
						G16(plots);
						break;
					case "G18":
						G18(plots);
						break;
					case "T21":
						T21(plots);
						break;
					case "T22":
						T22(plots);
						break;
					case "T117":
						T117(plots);
						break;
					default:
						throw new NotImplementedException();
				}
			}
		}

		/// <summary>
		/// Keeps the order of plots and drops any of them whose id is not in plotIds.
		/// </summary>
		private static List<Plot> GetPlotsToCheck(IList<Guid> plotIds, List<Plot> plots)
		{
			var plotIdsIndex = new HashSet<Guid>(plotIds);
			return plots.Where(p => plotIdsIndex.Contains(p.Id)).ToList();
		}

		private void G16(IEnumerable<Plot> plots)
		{
			Violations.AddRange(
				plots
					.Where(plot => !PlotRuleCheck.GeometryValid(plot))
					.Select(plot => new PlotRobustnessViolation(plot.Id)));
		}

		private void G18(IEnumerable<Plot> plots)
		{
			Violations.AddRange(
				plots
					.Where(plot => !PlotRuleCheck.IsletGeometryValid(plot))
					.Select(plot => new PlotIsletRobustnessViolation(plot.Id)));
		}

		private void T117(IEnumerable<Plot> plots)
		{
			Violations.AddRange(
				plots
					.Where(plot => !PlotRuleCheck.T117(plot, _plotIndex))
					.Select(plot => new PlotOverlapViolation(plot.Id)));
		}

		private void T22(IEnumerable<Plot> plots)
		{
			Violations.AddRange(
				plots
					.Where(plot => !PlotRuleCheck.T22(plot))
					.Select(plot => new PartiallyOutsidePlotViolation(plot.Id)));
		}

		private void T21(IEnumerable<Plot> plots)
		{
			Violations.AddRange(
				plots
					.Where(plot => !PlotRuleCheck.T21(plot))
					.Select(plot => new OutsidePlotViolation(plot.Id)));
		}

		/// <summary>
		/// Loads the requested Cluster islets plus overlapping neighbours, but the codes run only
		/// on the requested ones; the index sees them all so T116 can find overlaps.
		/// </summary>
		public void Islets(IEnumerable<string> codes, IList<Guid> isletIds)
		{
			Violations.Clear();

			var nearIslets = GetNearIslets(isletIds);
			var nearIsletsIndex = nearIslets.ToDictionary(item => item.Id);
			var plots = GetPlots(nearIsletsIndex);
			var ids = isletIds.ToList();
			// Sorted so BinarySearch can test membership; for example ids {c, a, b} become {a, b,
			// c} and an id d gives a negative result.
			ids.Sort();
			var nearIslETsToCheck = nearIslets.Where(item => ids.BinarySearch(item.Id) >= 0).ToList();

			CheckIsValid(nearIslets, _tolerance);

			SnapAndNode(nearIslets.Select(item => item.Geometry));

			_isletIndex.Reset(nearIslets);

			foreach (var code in codes)
			{
				switch (code)
				{
					case "G17":
						G17(nearIslETsToCheck);
						break;
					case "T116":
						T116(nearIslETsToCheck);
						break;
					case "T30":
						T30(nearIslETsToCheck);
						break;
					default:
						throw new NotImplementedException();
				}
			}
		}

		private void G17(IEnumerable<Islet> islets)
		{
			Violations.AddRange(
				islets
					.Where(islet => !IsletRuleCheck.GeometryValid(islet))
					.Select(islet => new IsletRobustnessViolation(islet.Id)));
		}

		private void T116(IEnumerable<Islet> islets)
		{
			Violations.AddRange(
				islets
					.Where(islet => !IsletRuleCheck.T116(islet, _isletIndex))
					.Select(islet => new IsletOverlapViolation(islet.Id)));
		}

		private void T30(IEnumerable<Islet> islets)
		{
			// Plots are reloaded for the checked islets only; grouping by Islet finds them because
			// GetPlots assigns the same Islet instances held in this dictionary.
			var plots = GetPlots(islets.ToDictionary(item => item.Id))
				.GroupBy(item => item.Islet)
				.ToDictionary(item => item.Key, item => new List<Plot>(item));

			foreach (var islet in islets)
			{
				List<Plot> plotList;
				plots.TryGetValue(islet, out plotList);

				// An islet with no plot of its own is checked against an empty sequence instead of
				// null.
				if (!IsletRuleCheck.T30(islet, plotList ?? Enumerable.Empty<Plot>()))
				{
					Violations.Add(new IsletUncompletedViolation(islet.Id));
				}
			}
		}

		/// <summary>
		/// Returns the distinct islet ids of the given plots, skipping plots whose IsletId is null.
		/// </summary>
		private List<Guid> GetIsletIds(IList<Guid> plotIds)
		{
			var queryBuilder = new PlotQueryBuilder();
			queryBuilder.Fields.Set("PV.Plot.IsletId");
			queryBuilder.Ids = plotIds;
			queryBuilder.Distinct = true;
			queryBuilder.Build();

			var result = new List<Guid>();

			using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
			using (var command = session.CreateSqlCommand(queryBuilder.Query))
			{
				queryBuilder.CopyParams(command.Parameters);

				using (var reader = command.ExecuteReader())
				{
					while (reader.Read())
					{
						var islet = reader.GetNullableValue<Guid>("IsletId");
						if (islet != null)
						{
							result.Add(islet.Value);
						}
					}
				}

				if (Br.IsSuccess)
				{
					session.Complete();
				}
			}

			return result;
		}

		/// <summary>
		/// Rows without geometry are dropped by ReadIslet, so the result can be shorter than
		/// isletIds.
		/// </summary>
		private List<Islet> GetIslets(IList<Guid> isletIds, PVIsletKinds kinds)
		{
			var queryBuilder = new IsletQueryBuilder();
			queryBuilder.Ids = isletIds;
			queryBuilder.Fields.Set("PV.Islet.Id", "PV.Islet.FarmId", "PV.Islet.HarvestYearId", "PV.MapObject.BellatroWKB", "PV_System.SpatialReferenceSystem.SrsId", "PV.MapObject.Xmin", "PV.MapObject.Xmax", "PV.MapObject.Ymin", "PV.MapObject.Ymax");
			queryBuilder.Kinds = kinds;
			queryBuilder.Build();

			var result = new List<Islet>();

			using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
			using (var command = session.CreateSqlCommand(queryBuilder.Query))
			{
				queryBuilder.CopyParams(command.Parameters);

				using (var reader = command.ExecuteReader())
				{
					while (reader.Read())
					{
						var islet = ReadIslet(reader);
						if (islet != null)
						{
							result.Add(islet);
						}
					}
				}

				if (Br.IsSuccess)
				{
					session.Complete();
				}
			}

			return result;
		}

		private List<Islet> GetNearIslets(IList<Guid> isletIds)
		{
			// Seeds with the requested Cluster islets, then adds, for each seed, other Cluster
			// islets of the same farm and harvest year whose bounding boxes meet the seed's.
			var islets = GetIslets(isletIds, PVIsletKinds.Cluster).ToDictionary(item => item.Id);

			// The box test counts touching boxes: a seed box x 0..10, y 0..10 and another box x
			// 10..20, y 5..6 pass all four comparisons (20 ≥ 0, 10 ≤ 10, 6 ≥ 0, 5 ≤ 10).
			var sql = string.Format(CultureInfo.InvariantCulture,
@"
SELECT
    PV.Islet.Id,
    PV.Islet.FarmId,
    PV.Islet.HarvestYearId,
    PV.MapObject.BellatroWKB,
    PV_System.SpatialReferenceSystem.SrsId,
    PV.MapObject.Xmin,
    PV.MapObject.Xmax,
    PV.MapObject.Ymin,
    PV.MapObject.Ymax
FROM PV.Islet
   INNER JOIN PV.MapObject ON (
            PV.Islet.MapObjectId = PV.MapObject.Id AND 
            PV.Islet.DomainId = PV.MapObject.DomainId)
        INNER JOIN PV_System.SpatialReferenceSystem ON (
            PV.MapObject.SpatialReferenceSystemId = PV_System.SpatialReferenceSystem.Id AND 
            PV_System.SpatialReferenceSystem.DomainId = {0})
WHERE PV.Islet.FarmId = @FarmId
    AND PV.Islet.HarvestYearId = @HarvestYearId
    AND PV.Islet.Id <> @Id
    AND PV.MapObject.Xmax >= @Xmin
   AND PV.MapObject.Xmin <= @Xmax
   AND PV.MapObject.Ymax >= @Ymin
   AND PV.MapObject.Ymin <= @Ymax
    AND PV.Islet.PVIsletKindId = {1}
    AND PV.Islet.DomainId = {2}
", SqlQueryService.GetLanlavikDomainId(), (int)PVIsletKinds.Cluster, SqlQueryService.GetCurrentDomainId());

			using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
			using (var command = session.CreateSqlCommand(sql))
			{
				// Iterates over a copy because neighbours are added to the dictionary inside the
				// loop; only the seeds are searched, so neighbours of neighbours are not loaded.
				foreach (var item in islets.Values.ToList())
				{
					// Parameters are cleared so each seed's values replace the previous seed's.
					command.ClearParams();
					command.SetParam("FarmId", item.FarmId);
					command.SetParam("HarvestYearId", item.HarverstYearId);
					command.SetParam("Id", item.Id);
					command.SetParam("XMin", item.Bounding.Left);
					command.SetParam("XMax", item.Bounding.Right);
					command.SetParam("YMin", item.Bounding.Bottom);
					command.SetParam("YMax", item.Bounding.Top);

					using (var reader = command.ExecuteReader())
					{
						while (reader.Read())
						{
							var id = reader.GetValue<Guid>("Id");

							// A neighbour already loaded, as a seed or for an earlier seed, is
							// skipped, so each id appears once.
							if (!islets.ContainsKey(id))
							{
								var islet = ReadIslet(reader);
								if (islet != null)
								{
									islets.Add(islet.Id, islet);
								}
							}
						}
					}
				}

				if (Br.IsSuccess)
				{
					session.Complete();
				}
			}

			return islets.Values.ToList();
		}

		/// <summary>
		/// Returns null when the row has no geometry; otherwise builds the islet with its geometry
		/// and the stored bounding box.
		/// </summary>
		private static Islet ReadIslet(DataAccessReaderResult r)
		{
			if (r.IsDBNull(r.GetOrdinal("BellatroWKB")))
			{
				return null;
			}

			return new Islet
			{
				Id = r.GetValue<Guid>("Id"),
				FarmId = r.GetValue<Guid>("FarmId"),
				HarverstYearId = r.GetValue<Guid>("HarvestYearId"),
				Geometry = GeometryBase.FromWKB((byte[])r["BellatroWKB"], r.GetStringValue("SrsId")),
				Bounding = new Rectangle2d
				{
					Left = r.GetValue<double>("Xmin"),
					Right = r.GetValue<double>("Xmax"),
					Bottom = r.GetValue<double>("Ymin"),
					Top = r.GetValue<double>("Ymax")
				}
			};
		}

		/// <summary>
		/// Loads the plots with geometry of the given islets; any non-null IsletId returned must be
		/// a key of islets, since the indexer throws otherwise.
		/// </summary>
		private List<Plot> GetPlots(Dictionary<Guid, Islet> islets)
		{
			var queryBuilder = new PlotQueryBuilder();
			queryBuilder.Fields.Set(
				"PV.Plot.Id",
				"PV.PlotPAC.PACCropId",
				"PV.Plot.IsletId",
				"PV.MapObject.BellatroWKB",
				"PV_System.SpatialReferenceSystem.SrsId");

			queryBuilder.IsletIds = islets.Keys.ToList();
			queryBuilder.Kinds = PVPlotKinds.Plot;
			queryBuilder.OnlyWithGeometry = true;
			queryBuilder.Build();

			var result = new List<Plot>();

			using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
			using (var command = session.CreateSqlCommand(queryBuilder.Query))
			{
				queryBuilder.CopyParams(command.Parameters);

				using (var reader = command.ExecuteReader())
				{
					while (reader.Read())
					{
						var islet = new Plot();
						islet.Id = reader.GetValue<Guid>("Id");
						// A null PACCropId becomes Guid.Empty, and a null IsletId leaves Islet
						// unset.
						islet.PacCropId = reader.GetNullableValue<Guid>("PACCropId") ?? Guid.Empty;
						var isletId = reader.GetNullableValue<Guid>("IsletId") ?? Guid.Empty;
						if (isletId != Guid.Empty)
						{
							islet.Islet = islets[isletId];
						}
						islet.Geometry = GeometryBase.FromWKB((byte[])reader["BellatroWKB"], reader.GetStringValue("SrsId"));

						result.Add(islet);
					}
				}

				if (Br.IsSuccess)
				{
					session.Complete();
				}
			}

			return result;
		}

		private static void SnapAndNode(IEnumerable<GeometryBase> geometries)
		{
			// The geometries are gathered into a list and processed together with the shared
			// tolerance.
			Lanlavik.IC.Core.Geometries.Operations.SnapAndNode.Run(geometries.ToList(), _tolerance);
		}

		/// <summary>
		/// IsValid records whether the geometry is valid after snapping a clone on its own; the
		/// stored geometry is never changed here, and with a tolerance of zero or less the original
		/// is tested unsnapped.
		/// </summary>
		private static void CheckIsValid(IEnumerable<Plot> plots, double snapTol)
		{
			var snapper = new Snapper();
			snapper.Geometries = new List<GeometryBase>();
			snapper.Tolerance = snapTol;

			foreach (var plot in plots)
			{
				var geom = plot.Geometry;
				if (snapTol > 0)
				{
					geom = geom.Clone();
					snapper.Geometries.Clear();
					snapper.Geometries.Add(geom);
					snapper.Execute();
				}
				plot.IsValid = geom.IsValid();
			}
		}

		/// <summary>
		/// Same check as the Plot overload, applied to islet geometries.
		/// </summary>
		private static void CheckIsValid(IEnumerable<Islet> islets, double snapTol)
		{
			var snapper = new Snapper();
			snapper.Geometries = new List<GeometryBase>();
			snapper.Tolerance = snapTol;

			foreach (var islet in islets)
			{
				var geom = islet.Geometry;
				if (snapTol > 0)
				{
					geom = geom.Clone();
					snapper.Geometries.Clear();
					snapper.Geometries.Add(geom);
					snapper.Execute();
				}
				islet.IsValid = geom.IsValid();
			}
		}
	}
}
