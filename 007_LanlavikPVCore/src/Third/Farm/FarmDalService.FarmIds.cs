using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Mobility.SmartSync;
using Lanlavik.PV.Common.Third.Farm;

namespace Lanlavik.PV.Core.Third.Farm
{
    /// <summary>
    /// The farm loads that the farm input service, the export, the map and the equipment invalidater call and no other
    /// part of <see cref="FarmDalService"/> holds: farm ids (of a domain, of farm groups, of a user), the cities of farms
    /// and the synchronisation baskets holding a farm group.
    /// </summary>
    public partial class FarmDalService
    {
        private const string LoadAllFarmIdsQuery = @"SELECT PV.Farm.FarmId
FROM PV.Farm
WHERE PV.Farm.DomainId = @DomainId";

        private const string FarmGroupIdsCondition = @"
AND PV.Farm.FarmGroupId IN (SELECT Id FROM @FarmGroupIds)";

        /// <summary>The farms of the user's farm groups (PV.Third_FarmGroup of the user's third), or of the whole domain when the third has every farm-group right.</summary>
        private const string GetFarmsByUserIdQuery = @"SELECT DISTINCT PV.Farm.FarmId
FROM PV.Farm
INNER JOIN PV.Third ON PV.Third.DomainId = PV.Farm.DomainId AND PV.Third.UserId = @UserId
WHERE PV.Farm.DomainId = @DomainId
AND (PV.Third.HasAllFarmGroupRights = 1
     OR PV.Farm.FarmGroupId IN (SELECT PV.Third_FarmGroup.FarmGroupId
                                FROM PV.Third_FarmGroup
                                WHERE PV.Third_FarmGroup.ThirdId = PV.Third.Id
                                AND PV.Third_FarmGroup.DomainId = PV.Third.DomainId))";

        /// <summary>The cities of the farms (a farm is a third: its city is the third's).</summary>
        private const string LoadCityFarmsQuery = @"SELECT DISTINCT PV.Third.CityId
FROM PV.Farm
INNER JOIN PV.Third ON PV.Third.Id = PV.Farm.FarmId AND PV.Third.DomainId = PV.Farm.DomainId
WHERE PV.Farm.DomainId = @DomainId
AND PV.Third.CityId IS NOT NULL";

        /// <summary>
        /// The company labourers whose synchronisation basket (PV.SyncSettings_FarmGroup of their PV.SyncSettings) holds the
        /// farm group, with their last device synchronisation (PV.SyncDeviceHistory) and its state.
        /// </summary>
        private const string LoadSyncBasketDetailsQuery = @"SELECT PV.Third.Name AS CompanyLaborName,
       PV.Third.FirstName AS CompanyLaborFirstName,
       PV.SyncSettings_FarmGroup.IsInOldBasket,
       LastSync.SyncDate AS LastSyncDate,
       LastSync.CurrentStatusId
FROM PV.SyncSettings_FarmGroup
INNER JOIN PV.SyncSettings ON PV.SyncSettings.Id = PV.SyncSettings_FarmGroup.SyncSettingsId AND PV.SyncSettings.DomainId = PV.SyncSettings_FarmGroup.DomainId
INNER JOIN PV.Third ON PV.Third.Id = PV.SyncSettings.ThirdId AND PV.Third.DomainId = PV.SyncSettings.DomainId
OUTER APPLY (SELECT TOP 1 SDH.SyncDate, SDH.CurrentStatusId
             FROM PV.SyncDeviceHistory SDH
             WHERE SDH.ThirdId = PV.Third.Id AND SDH.DomainId = PV.Third.DomainId
             ORDER BY SDH.SyncDate DESC) LastSync
WHERE PV.SyncSettings_FarmGroup.FarmGroupId = @FarmGroupId
AND PV.SyncSettings_FarmGroup.DomainId = @DomainId
ORDER BY PV.Third.Name, PV.Third.FirstName";

        /// <summary>The states of a device synchronisation that ended well: a valid run, a run with warnings, a JSON the device received.</summary>
        private static readonly int[] SyncSuccessStatusIds =
        {
            (int)TaskPVTechnicalLogState.Valid, (int)TaskPVTechnicalLogState.Warning, (int)SyncStateHistoryResources.JsonTransferSuccess,
        };

        /// <summary>The ids of the farms of the farm groups, or of every farm of the domain without farm groups.</summary>
        public static BusinessResult<List<Guid>> LoadAllFarmIds(ConnectBase connect, List<Guid> farmGroupIds = null)
        {
            string query = farmGroupIds == null ? LoadAllFarmIdsQuery : LoadAllFarmIdsQuery + FarmGroupIdsCondition;
            return LoadIds(connect, query, "FarmId", cmd =>
            {
                if (farmGroupIds != null) cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", farmGroupIds));
            });
        }

        /// <summary>The ids of the farms the user (by the user id of his third) has the rights on.</summary>
        public static BusinessResult<List<Guid>> GetFarmsByUserId(Guid userId)
            => LoadIds(null, GetFarmsByUserIdQuery, "FarmId", cmd => cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@UserId", userId)));

        /// <summary>The cities of the farms.</summary>
        public List<Guid> LoadCityFarms(List<Guid> farmIds, BusinessResult businessResult)
        {
            var result = LoadIds(null, LoadCityFarmsQuery + @"
AND PV.Farm.FarmId IN (SELECT Id FROM @FarmIds)", "CityId", cmd => cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", farmIds)));
            businessResult.Merge(result);
            return result.Value ?? new List<Guid>();
        }

        /// <summary>The cities of the farms of the farm groups.</summary>
        public List<Guid> LoadCityFarmGroups(List<Guid> farmGroupIds, BusinessResult businessResult)
        {
            var result = LoadIds(null, LoadCityFarmsQuery + FarmGroupIdsCondition, "CityId", cmd => cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", farmGroupIds)));
            businessResult.Merge(result);
            return result.Value ?? new List<Guid>();
        }

        /// <summary>The company labourers whose synchronisation basket holds the farm group (now or before its last change).</summary>
        public static BusinessResult<List<SyncBasketDetail>> LoadSyncBasketDetails(Guid farmGroupId)
        {
            var result = new BusinessResult<List<SyncBasketDetail>>();
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(result))
            {
                using (var cmd = session.CreateSqlCommand(LoadSyncBasketDetailsQuery))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmGroupId", farmGroupId));
                    using (var reader = cmd.ExecuteReader())
                    {
                        if (reader == null || !result.IsSuccess) return result;
                        var details = new List<SyncBasketDetail>();
                        while (reader.Read())
                        {
                            object statusId = reader["CurrentStatusId"];
                            details.Add(new SyncBasketDetail
                            {
                                CompanyLaborName = reader["CompanyLaborName"] as string,
                                CompanyLaborFirstName = reader["CompanyLaborFirstName"] as string,
                                IsInOldBasket = reader["IsInOldBasket"] is DBNull ? null : Convert.ToBoolean(reader["IsInOldBasket"]),
                                LastSyncDate = reader["LastSyncDate"] is DBNull ? null : (DateTime)reader["LastSyncDate"],
                                IsSyncSuccess = statusId is DBNull ? null : Array.IndexOf(SyncSuccessStatusIds, Convert.ToInt32(statusId)) >= 0,
                            });
                        }
                        result.Value = details;
                    }
                }
                if (result.IsSuccess) session.Complete();
            }
            return result;
        }

        /// <summary>Runs a query of the domain reading one Guid column, on the connection given or in a session of its own.</summary>
        private static BusinessResult<List<Guid>> LoadIds(ConnectBase connect, string query, string column, Action<Lanlavik.Data.SqlClient.DataAccessCommand> setParameters)
        {
            var result = new BusinessResult<List<Guid>>();
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, result))
            {
                using (var cmd = session.CreateSqlCommand(query))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    setParameters(cmd);
                    using (var reader = cmd.ExecuteReader())
                    {
                        if (reader == null || !result.IsSuccess) return result;
                        var ids = new List<Guid>();
                        while (reader.Read()) ids.Add((Guid)reader[column]);
                        result.Value = ids;
                    }
                }
                if (result.IsSuccess) session.Complete();
            }
            return result;
        }
    }
}
