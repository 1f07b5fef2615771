/*
 * Supplies table-valued SQL parameters holding economic values (gross and direct margins,
 * herbicide, fungicide and insecticide costs) for map objects. Add scans a query's variable names
 * and, on the first economic one, creates a single instance, appends it to dst and records every
 * matching name in SqlParamNames. GetParameters maps map object ids to support ids through PV.Plot
 * and computes economic values for newly seen supports with the user's economic settings. It then
 * builds one list parameter per recorded name. Map-to-support links and computed values stay
 * cached for the instance's lifetime, so repeated calls query only ids not seen before.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Economic;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Engine.Economic;
using Lanlavik.PV.Engine.Economic.Margin;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Core.Map.Representation
{
    public class EconomicRuntimeParameters :RuntimeSqlParameter
    {
        public Guid ThirdId { get; set; }

        public List<string> SqlParamNames { get; private set; }

        private readonly Dictionary<Guid, Guid> _supportIdsByMapObjectIds;

        private EconomicItemValues _ecoValuesCache;

        public static void Add(Connect connect, BusinessResult br, Guid thirdId, 
            IEnumerable<string> tableVariableNames, IList<RuntimeSqlParameter> dst)
        {
            // One instance is shared by every economic name. If no name matches, nothing is added
            // to dst.
            EconomicRuntimeParameters item = null;

            foreach (var v in tableVariableNames)
            {
                switch (v)
                {
                    case "@EcoGrossMargin":
                    case "@EcoDirectMargin":
                    case "@EcoHerbicideCost":
                    case "@EcoFungicideCost":
                    case "@EcoInsecticideCost":
                        if (item == null)
                        {
                            item = new EconomicRuntimeParameters(connect, br, thirdId);
                            dst.Add(item);
                        }

                        item.SqlParamNames.Add(v);
                        break;
                }
            }
        }

        private EconomicUserSettings _userSettings;

        public EconomicRuntimeParameters(Connect connect, BusinessResult br, Guid thirdId) : base(connect, br)
        {
            ThirdId = thirdId;
            SqlParamNames = new List<string>();

            _supportIdsByMapObjectIds = new Dictionary<Guid, Guid>();
        }

        private EconomicUserSettings GetUserSettings()
        {
            if (_userSettings == null)
            {
                // A non-empty ThirdId loads farm-level settings; Guid.Empty falls back to
                // user-level settings. The result is loaded once and kept.
                var profile = ThirdId != Guid.Empty ? PVContextLevel.Farm : PVContextLevel.User;

                var svc = new EconomicUserSettingsDalService();

                BusinessResult br;
                _userSettings = (EconomicUserSettings)svc.LoadSettings(profile, Connect, out br);
                Br.Merge(br);
            }

            return _userSettings;
        }

        public override List<SqlParameter> GetParameters(IList<Guid> mapObjectIds)
        {
            // Only ids without a known support are queried. For example, a call with {A, B}
            // followed by one with {B, C} loads only C the second time.
            var tmp = mapObjectIds.Where(id => !_supportIdsByMapObjectIds.ContainsKey(id)).ToList();
            if (tmp.Count > 0)
            {
                // Map ids with no PV.Plot row in the current domain get no entry. They are
                // therefore queried again on later calls and never produce a value.
                var ar = LoadPlotSupportIds(tmp);

                foreach (var item in ar)
                {
                    // Dictionary.Add throws if the query returns the same map object id twice.
                    _supportIdsByMapObjectIds.Add(item.Item1, item.Item2);
                }

                // Values are computed only for the supports of the newly loaded ids, not for those
                // already cached.
                var benchmarks = VelreTo.ComputeEconomicValues(new EconomicParams(GetUserSettings()), ar.Select(item => item.Item2).ToList(), Connect);

                Br.Merge(benchmarks);

                // The first batch becomes the cache itself; later batches are appended item by
                // item.
                if (_ecoValuesCache == null)
                {
                    _ecoValuesCache = benchmarks.Value;
                }
                else
                {
                    foreach (var item in benchmarks.Value.Content)
                    {
                        _ecoValuesCache.Add(item);
                    }
                }
            }

            var ar2 = new List<SqlParameter>();


            // Parameters are created in the order the names were recorded by Add, one per name.
            foreach (var v in SqlParamNames)
            {
                switch (v)
                {
                    case "@EcoGrossMargin":
                        ar2.Add(SqlQueryService.CreateNListParameter(v, GetTableContent(mapObjectIds, CalculatedEconomicKind.GrossMargin)));
                        break;
                    case "@EcoDirectMargin":
                        ar2.Add(SqlQueryService.CreateNListParameter(v, GetTableContent(mapObjectIds, CalculatedEconomicKind.DirectMargin)));
                        break;
                    case "@EcoHerbicideCost":
                        ar2.Add(SqlQueryService.CreateNListParameter(v, GetTableContent(mapObjectIds, MainEconomicItemKind.HerbicideCost)));
                        break;
                    case "@EcoFungicideCost":
                        ar2.Add(SqlQueryService.CreateNListParameter(v, GetTableContent(mapObjectIds, MainEconomicItemKind.FungicideCost)));
                        break;
                    case "@EcoInsecticideCost":
                        ar2.Add(SqlQueryService.CreateNListParameter(v, GetTableContent(mapObjectIds, MainEconomicItemKind.InsecticideCost)));
                        break;
                }
            }

            return ar2;
        }
        
        /// <summary>
        /// itemKind is typed as Enum so it accepts both CalculatedEconomicKind and
        /// MainEconomicItemKind. Ids with no support, or with no value of that kind, are skipped,
        /// so the list can be shorter than the input. Rows are keyed by support id, not by map id.
        /// </summary>
        private List<Tuple<Guid, decimal>> GetTableContent(IEnumerable<Guid> mapObjectIds, Enum itemKind)
        {
            var ar2 = new List<Tuple<Guid, decimal>>();

            foreach (var mapId in mapObjectIds)
            {
                Guid supportId;
                if (_supportIdsByMapObjectIds.TryGetValue(mapId, out supportId))
                {
                    EconomicItemValue item = _ecoValuesCache.GetEconomicItem(itemKind, supportId, false);
                    if (item != null)
                    {
                        ar2.Add(Tuple.Create(supportId, item.Value));
                    }
                }
            }

            return ar2;
        }

        private List<Tuple<Guid,Guid>> LoadPlotSupportIds(IList<Guid> mapObjectIds)
        {
            var ar = new List<Tuple<Guid, Guid>>();

            // DomainId limits the lookup to plots of the current domain.
            const string sql = @"
SELECT MapObjectId, SupportId 
FROM PV.Plot 
WHERE DomainId = @DomainId AND MapObjectId IN (SELECT Id FROM @MapObjectIds)";

            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
            using (var cmd = session.CreateSqlCommand(sql))
            {
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@MapObjectIds", mapObjectIds));

                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        ar.Add(Tuple.Create(reader.GetGuid(0), reader.GetGuid(1)));
                    }
                }

                session.Complete();
            }

            return ar;
        }
    }
}
