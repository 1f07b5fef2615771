using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Common.Third.Farm.Cuaderno;
using Lanlavik.PV.Common.Third.Farm.OAD;
using Lanlavik.PV.Core.Third.Farm.Cuaderno;

namespace Lanlavik.PV.Core.Third.Farm
{
    /// <summary>
    /// The parts of the farms that the farm load (<c>LoadFarms</c>) reads after the farm rows, by its filter's levels: how
    /// many synchronisation baskets hold each farm, its Cuaderno information and its advice-tool (OAD) settings.
    /// </summary>
    public partial class FarmDalService
    {
        /// <summary>How many synchronisation baskets (PV.SyncSettings_FarmGroup) hold the farm group of each farm.</summary>
        private const string LoadSyncBasketCountQuery = @"SELECT PV.Farm.FarmId, COUNT(PV.SyncSettings_FarmGroup.SyncSettingsId) AS SyncBasketCount
FROM PV.Farm
INNER JOIN PV.SyncSettings_FarmGroup ON PV.SyncSettings_FarmGroup.FarmGroupId = PV.Farm.FarmGroupId AND PV.SyncSettings_FarmGroup.DomainId = PV.Farm.DomainId
WHERE PV.Farm.DomainId = @DomainId
AND PV.Farm.FarmId IN (SELECT Id FROM @FarmIds)
GROUP BY PV.Farm.FarmId";

        /// <summary>Sets on each farm how many synchronisation baskets hold its farm group (0 for none).</summary>
        private static BusinessResult LoadSyncBasketCount(FarmCollection farms, ConnectBase connect)
        {
            var br = new BusinessResult();
            if (farms == null || farms.Count == 0)
            {
                return br;
            }

            var counts = new Dictionary<Guid, int>();
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, br))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(LoadSyncBasketCountQuery))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", farms.Select(farm => farm.Id).Distinct()));
                    using (DataAccessReaderResult reader = cmd.ExecuteReader())
                    {
                        while (reader != null && reader.Read())
                        {
                            counts[reader.GetGuidValue("FarmId")] = Convert.ToInt32(reader["SyncBasketCount"]);
                        }
                    }
                }
                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }

            if (br.IsSuccess)
            {
                foreach (Common.Third.Farm.Farm farm in farms)
                {
                    farm.Description.SyncBasketCount = counts.TryGetValue(farm.Id, out int count) ? count : 0;
                }
            }
            return br;
        }

        /// <summary>With the CuadernoInfo level, reads the Cuaderno information of the farms (code, community, management unit, preventive measures).</summary>
        private static void LoadCuadernoInfo(FarmFilter farmFilter, BusinessResult br, FarmCollection farms, ConnectBase connect)
        {
            if (br.HasViolations() || farms == null || farms.Count == 0 || !farmFilter.FarmInfoLevels.HasFlag(FarmInfoLevels.CuadernoInfo))
            {
                return;
            }

            Dictionary<Guid, CuadernoInfo> cuadernoInfos = new CuadernoInfoDAL { Connect = connect, BR = br }.Load(farms.Select(farm => farm.Id).Distinct().ToList());
            if (br.IsSuccess)
            {
                foreach (Common.Third.Farm.Farm farm in farms)
                {
                    if (cuadernoInfos.TryGetValue(farm.Id, out CuadernoInfo cuadernoInfo))
                    {
                        farm.CuadernoInfo = cuadernoInfo;
                    }
                }
            }
        }

        /// <summary>With the FarmOAD level, reads the advice-tool settings of each farm by harvest year (partner, contract, technicians).</summary>
        private static void LoadFarmOads(FarmFilter farmFilter, BusinessResult br, FarmCollection farms, ConnectBase connect)
        {
            if (br.HasViolations() || farms == null || farms.Count == 0 || !farmFilter.FarmInfoLevels.HasFlag(FarmInfoLevels.FarmOAD))
            {
                return;
            }

            // The OAD load reads one farm at a time.
            var farmOADDal = new FarmOADDal { Connect = connect, Br = br };
            foreach (Common.Third.Farm.Farm farm in farms)
            {
                farm.FarmOADs = farmOADDal.LoadFarmOADs(new FarmOADFilter { Ids = new HashSet<Guid> { farm.Id } });
                if (br.HasViolations())
                {
                    return;
                }
            }
        }
    }
}
