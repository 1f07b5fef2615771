/*
 * Runs plot data-access SQL against PV.Plot and related tables, always filtered on the current
 * domain id. Most routines open a DataAccessSession tied to a BusinessResult and call Complete
 * only while that result still reports success. The routines clear crop destinations that the
 * crop's species does not allow, collect a plot's history chain with a query built one join per
 * extra harvest year, flag plots that have actions through their support, and list a farm's main
 * and combined plots for a harvest year. They also write corrected remains and sync traceability
 * validation rows by deleting first and then merging. Plot data characteristics are loaded or
 * saved only for plots that need them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Characteristic;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Characteristic;
using Microsoft.Data.SqlClient;
using System.Linq;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// PlotDalService.
    /// </summary>
    public partial class PlotDalService
    {
        /// <summary>
        /// Champ maximal en base.
        /// </summary>
        public static readonly decimal MaxDatabaseArea = 99999999999M;

        #region ClearInvalidCropDestination

        /// <summary>
        /// Removes the crop destination from plots.
        /// </summary>
        /// <param name="plotIds">The plot ids.</param>
        /// <param name="connect">The connect.</param>
        /// <param name="br">The br.</param>
        public static void ClearInvalidCropDestination(IList<Guid> plotIds, Connect connect, BusinessResult br)
        {
            // Only plots whose current destination is missing from the BotanicalSpec_CropDest list
            // of their crop's botanical species are cleared. The LEFT JOIN finding no row
            // (BSCD.BotanicalSpeciesId IS NULL) marks the mismatch. The list is read under the
            // Lanlavik domain, not the plot's own domain.
            var query = @"
UPDATE PV.Plot
SET CropDestinationId = NULL
FROM PV.Plot P
   INNER JOIN PV.Harvest C on P.DomainId = C.DomainId AND P.CropId = C.Id
      LEFT OUTER JOIN PV.BotanicalSpec_CropDest BSCD ON BSCD.DomainId = @LanlavikDomainId AND C.BotanicalSpeciesId = BSCD.BotanicalSpeciesId AND P.CropDestinationId = BSCD.CropDestinationId
WHERE 
    P.DomainId = @DomainId
    AND P.Id IN (SELECT id FROM @Ids)
    AND P.CropDestinationId IS NOT NULL 
    AND BSCD.BotanicalSpeciesId IS NULL
";
            using (var s = new DataAccessSession<SqlDataExceptionHandlerPlot>(connect, br))
            using (var c = (DataAccessCommand)s.CreateSqlCommand(query))
            {
                c.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", plotIds));
                c.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                c.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                // Passes SyncConcept and the command to the sync service before execution, as
                // UpdateRSH does for each of its updates.
                SyncSqlQueryService.UseContextInQuery(SyncConcept, c);

                c.ExecuteNonQuery();

                if (br.IsSuccess)
                {
                    s.Complete();
                }
            }
        }
        #endregion

        #region GetPlotHistoryIds

        /// <summary>
        /// Gets the historical of a plot.
        /// </summary>
        /// <param name="plotId">The plot id.</param>
        /// <param name="nbHarvestYears">The NB harvest years.</param>
        /// <param name="businessResult">The business result.</param>
        /// <returns></returns>
        public static HashSet<Guid> GetPlotHistoryIds(Guid plotId, int nbHarvestYears, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(plotId, "plotId");

            // The set holds the result ids; the UNIONs in the generated query already remove
            // duplicate ids.
            HashSet<Guid> set = new HashSet<Guid>();

            // The depth of the history walk is fixed into the SQL text, so each nbHarvestYears
            // value gives a different statement.
            string query = GetPlotHistoryIdsQuery(nbHarvestYears);

            // This session is built from businessResult alone, with no caller connection, unlike
            // the writing methods.
            using (var s = new DataAccessSession<SqlDataExceptionHandlerPlot>(businessResult))
            using (var c = (DataAccessCommand)s.CreateSqlCommand(query))
            {
                c.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                c.Parameters.Add(SqlQueryService.CreateGuidParameter("@PlotId", plotId));

                using (var r = (DataAccessReaderResult)c.ExecuteReader())
                {
                    while (r.Read())
                    {
                        set.Add(SqlQueryService.GetGuidFromDataReader(r, "Id"));
                    }
                }

                if (businessResult.IsSuccess)
                {
                    s.Complete();
                }
            }

            return set;
        }

        /// <summary>
        /// Gets the plot history ids query.
        /// </summary>
        /// <param name="nbHarvestYears">The NB harvest years.</param>
        /// <returns></returns>
        public static string GetPlotHistoryIdsQuery(int nbHarvestYears)
        {
            // With fewer than one year, an empty string is returned and no SQL is built.
            if (nbHarvestYears < 1)
            {
                return string.Empty;
            }

            string query = @"
SELECT P.Id FROM PV.Plot P 
WHERE P.DomainId = @DomainId
AND P.Id IN 
(
    SELECT PN.Id FROM PV.Plot PN 
    WHERE PN.DomainId = @DomainId AND PN.Id = @PlotId
UNION
    SELECT PLN.Id FROM PV.Plot PN
        INNER JOIN PV.Plot PLN ON (PLN.MainPlotId = PN.MainPlotId AND PLN.DomainId = PN.DomainId)
    WHERE PN.DomainId = @DomainId AND PN.Id = @PlotId AND PN.Id <> PLN.Id";

            string str = string.Empty;
            // Each pass i walks one more step back through PreviousPlotId. For nbHarvestYears = 3,
            // pass 1 joins PN_1 on PN.PreviousPlotId and pass 2 adds PN_2 on PN_1.PreviousPlotId.
            // The query then also returns the plot two years back and its MainPlotId siblings.
            for (int i = 1; i < nbHarvestYears; i++)
            {
                if (i == 1)
                {
                    str = @"
        INNER JOIN PV.Plot PN_1 ON (PN_1.Id = PN.PreviousPlotId AND PN_1.DomainId = PN.DomainId)";
                }
                else
                {
                    // str is cumulative: it keeps every earlier join and appends the next link, so
                    // branch i carries a chain of i joins.
                    str = string.Format(CultureInfo.InvariantCulture, @"{0}
        INNER JOIN PV.Plot PN_{1} ON (PN_{1}.Id = PN_{2}.PreviousPlotId AND PN_{1}.DomainId = PN_{2}.DomainId)", str, i, i - 1);
                }

                // Each pass adds two branches: the ancestor PN_i itself and the plots sharing
                // PN_i's MainPlotId. Because the joins are INNER, a chain with no earlier plot
                // adds no rows for that depth.
                string t = @"{0}
UNION
    SELECT PN_{1}.Id FROM PV.Plot PN {2}
    WHERE PN.DomainId = @DomainId AND PN.Id = @PlotId
UNION
    SELECT PLN_{1}.Id FROM PV.Plot PN {2}
        INNER JOIN PV.Plot PLN_{1} ON (PLN_{1}.MainPlotId = PN_{1}.MainPlotId AND PLN_{1}.DomainId = PN_{1}.DomainId)
    WHERE PN.DomainId = @DomainId AND PN.Id = @PlotId AND PN_{1}.Id <> PLN_{1}.Id";

                // The accumulated query is passed as argument {0} rather than as the format
                // string, so only t's placeholders are replaced.
                query = string.Format(CultureInfo.InvariantCulture, t, query, i, str);
            }

            return query + ")";
        }

        #endregion

        #region HasActions

        /// <summary>
        /// Determines whether [has actions] [the specified plot ids].
        /// </summary>
        /// <param name="plotIds">The plot ids.</param>
        /// <param name="connect">The connect.</param>
        /// <param name="br">The br.</param>
        public static Dictionary<Guid, bool> HasActions(IEnumerable<Guid> plotIds, ConnectBase connect, BusinessResult br)
        {
            if (plotIds == null)
            {
                throw new ArgumentNullException("plotIds", "plotIds should be set !");
            }

            if (br == null)
            {
                throw new ArgumentNullException("br", "br should be set !");
            }

            // Init result
            var resultDic = new Dictionary<Guid, bool>();
            // Every requested id starts as false. Dictionary.Add throws ArgumentException if
            // plotIds repeats an id.
            foreach (var item in plotIds)
            {
                resultDic.Add(item, false);
            }
            // If plotIds is empty -> Return false
            if (!plotIds.Any())
            {
                return resultDic;
            }

            // Full load Action linked to Support of plots
            using (var s = new DataAccessSession<SqlDataExceptionHandlerPlot>(connect, br))
            {
                // A plot counts as having actions when PV.ActionSupport holds a row for its
                // SupportId in the same domain. DISTINCT keeps each plot id to one row.
                var query = @"SELECT DISTINCT P.Id AS PlotId
FROM @PlotIds PIds
INNER JOIN PV.Plot P ON P.Id = PIds.Id
INNER JOIN PV.ActionSupport ASup ON P.SupportId = ASup.SupportId AND P.DomainId = ASup.DomainId
WHERE P.DomainId = @DomainId;";

                using (var c = (DataAccessCommand)s.CreateSqlCommand(query))
                {
                    c.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    c.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", plotIds));

                    using (var r = (DataAccessReaderResult)c.ExecuteReader())
                    {
                        while (r.Read())
                        {
                            var plotId = SqlQueryService.GetGuidFromDataReader(r, "PlotId");
                            // Ids come only from @PlotIds, so the indexer overwrites an existing
                            // false entry rather than adding a key.
                            resultDic[plotId] = true;
                        }
                    }
                }
            }

            return resultDic;
        }

        #endregion HasActions

        #region LoadPlotIdsToCalc

        /// <summary>
        /// Load from database the plots in the farmer need to recalculate.
        /// </summary>
        /// <param name="farmId">The farm identifier.</param>
        /// <param name="harvestYearId">The harvest year identifier.</param>
        /// <returns></returns>
        public static BusinessResult<List<Guid>> LoadPlotIdsToCalc(Guid farmId, Guid harvestYearId)
        {
            var result = new BusinessResult<List<Guid>>();

            var query = @"
SELECT P.Id
FROM PV.Plot P
WHERE 
    P.DomainId = @DomainId
    AND P.FarmId = @FarmId
    AND P.HarvestYearId = @HarvestYearId
    AND P.PVPlotKindId IN (SELECT Id FROM @PVPlotKindIds)";

            var whereResult = new List<Guid>();

            using (var s = new DataAccessSession<SqlDataExceptionHandler<object>>(result))
            using (var c = (DataAccessCommand)s.CreateSqlCommand(query))
            {
                c.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                c.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", farmId));
                c.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId));

                // Only Main and Combined plots are selected; other kinds such as Auto are left
                // out.
                var pvPlotKinds = new List<int> { (int)PVPlotKinds.Main, (int)PVPlotKinds.Combined };
                c.Parameters.Add(SqlQueryService.CreateIntTableParameter("@PVPlotKindIds", pvPlotKinds));

                using (var r = (DataAccessReaderResult)c.ExecuteReader())
                {
                    while (r.Read())
                    {
                        whereResult.Add(r.GetGuidValue("Id"));
                    }
                }

                if (result.IsSuccess)
                {
                    s.Complete();
                }
            }

            // Value is set even when result reports failure, and then holds whatever ids were read
            // before the error.
            result.Value = whereResult;

            return result;
        }

        #endregion LoadPlotIdsToCalc

        #region UpdateRSH

        /// <summary>
        /// Updates the RSH.
        /// </summary>
        /// <param name="correctedRemainsByPlotId">The corrected remains by plot identifier.</param>
        /// <param name="remainsAnalysisDate">The remains analysis date.</param>
        /// <param name="connect">The connect.</param>
        /// <returns></returns>
        public static BusinessResult UpdateRSH(Dictionary<Guid, int> correctedRemainsByPlotId, DateTime? remainsAnalysisDate, Connect connect)
        {
            BusinessResult result = new BusinessResult();

            // With no analysis date, the SET clause omits RemainsAnalysisDate, so the stored date
            // stays as it was.
            var date = remainsAnalysisDate.HasValue ? "RemainsAnalysisDate = @RemainsAnalysisDate," : string.Empty;

            var query = @"UPDATE PV.Plot
SET
    CorrectedRemains = @CorrectedRemains,
    " + date + @"
    LastModificationDate = @LastModificationDate,
    LastModificationUTCDate = @LastModificationUTCDate
WHERE Id = @Id AND DomainId = @DomainId ;";

            using (var s = new DataAccessSession<SqlDataExceptionHandlerPlot>(connect, result))
            {
                // One UPDATE command runs per dictionary entry, all in the same session. Complete
                // is reached only once, after the loop, if result still succeeds.
                foreach (var cor in correctedRemainsByPlotId)
                {
                    using (var c = (DataAccessCommand)s.CreateSqlCommand(query))
                    {
                        c.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        c.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", cor.Key));
                        c.Parameters.Add(SqlQueryService.CreateIntParameter("@CorrectedRemains", cor.Value));

                        if (remainsAnalysisDate.HasValue)
                        {
                            c.Parameters.Add(SqlQueryService.CreateDateParameter("@RemainsAnalysisDate", remainsAnalysisDate.Value));
                        }

                        // Local and UTC modification times come from two separate clock reads.
                        c.Parameters.Add(SqlQueryService.CreateDateParameter("@LastModificationDate", DateTime.Now));
                        c.Parameters.Add(SqlQueryService.CreateDateParameter("@LastModificationUTCDate", DateTime.UtcNow));

                        SyncSqlQueryService.UseContextInQuery(SyncConcept, c);

                        c.ExecuteNonQuery();
                    }
                }

                if (result.IsSuccess)
                {
                    s.Complete();
                }
            }
            return result;
        }

        #endregion UpdateRSH

        #region Specifications

        /// <summary>
        /// Holds one row of a specification query, with the plot kind that decides the sync
        /// concept.
        /// </summary>
        private class SpecificationUpdate
        {
            public Guid PlotId { get; set; }

            public Guid SpecificationId { get; set; }

            public Guid FarmId { get; set; }

            public Guid HarvestYearId { get; set; }

            public string SubscriptionCode { get; set; }

            public string Action { get; set; }

            public PVPlotKinds PVPlotKind { get; set; }

            /// <summary>
            /// SubscriptionCode and Action are read with a null fallback, and the kind comes from
            /// the integer PVPlotKindId column cast to PVPlotKinds.
            /// </summary>
            public static SpecificationUpdate Read(DataAccessReaderResult r)
            {
                return new SpecificationUpdate
                {
                    PlotId = r.GetValue<Guid>("PlotId"),
                    SpecificationId = r.GetValue<Guid>("SpecificationId"),
                    FarmId = r.GetValue<Guid>("FarmId"),
                    HarvestYearId = r.GetValue<Guid>("HarvestYearId"),
                    SubscriptionCode = r.GetValue<string>("SubscriptionCode", null),
                    Action = r.GetValue<string>("Action", null),
                    PVPlotKind = (PVPlotKinds)r.GetValue<int>("PVPlotKindId")
                };
            }

            /// <summary>
            /// Maps Main, Combined and Auto plots to their sync concepts, and any other kind throws
            /// NotSupportedException.
            /// </summary>
            public Concept GetConcept()
            {
                switch (PVPlotKind)
                {
                    case PVPlotKinds.Main: return Concept.Plot;
                    case PVPlotKinds.Combined: return Concept.PlotCombined;
                    case PVPlotKinds.Auto: return Concept.PlotFarmerVirtual;
                    default: throw new NotSupportedException();
                }
            }
        }

        #endregion

        #region Tracability Validation

        /// <summary>
        /// Fills the tracability validation flag.
        /// </summary>
        /// <param name="plotsToUpdate">The plots.</param>
        /// <param name="br">The OperationResult.</param>
        private static void UpdateTracabilityValidation(IEnumerable<Common.Parcels.Plot.Plot> plotsToUpdate,
            Dictionary<Guid, Common.Parcels.Plot.Plot> actualPlots, ConnectBase conn, BusinessResult br)
        {
            List<Tuple<Guid, TracabilityValidation>> toInsert = new List<Tuple<Guid, TracabilityValidation>>();
            List<Guid> toDelete = new List<Guid>();

            foreach (var plotToUpdate in plotsToUpdate)
            {
                // A plot with no validation only has its row deleted and is not compared further.
                if (plotToUpdate.TracabilityValidation == null)
                {
                    toDelete.Add(plotToUpdate.Id);
                    continue;
                }

                if (plotToUpdate.TracabilityValidation.IsValid.Equals(false))
                {
                    toDelete.Add(plotToUpdate.Id);
                }

                if (!actualPlots.TryGetValue(plotToUpdate.Id, out Common.Parcels.Plot.Plot actualPlot))
                {
                    // Should NEVER append because actual plot must be loaded
                    toDelete.Add(plotToUpdate.Id);
                }

                // Update plot validation state 
                if (plotToUpdate.TracabilityValidation.IsValid != (actualPlot.TracabilityValidation?.IsValid ?? false) ||
                    NeedAddTracabilityValidation(plotToUpdate.TracabilityValidation, actualPlot.TracabilityValidation))
                {
                    toInsert.Add(Tuple.Create(plotToUpdate.Id, plotToUpdate.TracabilityValidation));
                }
            }

            DeleteTracabilityValidation(toDelete, conn, br);
            SaveTracabilityValidation(toInsert, conn, br);
        }

        /// <summary>
        /// Returns false for an invalid new validation and true when nothing is stored. When both
        /// are valid with the same date, it returns true only if the user differs. Example: stored
        /// valid by user A on date D, new valid by user B on D, gives true. Any other date
        /// difference also gives true.
        /// </summary>
        private static bool NeedAddTracabilityValidation(TracabilityValidation toUpdate, TracabilityValidation actual)
        {
            if (!toUpdate.IsValid)
            {
                return false;
            }

            if (actual == null)
            {
                return true;
            }

            if (toUpdate.IsValid.Equals(actual.IsValid))
            {
                if (toUpdate.ValidationDate.Equals(actual.ValidationDate))
                {
                    return !toUpdate.UserId.Equals(actual.UserId);
                }
            }

            return true;
        }

        /// <summary>
        /// Upserts one PV.PlotTKTracabilityValidation row per tuple and returns at once for a null
        /// or empty collection.
        /// </summary>
        public static void SaveTracabilityValidation(IReadOnlyCollection<Tuple<Guid, TracabilityValidation>> validationChanges,
            ConnectBase conn, BusinessResult br)
        {
            if (validationChanges == null || validationChanges.Count == 0)
            {
                return;
            }

            // The four list parameters are joined on N, relying on each list giving the same N to
            // the values of one tuple. A missing row is inserted only when valid, while an
            // existing row is updated even to IsValid = 0.
            var query = @"
MERGE INTO PV.PlotTKTracabilityValidation Dst
USING ( SELECT 
			PlotIds.Value1 AS PlotId,
            @DomainId AS DomainId,
            UserId.Value1 AS UserId,
            ValidDate.Value1 AS ValidationDate,
            IsValid.Value1 AS IsValid
		FROM @PlotIds PlotIds
			INNER JOIN @IsValid IsValid ON PlotIds.N = IsValid.N
			INNER JOIN @ValidationDate ValidDate ON PlotIds.N = ValidDate.N
			INNER JOIN @UserId UserId ON PlotIds.N = UserId.N
        ) Src (PlotId, DomainId, UserId, ValidationDate, IsValid)
        ON
            (Dst.DomainId = Src.DomainId AND Dst.PlotId = Src.PlotId)
WHEN NOT MATCHED AND Src.IsValid = 1 
	THEN INSERT (DomainId, PlotId, IsValid, ValidationDate, UserId) VALUES (Src.DomainId, Src.PlotId, Src.IsValid, Src.ValidationDate, Src.UserId)
WHEN MATCHED
    THEN UPDATE SET IsValid = Src.IsValid, ValidationDate = Src.ValidationDate, UserId = Src.UserId
;";
            SqlQueryService.ExecuteNonQuery(
                query,
                conn,
                br,
                SqlQueryService.CreateDomainIdParameter(),
                SqlQueryService.CreateNListParameter("@PlotIds", validationChanges.Select(item => item.Item1)),
                SqlQueryService.CreateNListParameter("@IsValid", validationChanges.Select(item => item.Item2.IsValid ? 1 : 0)),
                SqlQueryService.CreateNListParameter("@ValidationDate", validationChanges.Select(item => item.Item2.ValidationDate)),
                SqlQueryService.CreateNListParameter("@UserId", validationChanges.Select(item => item.Item2.UserId)));
        }

        #endregion

        #region Core Data Characteristics

        /// <summary>
        /// Reads characteristics only while the current sync context uses incremental loading, and
        /// only for plots whose DataCharacteristics is still null. In every other case it returns
        /// an empty new BusinessResult.
        /// </summary>
        private static BusinessResult LoadPlotCharacteristicsToUpdate(ICollection<Common.Parcels.Plot.Plot> plots, ConnectBase connect)
        {
            if (plots == null)
            {
                throw new ArgumentNullException(string.Format(CultureInfo.CurrentCulture, ApplicationResources.Instance.GetString("Common.Message.NullParameterError"), new object[] { "plots" }));
            }

            BusinessResult res = new BusinessResult();
            SyncContext syncContext = SyncSqlQueryService.CurrentSyncContext;
            if (syncContext != null && syncContext.LoadingMode == LoadingMode.Incrementality)
            {
                res.Merge(PlotLoader.ReadPlotCharacteristics(plots.Where(p => p.DataCharacteristics == null).ToList(), connect));
            }

            return res;
        }

        public static BusinessResult SavePlotCharacteristics(IEnumerable<Common.Parcels.Plot.Plot> plots, ConnectBase connect)
        {
            if (plots == null)
            {
                throw new ArgumentNullException(string.Format(CultureInfo.CurrentCulture, ApplicationResources.Instance.GetString("Common.Message.NullParameterError"), new object[] { "plots" }));
            }

            // An empty plot sequence returns a fresh BusinessResult without touching the database.
            if (EnumerableHelper.IsNullOrEmpty(plots))
            {
                return new BusinessResult();
            }

            // Only plots that carry DataCharacteristics are saved, and an input with none of them
            // returns early like the empty case.
            var plotSaveInfos = plots.Where(p => p.DataCharacteristics != null);
            if (!plotSaveInfos.Any())
            {
                return new BusinessResult();
            }

            // Both projections enumerate the same filtered sequence in the same order, so the nth
            // characteristics entry belongs to the nth id. Every plot is saved under Concept.Plot
            // whatever its kind.
            var collectionDataCharacteristics = plotSaveInfos.Select(item => item.DataCharacteristics);
            var collectionEntityIds = plotSaveInfos.Select(item => item.Id);

            return DataCharacteristicDalHelper.SaveDataCharacteristics(
                Concept.Plot,
                collectionDataCharacteristics,
                (IEnumerable<Guid>)collectionEntityIds,
                connect);
        }

        #endregion
    }
}
