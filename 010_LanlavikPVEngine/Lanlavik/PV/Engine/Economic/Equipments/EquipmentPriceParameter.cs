using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common.DalTools;
using Microsoft.Data.SqlClient;
using Microsoft.Data.SqlClient.Server;

namespace Lanlavik.PV.Engine.Economic.Equipments
{
    /// <summary>
    /// The @EquipmentPrices table-valued parameter (PV.EquipmentPriceTableType) the equipment cost queries join: one line
    /// per equipment and harvest year with its price, as <see cref="EquipmentPriceLoader"/> computes them.
    /// </summary>
    public static class EquipmentPriceParameter
    {
        private const string ParameterName = "@EquipmentPrices";
        private const string TableTypeName = "PV.EquipmentPriceTableType";

        /// <summary>The parameter holding the given prices (NULL when there is none, as SQL Server takes no empty table).</summary>
        public static SqlParameter GetPrices(IEnumerable<EquipmentPrice> prices)
        {
            SqlMetaData[] metaData = EquipmentPriceDataRecord.CreateMetaData();
            List<SqlDataRecord> records = EquipmentPriceDataRecord.CreateSqlDataRecord();
            EquipmentPriceDataRecord.Insert(records, metaData, prices ?? Enumerable.Empty<EquipmentPrice>());
            return SqlQueryService.CreateSqlDataRecordParameter(ParameterName, TableTypeName, records.Count > 0 ? records : null);
        }

        /// <summary>The prices of every equipment of the domain for every harvest year.</summary>
        public static SqlParameter Create(BusinessResult businessResult, ConnectBase connect)
        {
            var loader = new EquipmentPriceLoader(businessResult, connect);
            Tuple<HashSet<Guid>, HashSet<Guid>> harvestYearIdsEquipmentIds = loader.GetAllHarvestYearIdsEquipmentIds();
            return GetPrices(loader.Load(harvestYearIdsEquipmentIds.Item2, harvestYearIdsEquipmentIds.Item1).Content);
        }

        /// <summary>The prices of the equipments for the harvest years they were used in between the two dates.</summary>
        public static SqlParameter Create(BusinessResult businessResult, ConnectBase connect, ICollection<Guid> equipmentIds, DateTime startingDate, DateTime endingDate)
        {
            var loader = new EquipmentPriceLoader(businessResult, connect);
            HashSet<Guid> harvestYearIds = loader.GetEquipmentUsedHarvestYearIds(equipmentIds, startingDate, endingDate);
            return GetPrices(loader.Load(new HashSet<Guid>(equipmentIds), harvestYearIds).Content);
        }

        /// <summary>The prices of the equipments for the given harvest years.</summary>
        public static SqlParameter Create(BusinessResult businessResult, ConnectBase connect, ICollection<Guid> equipmentIds, IEnumerable<Guid> harvestYearIds)
        {
            var loader = new EquipmentPriceLoader(businessResult, connect);
            return GetPrices(loader.Load(new HashSet<Guid>(equipmentIds), new HashSet<Guid>(harvestYearIds)).Content);
        }
    }
}
