/*
 * Loads, resolves and writes SPE settings rows together with their exclusion parameters and
 * ability exclusion parameters, opening every database session from the shared Connect and Br
 * properties. Reads return one joined row per exclusion parameter. ReadAllSettings or Load fold
 * those rows into one SpeSettings per settings id, ReadExclusionParameter sorts each row into a
 * distance-managed or an excluded-only list, and LoadExclusionAbilityParameters then attaches
 * ability exclusions by settings id. Load picks the most specific settings for each farm and turns
 * inherited ones into unsaved copies with fresh ids. Save upserts the settings row first so its
 * stored id is known, then upserts each child parameter against that id, while Delete removes
 * child rows before the settings rows found through GetIds.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.Progiciel.Data;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Lanlavik.PV.Core.Map.Spreading
{
    /// <summary>
    /// Holds no state beyond Connect and Br. Sessions that test Br.IsSuccess before completing will
    /// not complete once any earlier step has recorded an error in Br.
    /// </summary>
    public class SpeSettingsDalService
    {
        public Connect Connect { get; set; }
        /// <summary>
        /// Collects errors for every session: the session constructor receives it, and each method
        /// reads IsSuccess or HasViolations from it to decide whether to complete.
        /// </summary>
        public BusinessResult Br { get; set; }

        /// <summary>
        /// Tag passed to SyncSqlQueryService.UseContextInQuery on the commands that upsert or
        /// delete settings rows.
        /// </summary>
        public static SyncConcept SyncConcept
        {
            get { return SyncConcept.SpeSettings; }
        }

        /// <summary>
        /// Copies the four filter criteria onto the builder; GetIds calls it before Build so the
        /// criteria take part in the generated query.
        /// </summary>
        public static void SetFilter(SpeSettingsQueryBuilder qb, SpeSettingsFilter filter)
        {
            qb.DomainId = filter.DomainId;
            qb.FarmIds = filter.FarmIds;
            qb.FarmNull = filter.FarmNull;
            qb.SPESettingsKind = filter.SPESettingsKind;
        }

        /// <summary>
        /// An empty farm id means domain-wide settings, so FarmNull is set and FarmIds stays an
        /// empty list; any other id becomes the single entry of FarmIds. Example: MakeFilter(3,
        /// Guid.Empty, k) gives DomainId 3, FarmIds = [] and FarmNull = true.
        /// </summary>
        public static SpeSettingsFilter MakeFilter(int domainId, Guid farmId, SPESettingsKind settingsKind)
        {
            SpeSettingsFilter filter = new SpeSettingsFilter();
            filter.DomainId = domainId;
            filter.FarmIds = new List<Guid>();
            if (farmId == Guid.Empty)
            {
                filter.FarmNull = true;
            }
            else
            {
                filter.FarmIds.Add(farmId);
            }
            filter.SPESettingsKind = settingsKind;
            return filter;
        }


        /// <summary>
        /// Returns the settings of the farms belonging to the given farm groups, each with its
        /// exclusion parameters and ability exclusions, all read in the current domain.
        /// </summary>
        public List<SpeSettings> GetAddedOrUpdatedSync(IList<Guid> farmGroupIds)
        {
            // Errors from the farm lookup are merged into Br, so they also stop the session below
            // from completing.
            BusinessResult<List<Guid>> farmIdsResult = FarmDalService.LoadFarmIdsFromFarmGroupIds(farmGroupIds, Connect);
            Br.Merge(farmIdsResult);

            // The same domain id filters the query and is paired with every settings id when
            // ability exclusions are loaded afterwards.
            int domainId = SqlQueryService.GetCurrentDomainId();

            SpeSettingsQueryBuilder qb = new SpeSettingsQueryBuilder();
            qb.KeywordsPrefix = "@";
            // The exclusion parameter columns come from a join, so one settings id can span
            // several rows; ReadAllSettings folds them back into one object.
            qb.Fields.Add(
                "PV.SPESettings.Id", "PV.SPESettings.FarmId", "PV.SPESettings.IsSNATakenAccount",
                "PV.SPESettings.SpeSettingsKind",
                "PV.ExclusionParameter.Id AS ExclusionParameterId", 
                "PV.ExclusionParameter.ObjectBusinessKindId", "PV.ExclusionParameter.SPEKindId", 
                "PV.ExclusionParameter.ExclusionDistance", "PV.ExclusionParameter.IsExcluded", 
                "PV.ExclusionParameter.IsExclusionDistanceManaged");
            qb.DomainId = domainId;
            qb.FarmIds = farmIdsResult.Value;
            // FarmNull is set in addition to the farm ids here, whereas MakeFilter sets it only
            // when the farm id is empty.
            qb.FarmNull = true;
            qb.Build();

            List<SpeSettings> result;
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(qb.Query))
                {
                    qb.CopyParams(cmd.Parameters);
                    SqlQueryService.CompleteQuery(cmd, "PV.SPESettings", "Id", null);
                    result = ReadAllSettings(cmd);
                    if(Br.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }

            //Charger les exclusions des capacités
            var dicAbilities = LoadExclusionAbilityParameters(result.Select(s => Tuple.Create(domainId, s.Id)));
            foreach (var sps in result)
            {
                List<ExclusionAbilityParameter> exclusionAbilityParameters;
                // Settings with no ability rows keep their AbilityExclusion untouched, because
                // only ids found in the dictionary are assigned.
                if (dicAbilities.TryGetValue(sps.Id, out exclusionAbilityParameters))
                {
                    sps.AbilityExclusion = exclusionAbilityParameters;
                }
            }

            return result;
        }

        /// <summary>
        /// Groups consecutive reader rows that share an Id into one SpeSettings. The first row of a
        /// group fills the settings fields, and every row, the first included, adds one exclusion
        /// parameter.
        /// </summary>
        private static List<SpeSettings> ReadAllSettings(DataAccessCommand cmd)
        {
            List<SpeSettings> result = new List<SpeSettings>();
            using (DataAccessReaderResult r = cmd.ExecuteReader())
            {
                SpeSettings settings = null;
                while(r.Read())
                {
                    Guid id = r.GetValue<Guid>("Id");
                    // Relies on rows of one settings id being adjacent; an Id that reappears after
                    // a different one starts a second entry.
                    if(settings == null || settings.Id != id)
                    {
                        settings = new SpeSettings();
                        settings.DistanceHandled = new List<ExclusionParameterDistance>();
                        settings.DistanceUnhandled = new List<ExclusionParameterExcluded>();
                        result.Add(settings);
                        ReadSetting(r, settings);
                    }
                    ReadExclusionParameter(r, settings);
                }
            }
            return result;
        }

        /// <summary>
        /// A missing FarmId becomes Guid.Empty, the value Save turns back into a null parameter.
        /// IsSNATakenAccount is stored as a short, and any nonzero value reads as true.
        /// </summary>
        private static void ReadSetting(DataAccessReaderResult r, SpeSettings res)
        {
            res.Id = r.GetValue<Guid>("Id");
            res.FarmId = r.GetValue<Guid>("FarmId", Guid.Empty);
            res.IsSNATakenAccount = r.GetValue<short>("IsSNATakenAccount") != 0;
            res.SPESettingsKind = (SPESettingsKind)r.GetValue<int>("SpeSettingsKind");
        }

        /// <summary>
        /// Reads every column of the current row, then files the parameter by
        /// IsExclusionDistanceManaged. Managed rows keep the distance and go to DistanceHandled;
        /// the others keep only IsExcluded and go to DistanceUnhandled. Example: managed 0,
        /// IsExcluded 1 and distance 25 give an ExclusionParameterExcluded with IsExcluded true,
        /// and the 25 is dropped.
        /// </summary>
        private static void ReadExclusionParameter(DataAccessReaderResult r, SpeSettings settings)
        {
            Guid id = r.GetValue<Guid>("ExclusionParameterId");
            bool isExcluded = r.GetValue<short>("IsExcluded") != 0;
            bool isExclusionDistanceManaged = r.GetValue<short>("IsExclusionDistanceManaged") != 0;
            double distance = r.GetValue<double>("ExclusionDistance");
            Guid speKindId = r.GetValue<Guid>("SPEKindId");
            Guid objectBusinessKindId = r.GetValue<Guid>("ObjectBusinessKindId");

            if (isExclusionDistanceManaged)
            {
                var p = new ExclusionParameterDistance();
                p.Id = id;
                p.ObjectBusinessKindId = objectBusinessKindId;
                p.SpeKindId = speKindId;
                p.Distance = distance;
                settings.DistanceHandled.Add(p);
            }
            else
            {
                ExclusionParameterExcluded p = new ExclusionParameterExcluded();
                p.Id = id;
                p.ObjectBusinessKindId = objectBusinessKindId;
                p.SpeKindId = speKindId;
                p.IsExcluded = isExcluded;
                settings.DistanceUnhandled.Add(p);
            }
        }

        /// <summary>
        /// Takes (domain id, settings id) pairs, sends them as one table parameter and returns the
        /// ability exclusion lists keyed by settings id. Ids with no rows get no key.
        /// </summary>
        private Dictionary<Guid, List<ExclusionAbilityParameter>> LoadExclusionAbilityParameters(IEnumerable<Tuple<int, Guid>> settingsIds)
        {
            // The ORDER BY keeps all rows of one settings id together, which the grouping loop
            // below depends on.
            string query = @"
SELECT EAP.SPESettingsId, EAP.SpreadingAbilityId, EAP.SPEKindId, EAP.IsExcluded
FROM @Ids Ids
    INNER JOIN PV.ExclusionAbilityParameter AS EAP ON Ids.DomainId = EAP.DomainId AND Ids.Value = EAP.SPESettingsId
ORDER BY EAP.SPESettingsId
";
            Dictionary<Guid, List<ExclusionAbilityParameter>> result = new Dictionary<Guid, List<ExclusionAbilityParameter>>();
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(query))
                {
                    // Each pair is swapped into (settings id, domain id) to fit the table
                    // parameter helper.
                    cmd.Parameters.Add(SqlQueryService.CreateGuidPerDomainTableParameter("@Ids", 
                        settingsIds.Select(item => new KeyValuePair<Guid, int>(item.Item2, item.Item1))));
                    Guid currentSettingsId = Guid.Empty;
                    List<ExclusionAbilityParameter> exclAbilities = null;
                    using (DataAccessReaderResult r = cmd.ExecuteReader())
                    {
                        while (r.Read())
                        {
                            Guid settingsId = r.GetValue<Guid>("SPESettingsId");
                            // The null test makes the first row start a group even when its id
                            // equals the initial Guid.Empty. Dictionary.Add would throw if one id
                            // started a second group, which the ordering rules out.
                            if (settingsId != currentSettingsId || exclAbilities == null)
                            {
                                currentSettingsId = settingsId;
                                exclAbilities = new List<ExclusionAbilityParameter>();
                                result.Add(currentSettingsId, exclAbilities);
                            }

                            ExclusionAbilityParameter excApRes = new ExclusionAbilityParameter();
                            excApRes.SpeKindId = r.GetValue<Guid>("SPEKindId");
                            excApRes.Ability = (SpreadingAbilities)r.GetValue<int>("SpreadingAbilityId");
                            excApRes.IsExcluded = r.GetValue<bool>("IsExcluded");
                            exclAbilities.Add(excApRes);
                        }
                    }
                    if (Br.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Runs the filtered builder query in its own session and returns only the matching
        /// settings ids, in reader order.
        /// </summary>
        public List<Guid> GetIds(SpeSettingsFilter filter)
        {
            List<Guid> res = new List<Guid>();
            SpeSettingsQueryBuilder qb = new SpeSettingsQueryBuilder();
            qb.Fields.Add("PV.SPESettings.Id");
            SetFilter(qb, filter);
            qb.Build();
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(qb.Query))
                {
                    qb.CopyParams(cmd.Parameters);
                    using (DataAccessReaderResult r = cmd.ExecuteReader())
                    {
                        while (r.Read())
                        {
                            res.Add(r.GetValue<Guid>("Id"));
                        }
                    }
                    if (Br.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Resolves the matching ids first, then deletes in one session that completes only when Br
        /// has no violations.
        /// </summary>
        public void Delete(SpeSettingsFilter filter)
        {
            List<Guid> ids = GetIds(filter);
            // When nothing matches, no session is opened and no delete runs.
            if(ids.Count == 0)
            {
                return;
            }
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
            {
                // Ability exclusions and exclusion parameters are removed before the settings
                // rows, so no child row is left pointing at a deleted settings id.
                using (DataAccessCommand cmd = session.CreateSqlCommand(@"
DELETE FROM PV.ExclusionAbilityParameter WHERE DomainId = @DomainId AND SPESettingsId IN (SELECT Id FROM @SPESettingsIds);
DELETE FROM PV.ExclusionParameter WHERE DomainId = @DomainId AND SPESettingsId IN(SELECT Id FROM @SPESettingsIds);
"))
                {
                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    cmd.Parameters.Add(SqlQueryService.CreateTableParameter("@SPESettingsIds", ids));
                    cmd.ExecuteNonQuery();

                }
                using (DataAccessCommand cmd = session.CreateSqlCommand(@"DELETE FROM PV.SPESettings WHERE DomainId = @DomainId AND Id IN (SELECT Id FROM @SPESettingsIds)"))
                {
                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    cmd.Parameters.Add(SqlQueryService.CreateTableParameter("@SPESettingsIds", ids));

                    // Only the settings delete carries the sync context; the child deletes above
                    // run without it.
                    SyncSqlQueryService.UseContextInQuery(SyncConcept, cmd);

                    cmd.ExecuteNonQuery();
                }

                // Completion depends on HasViolations here, while the other methods test
                // IsSuccess.
                if (!Br.HasViolations())
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Maps each ObjectBusinessKind id of the source domain to the destination-domain kind with
        /// the same ObjectKindId. Only source kinds linked to a sheet business kind of the
        /// SheetViewer kind are kept. Load uses this map to translate the kinds of publisher
        /// defaults into the current domain.
        /// </summary>
        private Dictionary<Guid, Guid> GetObjectBusinessKindMapping(int srcDomainId, int dstDomainId)
        {
            Dictionary<Guid, Guid> res = new Dictionary<Guid, Guid>();

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(@"SELECT OBK1.Id AS SrcId, OBK2.Id AS DstId
FROM PV.ObjectBusinessKind OBK1
    INNER JOIN PV.ObjectBusinessKind OBK2 ON (OBK1.ObjectKindId = OBK2.ObjectKindId)
    INNER JOIN PV.ObjectBusKind_SheetBusKind ON (PV.ObjectBusKind_SheetBusKind.ObjectBusinessKindId = OBK1.Id)
    INNER JOIN PV.SheetBusinessKind ON (PV.SheetBusinessKind.Id = PV.ObjectBusKind_SheetBusKind.SheetBusinessKindId AND PV.SheetBusinessKind.SheetBusinessKindKindId = @SheetBusinessKindKindId)
WHERE OBK1.DomainId = @SrcDomainId and OBK2.DomainId = @DstDomainId"))
                {
                    cmd.SetParam("SrcDomainId", srcDomainId);
                    cmd.SetParam("DstDomainId", dstDomainId);
                    cmd.SetParam("SheetBusinessKindKindId", SheetBusinessKindKind.SheetBusinessKindKindSheetViewer);
                    using (DataAccessReaderResult r = cmd.ExecuteReader())
                    {
                        while (r.Read())
                        {
                            // Add throws on a repeated source id, so each source kind must come
                            // back in exactly one row, meaning one counterpart and one qualifying
                            // sheet link.
                            res.Add(
                                r.GetValue<Guid>("SrcId"),
                                r.GetValue<Guid>("DstId"));
                        }
                    }

                    if (Br.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Returns, for each farm, the most specific settings of the given kind. A farm-specific
        /// row (level 0) wins over a domain-wide row (level 1), which wins over a publisher default
        /// (level 2). Defaults come back as copies with new ids and mapped kinds. A farm with no
        /// candidate at all yields no entry. Farms sharing one default each get their own entry,
        /// because rows are grouped by settings id and farm id.
        /// </summary>
        public List<SpeSettings> Load(IList<Guid> farmIds, SPESettingsKind settingsKind)
        {
            List<SpeSettings> result = new List<SpeSettings>();
            // lvelResults[i] holds the level of result[i]; the later loops index both lists
            // together.
            List<int> lvelResults = new List<int>();
            int lanlavikDomainId = SqlQueryService.GetLanlavikDomainId();
            int domainId = SqlQueryService.GetCurrentDomainId();

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
            {
                // For every farm id, the subquery takes the first candidate ordered by level, so 0
                // beats 1 and 1 beats 2. A farm with no candidate gets a null SPESettingsId, and
                // the inner join drops it. The output FarmId is the requested farm, not the row's
                // own FarmId, so a shared row comes back once under each farm that selected it.
                using (DataAccessCommand cmd = session.CreateSqlCommand(@"
SELECT 
	PV.SPESettings.Id,
	SelectedSettings.FarmId AS FarmId,
	PV.SPESettings.IsSNATakenAccount,
	PV.SPESettings.SpeSettingsKind,
	PV.ExclusionParameter.Id AS ExclusionParameterId,
	PV.ExclusionParameter.ObjectBusinessKindId,
	PV.ExclusionParameter.SPEKindId,
	PV.ExclusionParameter.ExclusionDistance,
	PV.ExclusionParameter.IsExcluded,
	PV.ExclusionParameter.IsExclusionDistanceManaged,
	CASE 
		WHEN PV.SPESettings.DomainId = @LanlavikDomainId THEN 2
		WHEN PV.SPESettings.FarmId IS NULL THEN 1
		ELSE 0
	END AS Level
FROM PV.SPESettings
	INNER JOIN PV.ExclusionParameter ON PV.SPESettings.DomainId = PV.ExclusionParameter.DomainId AND PV.SPESettings.Id = PV.ExclusionParameter.SPESettingsId
	INNER JOIN (
		SELECT 
			FarmIds.id AS FarmId,
			(SELECT TOP 1 Id
			FROM PV.SPESettings
			WHERE DomainId IN (@LanlavikDomainId, @DomainId) AND SpeSettingsKind = @SPESettingsKind AND (FarmId IS NULL OR FarmId = FarmIds.id)
			ORDER BY 
				CASE 
					WHEN DomainId = @LanlavikDomainId THEN 2
					WHEN FarmId IS NULL THEN 1
					ELSE 0
				END) AS SPESettingsId
		FROM @FarmIds FarmIds
		) SelectedSettings ON PV.SPESettings.Id = SelectedSettings.SPESettingsId
ORDER BY PV.SPESettings.Id, SelectedSettings.FarmId
"))
                {
                    // Any row in the Lanlavik domain ranks as level 2 whether or not it has a
                    // FarmId, because the domain test comes first in both CASE expressions.
                    cmd.SetParam("LanlavikDomainId", lanlavikDomainId);
                    cmd.SetParam("DomainId", domainId);
                    cmd.SetParam("SpeSettingsKind", (int)settingsKind);
                    cmd.Parameters.Add(SqlQueryService.CreateTableParameter("@FarmIds", farmIds));

                    using (DataAccessReaderResult r = cmd.ExecuteReader())
                    {
                        SpeSettings p = null;
                        while (r.Read())
                        {
                            Guid guid = r.GetValue<Guid>("Id");
                            Guid rowFarmId = r.GetValue<Guid>("FarmId", Guid.Empty);
                            // A new entry starts whenever the settings id or the farm changes; the
                            // ORDER BY on both columns keeps the rows of each pair adjacent.
                            if (p == null || p.Id != guid || p.FarmId != rowFarmId)
                            {
                                p = new SpeSettings();
                                p.DistanceHandled = new List<ExclusionParameterDistance>();
                                p.DistanceUnhandled = new List<ExclusionParameterExcluded>();
                                ReadSetting(r, p);
                                // The level is read only on the first row of each entry; it is the
                                // same on every row of that entry.
                                int level = r.GetValue<int>("Level");
                                result.Add(p);
                                lvelResults.Add(level);
                            }
                            ReadExclusionParameter(r, p);
                        }
                    }

                    if (Br.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }

            //Charger les exclusions des capacités
            var dicAbilities = LoadExclusionAbilityParameters(result.Zip(lvelResults, (s, l) => Tuple.Create(l == 2 ? lanlavikDomainId : domainId, s.Id)).Distinct());
            // Level 2 entries are looked up in the Lanlavik domain and the rest in the current
            // one, and Distinct drops repeats left when farms share a settings row. The lookup
            // uses the id read from the database, so it must run before the loop below replaces
            // ids. Entries that share an id receive the same list instance.
            foreach (var sps in result)
            {
                List<ExclusionAbilityParameter> exclusionAbilityParameters;
                if (dicAbilities.TryGetValue(sps.Id, out exclusionAbilityParameters))
                {
                    sps.AbilityExclusion = exclusionAbilityParameters;
                }
            }

            //Copier & Mapper les paramètres ObjectBusinessKindId qui sont de niveau Lanlavik 
            Dictionary<Guid, Guid> mapping = null;
            // Example: farm A with its own row S1 (level 0) keeps S1's id. Farm B using the
            // domain-wide row S2 (level 1) gets new settings and parameter ids. Farm C using
            // default S3 (level 2) is copied the same way and also has its ObjectBusinessKindIds
            // mapped.
            for (int i = 0; i < result.Count; i++)
            {
                int level = lvelResults[i];
                SpeSettings spes = result[i];

                if (level != 0)
                {
                    //Copier
                    spes.Id = Guid.NewGuid();
                    //Nouveau Ids pour les paramètres d'exclusions 
                    foreach (var exclusionParameter in spes.DistanceHandled.Cast<ExclusionParameterBase>().Concat(spes.DistanceUnhandled))
                    {
                        exclusionParameter.Id = Guid.NewGuid();
                    }

                    //Altérer ?
                    if (level != 1)
                    {
                        // The mapping is fetched once, for the first level 2 entry, and reused for
                        // every later one.
                        if (mapping == null)
                        {
                            mapping = GetObjectBusinessKindMapping(SqlQueryService.GetLanlavikDomainId(), SqlQueryService.GetCurrentDomainId());
                        }
                        foreach (var exclusionParameter in spes.DistanceHandled.Cast<ExclusionParameterBase>().Concat(spes.DistanceUnhandled))
                        {
                            // The indexer throws KeyNotFoundException for a kind with no
                            // counterpart in the mapping. SpeKindId and the ability exclusions
                            // stay as read.
                            exclusionParameter.ObjectBusinessKindId = mapping[exclusionParameter.ObjectBusinessKindId];
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Upserts the settings row keyed on domain, farm and kind, adopts the stored id if a row
        /// already existed, then writes the exclusion and ability parameters under that id before
        /// the session may complete.
        /// </summary>
        public void Save(SpeSettings settings)
        {
            int domainId = SqlQueryService.GetCurrentDomainId();

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
            {
                // HOLDLOCK keeps the key range locked between the match and the insert, so two
                // concurrent saves of the same farm and kind cannot both insert. ISNULL maps null
                // to the empty guid so that a null FarmId matches a null FarmId, which plain
                // equality would not do.
                using (DataAccessCommand cmd = session.CreateSqlCommand(@"
MERGE INTO PV.SpeSettings WITH (HOLDLOCK) SS 
USING (VALUES (@DomainId, @FarmId, @SpeSettingsKind)) V(DomainId, FarmId, SpeSettingsKind)
ON (SS.DomainId = V.DomainId 
    AND ISNULL(SS.FarmId, '00000000-0000-0000-0000-000000000000') = ISNULL(V.FarmId, '00000000-0000-0000-0000-000000000000') 
    AND SS.SpeSettingsKind = V.SpeSettingsKind)
WHEN MATCHED THEN
    UPDATE SET 
        FarmId = @FarmId,
        IsSNATakenAccount = @IsSNATakenAccount,
        SpeSettingsKind = @SpeSettingsKind
WHEN NOT MATCHED THEN
    INSERT (Id, DomainId, FarmId, IsSNATakenAccount, SpeSettingsKind) 
    VALUES (@Id, @DomainId, @FarmId, @IsSNATakenAccount, @SpeSettingsKind)
OUTPUT $action AS Action, INSERTED.Id AS InsertedId, DELETED.Id AS DeletedId
;
"))
                {
                    SyncSqlQueryService.UseContextInQuery(SyncConcept, cmd);

                    cmd.SetParam("Id", settings.Id);
                    cmd.SetParam("DomainId", domainId);
                    // Guid.Empty is sent as null, the reverse of the mapping in ReadSetting.
                    cmd.SetParam("FarmId", (settings.FarmId != Guid.Empty) ? settings.FarmId : (Guid?)null);
                    cmd.SetParam("IsSNATakenAccount", settings.IsSNATakenAccount ? 1 : 0);
                    cmd.SetParam("SpeSettingsKind", (int)settings.SPESettingsKind);
                    string action;
                    Guid deletedId;
                    using (DataAccessReaderResult r = cmd.ExecuteReader())
                    {
                        // The OUTPUT clause yields one row, and column 1 is INSERTED.Id. On an
                        // update, Id is not in the SET list, so this is the existing row's id; on
                        // an insert it equals settings.Id.
                        r.Read();
                        action = r.GetString(0);
                        deletedId = r.GetGuid(1);
                    }

                    // Example: saving a new object with id N for a farm and kind already stored as
                    // E updates E and sets settings.Id to E, so the children attach to E rather
                    // than to the unused N.
                    if (action == "UPDATE" && deletedId != settings.Id)
                    {
                        settings.Id = deletedId;
                    }

                    // The children are written after the id is settled and before this session
                    // completes, each in its own session built from the same Connect and Br.
                    SaveExclusionParameters(domainId, settings);
                    SaveExclusionAbilityParameters(domainId, settings);

                    if (Br.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }
        }

        /// <summary>
        /// Upserts each exclusion parameter keyed on domain, settings, SPE kind and object business
        /// kind. Stored rows missing from both lists are left in place. The in-memory parameter ids
        /// are not sent, because inserts use NEWID().
        /// </summary>
        private void SaveExclusionParameters(int domainId, SpeSettings setting)
        {
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(@"
MERGE PV.ExclusionParameter WITH (HOLDLOCK) Dst
USING (SELECT 
    @DomainId AS DomainId,
    @SPESettingsId AS SPESettingsId, 
    @ObjectBusinessKindId AS ObjectBusinessKindId,
    @SPEKindId AS SPEKindId,
    @ExclusionDistance AS ExclusionDistance,
    @IsExcluded AS IsExcluded,
    @IsExclusionDistanceManaged AS IsExclusionDistanceManaged) Src 
ON Dst.DomainId = Src.DomainId AND Dst.SPESettingsId = Src.SPESettingsId AND Dst.SPEKindId = Src.SPEKindId AND Dst.ObjectBusinessKindId = Src.ObjectBusinessKindId
WHEN MATCHED THEN UPDATE SET ExclusionDistance=Src.ExclusionDistance, IsExcluded=Src.IsExcluded, IsExclusionDistanceManaged=@IsExclusionDistanceManaged
WHEN NOT MATCHED THEN 
    INSERT (Id, DomainId, SPESettingsId, ObjectBusinessKindId, SPEKindId, ExclusionDistance, IsExcluded, IsExclusionDistanceManaged)
    VALUES (NEWID(), Src.DomainId, Src.SPESettingsId, Src.ObjectBusinessKindId, Src.SPEKindId, Src.ExclusionDistance, Src.IsExcluded, Src.IsExclusionDistanceManaged)
;
"))
                {
                    foreach(ExclusionParameterDistance p in setting.DistanceHandled)
                    {
                        // The command is reused, so its parameters are cleared before each row's
                        // values are set.
                        cmd.ClearParams();
                        cmd.SetParam("SPESettingsId", setting.Id);
                        cmd.SetParam("DomainId", domainId);
                        cmd.SetParam("ObjectBusinessKindId", p.ObjectBusinessKindId);
                        cmd.SetParam("SPEKindId", p.SpeKindId);
                        cmd.SetParam("ExclusionDistance", p.Distance);
                        // Distance-managed parameters are always stored as excluded, with the
                        // managed flag set.
                        cmd.SetParam("IsExcluded", 1);
                        cmd.SetParam("IsExclusionDistanceManaged", 1);
                        cmd.ExecuteNonQuery();
                    }
                    foreach (ExclusionParameterExcluded p in setting.DistanceUnhandled)
                    {
                        cmd.ClearParams();
                        cmd.SetParam("SPESettingsId", setting.Id);
                        cmd.SetParam("DomainId", domainId);
                        cmd.SetParam("ObjectBusinessKindId", p.ObjectBusinessKindId);
                        cmd.SetParam("SPEKindId", p.SpeKindId);
                        // Excluded-only parameters store a zero distance and clear the managed
                        // flag; ReadExclusionParameter ignores the distance for these rows anyway.
                        cmd.SetParam("ExclusionDistance", 0.0);
                        cmd.SetParam("IsExcluded", p.IsExcluded ? 1 : 0);
                        cmd.SetParam("IsExclusionDistanceManaged", 0);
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
        /// Upserts ability exclusions keyed on domain, settings, SPE kind and ability; stored rows
        /// absent from the list stay as they are.
        /// </summary>
        private void SaveExclusionAbilityParameters(int domainId, SpeSettings settings)
        {
            // With no ability exclusions to write, no session is opened.
            if(settings.AbilityExclusion.IsNullOrEmpty())
            {
                return;
            }

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(@"
MERGE PV.ExclusionAbilityParameter WITH (HOLDLOCK) Dst
USING (SELECT 
    @DomainId AS DomainId,
    @SPESettingsId AS SPESettingsId, 
    @SPEKindId AS SPEKindId,
    @SpreadingAbilityId AS SpreadingAbilityId,
    @IsExcluded AS IsExcluded) Src 
ON Dst.DomainId = Src.DomainId AND Dst.SPESettingsId = Src.SPESettingsId AND Dst.SPEKindId = Src.SPEKindId AND Dst.SpreadingAbilityId = Src.SpreadingAbilityId
WHEN MATCHED THEN UPDATE SET IsExcluded=Src.IsExcluded
WHEN NOT MATCHED THEN 
    INSERT (DomainId, SPESettingsId, SPEKindId, SpreadingAbilityId, IsExcluded)
    VALUES (Src.DomainId, Src.SPESettingsId, Src.SPEKindId, Src.SpreadingAbilityId, Src.IsExcluded)
;
"))
                {
                    foreach (var p in settings.AbilityExclusion)
                    {
                        cmd.ClearParams();
                        cmd.SetParam("SPESettingsId", settings.Id);
                        cmd.SetParam("DomainId", domainId);
                        // The enum is stored as its integer value, the same value
                        // LoadExclusionAbilityParameters casts back to SpreadingAbilities.
                        cmd.SetParam("SpreadingAbilityId", (int)p.Ability);
                        cmd.SetParam("SPEKindId", p.SpeKindId);
                        cmd.SetParam("IsExcluded", p.IsExcluded);
                        cmd.ExecuteNonQuery();
                    }

                    if (Br.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }
        }
    }
}
