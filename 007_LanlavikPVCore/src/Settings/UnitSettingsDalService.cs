/*
 * Reads, writes and deletes unit settings, stored as a header row in PV.UnitSettings and one child
 * row per plot kind in PV.UnitPlotKind_UnitSettings. Load finds the most specific settings for
 * each plot kind that the current domain and a third can see. When the chosen rows do not belong
 * to exactly that domain and third, Load returns them as a new copy meant for Save. Save writes
 * the header and then the child rows through a temporary table inside one data access session, and
 * Delete removes third-specific settings. Connect and Br must be set before any instance call,
 * because every session opens on them and is completed only while Br reports success.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Sync;
using Lanlavik.Data;

namespace Lanlavik.PV.Core.Settings
{
    public class UnitSettingsDalService
    {
        /// <summary>
        /// Save's header merge and Delete's header delete pass this concept to
        /// SyncSqlQueryService.UseContextInQuery.
        /// </summary>
        public static SyncConcept SyncConcept => SyncConcept.UnitSettings;

        public Connect Connect { get; set; }
        /// <summary>
        /// Every DataAccessSession opened here shares this result, and its IsSuccess decides
        /// whether each session is completed.
        /// </summary>
        public BusinessResult Br { get; set; }

        /// <summary>
        /// Returns the general settings (no third) for the current domain, or null when no row
        /// matches.
        /// </summary>
        public static UnitSettings Load(Connect connect, BusinessResult br)
        {
            UnitSettingsDalService unitSettingsDalService = new UnitSettingsDalService()
            {
                Connect = connect,
                Br = br,
            };
            return unitSettingsDalService.Load();
        }

        /// <summary>
        /// Collects the general settings and, when thirdId is not empty, the third-specific ones,
        /// both read in synchronizing mode, so the list holds zero to two entries. First, depending
        /// on the current sync action, the sync context's last added or last updated entity id is
        /// reset to the empty Guid.
        /// </summary>
        public List<UnitSettings> GetAddedOrUpdatedSync(Guid thirdId)
        {
            if (SyncSqlQueryService.CurrentSyncContext.SyncAction == SyncAction.Add)
                SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId = Guid.Empty.ToString();

            if (SyncSqlQueryService.CurrentSyncContext.SyncAction == SyncAction.Update)
                SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId = Guid.Empty.ToString();

            List<UnitSettings> unitSettingsList = new List<UnitSettings>();

            UnitSettings unitSettings = Load(Guid.Empty, true);
            if (unitSettings is not null)
                unitSettingsList.Add(unitSettings);

            // A load for Guid.Empty would only repeat the general load above, so it is skipped.
            if (thirdId != Guid.Empty)
            {
                unitSettings = Load(thirdId, true);
                if (unitSettings is not null)
                    unitSettingsList.Add(unitSettings);
            }

            return unitSettingsList;
        }

        public UnitSettings Load()
        {
            return Load(Guid.Empty, false);
        }

        public UnitSettings Load(Guid thirdId)
        {
            return Load(thirdId, false);
        }

        /// <summary>
        /// Returns null when no row matches. Otherwise it returns one UnitSettings whose header
        /// values come from the first row read and whose collection holds one entry per returned
        /// row.
        /// </summary>
        private UnitSettings Load(Guid thirdId, bool synchronizing)
        {
            using var dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br);
            // The {0} placeholder before SELECT and FROM becomes "@" only when synchronizing, in
            // which case the command also goes through SqlQueryService.CompleteQuery; otherwise it
            // is empty. For each plot kind, the subquery picks one settings id among
            // Lanlavik-domain and current-domain rows whose ThirdId is null or equals @ThirdId,
            // sorting ascending by the CASE. A third-specific current-domain row (0) beats a
            // current-domain row without a third (1), which beats any Lanlavik-domain row (2).
            using (var cmd = dataAccessSession.CreateSqlCommand(string.Format(System.Globalization.CultureInfo.InvariantCulture, @"{0}SELECT
    US.Id,
    US.DistanceUnitId, 
    US.SprayVolumeUnitId, 
    US.PMGUnitId, 
    US.SowingDensityUnitId, 
    US.ThirdId,
    UPK_US.UnitId,
    UPK_US.DomainId,
    UPK_US.UnitPlotKindId,
    UPK_US.DecimalNumber
{0}FROM PV.UnitSettings US
	INNER JOIN PV.UnitPlotKind_UnitSettings UPK_US ON UPK_US.UnitSettingsId = US.Id AND UPK_US.DomainId = US.DomainId
	INNER JOIN (
		SELECT 
			UPK.Id AS UnitPlotKindId,
			(SELECT TOP 1 US.Id
			FROM PV.UnitSettings US
				INNER JOIN PV.UnitPlotKind_UnitSettings UPK_US ON UPK_US.UnitSettingsId = US.Id AND UPK_US.DomainId = US.DomainId
			WHERE UPK_US.UnitPlotKindId = UPK.Id AND UPK_US.DomainId IN (@LanlavikDomainId, @DomainId) AND (US.ThirdId IS NULL OR US.ThirdId = @ThirdId)
			ORDER BY
				CASE 
					WHEN US.DomainId = @LanlavikDomainId THEN 2
					WHEN US.ThirdId IS NULL THEN 1
					ELSE 0
				END
			) AS UnitSettingsId
		FROM PV_System.UnitPlotKind UPK) SETTINGS ON US.Id = SETTINGS.UnitSettingsId AND UPK_US.UnitPlotKindId = SETTINGS.UnitPlotKindId
",
                synchronizing ? "@" : string.Empty)))
            {
                // The current domain id is kept here because it is reused below, both to spot
                // inherited rows and to re-tag entries.
                int currentDomainId = SqlQueryService.GetCurrentDomainId();
                cmd.SetParam("@LanlavikDomainId", SqlQueryService.GetLanlavikDomainId());
                cmd.SetParam("@DomainId", currentDomainId);
                cmd.SetParam("@ThirdId", thirdId);

                if (synchronizing)
                    SqlQueryService.CompleteQuery(cmd, "PV.UnitSettings", "US", "Id", null, null);

                UnitSettings unitSettings = null;
                bool needSave = false;
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        Guid id = reader.GetValue<Guid>("Id");
                        // A null ThirdId reads as Guid.Empty, so general settings compare equal to
                        // a requested thirdId of Guid.Empty.
                        Guid unitSettingsThirdId = reader.GetValue<Guid>("ThirdId", Guid.Empty);
                        int domainId = reader.GetValue<int>("DomainId");
                        // Header fields come from the first row only; later rows add just their
                        // plot kind entry.
                        if (unitSettings is null)
                        {
                            unitSettings = new UnitSettings
                            {
                                PlotKindSurfaceUnitCollection = new List<PlotKindSurfaceUnit>(),
                                SettingsId = id,
                                DistanceUnitId = reader.GetValue<Guid>("DistanceUnitId"),
                                SprayVolumeUnitId = reader.GetValue<Guid>("SprayVolumeUnitId"),
                                PMGUnitId = reader.GetValue<Guid>("PMGUnitId"),
                                ThirdId = unitSettingsThirdId,
                                SowingDensityUnitId = reader.GetValue<Guid>("SowingDensityUnitId"),
                            };
                        }

                        // Any row from another domain, from another third, or from a header other
                        // than the first marks the result as inherited. Example: loading third T
                        // where plot kind 1 resolves to T's own row and plot kind 2 falls back to
                        // the general row gives a second ThirdId of Guid.Empty, so needSave
                        // becomes true.
                        if (domainId != currentDomainId || unitSettingsThirdId != thirdId || id != unitSettings.SettingsId)
                            needSave = true;

                        PlotKindSurfaceUnit plotKindSurfaceUnit = new PlotKindSurfaceUnit()
                        {
                            UnitId = reader.GetValue<Guid>("UnitId"),
                            DomainId = reader.GetValue<int>("DomainId"),
                            PlotKindId = reader.GetValue<int>("UnitPlotKindId"),
                            DecimalNumber = reader.GetValue<int>("DecimalNumber")
                        };
                        unitSettings.PlotKindSurfaceUnitCollection.Add(plotKindSurfaceUnit);
                    }
                }
                // The session is completed before the in-memory changes below, which write nothing
                // to the database.
                if (Br.IsSuccess)
                    dataAccessSession.Complete();


                // An inherited or mixed result becomes new, unsaved settings for the current
                // domain and the requested third: it gets a fresh id, the requested third, and
                // every entry re-tagged to the current domain, ready for Save.
                if (needSave)
                {
                    unitSettings.SettingsId = Guid.NewGuid();
                    unitSettings.ThirdId = thirdId;
                    foreach (PlotKindSurfaceUnit plotKindSurfaceUnit in unitSettings.PlotKindSurfaceUnitCollection)
                        plotKindSurfaceUnit.DomainId = currentDomainId;
                }

                return unitSettings;
            }
        }

        /// <summary>
        /// Upserts the header, matched on current domain and third, then upserts one child row per
        /// entry in PlotKindSurfaceUnitCollection. The SettingsId on the passed object is left
        /// unchanged, even when the stored header keeps another id.
        /// </summary>
        public void Save(UnitSettings settings)
        {
            Guid settingsId = settings.SettingsId;
            int domainId = SqlQueryService.GetCurrentDomainId();
            using var dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br);
            // #Settings holds one row per plot kind entry, each repeating the same header values,
            // so it can feed both merges below.
            using (new TempTable(dataAccessSession.Connection, "#Settings",
                    @"
   Id uniqueidentifier, 
   ThirdId uniqueidentifier,
   DomainId int,
   DistanceUnitId uniqueidentifier,
   SprayVolumeUnitId uniqueidentifier,
   PMGUnitId uniqueidentifier,
   SowingDensityUnitId uniqueidentifier,
   UnitPlotKindId int,
   UnitId uniqueidentifier,
   DecimalNumber int"))
            {
                using (var cmd = dataAccessSession.CreateSqlCommand(@"
INSERT INTO #Settings (Id, ThirdId, DomainId, DistanceUnitId, SprayVolumeUnitId, PMGUnitId, SowingDensityUnitId, UnitPlotKindId, UnitId, DecimalNumber)
VALUES (@Id, @ThirdId, @DomainId, @DistanceUnitId, @SprayVolumeUnitId, @PMGUnitId, @SowingDensityUnitId, @UnitPlotKindId, @UnitId, @DecimalNumber);
"))
                {
                    foreach (PlotKindSurfaceUnit plotKindSurfaceUnit in settings.PlotKindSurfaceUnitCollection)
                    {
                        // The same command is reused for every entry, so its parameters are
                        // cleared on each pass.
                        cmd.Parameters.Clear();
                        cmd.SetParam("@Id", settingsId);
                        // Guid.Empty is stored as NULL, the form general settings take in the
                        // table.
                        cmd.SetParam("@ThirdId", settings.ThirdId == Guid.Empty ? (Guid?)null : settings.ThirdId);
                        cmd.SetParam("@DomainId", domainId);
                        cmd.SetParam("@DistanceUnitId", settings.DistanceUnitId);
                        cmd.SetParam("@SprayVolumeUnitId", settings.SprayVolumeUnitId);
                        cmd.SetParam("@PMGUnitId", settings.PMGUnitId);
                        cmd.SetParam("@SowingDensityUnitId", settings.SowingDensityUnitId);
                        cmd.SetParam("@UnitPlotKindId", plotKindSurfaceUnit.PlotKindId);
                        cmd.SetParam("@UnitId", plotKindSurfaceUnit.UnitId);
                        cmd.SetParam("@DecimalNumber", plotKindSurfaceUnit.DecimalNumber);
                        cmd.ExecuteNonQuery();
                    }
                }

                // One temp row is enough because the header values repeat on every row. With an
                // empty collection the source has no row, so the merge touches nothing and no
                // child rows are written. The ON clause maps a NULL ThirdId to the zero Guid so
                // that general settings match each other. On a match the existing Id is kept, and
                // OUTPUT returns it as INSERTED.Id.
                using (var cmd = dataAccessSession.CreateSqlCommand(@"
MERGE INTO PV.UnitSettings WITH (HOLDLOCK) US
USING (SELECT TOP 1 * FROM #Settings) S
ON (US.DomainId = S.DomainId AND ISNULL(US.ThirdId, '00000000-0000-0000-0000-000000000000') = ISNULL(S.ThirdId, '00000000-0000-0000-0000-000000000000'))
WHEN MATCHED THEN
	UPDATE SET 
        DistanceUnitId = S.DistanceUnitId,
        SprayVolumeUnitId = S.SprayVolumeUnitId,
        PMGUnitId = S.PMGUnitId,
        SowingDensityUnitId = S.SowingDensityUnitId
WHEN NOT MATCHED THEN
	INSERT (Id, ThirdId, DomainId, DistanceUnitId, SprayVolumeUnitId, PMGUnitId, SowingDensityUnitId)
	VALUES (S.Id, S.ThirdId, S.DomainId, S.DistanceUnitId, S.SprayVolumeUnitId, S.PMGUnitId, S.SowingDensityUnitId)
OUTPUT $action AS Action, INSERTED.Id AS InsertedId, DELETED.Id AS DeletedId;
"))
                {
                    SyncSqlQueryService.UseContextInQuery(SyncConcept, cmd);
                    using (var reader = cmd.ExecuteReader())
                    {
                        // The id reported by the merge replaces settingsId, so an update yields
                        // the id already stored in PV.UnitSettings rather than the new one made by
                        // Load.
                        if (reader.Read())
                        switch (reader.GetString(0))
                        {
                            case "INSERT":                                
                            case "UPDATE":
                                settingsId = reader.GetGuid(1);
                                break;
                        }
                    }
                }

                // When the header already existed under another id, the temp rows are pointed at
                // that id so the child merge joins to the stored header instead of the discarded
                // one.
                if (settingsId != settings.SettingsId)
                {
                    using (var cmd = dataAccessSession.CreateSqlCommand("UPDATE #Settings SET Id = @Id"))
                    {
                        cmd.SetParam("@Id", settingsId);
                        cmd.ExecuteNonQuery();
                    }
                }
                
                // Children are matched on domain, header id and plot kind. There is no delete
                // branch, so stored entries for plot kinds missing from #Settings stay in the
                // table.
                using (var cmd = dataAccessSession.CreateSqlCommand(@"
MERGE INTO PV.UnitPlotKind_UnitSettings WITH (HOLDLOCK) UPK_US
USING #Settings S
ON (UPK_US.DomainId = S.DomainId AND UPK_US.UnitSettingsId = S.Id AND UPK_US.UnitPlotKindId = S.UnitPlotKindId)
WHEN MATCHED THEN
	UPDATE SET UnitId = S.UnitId, DecimalNumber = S.DecimalNumber
WHEN NOT MATCHED THEN
	INSERT (DomainId, UnitSettingsId, UnitPlotKindId, UnitId, DecimalNumber)
	VALUES (S.DomainId, S.Id, S.UnitPlotKindId, S.UnitId, S.DecimalNumber);
"))
                {
                    cmd.ExecuteNonQuery();
                }

                if (Br.IsSuccess)
                    dataAccessSession.Complete();
            }
        }

        /// <summary>
        /// Removes the current domain's settings for the given thirds. General settings have a NULL
        /// ThirdId, never match the IN list, and are kept; an empty list deletes nothing.
        /// </summary>
        public void Delete(IList<Guid> thirdIds)
        {
            using var dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br);
            // Child rows are deleted first because they are found through the join to their
            // header, which the second statement removes.
            using (var cmd = dataAccessSession.CreateSqlCommand(@"
DELETE PV.UnitPlotKind_UnitSettings
FROM PV.UnitPlotKind_UnitSettings
    INNER JOIN PV.UnitSettings ON (PV.UnitSettings.Id = PV.UnitPlotKind_UnitSettings.UnitSettingsId AND PV.UnitSettings.DomainId = PV.UnitPlotKind_UnitSettings.DomainId)
WHERE
    PV.UnitSettings.DomainId = @DomainId
    AND PV.UnitSettings.ThirdId IN (SELECT id FROM @ThirdIds);"))
            {
                cmd.Parameters.Clear();
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ThirdIds", thirdIds));
                cmd.ExecuteNonQuery();
            }

            using (var cmd = dataAccessSession.CreateSqlCommand(@"
DELETE FROM PV.UnitSettings
WHERE 
    PV.UnitSettings.DomainId = @DomainId
    AND PV.UnitSettings.ThirdId IN (SELECT id FROM @ThirdIds);"))
            {
                cmd.Parameters.Clear();
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ThirdIds", thirdIds));
                SyncSqlQueryService.UseContextInQuery(SyncConcept, cmd);
                cmd.ExecuteNonQuery();
            }
            if (Br.IsSuccess)
                dataAccessSession.Complete();
        }
    }
}
