/*
 * Reads and writes PV.ActionSupportSupplyTfi rows. Each row is keyed by action, support, supply
 * and domain, and carries a TfiComputedState plus result columns (TfiId, ComputedValue,
 * SegmentCode, ReferentialDose, UnitCode, WarningCode, DigitalSignature). Most methods open a
 * DataAccessSession, using the caller's connection where one is passed, with a BusinessResult that
 * collects errors; they run one command or helper object and call Complete only if that result is
 * still good. Rows enter as Invalid through AddActionSupportSupplyTfisFromAction, and
 * UpdateNotApplicableTfis moves Invalid or NotComputed rows to NotComputed or NotApplicable.
 * LoadParams then reads NotComputed rows with their computation inputs, and Update or
 * MergeActionSupportSupplyTfi write results back. Composite methods pass their session's
 * Connection to the methods they call, so all the work runs over one connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Tfi;
using System.Runtime.InteropServices;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Common.Threshold;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Engine.Tfi
{
    public static class TfiDal
    {
        /// <summary>
        /// Inserts the given rows through ActionSupportSupplyTfiAdder inside its own session. The
        /// adder reports problems into br, and the session is completed only when br is still
        /// successful, so a failed insert leaves Complete uncalled.
        /// </summary>
        public static BusinessResult AddActionSupportSupplyTfis(IEnumerable<ActionSupportSupplyTfi> actionSupportSupplyTfis, ConnectBase connect)
        {
            BusinessResult br = new BusinessResult();
            using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandlerActionSupportSupplyTfi>(connect, br))
            {
                new ActionSupportSupplyTfiAdder
                {
                    BR = br,
                    Connect = dataAccessSession.Connection,
                    ItemsToAdd = actionSupportSupplyTfis
                }.Execute();
                if (br.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }
            return br;
        }

        /// <summary>
        /// Loads the rows that match filter. The sync action is read first so that a deletion-sync
        /// load fills only the three key ids. filter is checked by CheckNullParameter and then
        /// dereferenced, so it cannot be null.
        /// </summary>
        public static BusinessResult<List<ActionSupportSupplyTfi>> LoadActionSupportSupplyTfi(FilterBase filter, ConnectBase connect = null)
        {
            ParameterHelper.CheckNullParameter(filter, "ActionSupportSupplyTfiFilter");
            // The sync check receives true whenever the CaptureSync bit is set in
            // FilterInfoLevels, even if other bits are set as well.
            SyncSqlQueryService.CheckSyncNullParameter((filter.FilterInfoLevels & FilterInfoLevels.CaptureSync) == FilterInfoLevels.CaptureSync);
            BusinessResult<List<ActionSupportSupplyTfi>> br = new BusinessResult<List<ActionSupportSupplyTfi>>();
            var syncAction = SyncSqlQueryService.GetSyncAction();
            int queryDomainId = 0;
            // The threshold lookup uses exact equality, so it runs only when CaptureSync is the
            // sole level. Otherwise queryDomainId stays 0, and 0 is what CompleteQuery and
            // SaveLastEntityId receive.
            if (filter.FilterInfoLevels == FilterInfoLevels.CaptureSync)
            {
                var thresholdResult = new BusinessResult();
                // The LastSync threshold value is read into its own result and then merged. A
                // failed lookup is therefore recorded in br, but the query below still runs.
                queryDomainId = ThresholdService.GetThresholdValue(ThresholdConcept.LastSync, connect, thresholdResult);
                br.Merge(thresholdResult);
            }
            try
            {
                using (var dataSession = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, br))
                {
                    string query = @"@SELECT ASSI.ActionId, ASSi.SupportId, ASSI.SupplyId, ASSI.TfiComputedStateId, ASSI.TfiId, ASSI.SegmentCode, ASSI.ReferentialDose, ASSI.UnitCode,
                                            ASSI.WarningCode, ASSI.DigitalSignature, ASSI.ComputedValue
                                     @FROM PV.ActionSupportSupplyTfi ASSI
                                     @WHERE ASSI.DomainId = @DomainId ";
                    using (var cmd = dataSession.CreateSqlCommand(query))
                    {
                        // The list is created before reading, so a query that returns no rows
                        // yields an empty list rather than null.
                        br.Value = new List<ActionSupportSupplyTfi>();
                        cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                        // The domain parameter is added first for the @DomainId in the text.
                        // CompleteQuery then receives the command, the table name, the alias, the
                        // key column, the threshold value and the filter, all before
                        // ExecuteReader.
                        SqlQueryService.CompleteQuery(cmd, "PV.ActionSupportSupplyTfi", "ASSI", "Id", queryDomainId, filter);

                        using (var dataAccessResult = cmd.ExecuteReader())
                        {
                            ActionSupportSupplyTfi aSSTFI = null;
                            int lastEntityId = 0;
                            while (dataAccessResult.Read())
                            {
                                aSSTFI = new ActionSupportSupplyTfi();
                                aSSTFI.ActionId = dataAccessResult.GetGuidValue("ActionId");
                                aSSTFI.SupportId = dataAccessResult.GetGuidValue("SupportId");
                                aSSTFI.SupplyId = dataAccessResult.GetGuidValue("SupplyId");
                                // For SyncAction.Delete only ActionId, SupportId and SupplyId are
                                // read; every other property keeps the default of a new
                                // ActionSupportSupplyTfi.
                                if (syncAction != SyncAction.Delete)
                                {
                                    aSSTFI.TfiComputedStateId = dataAccessResult.GetValue<int>("TfiComputedStateId");
                                    aSSTFI.TfiId = dataAccessResult.GetStringValue("TfiId");
                                    aSSTFI.SegmentCode = dataAccessResult.GetStringValue("SegmentCode");
                                    aSSTFI.ReferentialDose = dataAccessResult.GetNullableValue<decimal>("ReferentialDose");
                                    aSSTFI.UnitCode = dataAccessResult.GetStringValue("UnitCode");
                                    aSSTFI.WarningCode = dataAccessResult.GetStringValue("WarningCode");
                                    aSSTFI.DigitalSignature = dataAccessResult.GetStringValue("DigitalSignature");
                                    aSSTFI.ComputedValue = dataAccessResult.GetNullableValue<decimal>("ComputedValue");
                                }
                                br.Value.Add(aSSTFI);
                                // Overwritten on each row, so after the loop lastEntityId holds
                                // the sync order of the last row read, or 0 when no row came back.
                                lastEntityId = SqlQueryService.GetLastSyncOrder(dataAccessResult);
                            }
                            if (filter.FilterInfoLevels == FilterInfoLevels.CaptureSync)
                            {
                                // The selector ignores its item and returns that final
                                // lastEntityId for every item in the list.
                                SyncSqlQueryService.SaveLastEntityId(br.Value,
                                (item) =>
                                {
                                    return lastEntityId;
                                },
                                queryDomainId);
                            }
                        }
                    }
                    // Here Complete depends on HasViolations, not on IsSuccess as in the write
                    // methods of this class.
                    if (!br.HasViolations())
                    {
                        dataSession.Complete();
                    }
                }
            }
            catch (SqlException ex)
            {
                // Only SqlException is turned into entries in br; any other exception propagates
                // to the caller.
                new SqlDataExceptionHandler<ActionSupportSupplyTfi>().Analyze(ex, br);
            }
            return br;
        }

        /// <summary>
        /// Runs ActionSupportSupplyTfiFilterer over the candidate rows with the phyto, admixture
        /// and action status options, and returns the rows it kept. br.Value is set from
        /// FilterResult even when br has failed, so callers should check IsSuccess before using the
        /// list.
        /// </summary>
        public static BusinessResult<List<ActionSupportSupplyTfi>> FilterActionSupportSupplyTfis(IEnumerable<ActionSupportSupplyTfi> actionSupportSupplyTfis, bool filterOnPhyto, bool exceptAdmixture, IEnumerable<int> actionStatusIds, ConnectBase connect)
        {
            var br = new BusinessResult<List<ActionSupportSupplyTfi>>();

            using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandlerActionSupportSupplyTfi>(connect, br))
            {
                var filterer = new ActionSupportSupplyTfiFilterer
                {
                    BR = br,
                    Connect = dataAccessSession.Connection,
                    FilterOnPhyto = filterOnPhyto,
                    ExceptAdmixture = exceptAdmixture,
                    ActionStatusIdsFilter = actionStatusIds,
                    ItemsToFilter = actionSupportSupplyTfis
                };
                filterer.Execute();
                br.Value = filterer.FilterResult;

                if (br.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }

            return br;
        }

        /// <summary>
        /// Turns action supplies into one Invalid row per supply/support pair, filters them, and
        /// inserts what remains. Example: two supplies, one with three supports and one with null
        /// ActionSupportProdFacts, give three candidates; if the filter keeps two, two rows are
        /// added in the same connection.
        /// </summary>
        public static BusinessResult AddActionSupportSupplyTfisFromAction(IEnumerable<ActionSupply> actionSupplies, ConnectBase connect)
        {
            BusinessResult br = new BusinessResult();
            using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandlerActionSupportSupplyTfi>(connect, br))
            {
                var actionSupportSupplyTfis = GetActionSupportSupplyTfisFromActionSupplies(actionSupplies);

                var managedActionStatusIds = MinistryTfiHelper.GetManagedActionStatusIds();

                // FilterOnPhyto and ExceptAdmixture are both true, and the managed action status
                // ids go in as ActionStatusIdsFilter. Both the filter and the later add get this
                // session's Connection, so they run over the outer session's connection.
                var filterResult = FilterActionSupportSupplyTfis(actionSupportSupplyTfis, true, true, managedActionStatusIds, dataAccessSession.Connection);
                br.Merge(filterResult);

                // The null-conditional chain makes a null result or a null list compare false.
                // Nothing is added when the filter keeps no rows or when an earlier step has
                // already failed.
                if (filterResult?.Value?.Count > 0 && br.IsSuccess)
                {
                    br.Merge(AddActionSupportSupplyTfis(filterResult.Value, dataAccessSession.Connection));
                }

                if (br.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }
            return br;
        }

        /// <summary>
        /// Flattens supplies into rows: ActionId comes from the supply, SupplyId from its
        /// ProdFactId, and SupportId from each of its supports. Null input, or a supply with null
        /// supports, contributes nothing, and duplicate pairs in the input are kept as they are.
        /// </summary>
        private static List<ActionSupportSupplyTfi> GetActionSupportSupplyTfisFromActionSupplies(IEnumerable<ActionSupply> actionSupplies)
        {
            List<ActionSupportSupplyTfi> actionSupportSupplyTfis = new List<ActionSupportSupplyTfi>();
            if (actionSupplies != null)
            {
                foreach (var actionSupply in actionSupplies)
                {
                    if (actionSupply.ActionSupportProdFacts != null)
                    {
                        foreach (var actionSupport in actionSupply.ActionSupportProdFacts)
                        {
                            var actionSupportSupplyTfi = new ActionSupportSupplyTfi();
                            actionSupportSupplyTfi.ActionId = actionSupply.ActionId;
                            actionSupportSupplyTfi.SupportId = actionSupport.SupportId;
                            actionSupportSupplyTfi.SupplyId = actionSupply.ProdFactId;
                            // Every new row starts in the Invalid state, which later steps treat
                            // as not yet prepared for computation.
                            actionSupportSupplyTfi.TfiComputedStateId = (int)TfiComputedState.Invalid;
                            actionSupportSupplyTfis.Add(actionSupportSupplyTfi);
                        }
                    }
                }
            }

            return actionSupportSupplyTfis;
        }

        /// <summary>
        /// Deletes rows through ActionSupportSupplyTfiDeleter for the given action ids; the session
        /// completes only if br is still successful afterwards.
        /// </summary>
        public static BusinessResult DeleteActionSupportSupplyTfis(IEnumerable<Guid> actionIds, ConnectBase connect)
        {
            BusinessResult br = new BusinessResult();
            using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandlerActionSupportSupplyTfi>(connect, br))
            {
                new ActionSupportSupplyTfiDeleter
                {
                    BR = br,
                    Connect = dataAccessSession.Connection,
                    ActionIds = actionIds
                }.Execute();
                if (br.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }
            return br;
        }

        /// <summary>
        /// Deletes rows by full key in the current domain as part of sync, tagging the command with
        /// the TFIInterv sync context. A SqlException from the delete is not caught in this method
        /// and leaves it as an exception.
        /// </summary>
        public static BusinessResult DeleteSyncActionSupportSupplyTfis(IEnumerable<TfiKey> toDelete, ConnectBase connect = null)
        {
            BusinessResult br = new BusinessResult();

            using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandlerActionSupportSupplyTfi>(connect, br))
            {
                const string deleteElt = @"   DELETE ASST
                                    FROM PV.ActionSupportSupplyTfi ASST
                                    INNER JOIN @ActionSupportSupplyTfiTable AI ON ASST.ActionId = AI.ActionId
                                                                               AND ASST.SupportId = AI.SupportId
                                                                               AND ASST.SupplyId = AI.SupplyId 
                                                                               AND ASST.DomainId = AI.DomainId; ";

                // The table type is filled from ActionSupportSupplyTfi objects, so each key is
                // wrapped in one with state 0; only the key columns and DomainId take part in the
                // join. toDelete must not be null, because foreach would throw.
                var list = new List<ActionSupportSupplyTfi>();
                foreach (var tfiKey in toDelete)
                {
                    list.Add(new ActionSupportSupplyTfi
                    {
                        ActionId = tfiKey.ActionId,
                        SupportId = tfiKey.SupportId,
                        SupplyId = tfiKey.SupplyId,
                        TfiComputedStateId = 0
                    });
                }

                // Every row is stamped with the current domain id, and the DELETE joins on
                // DomainId as well, so rows of other domains with the same ids are left alone.
                using (var actionSupportSupplyTfiDt = ActionSupportSupplyTfiTableHelper.CreateDataTableWithRows(list, SqlQueryService.GetCurrentDomainId()))
                {
                    using (var deleteCommand = dataAccessSession.CreateSqlCommand(deleteElt))
                    {
                        deleteCommand.Parameters.Add(SqlQueryService.CreateDataTableParameter("@ActionSupportSupplyTfiTable", "PV.ActionSupportSupplyTfiTableType", actionSupportSupplyTfiDt));

                        SyncSqlQueryService.AddContextParameter(SyncConcept.TFIInterv, deleteCommand);

                        // The result of ExecuteNonQuery is disposed at once; the number of deleted
                        // rows is not reported in br.
                        using (var deleteResult = deleteCommand.ExecuteNonQuery()) { }
                    }
                }

                if (br.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }
            return br;
        }

        public static List<Tuple<Guid, int>> GetInvalidSupportIds(PlotFilter filter, ConnectBase connect, BusinessResult br, int? domainId = null)
        {
            var supportIdsQuery = new PlotQueryBuilder();
            // domainId is handed to the builder. Every parameter of the command, including the
            // @DomainId used in the outer SELECT, comes from CopyParams on this builder.
            supportIdsQuery.SetDomainId(domainId);
            supportIdsQuery.Fields.Add("PV.Plot.SupportId");
            supportIdsQuery.Fields.Add("PV.HarvestYear.YearId");
            PlotFilterHelper.SetFilterNoSync(supportIdsQuery, filter);
            supportIdsQuery.Build();

            // The built plot query is pasted into {0} as the source of an INSERT without a column
            // list. Its columns therefore map by position, so the two fields added above must stay
            // in this order: support id first, then year id.
            string query = string.Format(CultureInfo.InvariantCulture, @"
DECLARE @SupportIds TABLE (Id UNIQUEIDENTIFIER, YearId INT);
INSERT INTO @SupportIds
{0};
SELECT DISTINCT
    ASSTFI.SupportId,
    S.YearId
FROM PV.ActionSupportSupplyTfi ASSTFI
	INNER JOIN @SupportIds S ON S.Id = ASSTFI.SupportId
WHERE ASSTFI.DomainId = @DomainId AND ASSTFI.TfiComputedStateId IN (0, 2);
", supportIdsQuery.Query);

            var invalidSupportIds = new List<Tuple<Guid, int>>();
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, br))
            {
                using (var cmd = session.CreateSqlCommand(query))
                {
                    supportIdsQuery.CopyParams(cmd.Parameters);
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            invalidSupportIds.Add(Tuple.Create(reader.GetValue<Guid>("SupportId"), reader.GetValue<int>("YearId")));
                        }
                    }

                    // Complete is called once the reader is closed, without checking br.
                    session.Complete();
                }
            }

            return invalidSupportIds;
        }

        public static BusinessResult<List<GlobalTfi>> LoadParams(IList<Guid> supportIds, ConnectBase connect, int? domainId = null)
        {

            var br = new BusinessResult<List<GlobalTfi>>()
            {
                Value = new List<GlobalTfi>()
            };

            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, br))
            {
                // CorrectionFactor is the percentage of the plot that was worked: WorkedSurface
                // 2.5 on a plot Surface of 5 gives 100*2.5/5 = 50. Dose scales the supply quantity
                // per worked surface by 10000: quantity 0.6 on WorkedSurface 3 gives 2000.
                // TargetCode takes the phyto use that matches the plot's crop and falls back to
                // the use with no crop; target and treatment kind match when they are equal or
                // both null.
                using (var cmd = session.CreateSqlCommand(@"
DECLARE @Surfaces table (
    ActionId uniqueidentifier,
    DomainId int,
    Surface DECIMAL(18,7),
    PRIMARY KEY (DomainId, ActionId)
);
INSERT INTO @Surfaces 
SELECT ASupport.ActionId, ASupport.DomainId, SUM(ASupport.WorkedSurface) 
FROM PV.ActionSupport ASupport
WHERE ASupport.DomainId = @DomainId AND ASupport.ActionId IN (
	SELECT ASup.ActionId 
	FROM @SupportIds SIds
	INNER JOIN PV.ActionSupport ASup ON SIds.Id = ASup.SupportId AND ASup.DomainId = @DomainId 
)
GROUP BY ASupport.ActionId, ASupport.DomainId;

SELECT CONVERT(DECIMAL(18,7), 100.0) * CONVERT(DECIMAL(18,7), ASupport.WorkedSurface) / CONVERT(DECIMAL(18,7), P.Surface) AS CorrectionFactor,
    CC.MinistryCode AS CropCode,
    CONVERT(DECIMAL(18,7), ASS.Quantity) / CONVERT(DECIMAL(18,7), ASupport.WorkedSurface) * CONVERT(DECIMAL(18,7), 10000) AS Dose,
    INTERV.DrenchVolume / SURF.Surface * 10000 AS DrenchVolume,
    Phy.IsForSeedTreatment AS IsForSeedTreatment,
    U.UnitKindCode AS PhytoUnitKindCode,
    S.Name AS ProductLabel,
    S.Code AS SupplyCode,
    S.SupplyKindId AS SupplyKindId,
    CASE WHEN PUCWITHCROP.Id IS NOT NULL THEN PUCWITHCROP.MinistryTargetCode ELSE PUCNOCROP.MinistryTargetCode END AS TargetCode,
    HY.YearId AS YearId,
	IFT.ActionId AS ActionId,
    IFT.SupplyId AS SupplyId,
    IFT.SupportId AS SupportId
FROM PV.ActionSupportSupplyTfi IFT
INNER JOIN PV.Action INTERV ON IFT.ActionId = INTERV.Id AND IFT.DomainId = INTERV.DomainId
INNER JOIN @Surfaces SURF ON INTERV.Id = SURF.ActionId AND INTERV.DomainId = SURF.DomainId
INNER JOIN PV.ActionSupport_Supply ASS ON IFT.ActionId = ASS.ActionId AND IFT.SupportId = ASS.SupportId AND IFT.SupplyId = ASS.SupplyId AND IFT.DomainId = ASS.DomainId
INNER JOIN PV.ActionSupport ASupport ON ASupport.SupportId = ASS.SupportId AND ASupport.ActionId = ASS.ActionId AND ASupport.DomainId = ASS.DomainId
INNER JOIN PV.ActionSupply ASupply ON ASupply.SupplyId = ASS.SupplyId AND ASupply.ActionId = ASS.ActionId AND ASupply.DomainId = ASS.DomainId
INNER JOIN PV.Plot P ON P.SupportId = ASupport.SupportId AND P.DomainId = ASupport.DomainId
INNER JOIN PV.Supply S ON ASupply.SupplyId = S.Id AND ASupply.DomainId = S.DomainId
INNER JOIN PV.Phyto Phy ON S.Id = Phy.PhytoId AND S.DomainId = Phy.DomainId 
INNER JOIN PV.Crop CC ON P.CropId = CC.CropId AND P.DomainId = CC.DomainId
LEFT JOIN PV.PhytoUse PUCWITHCROP ON
    Phy.PhytoId = PUCWITHCROP.PhytoSupplyId AND
    CC.CropId = PUCWITHCROP.CropCropId AND
    (ASupply.TargetId = PUCWITHCROP.TargetId OR (ASupply.TargetId IS NULL AND PUCWITHCROP.TargetId IS NULL)) AND
    (ASupply.TreatmentKindId = PUCWITHCROP.TreatmentKindId OR (ASupply.TreatmentKindId IS NULL AND PUCWITHCROP.TreatmentKindId IS NULL)) AND
    Phy.DomainId = PUCWITHCROP.DomainId 
LEFT JOIN PV.PhytoUse PUCNOCROP ON
    Phy.PhytoId = PUCNOCROP.PhytoSupplyId AND
    PUCNOCROP.CropCropId IS NULL AND
    (ASupply.TargetId = PUCNOCROP.TargetId OR (ASupply.TargetId IS NULL AND PUCNOCROP.TargetId IS NULL)) AND
    (ASupply.TreatmentKindId = PUCNOCROP.TreatmentKindId OR (ASupply.TreatmentKindId IS NULL AND PUCNOCROP.TreatmentKindId IS NULL)) AND
    Phy.DomainId = PUCNOCROP.DomainId
INNER JOIN PV.Unit U ON S.UnitId = U.Id
INNER JOIN PV.HarvestYear HY ON INTERV.HarvestYearId = HY.Id AND INTERV.DomainId = HY.DomainId
WHERE IFT.DomainId = @DomainId AND IFT.TfiComputedStateId = @NotComputedTfiComputedStateId 
    AND P.SupportId IN (SELECT Id FROM @SupportIds); ")
                )
                {
                    // A null domainId uses the current domain parameter, while a value targets
                    // that domain explicitly. The same id feeds both the @Surfaces fill and the
                    // main WHERE.
                    if (domainId is null)
                    {
                        cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                    }
                    else
                    {
                        cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId.Value));
                    }

                    cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@NotComputedTfiComputedStateId", (int)TfiComputedState.NotComputed));
                    // @SupportIds both picks the actions summed in @Surfaces and limits the final
                    // rows to plots on these supports.
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SupportIds", supportIds));
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var actionId = reader.GetGuidValue("ActionId");
                            var supplyId = reader.GetGuidValue("SupplyId");
                            var supportId = reader.GetGuidValue("SupportId");
                            // The LEFT JOINs to PhytoUse can return several rows for one key, and
                            // only the first row read for an action/supply/support key is kept.
                            // The Exists scan is linear per row, so the work grows quadratically
                            // with the number of rows.
                            if (!br.Value.Exists(item =>
                                item.ActionSupportSupplyTfi.ActionId == actionId && item.ActionSupportSupplyTfi.SupplyId == supplyId && item.ActionSupportSupplyTfi.SupportId == supportId))
                            {
                                // IsForSeedTreatment is read as a short and becomes true only when
                                // it equals 1.
                                var mwTfiParams = new MinistryWebTfiParam
                                {
                                    CorrectionFactor = reader.GetValue<decimal>("CorrectionFactor"),
                                    CropCode = reader.GetStringValue("CropCode"),
                                    Dose = reader.GetValue<decimal>("Dose"),
                                    DrenchVolume = reader.GetValue<decimal>("DrenchVolume"),
                                    IsForSeedTreatment = reader.GetValue<short>("IsForSeedTreatment") == 1,
                                    SupplyKindId = reader.GetValue<int>("SupplyKindId"),
                                    PhytoUnitKindCode = reader.GetStringValue("PhytoUnitKindCode"),
                                    ProductLabel = reader.GetStringValue("ProductLabel"),
                                    SupplyCode = reader.GetStringValue("SupplyCode"),
                                    TargetCode = reader.GetStringValue("TargetCode"),
                                    YearId = reader.GetValue<int>("YearId")
                                };

                                // Only the key ids are set; the state and result fields of the
                                // returned object keep their defaults.
                                var actionSupportSupplyTfi = new ActionSupportSupplyTfi
                                {
                                    ActionId = actionId,
                                    SupplyId = supplyId,
                                    SupportId = supportId,
                                };
                                br.Value.Add(new GlobalTfi
                                {
                                    ActionSupportSupplyTfi = actionSupportSupplyTfi,
                                    MinistryWebTfiParam = mwTfiParams,
                                });
                            }
                        }
                    }
                }

                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }

            return br;
        }

        /// <summary>
        /// Prepares the Invalid or NotComputed rows on the given supports. All result columns are
        /// cleared, and the new state and warning depend on whether the plot's crop has a
        /// MinistryCode and on isHarvestYearValid. Returns the number of updated rows. Rows with no
        /// matching Plot or Supply are skipped by the inner joins, while a missing Crop counts as
        /// no MinistryCode through the LEFT JOIN.
        /// </summary>
        public static BusinessResult<int> UpdateNotApplicableTfis(IList<Guid> supportIds, bool isHarvestYearValid, ConnectBase connect, int? domainId = null)
        {
            var br = new BusinessResult<int>();
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, br))
            {
                // The {0} slot holds the WarningCode for rows that have a crop code: literal NULL
                // for a valid harvest year, otherwise @HarvestYearWarningCode. For a valid year, a
                // row without a crop code becomes NotApplicable with AV8 and a row with one
                // becomes NotComputed with no warning. For an invalid year, both cases get AV5,
                // with NotApplicable and NotComputed respectively.
                string query = string.Format(CultureInfo.InvariantCulture, @" 
UPDATE PV.ActionSupportSupplyTfi
SET TfiComputedStateId = CASE WHEN (CC.MinistryCode IS NULL) THEN @NotApplicableTfiComputedStateId ELSE @NotComputedTfiComputedStateId END,
    ComputedValue = NULL,
    DigitalSignature = NULL,
    SegmentCode = NULL,
    ReferentialDose = NULL,
    WarningCode = CASE WHEN (CC.MinistryCode IS NULL) THEN @CropCodeWarningCode ELSE {0} END,
    UnitCode = NULL,
    TfiId = NULL
FROM PV.ActionSupportSupplyTfi IFT
    INNER JOIN @SupportIds SIDS ON IFT.SupportId = SIDS.Id
    INNER JOIN PV.Plot P ON P.SupportId = IFT.SupportId AND P.DomainId = IFT.DomainId
    INNER JOIN PV.Supply S ON IFT.SupplyId = S.Id AND IFT.DomainId = S.DomainId
        LEFT JOIN PV.Crop CC ON P.CropId = CC.CropId AND P.DomainId = CC.DomainId
WHERE IFT.DomainId = @DomainId 
    AND IFT.TfiComputedStateId IN (@InvalidTfiComputedStateId, @NotComputedTfiComputedStateId) 
;", isHarvestYearValid ? "NULL" : "@HarvestYearWarningCode");

                using (var cmd = session.CreateSqlCommand(query))
                {
                    if (domainId is null)
                    {
                        cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                    }
                    else
                    {
                        cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId.Value));
                    }

                    cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@InvalidTfiComputedStateId", (int)TfiComputedState.Invalid));
                    cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@NotApplicableTfiComputedStateId", (int)TfiComputedState.NotApplicable));
                    cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@NotComputedTfiComputedStateId", (int)TfiComputedState.NotComputed));
                    cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@CropCodeWarningCode", isHarvestYearValid ? "AV8" : "AV5", false));
                    // @HarvestYearWarningCode is added only when the formatted text refers to it,
                    // which keeps the parameters and the SQL in step.
                    if (!isHarvestYearValid)
                    {
                        cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@HarvestYearWarningCode", "AV5", false));
                    }
                    // Only rows whose SupportId is in this table are considered by the update.
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SupportIds", supportIds));
                    using (var dataAccessResult = cmd.ExecuteNonQuery())
                    {
                        // br.Value stays 0 if the command returns no result object.
                        if (dataAccessResult != null)
                        {
                            br.Value = dataAccessResult.CommandResult;
                        }
                    }
                }

                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }

            return br;
        }

        /// <summary>
        /// Writes computed results from tfis onto the matching rows by key and domain. Rows whose
        /// stored state is currently Invalid are skipped, so a row reset while it was being
        /// computed stays Invalid. An empty list returns 0 at once without opening a session, and a
        /// null list throws on Count.
        /// </summary>
        public static BusinessResult<int> Update(List<ActionSupportSupplyTfi> tfis, ConnectBase connect, int? domainId = null)
        {
            var br = new BusinessResult<int>();

            if (tfis.Count == 0)
            {
                return br;
            }

            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, br))
            {
                // domainId, when given, replaces the current domain for every row of the table
                // parameter. The join includes DomainId, so only rows in that domain are updated.
                using (var dataTable = ActionSupportSupplyTfiTableHelper.CreateDataTableWithRows(tfis, domainId ?? SqlQueryService.GetCurrentDomainId()))
                {

                    // All listed columns are copied from the table, nulls included, so any
                    // property left null on an item clears the stored value.
                    string query = @"UPDATE PV.ActionSupportSupplyTfi
                                    SET TfiComputedStateId = T.TfiComputedStateId,
                                        ComputedValue = T.ComputedValue,
                                        DigitalSignature = T.DigitalSignature,
                                        SegmentCode = T.SegmentCode,
                                        ReferentialDose = T.ReferentialDose,
                                        WarningCode = T.WarningCode,
                                        UnitCode = T.UnitCode,
                                        TfiId = T.TfiId
                                    FROM PV.ActionSupportSupplyTfi
                                    INNER JOIN @ActionSupportSupplyTfiTable T ON PV.ActionSupportSupplyTfi.ActionId = T.ActionId
                                        AND PV.ActionSupportSupplyTfi.SupportId = T.SupportId
                                        AND PV.ActionSupportSupplyTfi.SupplyId = T.SupplyId
                                        AND PV.ActionSupportSupplyTfi.DomainId = T.DomainId
                                    WHERE PV.ActionSupportSupplyTfi.TfiComputedStateId <> @InvalidTfiComputedStateId ; ";

                    using (var cmd = session.CreateSqlCommand(query))
                    {
                        //Sync context query
                        SyncSqlQueryService.AddContextQuery(cmd);

                        cmd.Parameters.Add(SqlQueryService.CreateDataTableParameter("@ActionSupportSupplyTfiTable", ActionSupportSupplyTfiTableHelper.TableTypeName, dataTable));
                        cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@InvalidTfiComputedStateId", (int)TfiComputedState.Invalid));
                        SyncSqlQueryService.AddContextParameter(SyncConcept.TFIInterv, cmd);
                        using (var dataAccessResult = cmd.ExecuteNonQuery())
                        {
                            if (dataAccessResult != null)
                            {
                                // CommandResult gives the number of rows the update touched; it
                                // stays 0 when no result object is returned.
                                br.Value = dataAccessResult.CommandResult;
                            }
                        }
                    }
                }

                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }

            return br;
        }

        /// <summary>
        /// Returns (Plot.Id, SupportId) pairs for the plots that match filter, with errors
        /// collected in the caller's br. Unlike GetInvalidSupportIds, this builder gets no
        /// SetDomainId call.
        /// </summary>
        public static List<Tuple<Guid, Guid>> GetSupportIds(PlotFilter filter, ConnectBase connect, BusinessResult br)
        {
            var supportIdsQuery = new PlotQueryBuilder();
            supportIdsQuery.Fields.Add(new string[]
            {
                "PV.Plot.Id",
                "PV.Plot.SupportId"
            });
            PlotFilterHelper.SetFilterNoSync(supportIdsQuery, filter);
            supportIdsQuery.Build();

            var supportIds = new List<Tuple<Guid, Guid>>();
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, br))
            {
                using (var cmd = session.CreateSqlCommand(supportIdsQuery.Query))
                {
                    supportIdsQuery.CopyParams(cmd.Parameters);
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            supportIds.Add(Tuple.Create(reader.GetValue<Guid>("Id"), reader.GetValue<Guid>("SupportId")));
                        }
                    }

                    // Complete runs whether or not br is successful.
                    session.Complete();
                }
            }

            return supportIds;
        }

        #region MergeActionSupportSupplyTfi

        /// <summary>
        /// Upserts rows by key and current domain. Existing rows get every state and result column
        /// from the source, and missing rows are inserted. An empty list returns a successful
        /// result without opening a session, and a null list throws on Any.
        /// </summary>
        public static BusinessResult MergeActionSupportSupplyTfi(List<ActionSupportSupplyTfi> entities, ConnectBase connect = null)
        {
            var br = new BusinessResult();
            if (entities.Any())
            {
                try
                {
                    using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, br))
                    {
                        // HOLDLOCK keeps the key range locked between the match check and the
                        // write. Two concurrent merges of the same new key therefore cannot both
                        // take the insert branch.
                        const string query = @"MERGE INTO PV.ActionSupportSupplyTfi WITH (HOLDLOCK) ASSIT
                                   USING @Source ASSIS
                                   ON( ASSIT.ActionId = ASSIS.ActionId
                                       AND ASSIT.SupportId = ASSIS.SupportId
                                       AND ASSIT.SupplyId = ASSIS.SupplyId
                                       AND ASSIT.DomainId = ASSIS.DomainId)
                                   WHEN MATCHED THEN
                                       UPDATE SET 
                                             ASSIT.TfiComputedStateId = ASSIS.TfiComputedStateId
                                           , ASSIT.TfiId = ASSIS.TfiId
                                           , ASSIT.ComputedValue = ASSIS.ComputedValue
                                           , ASSIT.SegmentCode = ASSIS.SegmentCode
                                           , ASSIT.ReferentialDose = ASSIS.ReferentialDose
                                           , ASSIT.WarningCode = ASSIS.WarningCode
                                           , ASSIT.UnitCode = ASSIS.UnitCode
                                           , ASSIT.DigitalSignature = ASSIS.DigitalSignature
                                   WHEN NOT MATCHED THEN
                                       INSERT (ActionId, SupportId, SupplyId, DomainId, TfiComputedStateId, TfiId, ComputedValue
                                           , SegmentCode, ReferentialDose, WarningCode, UnitCode, DigitalSignature)
                                       VALUES(ASSIS.ActionId, ASSIS.SupportId, ASSIS.SupplyId, ASSIS.DomainId, ASSIS.TfiComputedStateId, ASSIS.TfiId, ASSIS.ComputedValue
                                           , ASSIS.SegmentCode, ASSIS.ReferentialDose, ASSIS.WarningCode, ASSIS.UnitCode, ASSIS.DigitalSignature);";

                        // The table parameter always uses the current domain id; unlike Update,
                        // this method offers no domainId override.
                        using (var actionSupportSupplyTfiDt = ActionSupportSupplyTfiTableHelper.CreateDataTableWithRows(entities, SqlQueryService.GetCurrentDomainId()))
                        {
                            using (var cmd = session.CreateSqlCommand(query))
                            {
                                SyncSqlQueryService.AddContextQuery(cmd);
                                cmd.Parameters.Add(SqlQueryService.CreateDataTableParameter("@Source", ActionSupportSupplyTfiTableHelper.TableTypeName, actionSupportSupplyTfiDt));
                                SyncSqlQueryService.AddContextParameter(SyncConcept.TFIInterv, cmd);
                                cmd.ExecuteNonQuery();
                            }
                        }
                        if (br.IsSuccess)
                        {
                            session.Complete();
                        }
                    }
                }
                catch (SqlException ex)
                {
                    // A SqlException is analysed into br, so the caller sees a failed result
                    // instead of an exception.
                    new SqlDataExceptionHandler<ActionSupportSupplyTfi>().Analyze(ex, br);
                }
            }

            return br;
        }


        #endregion
        #region ComputeTFI
        /// <summary>
        /// Maps each harvest year id to the farm group ids of actions that have TFI rows in that
        /// year, in the current domain, whatever the TFI state. One entry is added per TFI row, so
        /// three rows of one farm group in one year give that group's id three times. The session
        /// is opened from br alone, since no connection is passed.
        /// </summary>
        public static BusinessResult<Dictionary<Guid, List<Guid>>> FindTfiToCompute(List<Guid> harvestYearIds, List<Guid> farmGroupIds)
        {
            ParameterHelper.CheckNullParameter(harvestYearIds, "harvestYearIds");
            var br = new BusinessResult<Dictionary<Guid, List<Guid>>>();
            try
            {
                using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
                {
                    const string query = @"SELECT A.FarmGroupId, A.HarvestYearId
                                        FROM PV.ActionSupportSupplyTfi ASSI
                                     INNER JOIN PV.Action A on A.Id = ASSI.ActionId AND A.DomainId = ASSI.DomainId   
                                     INNER JOIN @HarvestYearIds HY ON HY.Id = A.HarvestYearId";
                    // A null farmGroupIds drops the farm group join, while an empty non-null list
                    // joins to an empty table and returns nothing. The join is appended before the
                    // WHERE clause built next, so the order of these concatenations matters.
                    var queryFarmGroupTable = farmGroupIds == null
                        ? query
                        : query + " INNER JOIN @FarmGroupIds F on F.id = A.Farmgroupid";
                    var computeSqlQuery = queryFarmGroupTable + " WHERE ASSI.DomainId = @DomainId";
                    using (var cmd = session.CreateSqlCommand(computeSqlQuery))
                    {
                        // The dictionary exists before execution, so a query with no matches gives
                        // an empty map.
                        br.Value = new Dictionary<Guid, List<Guid>>();
                        cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@HarvestYearIds", harvestYearIds));

                        if (farmGroupIds != null)
                        {
                            cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", farmGroupIds));
                        }

                        using (var dataAccessResult = cmd.ExecuteReader())
                        {
                            while (dataAccessResult.Read())
                            {
                                var harvestYearId = dataAccessResult.GetGuidValue("HarvestYearId");
                                var farmId = dataAccessResult.GetGuidValue("FarmGroupId");
                                // The first row of a year creates its list, and later rows of that
                                // year append to it.
                                if (br.Value.ContainsKey(harvestYearId))
                                {
                                    br.Value[harvestYearId].Add(farmId);
                                }
                                else
                                {
                                    br.Value.Add(harvestYearId, new List<Guid> { farmId });
                                }
                            }
                        }
                    }
                    if (!br.HasViolations())
                    {
                        session.Complete();
                    }
                }
            }
            catch (SqlException ex)
            {
                new SqlDataExceptionHandler<ActionSupportSupplyTfi>().Analyze(ex, br);
            }

            return br;
        }

        /// <summary>
        /// Maps harvest year ids to farm ids for TFI rows still waiting to be computed: Invalid
        /// rows, or NotComputed rows that carry warning AV5. Each action's farm group is expanded
        /// to all of its farms, and GROUP BY returns each year/farm pair once. The value stored as
        /// supportId is the FarmId column.
        /// </summary>
        internal static BusinessResult<Dictionary<Guid, List<Guid>>> FindSupplyActions(HarvestYear harvestyear, List<Guid> farmIds, ConnectBase connect)
        {
            var br = new BusinessResult<Dictionary<Guid, List<Guid>>>();
            br.Value = new Dictionary<Guid, List<Guid>>();

            try
            {
                using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, br))
                {
                    // ComputeQuery and ComputeParams apply the same null and empty tests, so each
                    // optional parameter exists exactly when the query text uses it.
                    var computeSqlQuery = ComputeQuery(harvestyear, farmIds);
                    using (var cmd = session.CreateSqlCommand(computeSqlQuery))
                    {
                        // Once the command exists, br.Value is replaced with a fresh dictionary;
                        // the earlier assignment covers the case where opening the session or the
                        // command throws first.
                        br.Value = new Dictionary<Guid, List<Guid>>();
                        ComputeParams(cmd, harvestyear, farmIds);

                        using (var dataAccessResult = cmd.ExecuteReader())
                        {
                            while (dataAccessResult.Read())
                            {
                                var harvestYearId = dataAccessResult.GetGuidValue("HarvestYearId");
                                var supportId = dataAccessResult.GetGuidValue("FarmId");
                                if (br.Value.ContainsKey(harvestYearId))
                                {
                                    br.Value[harvestYearId].Add(supportId);
                                }
                                else
                                {
                                    br.Value.Add(harvestYearId, new List<Guid> { supportId });
                                }
                            }
                        }
                    }
                    if (!br.HasViolations())
                    {
                        session.Complete();
                    }
                }
            }
            catch (SqlException ex)
            {
                new SqlDataExceptionHandler<ActionSupportSupplyTfi>().Analyze(ex, br);
            }

            return br;
        }


        private static void ComputeParams(DataAccessCommand command, HarvestYear harvestyear, List<Guid> farmIds)
        {
            if (harvestyear != null)
            {
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestyear.Id));
            }

            if (farmIds != null && farmIds.Any())
            {
                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", farmIds));
            }
            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
            command.Parameters.Add(SqlQueryService.CreateIntParameter("@TfiInvalidStateId", (int)TfiComputedState.Invalid));
            command.Parameters.Add(SqlQueryService.CreateIntParameter("@TfiNotComputedStateId", (int)TfiComputedState.NotComputed));
            // AV5 selects the NotComputed rows that carry the code UpdateNotApplicableTfis writes
            // when the harvest year is invalid.
            command.Parameters.Add(SqlQueryService.CreateStringParameter("@WarningCode", "AV5", false));
        }

        /// <summary>
        /// Builds the SELECT in a fixed order: core joins, the state condition, the optional farm
        /// and harvest year filters, then GROUP BY. A null or empty farmIds means no farm
        /// restriction, unlike the farm group filter in FindTfiToCompute, where an empty list
        /// matches nothing.
        /// </summary>
        private static string ComputeQuery(HarvestYear harvestyear, List<Guid> farmIds)
        {
            const string queryCore = @"SELECT A.HarvestYearId as HarvestYearId, F.FarmId as FarmId FROM PV.ActionSupportSupplyTfi ASSI
                                INNER JOIN PV.Action A ON A.Id = ASSI.ActionId
                                INNER JOIN PV.Farm F ON F.FarmGroupId = A.FarmGroupId";
            var query = queryCore;
            query += " WHERE ASSI.DomainId = @DomainId AND (ASSI.TfiComputedStateId=@TfiInvalidStateId OR (ASSI.TfiComputedStateId=@TfiNotComputedStateId AND ASSI.WarningCode = @WarningCode)) ";
            if (farmIds != null && farmIds.Any())
            {
                query += " AND F.FarmId IN (SELECT id FROM @FarmIds)";
            }
            if (harvestyear != null)
            {
                query += " AND A.HarvestYearId = @HarvestYearId";
            }

            query += " GROUP BY A.HarvestYearId, F.FarmId";
            return query;
        }
        #endregion ComputeTFI

        /// <summary>
        /// Turns Computed rows whose warning code is in tfiWarningCodes back to Invalid and clears
        /// every result column. FindSupplyActions then picks them up again as Invalid rows. Returns
        /// the updated row count. With useDomainIdFilter false, the update covers every domain.
        /// </summary>
        public static BusinessResult<int> ResetWarnings(bool useDomainIdFilter, ConnectBase connect)
        {
            var br = new BusinessResult<int>();
            // The codes are passed as a string table parameter, so the set can grow without
            // changing the SQL text.
            var tfiWarningCodes = new HashSet<string> { "AV1" };
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, br))
            {
                var query = @"
UPDATE PV.ActionSupportSupplyTfi
SET
	TfiComputedStateId = @InvalidTfiStateId,
	TfiId = NULL,
	ComputedValue = NULL,
	SegmentCode = NULL,
	ReferentialDose = NULL,
	WarningCode = NULL,
	UnitCode = NULL,
	DigitalSignature = NULL
WHERE TfiComputedStateId = @ComputedTfiStateId AND WarningCode IN (SELECT code FROM @WarningCodes) ";
                // The domain condition in the text and the @DomainId parameter below are both
                // driven by useDomainIdFilter, which keeps them in step.
                query += useDomainIdFilter ? " AND DomainId = @DomainId ;" : ";";

                using (var cmd = session.CreateSqlCommand(query))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@ComputedTfiStateId", (int)TfiComputedState.Computed));
                    cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@InvalidTfiStateId", (int)TfiComputedState.Invalid));
                    cmd.Parameters.Add(SqlQueryService.CreateStringTableParameter("@WarningCodes", tfiWarningCodes));

                    if (useDomainIdFilter)
                    {
                        cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    }

                    using (var dataAccessResult = cmd.ExecuteNonQuery())
                    {
                        if (dataAccessResult != null)
                        {
                            br.Value = dataAccessResult.CommandResult;
                        }
                    }
                }

                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }
            return br;
        }
    }
}
