/*
 * Gathers everything needed to cost a set of equipment maintenances. It loads the maintenances,
 * lets caller-supplied maintenances replace or add to them, and then loads repartitions for their
 * distinct harvest years and equipments. Caller repartition overrides are applied next, followed
 * by optional third prices for the farm labors and supply prices per farm and harvest year. The
 * four loaders share one connection and one BusinessResult, and the results are exposed through
 * properties with private setters for the cost computers.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Equipment;
using Lanlavik.PV.Engine.Economic.Margin.Loader;
using System;
using System.Linq;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Economic.Equipments
{
	public class MaintenanceCostLoader
	{
		/// <summary>
		/// Br and Connect come from the repartition loader, which received the same values as the
		/// other three loaders.
		/// </summary>
		public BusinessResult Br => _repartitionLoader.BusinessResult;
		public ConnectBase Connect => _repartitionLoader.Connect;

		public IReadOnlyCollection<EquipmentRepartition> UserRepartitions { get; set; }
		public IReadOnlyCollection<Lanlavik.PV.Common.Equipment.EquipmentMaintenance> UserMaintenances { get; set; }
		public EquipmentRepartitions Repartitions { get; private set; }
		public EquipmentMaintenances Maintenances { get; private set; }
		public SupplyPrices SupplyPrices { get; private set; }
		public ThirdPrices ThirdPrices { get; private set; }

		public bool LoadSupplyPrices { get; set; }
		public bool LoadThirdPrices { get; set; }

		private readonly EquipmentRepartitionLoader _repartitionLoader;
		private readonly EquipmentMaintenanceLoader _maintenanceLoader;
		private readonly SupplyPriceLoader _supplyPriceLoader;
		private readonly ThirdPriceLoader _thirdPriceLoader;

		public MaintenanceCostLoader(ConnectBase connect, BusinessResult br)
		{
			_repartitionLoader = new EquipmentRepartitionLoader(br, connect);
			_maintenanceLoader = new EquipmentMaintenanceLoader(br, connect);
			_supplyPriceLoader = new SupplyPriceLoader(br, connect);
			_thirdPriceLoader = new ThirdPriceLoader(br, connect);

			// Both price sets load by default; a caller can turn either off before calling Load.
			LoadThirdPrices = true;
			LoadSupplyPrices = true;
		}

		public void Load(IEnumerable<Guid> equipmentMaintenanceIds)
		{
			// Order matters. User maintenances must be merged before the repartition keys are
			// taken from Maintenances, and user repartitions must be applied after the
			// repartitions are loaded, or the load would overwrite them.
			Maintenances = _maintenanceLoader.Load(equipmentMaintenanceIds);
			ApplyUserMaintenances();

			Repartitions = _repartitionLoader.Load(
				harvestYearIds: Maintenances.Select(item => item.HarvestYearId).Distinct().ToList(),
				equipmentIds: Maintenances.Select(item => item.EquipmentId).Distinct().ToList()
			);

			ApplyUserRepartitions();

			// The property is reset on every call, so a disabled price set reads as null rather
			// than keeping a value from an earlier Load.
			ThirdPrices = null;
			if (LoadThirdPrices)
			{
				var laborIds = new HashSet<Guid>(Maintenances.SelectMany(item => item.FarmLabors).Select(item => item.FarmLaborId));
				ThirdPrices = _thirdPriceLoader.Load(laborIds);
			}

			SupplyPrices = null;
			if (LoadSupplyPrices)
			{
				var param = CreateSupplyPriceLoaderParameter();
				SupplyPrices = _supplyPriceLoader.Load(param);
			}
		}

		/// <summary>
		/// Maps each farm and harvest year pair to the set of supply ids priced there. For
		/// instance, two maintenances in the same year whose groups share a farm merge their
		/// supplies under one key.
		/// </summary>
		private Dictionary<SupplyPriceLoader.FarmYear, HashSet<Guid>> CreateSupplyPriceLoaderParameter()
		{
			var result = new Dictionary<SupplyPriceLoader.FarmYear, HashSet<Guid>>();

			foreach (var maintenance in Maintenances)
			{
				var farmIds = Repartitions.GetFarmIds(maintenance.FarmGroupId);
				foreach (var farmId in farmIds)
				{
					var key = new SupplyPriceLoader.FarmYear(farmId, maintenance.HarvestYearId);
					HashSet<Guid> supplyIds;

					if (!result.TryGetValue(key, out supplyIds))
					{
						supplyIds = new HashSet<Guid>();
						result.Add(key, supplyIds);
					}

					foreach (var supply in maintenance.Supplies)
					{
						supplyIds.Add(supply.SupplyId);
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Each user entry overwrites the loaded percentage for its farm, equipment and harvest
		/// year through Update.
		/// </summary>
		private void ApplyUserRepartitions()
		{
			if (UserRepartitions == null)
			{
				return;
			}

			foreach (var src in UserRepartitions)
			{
				Repartitions.Update(src.FarmId, src.EquipmentId, src.HarvestYearId, src.Percentage.Value);
			}
		}

		/// <summary>
		/// Caller maintenances replace loaded ones with the same Id or are added. Entries built
		/// from user data have an empty FarmGroupId, which is filled first from loaded maintenances
		/// of the same equipment and then from the database.
		/// </summary>
		private void ApplyUserMaintenances()
		{
			if (UserMaintenances == null)
			{
				return;
			}
			// Built before the replacement so it still holds the farm groups read from the
			// database for each equipment.
			var equipmentFarmGroups = Maintenances.Select(item => Tuple.Create(item.EquipmentId, item.FarmGroupId)).Distinct()
				.ToDictionary(item => item.Item1, item => item.Item2);

			foreach (var src in UserMaintenances)
			{
				var item = CreateMaintenance(src);
				// Removing by Id first makes the add act as a replacement when the id was already
				// loaded.
				Maintenances.Remove(src.Id);
				Maintenances.Add(item);
			}

			foreach (var item in Maintenances)
			{
				if (item.FarmGroupId == Guid.Empty)
				{
					// When the equipment is not in the map, TryGetValue sets farmGroupId to
					// Guid.Empty, so the item stays empty and is picked up by the lookup below.
					equipmentFarmGroups.TryGetValue(item.EquipmentId, out var farmGroupId);
					item.FarmGroupId = farmGroupId;
				}
			}

			var missingEquipmentIds = Maintenances.Where(item => item.FarmGroupId == Guid.Empty).Select(item => item.EquipmentId).ToList();
			if (missingEquipmentIds.Count != 0)
			{
				var farmGroups = LoadFarmGroupIds(missingEquipmentIds).ToDictionary(src => src.Item1, src => src.Item2);

				foreach (var item in Maintenances)
				{
					if (item.FarmGroupId == Guid.Empty)
					{
						// A NULL FarmGroupId in the database becomes Guid.Empty through
						// GetValueOrDefault.
						item.FarmGroupId = farmGroups[item.EquipmentId].GetValueOrDefault();
					}
				}
			}
		}

		/// <summary>
		/// Copies a caller maintenance into the engine type. A null duration becomes 0, while a
		/// missing supplier or depreciation leaves the cost or count null; FarmGroupId is not set
		/// here.
		/// </summary>
		private static EquipmentMaintenance CreateMaintenance(Lanlavik.PV.Common.Equipment.EquipmentMaintenance src)
		{
			var result = new EquipmentMaintenance
			{
				Id = src.Id,
				EquipmentId = src.EquipmentId,
				Duration = src.Duration.GetValueOrDefault(),
				StartingDate = src.StartingDate,
				HarvestYearId = src.HarvestYearId,
				SupplierCost = src.Supplier?.Cost,
			};

			if (src.FarmLabors != null)
			{
				foreach (var item in src.FarmLabors)
				{
					var dst = new EquipmentMaintenanceFarmLabor
					{
						Duration = item.Duration,
						FarmLaborId = item.FarmLaborId,
					};

					result.FarmLabors.Add(dst);
				}
			}

			if (src.Supplies != null)
			{
				foreach (var item in src.Supplies)
				{
					var dst = new EquipmentMaintenanceSupply
					{
						SupplyId = item.SupplyId,
						Quantity = item.Quantity,
					};

					result.Supplies.Add(dst);
				}
			}

			result.DepreciationHarvestYearCount = src.Depreciation?.HarvestYearCount;

			return result;
		}


		/// <summary>
		/// Reads the farm group of each equipment in its own session. An empty list returns at once
		/// without a query.
		/// </summary>
		private List<Tuple<Guid, Guid?>> LoadFarmGroupIds(IList<Guid> equipmentIds)
		{
			var result = new List<Tuple<Guid, Guid?>>();
			if (equipmentIds.Count == 0)
			{
				return result;
			}

			var format = @"
SELECT 
    PV.Equipment.Id,
    PV.Equipment.FarmGroupId
FROM PV.Equipment
WHERE PV.Equipment.DomainId = @DomainId 
    AND PV.Equipment.Id IN (SELECT Id FROM @Ids) 
";

			using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
			using (var cmd = session.CreateSqlCommand(format))
			{
				cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", equipmentIds));
				cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

				using (var reader = cmd.ExecuteReader())
				{
					while (reader.Read())
					{
						result.Add(Tuple.Create(
							reader.GetValue<Guid>("Id"),
							reader.GetNullableValue<Guid>("FarmGroupId")));
					}
				}
				if (Br.IsSuccess)
				{
					session.Complete();
				}
			}

			return result;
		}
	}
}
