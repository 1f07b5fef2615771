using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common.DalTools;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Engine.Economic.Equipments
{
    /// <summary>
    /// The @EquipmentPrices table parameter (PV.EquipmentPriceTableType) the queries of equipment costs join: one row
    /// per equipment and harvest year with its price, unit and depreciations, as the engine computes them.
    /// </summary>
    public static class EquipmentPriceParameter
    {
        private const string ParameterName = "@EquipmentPrices";
        private const string TableTypeName = "PV.EquipmentPriceTableType";

        /// <summary>The parameter holding the prices; with no price it is sent empty.</summary>
        public static SqlParameter GetPrices(IEnumerable<EquipmentPrice> prices)
        {
            var metaData = EquipmentPriceDataRecord.CreateMetaData();
            var records = EquipmentPriceDataRecord.CreateSqlDataRecord();
            EquipmentPriceDataRecord.Insert(records, metaData, prices);
            return SqlQueryService.CreateSqlDataRecordParameter(ParameterName, TableTypeName, records.Count > 0 ? records : null);
        }

        /// <summary>The prices of every equipment of the domain in every harvest year.</summary>
        public static SqlParameter Create(BusinessResult businessResult, ConnectBase connect)
        {
            var loader = new EquipmentPriceLoader(businessResult, connect);
            var ids = loader.GetAllHarvestYearIdsEquipmentIds();
            return GetPrices(loader.Load(ids.Item2, ids.Item1).Content);
        }

        /// <summary>The prices of the equipments in the harvest years they were used in between the two dates.</summary>
        public static SqlParameter Create(BusinessResult businessResult, ConnectBase connect, ICollection<Guid> equipmentIds, DateTime startingDate, DateTime endingDate)
        {
            var loader = new EquipmentPriceLoader(businessResult, connect);
            var harvestYearIds = loader.GetEquipmentUsedHarvestYearIds(equipmentIds, startingDate, endingDate);
            return GetPrices(loader.Load(new HashSet<Guid>(equipmentIds), harvestYearIds).Content);
        }

        /// <summary>The prices of the equipments in the harvest years given.</summary>
        public static SqlParameter Create(BusinessResult businessResult, ConnectBase connect, ICollection<Guid> equipmentIds, IEnumerable<Guid> harvestYearIds)
        {
            var loader = new EquipmentPriceLoader(businessResult, connect);
            return GetPrices(loader.Load(new HashSet<Guid>(equipmentIds), new HashSet<Guid>(harvestYearIds)).Content);
        }
    }
}
