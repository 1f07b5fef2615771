/*
 * Reads the labor entries recorded on actions for a set of supports and indexes them in memory.
 * Load builds one SQL query from the support ids, the current domain, the planned-actions switch
 * and an optional end date. It turns each row into an entry through CreateActionSupportThird and
 * adds it to an ActionSupportThirds collection. That collection files each entry under the pair of
 * support and economic item and under the support alone. The economic item of an entry comes from
 * the labor kind of the third, resolved through the shared hierarchy.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.Progiciel.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Engine.Economic.Margin.Loader
{
    internal class ActionSupportThirdLoader
    {
        private readonly Lanlavik.Progiciel.Data.Connect _connect;
        private readonly BusinessResult _businessResult;
        private readonly EconomicItemHierarchy _economicItemHierarchy;

        public ActionSupportThirdLoader(BusinessResult businessResult, Lanlavik.Progiciel.Data.Connect connect, EconomicItemHierarchy hierarchy)
        {
            this._businessResult = businessResult;
            this._connect = connect;
            this._economicItemHierarchy = hierarchy;
        }

        /// <summary>
        /// Returns an empty collection without touching the database when supportIds is null or
        /// empty. Each row must resolve to an economic item and a support through the given
        /// lookups, since ActionSupportThirds.Add reads the Id of both.
        /// </summary>
        public ActionSupportThirds Load(IEnumerable<Guid> supportIds, Supports support, bool withPlanned, DateTime? endDate)
        {
            var results = new ActionSupportThirds();
            if (supportIds == null || supportIds.IsEmpty())
            {
                return results;
            }
            using (var session = new DataAccessSession<Lanlavik.PV.Common.DalTools.SqlDataExceptionHandler<object>>(this._connect, this._businessResult))
            {
                // The third is joined to FarmLabor by id and domain; if its labor kind maps to
                // several economic items, the same action and third yield one row, and so one
                // entry, per economic item.
                var sql = @"SELECT 
    PV.Action.EndingDate, 
    PV.Action.OperationId,
    PV.ActionSupport_Third.Duration, 
    PV.ActionSupport_Third.Quantity,
    PV.ActionSupport_Third.ThirdId, 
    PV.ActionSupport_Third.SupportId, 
    PV.ActionSupport_Third.ActionId, 
    PV.FarmlaborKind_EconomicItem.EconomicItemId
FROM PV.Action 
    INNER JOIN PV.ActionSupport_Third ON PV.Action.Id = PV.ActionSupport_Third.ActionId 
                                    AND PV.Action.DomainId = PV.ActionSupport_Third.DomainId
    INNER JOIN PV.FarmLabor ON PV.ActionSupport_Third.ThirdId = PV.FarmLabor.FarmLaborId 
                                AND PV.ActionSupport_Third.DomainId = PV.FarmLabor.DomainId
    INNER JOIN PV.FarmlaborKind_EconomicItem ON PV.FarmLabor.FarmLaborKindId = PV.FarmlaborKind_EconomicItem.FarmLaborKindId
WHERE PV.ActionSupport_Third.SupportId IN (SELECT Id FROM @SupportIds)
AND PV.Action.DomainId = @DomainId ";
                // Without withPlanned only status 1 is kept; with it, status 2 is accepted as
                // well.
                sql += withPlanned ? @"
AND PV.Action.ActionStatusId IN (1, 2) " : " AND PV.Action.ActionStatusId = 1";

                // OPTIMISATION : Ajout de la date max dans la requete
                if (endDate.HasValue)
                {
                    sql += @"
    AND PV.Action.EndingDate <= @EndDate";
                }
                sql += ";";

                using (var cmd = session.CreateSqlCommand(sql))
                {
                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SupportIds", supportIds));

                    if (endDate.HasValue)
                    {
                        cmd.SetParam("@EndDate", endDate.Value);
                    }

                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // ActionDate is filled from the action's EndingDate column, while
                            // Duration and Quantity are read with zero as the supplied default.
                            var asp = CreateActionSupportThird(
                                reader.GetValue<DateTime>("EndingDate"),
                                reader.GetValue("Duration", decimal.Zero),
                                reader.GetValue("Quantity", decimal.Zero),
                                reader.GetGuidValue("ThirdId"),
                                this._economicItemHierarchy.Get(reader.GetGuidValue("EconomicItemId")),
                                support.Get(reader.GetGuidValue("SupportId")),
                                reader.GetGuidValue("ActionId"),
                                reader.GetGuidValue("OperationId"));

                            results.Add(asp);
                        }
                    }
                }
                // The session is completed only when the shared business result still reports
                // success after all rows are read.
                if (this._businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }
            return results;
        }

        /// <summary>
        /// Copies its arguments into a new entry; being static, it needs no loader instance or
        /// query.
        /// </summary>
        public static ActionSupportThird CreateActionSupportThird(DateTime actionDate, decimal duration, decimal quantity, Guid thirdId, EconomicItem economicItem, Support support, Guid actionId, Guid operationId)
        {
            var asp = new ActionSupportThird
            {
                ActionDate = actionDate,
                Duration = duration,
                Quantity = quantity,
                ThirdId = thirdId,
                EconomicItem = economicItem,
                Support = support,
                ActionId = actionId,
                OperationId = operationId
            };

            return asp;
        }
    }

    internal class ActionSupportThirds
    {
        /// <summary>
        /// Entries grouped by support id and economic item id; Content and Remove use only this
        /// index, while Get(Support) reads the second one.
        /// </summary>
        private readonly Dictionary<ActionSupportThirdKey, List<ActionSupportThird>> _indexSupportEconomicItem;
        private readonly Dictionary<Support, List<ActionSupportThird>> _idxSupport;

        public ActionSupportThirds()
        {
            this._indexSupportEconomicItem = new Dictionary<ActionSupportThirdKey, List<ActionSupportThird>>();
            this._idxSupport = new Dictionary<Support, List<ActionSupportThird>>();
        }

        public IEnumerable<ActionSupportThird> Content => this._indexSupportEconomicItem.Values.SelectMany(item => item);

        public void Add(ActionSupportThird toAdd)
        {
            ActionSupportThirdKey key = new ActionSupportThirdKey(toAdd.Support.Id, toAdd.EconomicItem.Id);

            if (!_indexSupportEconomicItem.ContainsKey(key))
            {
                this._indexSupportEconomicItem[key] = new List<ActionSupportThird>();
            }

            _indexSupportEconomicItem[key].Add(toAdd);

            if (!this._idxSupport.ContainsKey(toAdd.Support))
            {
                this._idxSupport[toAdd.Support] = new List<ActionSupportThird>();
            }
            this._idxSupport[toAdd.Support].Add(toAdd);
        }

        /// <summary>
        /// RemoveAll only changes the lists, so the dictionary can be enumerated meanwhile; emptied
        /// keys are then gathered with ToList before removal, since deleting entries during
        /// enumeration would throw.
        /// </summary>
        public void Remove(Guid actionId)
        {
            foreach (var indexKey in this._indexSupportEconomicItem.Keys)
            {
                this._indexSupportEconomicItem[indexKey].RemoveAll(item => item.ActionId == actionId);
            }

            foreach (var key in this._indexSupportEconomicItem.Where(item => item.Value.Count == 0).Select(item => item.Key).ToList())
            {
                this._indexSupportEconomicItem.Remove(key);
            }
        }

        /// <summary>
        /// Arguments come economic item first, yet the key is built support first to match Add; an
        /// unknown pair returns null rather than an empty list.
        /// </summary>
        public List<ActionSupportThird> Get(Guid economicItemId, Guid supportId)
        {
            var key = new ActionSupportThirdKey(supportId, economicItemId);
            List<ActionSupportThird> result;
            this._indexSupportEconomicItem.TryGetValue(key, out result);
            return result;
        }

        public List<ActionSupportThird> Get(Support support)
        {
            List<ActionSupportThird> result;
            this._idxSupport.TryGetValue(support, out result);
            return result;
        }

        /// <summary>
        /// Equals compares both ids and the hash comes from a tuple of them, so equal id pairs
        /// reach the same entry whether the key was built in Add or in Get.
        /// </summary>
        private struct ActionSupportThirdKey
        {
            private readonly Guid _supportId;
            private readonly Guid _economicItemId;

            public ActionSupportThirdKey(Guid supportId, Guid economicItemId)
            {
                this._supportId = supportId;
                this._economicItemId = economicItemId;
            }

            public override int GetHashCode()
            {
                return Tuple.Create(this._supportId, this._economicItemId).GetHashCode();
            }

            public override bool Equals(object obj)
            {
                return obj is ActionSupportThirdKey &&
                    this._economicItemId.Equals(((ActionSupportThirdKey)obj)._economicItemId) &&
                    this._supportId.Equals(((ActionSupportThirdKey)obj)._supportId);
            }
        }
    }

    internal class ActionSupportThird
    {
        public Guid ThirdId { get; set; }
        public DateTime ActionDate { get; set; }
        public decimal Duration { get; set; }
        public EconomicItem EconomicItem { get; set; }
        public Support Support { get; set; }
        public Guid ActionId { get; set; }
        public decimal Quantity { get; set; }
        public Guid OperationId { get; set; }
    }
}
