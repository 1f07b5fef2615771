/*
 * Loads equipment maintenance records and their child rows from the PV schema, always scoped by
 * the current domain id. One entry point picks the ids of status-1 maintenances whose harvest
 * year, or depreciation span, covers one of the requested harvest years. The other entry point
 * loads maintenances by id. It reads the main rows, then their supplies, then their farm labors,
 * all in one session, and attaches each child row through a dictionary keyed by maintenance id.
 * Every session is completed only while BusinessResult still reports success.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.DalTools;
using System;
using System.Linq;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Economic.Equipments
{
	public class EquipmentMaintenanceLoader
	{
		/// <summary>
		/// Shared by every session this loader opens; its IsSuccess state decides whether each
		/// session is completed.
		/// </summary>
		public BusinessResult BusinessResult { get; set; }
		public ConnectBase Connect { get; set; }

		public EquipmentMaintenanceLoader(BusinessResult businessResult, ConnectBase connect)
		{
			BusinessResult = businessResult;
			Connect = connect;
		}

		/// <summary>
		/// Returns the ids of maintenances with status 1 for the given equipments that fall in, or
		/// are depreciated over, any of the given harvest years.
		/// </summary>
		public List<Guid> LoadRealizedEquipmentMaintenanceIds(IReadOnlyCollection<Guid> equipmentIds, IReadOnlyCollection<Guid> harvestYearIds)
		{
			var result = new List<Guid>();
			// If either list is empty, no row could match, so the method returns an empty list
			// without opening a session.
			if (equipmentIds.Count == 0)
			{
				return result;
			}
			if (harvestYearIds.Count == 0)
			{
				return result;
			}

			// A maintenance matches directly through its own harvest year. It also matches through
			// its depreciation span: a start YearId of 10 with HarvestYearCount 3 covers YearIds
			// 10 to 12. Without a depreciation row, HarvestYearCount is NULL, the BETWEEN upper
			// bound is NULL, and only the direct match can apply.
			var format = @"
SELECT EM.Id
FROM PV.EquipmentMaintenance EM
    INNER JOIN PV.HarvestYear StartHY ON EM.DomainId = StartHY.DomainId AND EM.HarvestYearId = StartHY.Id
    LEFT OUTER JOIN PV.EquipmentMaintenanceDeprec EMD ON EM.DomainId = EMD.DomainId AND EM.Id = EMD.EquipmentMaintenanceId
WHERE 
    EM.DomainId = @DomainId 
    AND EM.EquipmentMaintenanceStatusId = 1
    AND EM.EquipmentId IN (SELECT Id FROM @EquipmentIds) 
    AND (
        (EM.HarvestYearId IN (SELECT Id FROM @HarvestYearIds))
        OR EXISTS (
            SELECT 1
            FROM @HarvestYearIds HyIds 
                INNER JOIN PV.HarvestYear HY ON HY.DomainId = @DomainId AND HY.Id = HyIds.Id
            WHERE (HY.YearId BETWEEN StartHY.YearId AND StartHY.YearId + EMD.HarvestYearCount - 1))
    )
;
";

			using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, BusinessResult))
			using (var cmd = session.CreateSqlCommand(format))
			{
				// The domain id parameter is needed both in the outer filter and in the EXISTS
				// subquery that resolves the requested harvest years.
				cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
				cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@EquipmentIds", equipmentIds));
				cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@HarvestYearIds", harvestYearIds));
				using (var reader = cmd.ExecuteReader())
				{
					while (reader.Read())
					{
						result.Add(reader.GetValue<Guid>("Id"));
					}
				}
				// If an error was recorded during the read, Complete is skipped and the session is
				// disposed without it.
				if (BusinessResult.IsSuccess)
				{
					session.Complete();
				}
			}

			return result;
		}

		/// <summary>
		/// Builds the maintenances and fills their supplies and farm labors. The three reads share
		/// one session, which is completed only on success.
		/// </summary>
		public EquipmentMaintenances Load(IEnumerable<Guid> equipmentMaintenanceIds)
		{
			EquipmentMaintenances result = null;

			using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, BusinessResult))
			{
				// The main rows must be loaded first, because the two child loaders look each
				// row's parent up by Id in this result.
				result = Load(equipmentMaintenanceIds, session);
				LoadSupplies(result, session);
				LoadFarmLabors(result, session);

				if (BusinessResult.IsSuccess)
				{
					session.Complete();
				}
			}

			return result;
		}

		/// <summary>
		/// Reads one EquipmentMaintenance per returned row, with nullable supplier cost and
		/// depreciation count taken from the optional joined tables.
		/// </summary>
		private static EquipmentMaintenances Load(IEnumerable<Guid> equipmentMaintenanceIds, DataAccessSession<SqlDataExceptionHandler<object>> session)
		{
			var result = new EquipmentMaintenances();

			// The inner join on Equipment supplies FarmGroupId and drops any maintenance without a
			// matching equipment row in the same domain. The depreciation and supplier tables are
			// left-joined, so their columns may be NULL.
			var format = @"
SELECT 
    PV.EquipmentMaintenance.Id,
    PV.EquipmentMaintenance.EquipmentId,
    PV.EquipmentMaintenance.HarvestYearId,
    PV.EquipmentMaintenance.Duration,
    PV.Equipment.FarmGroupId,
    PV.EquipmentMaintenanceSupplier.Cost AS SupplierCost,
    PV.EquipmentMaintenance.StartingDate,
    PV.EquipmentMaintenanceDeprec.HarvestYearCount
FROM PV.EquipmentMaintenance
    LEFT OUTER JOIN PV.EquipmentMaintenanceDeprec ON PV.EquipmentMaintenance.DomainId = PV.EquipmentMaintenanceDeprec.DomainId AND PV.EquipmentMaintenance.Id = PV.EquipmentMaintenanceDeprec.EquipmentMaintenanceId
    LEFT OUTER JOIN PV.EquipmentMaintenanceSupplier ON PV.EquipmentMaintenance.DomainId = PV.EquipmentMaintenanceSupplier.DomainId AND PV.EquipmentMaintenance.Id = PV.EquipmentMaintenanceSupplier.EquipmentMaintenanceId
    INNER JOIN PV.Equipment ON PV.Equipment.Id = PV.EquipmentMaintenance.EquipmentId AND PV.Equipment.DomainId = PV.EquipmentMaintenance.DomainId
WHERE PV.EquipmentMaintenance.Id IN (SELECT Id FROM @EquipmentMaintenanceIds) 
AND PV.EquipmentMaintenance.DomainId = @DomainId";

			using (var cmd = session.CreateSqlCommand(format))
			{
				cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@EquipmentMaintenanceIds", equipmentMaintenanceIds));
				cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
				using (var reader = cmd.ExecuteReader())
				{
					while (reader.Read())
					{
						var src = new EquipmentMaintenance();
						src.Id = reader.GetGuidValue("Id");
						src.EquipmentId = reader.GetGuidValue("EquipmentId");
						src.HarvestYearId = reader.GetGuidValue("HarvestYearId");
						// A NULL duration is read as 0, unlike supplier cost and depreciation
						// count, which stay null.
						src.Duration = reader.GetValue<int>("Duration", 0);
						src.FarmGroupId = reader.GetGuidValue("FarmGroupId");
						src.SupplierCost = reader.GetNullableValue<decimal>("SupplierCost");
						src.StartingDate = reader.GetValue<DateTime>("StartingDate");
						src.DepreciationHarvestYearCount = reader.GetNullableValue<int>("HarvestYearCount");

						result.Add(src);
					}
				}
			}

			return result;
		}

		private static void LoadSupplies(EquipmentMaintenances maintenances, DataAccessSession<SqlDataExceptionHandler<object>> session)
		{
			// ToDictionary requires each maintenance Id to appear only once in the collection. Its
			// keys are also the id list sent to the query.
			var maintenanceDict = maintenances.ToDictionary(item => item.Id);

			var format = @"
SELECT 
    EMS.EquipmentMaintenanceId,
    EMS.OtherSupplyId,
    EMS.Quantity
FROM PV.EquipmentMaintenanceSupply EMS
WHERE
    EMS.EquipmentMaintenanceId IN (SELECT Id FROM @MaintenanceIds)
    AND EMS.DomainId = @DomainId";

			using (var cmd = session.CreateSqlCommand(format))
			{
				cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@MaintenanceIds", maintenanceDict.Keys));
				cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
				using (var reader = cmd.ExecuteReader())
				{
					while (reader.Read())
					{
						var maintenanceId = reader.GetGuidValue("EquipmentMaintenanceId");

						var src = new EquipmentMaintenanceSupply();
						src.Quantity = reader.GetNullableValue<decimal>("Quantity");
						src.SupplyId = reader.GetGuidValue("OtherSupplyId");

						// Supply rows are filtered on the same ids that key the dictionary, so
						// each row finds its parent maintenance.
						maintenanceDict[maintenanceId].Supplies.Add(src);
					}
				}
			}
		}

		private static void LoadFarmLabors(EquipmentMaintenances maintenances, DataAccessSession<SqlDataExceptionHandler<object>> session)
		{
			// Same pattern as LoadSupplies: the maintenances are keyed by Id, and every farm labor
			// row is appended to its parent's FarmLabors list.
			var maintenanceDict = maintenances.ToDictionary(item => item.Id);

			var format = @"
SELECT 
    EMFL.EquipmentMaintenanceId,
    EMFL.FarmLaborId,
    EMFL.Duration
FROM PV.EquipmentMaintenanceFarmLabor EMFL
WHERE
    EMFL.EquipmentMaintenanceId IN (SELECT Id FROM @MaintenanceIds)
    AND EMFL.DomainId = @DomainId";

			using (var cmd = session.CreateSqlCommand(format))
			{
				cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@MaintenanceIds", maintenanceDict.Keys));
				cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
				using (var reader = cmd.ExecuteReader())
				{
					while (reader.Read())
					{
						var maintenanceId = reader.GetGuidValue("EquipmentMaintenanceId");

						var src = new EquipmentMaintenanceFarmLabor();
						src.Duration = reader.GetNullableValue<int>("Duration");
						src.FarmLaborId = reader.GetGuidValue("FarmLaborId");

						maintenanceDict[maintenanceId].FarmLabors.Add(src);
					}
				}
			}
		}
	}
}
