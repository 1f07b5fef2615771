/*
 * Reads and writes numeric map legends, each a set of value intervals linked to aspects, kept in
 * PV.NumericLegend and PV.NumericLegendInterval and scoped by domain id. Each database step opens
 * its own DataAccessSession over the shared Connect and reports into the shared Br, and most call
 * Complete only while Br still reports success. Loading runs in two passes: legend rows first,
 * then their intervals grouped by legend id, whose aspects are fetched through AspectDalService
 * and patched in before Dispatch attaches each interval list to its legend. Save reads the stored
 * version of each legend, drops its intervals and their aspects, then updates or inserts the
 * legend rows and reinserts the intervals in bulk.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Common.Threshold;
using Lanlavik.PV.Core.Map.Representation;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Lanlavik.PV.Common.Sync;

namespace Lanlavik.PV.Core.Map.Legends
{ 
    public class NumericLegendDalService
    {
        /// <summary>
        /// Connection given to every session and to the aspect, context and threshold helpers; it
        /// has to be set before any method runs.
        /// </summary>
        public Connect Connect { get; set; }
        /// <summary>
        /// Shared result object: sessions and helpers record into it, and its IsSuccess decides
        /// whether sessions are completed and whether SyncLoad keeps going.
        /// </summary>
        public BusinessResult Br { get; set; }

        /// <summary>
        /// Returns the id of the legend that applies to a theme variable for a third, plus a flag
        /// telling whether that legend is a base one, meaning not owned by the current domain for
        /// exactly this third.
        /// </summary>
        public Tuple<Guid, bool> GetNumericLegendId(Guid themeVariableId, Guid thirdId)
        {
            // The ORDER BY ranks candidates so TOP 1 prefers a current-domain legend for this
            // third (0), then a current-domain legend with no third (1), then a Lanlavik-domain
            // legend (2).
            string sql = @"
SELECT TOP 1 NL.Id, NL.DomainId, NL.ThirdId
FROM PV.NumericLegend NL
WHERE 
    NL.LegendVariableId = @ThemeVariableId 
    AND NL.DomainId IN (@DomainId, @LanlavikDomainId) 
    AND (NL.ThirdId IS NULL OR NL.ThirdId = @ThirdId)
ORDER BY 
	CASE 
		WHEN NL.DomainId = @LanlavikDomainId THEN 2
		WHEN NL.ThirdId IS NULL THEN 1
		ELSE 0
	END
";
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
            {
                using (var cmd = session.CreateSqlCommand(sql))
                {
                    int lanlavikDomainId = SqlQueryService.GetLanlavikDomainId();
                    int domainId = SqlQueryService.GetCurrentDomainId();

                    cmd.SetParam("@LanlavikDomainId", lanlavikDomainId);
                    cmd.SetParam("@DomainId", domainId);
                    cmd.SetParam("@ThemeVariableId", themeVariableId);
                    // An empty thirdId is sent as NULL; since NL.ThirdId = NULL never holds in
                    // SQL, only legends without a third can match in that case.
                    cmd.SetParam("@ThirdId", thirdId != Guid.Empty ? (Guid?)thirdId : null);

                    using (var reader = cmd.ExecuteReader())
                    {
                        // When no legend matched, an empty id is returned.
                        if (!reader.Read())
                        {
                            // Empty id with flag false signals that no legend exists at all.
                            session.Complete();
                            return Tuple.Create(Guid.Empty, false);
                        }

                        // A NULL ThirdId reads as Guid.Empty. Example: current domain 5, thirdId
                        // X, best row has DomainId 5 and ThirdId NULL, so Guid.Empty differs from
                        // X and the flag is true; the same row with thirdId empty gives false.
                        var isBaseLegend = reader.GetValue<int>("DomainId") != domainId || reader.GetNullableValue<Guid>("ThirdId").GetValueOrDefault() != thirdId;
                        var nlId = reader.GetValue<Guid>("Id");

                        session.Complete();
                        return Tuple.Create(nlId, isBaseLegend);
                    }
                }
            }
        }

        /// <summary>
        /// Public read without sync handling: legend rows, then their intervals with aspects; ids
        /// not found in the current or Lanlavik domain are simply absent from the result.
        /// </summary>
        public List<NumericLegendSettings> LoadNoSync(IEnumerable<Guid> numLegendIds)
        {
            var numLegends = LoadNumericLegends(numLegendIds);
            Dispatch(numLegends, LoadIntervals(numLegends.Select(item => item.Id)));
            return numLegends;
        }

        private List<NumericLegendSettings> LoadNumericLegends(IEnumerable<Guid> numLegendIds)
        {
            List<NumericLegendSettings> result = new List<NumericLegendSettings>();

            string sql = @"
SELECT
    PV.NumericLegend.Id,
    PV.NumericLegend.UnitId,
    PV.NumericLegend.Increment,
    PV.NumericLegend.Min,
    PV.NumericLegend.Max,
    PV.NumericLegend.ThirdId,
    PV.NumericLegend.LegendVariableId
FROM PV.NumericLegend
WHERE PV.NumericLegend.DomainId IN (@LanlavikDomainId, @DomainId) AND PV.NumericLegend.Id IN (SELECT Id FROM @Ids)
";

            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
            {
                using (var cmd = session.CreateSqlCommand(sql))
                {
                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    cmd.SetParam("@LanlavikDomainId", SqlQueryService.GetLanlavikDomainId());
                    // The ids travel as one table-valued parameter, so any number of ids costs a
                    // single query.
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", numLegendIds));

                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            NumericLegendSettings numLegend = new NumericLegendSettings();
                            numLegend.Id = reader.GetGuidValue("Id");
                            numLegend.UnitId = reader.GetGuidValue("UnitId");
                            // Increment, Min and Max must be non-NULL in the row, because .Value
                            // on an empty nullable throws InvalidOperationException.
                            numLegend.Increment = reader.GetNullableValue<decimal>("Increment").Value;
                            numLegend.Min = reader.GetNullableValue<decimal>("Min").Value;
                            numLegend.Max = reader.GetNullableValue<decimal>("Max").Value;
                            numLegend.VariableId = reader.GetGuidValue("LegendVariableId");
                            // ThirdId stays nullable; NULL marks a legend not tied to any third.
                            numLegend.ThirdId = reader.GetNullableValue<Guid>("ThirdId");
                            result.Add(numLegend);
                        }
                    }
                }

                if (Br.IsSuccess)
                {
                    session.Complete();
                }
                return result;
            }
        }

        /// <summary>
        /// Returns the intervals of the given legends keyed by legend id, with each interval's
        /// Aspect replaced by the fully loaded aspect; legends with no interval get no key.
        /// </summary>
        private Dictionary<Guid, List<NumericLegendInterval>> LoadIntervals(IEnumerable<Guid> numLegendIds)
        {
            // Sorting by NumericLegendId is what the grouping loop relies on, and sorting by Min
            // leaves each legend's intervals in ascending order.
            string sql = @"
SELECT 
    NLI.NumericLegendId,
    NLI.AspectId,
    NLI.Min,
    NLI.Max
FROM PV.NumericLegendInterval NLI
WHERE NLI.DomainId IN (@LanlavikDomainId, @DomainId) AND NLI.NumericLegendId IN (SELECT Id FROM @Ids)
ORDER BY NLI.NumericLegendId, NLi.Min
";

            Dictionary<Guid, List<NumericLegendInterval>> intervalsByLegend = new Dictionary<Guid, List<NumericLegendInterval>>();

            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
            {
                using (var cmd = session.CreateSqlCommand(sql))
                {
                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    cmd.SetParam("@LanlavikDomainId", SqlQueryService.GetLanlavikDomainId());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", numLegendIds));

                    using (var reader = cmd.ExecuteReader())
                    {
                        Guid currentLegendId = Guid.Empty;
                        List<NumericLegendInterval> currentIntervals = null;
                        while (reader.Read())
                        {
                            Guid legendId = reader.GetGuidValue("NumericLegendId");

                            NumericLegendInterval numLegendInterval = new NumericLegendInterval();
                            // For now the Aspect carries only its id; the loaded aspect replaces
                            // it once the reader is closed.
                            numLegendInterval.Aspect = new Aspect();
                            numLegendInterval.Aspect.Id = reader.GetGuidValue("AspectId");
                            numLegendInterval.Min = reader.GetNullableValue<decimal>("Min");
                            numLegendInterval.Max = reader.GetNullableValue<decimal>("Max");

                            // A new list starts whenever the legend id changes; rows arrive
                            // sorted, so each id forms one run and Add never sees a key twice.
                            // Example: rows A, A, B give A with two intervals and B with one.
                            if (currentIntervals == null || legendId != currentLegendId)
                            {
                                currentIntervals = new List<NumericLegendInterval>();
                                currentLegendId = legendId;

                                intervalsByLegend.Add(currentLegendId, currentIntervals);
                            }
                            currentIntervals.Add(numLegendInterval);
                        }
                    }
                }

                // Aspects are fetched after the reader is disposed, on the session's connection,
                // for every interval at once, and indexed by id for the patching step.
                var aspects = new AspectDalService().LoadAspects(session.Connection as Connect,
                    intervalsByLegend.Values.SelectMany(item => item).Select(item => item.Aspect.Id).ToList(), Br)
                    .ToDictionary(item => item.Id);

                Dispatch(intervalsByLegend.Values.SelectMany(item => item), aspects);

                if (Br.IsSuccess)
                {
                    session.Complete();
                }

                return intervalsByLegend;
            }
        }

        /// <summary>
        /// Gives every legend an Intervals list, using an empty one when it has no stored interval,
        /// so later code can walk Intervals without null checks.
        /// </summary>
        private static void Dispatch(IEnumerable<NumericLegendSettings> numLegends, IReadOnlyDictionary<Guid, List<NumericLegendInterval>> intervals)
        {
            foreach (NumericLegendSettings numLegend in numLegends)
            {
                List<NumericLegendInterval> currentIntervals;
                if (intervals.TryGetValue(numLegend.Id, out currentIntervals))
                {
                    numLegend.Intervals = currentIntervals;
                }
                else
                {
                    numLegend.Intervals = new List<NumericLegendInterval>();
                }
            }
        }

        /// <summary>
        /// Each interval's aspect id has to be in the loaded dictionary; a missing one makes the
        /// indexer throw KeyNotFoundException.
        /// </summary>
        private static void Dispatch(IEnumerable<NumericLegendInterval> intervals, IReadOnlyDictionary<Guid, Aspect> aspects)
        {
            foreach (NumericLegendInterval interval in intervals)
            {
                interval.Aspect = aspects[interval.Aspect.Id];
            }
        }

        /// <summary>
        /// Persists the given legends: ids already stored are updated, the others inserted, and in
        /// both cases intervals are rewritten. An empty list returns before any query.
        /// </summary>
        public void Save(IList<NumericLegendSettings> numLegends)
        {
            if (numLegends.Count == 0)
            {
                return;
            }

            // The stored versions are loaded with their intervals so DeleteIntervals knows which
            // old aspect ids to remove; the incoming objects describe the new state only.
            var existings = LoadNumericLegends(numLegends.Select(item => item.Id)).ToDictionary(item => item.Id);
            Dispatch(existings.Values, LoadIntervals(existings.Keys));
            DeleteIntervals(existings.Values);

            // Existence decides the path: ids found by the load go to Update, the rest to Add.
            Update(numLegends.Where(item => existings.ContainsKey(item.Id)).ToList());
            Add(numLegends.Where(item => !existings.ContainsKey(item.Id)).ToList());
        }

        /// <summary>
        /// Inserts each legend row under the current domain, then its intervals.
        /// </summary>
        private void Add(IList<NumericLegendSettings> numLegends)
        {
            if (numLegends.Count == 0)
            {
                return;
            }

            string sql = @"
INSERT INTO PV.NumericLegend (Id, DomainId, UnitId, LegendVariableId, Increment, Min, Max, ThirdId)
VALUES (@Id, @DomainId, @UnitId, @LegendVariableId, @Increment, @Min, @Max, @ThirdId)
";

            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
            {
                using (var cmd = session.CreateSqlCommand(sql))
                {
                    foreach (var numLegend in numLegends)
                    {
                        // One command is reused for all legends, so its parameters are cleared
                        // before each row is bound.
                        cmd.ClearParams();
                        cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@UnitId", numLegend.UnitId));
                        cmd.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@Increment", numLegend.Increment));
                        cmd.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@Min", numLegend.Min));
                        cmd.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@Max", numLegend.Max));
                        cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                        cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", numLegend.Id));
                        cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", numLegend.ThirdId));
                        cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@LegendVariableId", numLegend.VariableId));
                        
                        cmd.ExecuteNonQuery();
                    }
                    
                    if (Br.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }

            // Intervals and their aspects are written after the legend rows, in their own
            // sessions.
            AddIntervals(numLegends);
        }

        /// <summary>
        /// Rewrites unit, increment and bounds of rows in the current domain only; third and
        /// variable are not in the SET list, so they keep their stored values.
        /// </summary>
        private void Update(IList<NumericLegendSettings> numLegends)
        {
            if (numLegends.Count == 0)
            {
                return;
            }

            // Clears interval rows again for these ids and deletes the aspects of the incoming
            // intervals, just before AddIntervals inserts those aspects and intervals anew.
            DeleteIntervals(numLegends);

            string sql = @"
UPDATE PV.NumericLegend SET UnitId = @UnitId,  Increment = @Increment, Min = @Min, Max = @Max
FROM PV.NumericLegend 
WHERE PV.NumericLegend.Id = @Id AND DomainId = @DomainId
";

            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
            {
                using (var cmd = session.CreateSqlCommand(sql))
                {
                    foreach (var numLegend in numLegends)
                    {
                        cmd.ClearParams();
                        cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@UnitId", numLegend.UnitId));
                        cmd.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@Increment", numLegend.Increment));
                        cmd.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@Min", numLegend.Min));
                        cmd.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@Max", numLegend.Max));
                        cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                        cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", numLegend.Id));
                        cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", numLegend.ThirdId));
                        cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@LegendVariableId", numLegend.VariableId));

                        cmd.ExecuteNonQuery();
                    }

                    if (Br.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }

            AddIntervals(numLegends);
        }

        /// <summary>
        /// Removes the interval rows of the given legends in the current domain, then the aspects
        /// those intervals point to.
        /// </summary>
        private void DeleteIntervals(IEnumerable<NumericLegendSettings> numLegends)
        {
            string sql = @"
DELETE FROM PV.NumericLegendInterval
WHERE PV.NumericLegendInterval.NumericLegendId IN (SELECT Id FROM @Ids) AND DomainId = @DomainId
";

            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
            {
                using (var cmd = session.CreateSqlCommand(sql))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateTableParameter("@Ids", numLegends.Select(item => item.Id)));
                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());

                    cmd.ExecuteNonQuery();
                    
                    if (Br.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }

            // Aspect ids come from the in-memory Intervals, not from the database, so every legend
            // passed needs a non-null Intervals list or SelectMany throws ArgumentNullException.
            AspectDalService.DeleteAspects(numLegends.SelectMany(item => item.Intervals).Select(item => item.Aspect.Id).ToList(), Connect, Br);
        }

        /// <summary>
        /// Writes all intervals of the given legends: their aspects first, then every interval row
        /// in one bulk insert.
        /// </summary>
        private void AddIntervals(IEnumerable<NumericLegendSettings> numLegends)
        {
            // Aspects are inserted before the interval rows that refer to them, and the helper's
            // result is merged into Br.
            Br.Merge(new AspectDalService().AddAspects(numLegends.SelectMany(item => item.Intervals).Select(item => item.Aspect), Connect));

            using (var data = NumericLegendIntervalDataTable.CreateNumericLegendInterval())
            {
                int domainId = SqlQueryService.GetCurrentDomainId();
                foreach (var numLegend in numLegends)
                {
                    foreach (var interval in numLegend.Intervals)
                    {
                        // Each buffered row carries the current domain id and the id of the legend
                        // owning the interval.
                        NumericLegendIntervalDataTable.InsertNumericLegendInterval(data, domainId, interval, numLegend.Id);
                    }
                }

                using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
                {
                    string sql = @"
INSERT INTO PV.NumericLegendInterval (AspectId, NumericLegendId, DomainId, Max, Min)
SELECT AspectId, NumericLegendId, DomainId, Max, Min FROM @Intervals;
";
                    using (var cmd = session.CreateSqlCommand(sql))
                    {
                        cmd.Parameters.Clear();
                        // A single INSERT ... SELECT moves every buffered row through the
                        // PV.NumericLegendIntervalTableType table parameter; with no intervals the
                        // table is empty and nothing is inserted.
                        cmd.Parameters.Add(SqlQueryService.CreateDataTableParameter("@Intervals", "PV.NumericLegendIntervalTableType", data));
                        cmd.ExecuteNonQuery();
                    }

                    if (Br.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }
        }
        /// <summary>
        /// Loads legends of the current domain for synchronisation, limited to the current third or
        /// to legends without one, with their intervals attached.
        /// </summary>
        public List<NumericLegendSettings> SyncLoad(FilterBase filter)
        {
            List<NumericLegendSettings> result = new List<NumericLegendSettings>();

            SyncAction syncAction = SyncSqlQueryService.CurrentSyncContext.SyncAction;
            string query = @"
@SELECT
    PV.NumericLegend.Id";
            // In Clear mode only ids are selected and filled in; other modes also read third,
            // unit, variable and the numeric bounds.
            if (syncAction != SyncAction.Clear)
            {
                query = query + @",
    ThirdId,
    UnitId,
    LegendVariableId,
    Increment,
    Min,
    Max";
            }
            query = query + @"
@FROM PV.NumericLegend
@WHERE
    (ThirdId = @ThirdId OR ThirdId IS NULL)
    AND PV.NumericLegend.DomainId = @DomainId";

            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
            {
                using (var cmd = session.CreateSqlCommand(query))
                {
                    // The third comes from the context; if that lookup fails, the method returns
                    // the empty list without running the query or completing the session.
                    Guid thirdId = PVContextService.GetCurrentThird(session.Connection as Connect, Br);
                    if (!Br.IsSuccess)
                    {
                        return result;
                    }
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@ThirdId", thirdId));
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                    // The Sync threshold sets how many rows a call may return; a failed lookup
                    // again ends the call with an empty list.
                    int limit = ThresholdService.GetThresholdValue(ThresholdConcept.Sync, session.Connection as Connect, Br);
                    if (!Br.IsSuccess)
                    {
                        return result;
                    }
                    // CompleteQuery receives the table, key column, limit and filter to finish the
                    // command before it runs.
                    SqlQueryService.CompleteQuery(cmd, "PV.NumericLegend", "Id", limit, filter);

                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            NumericLegendSettings numLegend = new NumericLegendSettings() { Id = reader.GetGuidValue("Id") };

                            if (syncAction != SyncAction.Clear)
                            {
                                numLegend.ThirdId = reader.GetNullableValue<Guid>("ThirdId");
                                numLegend.UnitId = reader.GetGuidValue("UnitId");
                                numLegend.VariableId = reader.GetGuidValue("LegendVariableId");
                                numLegend.Increment = reader.GetNullableValue<decimal>("Increment").Value;
                                numLegend.Min = reader.GetNullableValue<decimal>("Min").Value;
                                numLegend.Max = reader.GetNullableValue<decimal>("Max").Value;
                            }

                            result.Add(numLegend);
                        }
                    }

                    if (Br.IsSuccess)
                    {
                        // The last loaded id is stored with the limit, tied to the current sync
                        // context.
                        SyncSqlQueryService.SaveLastEntityId(result, numLegend => numLegend.Id, limit);
                        // Intervals are loaded in every mode, Clear included, where they attach to
                        // id-only legends.
                        Dispatch(result, LoadIntervals(result.Select(item => item.Id)));
                    }

                    if (Br.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }
            return result;
        }
    }
}
