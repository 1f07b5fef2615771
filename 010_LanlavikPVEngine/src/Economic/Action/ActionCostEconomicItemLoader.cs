/*
 * Resolves, for sets of supply, equipment and farm-labor ids, the economic item linked to each one
 * through its kind, and bundles the three resulting id-to-item maps into an
 * ActionCostEconomicItem. Load runs the three lookups one after another. Each lookup opens its own
 * data access session on the shared Connect, filters rows to the current domain, and stores its
 * map in a field that is replaced on every call. All sessions report to the same BusinessResult
 * and are marked complete only while it reports success. Ids whose kind has no economic item link
 * are left out, because every query uses inner joins.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.Progiciel.Data;
using Lanlavik.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Lanlavik.PV.Engine.Economic.Action
{
    internal class ActionCostEconomicItemLoader
    {
        private readonly Connect _connect;
        private readonly BusinessResult _businessResult;
        /// <summary>
        /// Each map goes from a supply, equipment or farm-labor id to a single economic item id.
        /// Each map is rebuilt on every Load, so a result returned earlier keeps its own
        /// dictionaries.
        /// </summary>
        private Dictionary<Guid, Guid> _supplyEconomicItemIds;
        private Dictionary<Guid, Guid> _equipmentEconomicItemIds;
        private Dictionary<Guid, Guid> _thirdEconomicItemIds;

        public ActionCostEconomicItemLoader(BusinessResult businessResult, Connect connect)
        {
            _businessResult = businessResult;
            _connect = connect;
        }

        /// <summary>
        /// Each id set must be non-null, because each loader reads Count first. An empty set yields
        /// an empty map and sends no query.
        /// </summary>
        public ActionCostEconomicItem Load(HashSet<Guid> operationIds, HashSet<Guid> supplyIds, HashSet<Guid> equipmentIds, HashSet<Guid> thirdIds)
        {
            LoadSupplynEconomicItemIds(supplyIds);
            LoadEquipmentEconomicItemIds(equipmentIds);
            LoadThirdEconomicItemIds(thirdIds);

            // The returned object holds the same dictionary instances as the fields, not copies.
            return new ActionCostEconomicItem { SupplyEconomicItemIds = _supplyEconomicItemIds, EquipmentEconomicItemIds = _equipmentEconomicItemIds, ThirdEconomicItemIds = _thirdEconomicItemIds };
        }

        private void LoadThirdEconomicItemIds(HashSet<Guid> thirdIds)
        {
            // The map is created before the empty check, so the caller always receives a
            // dictionary, never null.
            _thirdEconomicItemIds = new Dictionary<Guid, Guid>();
            if (thirdIds.Count == 0)
                return;

            using (DataAccessSession<SqlDataExceptionHandler<object>> dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(_connect, _businessResult))
            {
                // The join goes from farm labor to its kind and then to the kind's economic item
                // links. A farm labor whose kind has several links yields one row per link.
                string query =  @"
SELECT F.FarmLaborId AS Id, FKE.EconomicItemId 
FROM PV.FarmLabor F
INNER JOIN PV.FarmlaborKind_EconomicItem FKE ON F.FarmLaborKindId = FKE.FarmLaborKindId
WHERE F.FarmLaborId IN (SELECT Id FROM @ThirdIds) AND F.DomainId = @DomainId;
";
                using (DataAccessCommand command = dataAccessSession.CreateSqlCommand(query))
                {
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    // The ids travel as a table-valued parameter, which the query reads with
                    // SELECT Id FROM @ThirdIds.
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ThirdIds", thirdIds));
                    using (DataAccessReaderResult dataReader = command.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            Guid id = dataReader.GetGuidValue("Id");
                            // Only the first row read for an id is kept. Since the query has no
                            // ORDER BY, the server decides which link wins when a kind has
                            // several.
                            if (!_thirdEconomicItemIds.ContainsKey(id))
                                _thirdEconomicItemIds.Add(id, dataReader.GetGuidValue("EconomicItemId"));
                        }
                    }
                }
                // Completion depends on the shared BusinessResult, so a failure already recorded
                // there also leaves this session uncompleted.
                if (_businessResult.IsSuccess)
                    dataAccessSession.Complete();
            }
        }

        private void LoadEquipmentEconomicItemIds(HashSet<Guid> equipmentIds)
        {
            _equipmentEconomicItemIds = new Dictionary<Guid, Guid>();
            if (equipmentIds.Count == 0)
                return;

            using (DataAccessSession<SqlDataExceptionHandler<object>> dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(_connect, _businessResult))
            {
                // Same shape as the farm-labor lookup, joining each piece of equipment to the
                // economic item links of its kind.
                string query = @"
SELECT E.Id, EKE.EconomicItemId 
FROM PV.Equipment E
INNER JOIN PV.EquipmentKind_EconomicItem EKE ON E.EquipmentKindId = EKE.EquipmentKindId
WHERE E.Id IN (SELECT Id FROM @EquipmentIds) AND E.DomainId = @DomainId;
";
                using (DataAccessCommand command = dataAccessSession.CreateSqlCommand(query))
                {
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@EquipmentIds", equipmentIds));
                    using (DataAccessReaderResult dataReader = command.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            Guid id = dataReader.GetGuidValue("Id");
                            // As with farm labor, the first economic item read for an equipment id
                            // wins over later rows.
                            if (!_equipmentEconomicItemIds.ContainsKey(id))
                                _equipmentEconomicItemIds.Add(id, dataReader.GetGuidValue("EconomicItemId"));
                        }
                    }
                }
                if (_businessResult.IsSuccess)
                    dataAccessSession.Complete();
            }
        }

        /// <summary>
        /// Unlike the other two maps, the kind-to-item link is read from the Lanlavik domain while
        /// the supplies themselves come from the current domain, so two domain parameters are
        /// required.
        /// </summary>
        private void LoadSupplynEconomicItemIds(HashSet<Guid> supplyIds)
        {
            _supplyEconomicItemIds = new Dictionary<Guid, Guid>();
            if (supplyIds.Count == 0)
                return;

            using (DataAccessSession<SqlDataExceptionHandler<object>> dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(_connect, _businessResult))
            {
                string query =  @"
SELECT S.Id, SKE.EconomicItemId 
FROM PV.Supply S
INNER JOIN PV.SupplyKind_EconomicItem SKE ON SKE.SupplyKindId = S.SupplyKindId AND SKE.DomainId = @LanlavikDomainId
WHERE S.Id IN (SELECT Id FROM @SupplyIds) AND S.DomainId = @DomainId;
";
                using (DataAccessCommand command = dataAccessSession.CreateSqlCommand(query))
                {
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    command.SetParam("@LanlavikDomainId", SqlQueryService.GetLanlavikDomainId());
                    // Besides the two domain ids, only the supply ids are bound, again as a
                    // table-valued parameter.
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SupplyIds", supplyIds));
                    using (DataAccessReaderResult dataReader = command.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            Guid id = dataReader.GetGuidValue("Id");
                            if (!_supplyEconomicItemIds.ContainsKey(id))
                                _supplyEconomicItemIds.Add(id, dataReader.GetGuidValue("EconomicItemId"));
                        }
                    }
                }
                if (_businessResult.IsSuccess)
                    dataAccessSession.Complete();
            }
        }
    }

    /// <summary>
    /// Marked for DataContract serialization, so all three maps are carried as data members. Each
    /// map goes from a source id to its economic item id.
    /// </summary>
    [DataContract]
    internal class ActionCostEconomicItem
    {
        [DataMember]
        public Dictionary<Guid, Guid> SupplyEconomicItemIds { get; set; }

        [DataMember]
        public Dictionary<Guid, Guid> EquipmentEconomicItemIds { get; set; }

        [DataMember]
        public Dictionary<Guid, Guid> ThirdEconomicItemIds { get; set; }
    }
}
