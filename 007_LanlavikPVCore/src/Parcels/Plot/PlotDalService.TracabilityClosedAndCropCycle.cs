/*
 * Persists per-plot data through set-based SQL: traceability close state and history, crop cycle
 * dates, ZNT spreading-surface flags, SPE calculation origin and plot surfaces. The private Update
 * methods compare each incoming plot with the loaded database copy of the same id. They keep only
 * changed values as (plot id, value) tuples and pass them to the public Save methods. Those
 * methods send parallel lists joined on their position N. SetCropCycleEnd and
 * SetZntSurfaceIsCalculated load current rows, drop rows already at the target value and write the
 * rest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.DalTools;

namespace Lanlavik.PV.Core.Parcels.Plot {
    public partial class PlotDalService {

        #region Save TracabilityClose

        /// <summary>
        /// Plots with a null TracabilityClose, or with no entry in actualPlots, are skipped
        /// entirely. A plot with no stored close counts as open. So an incoming closed state
        /// against no stored close is queued as both a close change and a history entry. An
        /// incoming open state against a stored closed one is only a close change.
        /// </summary>
        private static void UpdateTracabilityClosed(IEnumerable<Common.Parcels.Plot.Plot> plotsToUpdate, Dictionary<Guid, Common.Parcels.Plot.Plot> actualPlots, ConnectBase conn, BusinessResult br) {
            var closeChanges = new List<Tuple<Guid, TracabilityClose>>();
            var historyAdd = new List<Tuple<Guid, TracabilityClose>>();
            foreach (var plot in plotsToUpdate) {
                if (plot.TracabilityClose != null && actualPlots.TryGetValue(plot.Id, out var inDb)) {
                    if (plot.TracabilityClose.IsClosed != (inDb.TracabilityClose?.IsClosed ?? false)) {
                        closeChanges.Add(Tuple.Create(plot.Id, plot.TracabilityClose));
                    }

                    if (NeedAddTracabilityCloseHistory(plot.TracabilityClose, inDb.TracabilityClose)) {
                        historyAdd.Add(Tuple.Create(plot.Id, plot.TracabilityClose));
                    }
                }
            }

            SaveTracabilityClosed(closeChanges, historyAdd, conn, br);
        }

        /// <summary>
        /// Decides whether a close event is recorded; opening a plot never is. Both closed at 10:00
        /// and 11:00 gives true. Both closed with no dates gives false. Closed against stored open
        /// reaches the final true.
        /// </summary>
        private static bool NeedAddTracabilityCloseHistory(TracabilityClose toUpdate, TracabilityClose actual) {
            if (!toUpdate.IsClosed) {
                return false;
            }

            if (actual == null) {
                return true;
            }

            if (toUpdate.IsClosed == actual.IsClosed) {
                var dt = toUpdate.UTCDate;
                var newDt = actual.UTCDate;
                // One date set and the other null counts as a change.
                if (dt.HasValue != newDt.HasValue) {
                    return true;
                }

                if (!dt.HasValue) {
                    return false;
                }

                return dt.Value != newDt.Value;
            }

            return true;
        }

        /// <summary>
        /// Each list is skipped when null or empty, so either statement can run alone.
        /// </summary>
        public static void SaveTracabilityClosed(IReadOnlyCollection<Tuple<Guid, TracabilityClose>> closeChanges, IReadOnlyCollection<Tuple<Guid, TracabilityClose>> historyAdd, ConnectBase conn, BusinessResult br) {
            if (closeChanges != null && closeChanges.Count > 0) {
                // A plot without a close row gets one inserted only when it is being closed;
                // reopening such a plot writes nothing. Existing rows are updated in both
                // directions and never deleted.
                var sqlTrackClosed = @"
MERGE INTO PV.PlotTracabilityClose Dst
USING (
    SELECT 
        @DomainId AS DomainId, PlotIds.Value1 AS PlotId, IsClosed.Value1 AS IsClosed
    FROM @PlotIds PlotIds
        INNER JOIN @IsClosed IsClosed ON PlotIds.N = IsClosed.N) Src
ON Dst.DomainId = Src.DomainId AND Dst.PlotId = Src.PlotId
WHEN NOT MATCHED AND Src.IsClosed = 1 THEN INSERT (DomainId, PlotId, IsClosed) VALUES (Src.DomainId, Src.PlotId, Src.IsClosed)
WHEN MATCHED THEN UPDATE SET IsClosed=Src.IsClosed
;";
                // Both lists come from the same enumeration of closeChanges, so position N pairs
                // each plot id with its own flag.
                SqlQueryService.ExecuteNonQuery(sqlTrackClosed, conn, br,
                    SqlQueryService.CreateDomainIdParameter(),
                    SqlQueryService.CreateNListParameter("@PlotIds", closeChanges.Select(item => item.Item1)),
                    SqlQueryService.CreateNListParameter("@IsClosed", closeChanges.Select(item => item.Item2.IsClosed? 1 : 0)));
            }

            if (historyAdd !=null && historyAdd.Count > 0) {
                // History is append-only: every entry adds a row, and nothing here checks for an
                // earlier identical row.
                var sqlTrackCloseH = @"
INSERT INTO PV.PlotTracabilityCloseHistory (DomainId, PlotId, DateUTC, SyncDateUTC, UserId)
SELECT @DomainId, PlotIds.Value1, Dates.Value1, SyncDates.Value1, UserIds.Value1
FROM @PlotIds PlotIds
    INNER JOIN @UserIds UserIds ON PlotIds.N = UserIds.N
    INNER JOIN @Dates Dates ON PlotIds.N = Dates.N
    INNER JOIN @SyncDates SyncDates ON PlotIds.N = SyncDates.N
;";

                SqlQueryService.ExecuteNonQuery(sqlTrackCloseH, conn, br,
                    SqlQueryService.CreateDomainIdParameter(),
                    SqlQueryService.CreateNListParameter("@PlotIds", historyAdd.Select(item => item.Item1)),
                    SqlQueryService.CreateNListParameter("@Dates", historyAdd.Select(item => item.Item2.UTCDate)),
                    SqlQueryService.CreateNListParameter("@SyncDates", historyAdd.Select(item => item.Item2.SyncDateUtc)),
                    SqlQueryService.CreateNListParameter("@UserIds", historyAdd.Select(item => item.Item2.UserId)));
            }
        }
        #endregion

        #region CropCycle

        /// <summary>
        /// A null incoming CropCycle leaves the stored cycle untouched. Otherwise the cycle is
        /// queued only when CropCycle.AreEquals reports a difference from the database copy.
        /// </summary>
        private static void UpdateCropCycle(IEnumerable<Common.Parcels.Plot.Plot> plotsToUpdate, Dictionary<Guid, Common.Parcels.Plot.Plot> actualPlots, ConnectBase conn, BusinessResult br) {
            var changes = new List<Tuple<Guid, CropCycle>>();

            foreach (var plot in plotsToUpdate) {
                if (actualPlots.TryGetValue(plot.Id, out var inDb) && plot.CropCycle != null) {
                    if (!CropCycle.AreEquals(plot.CropCycle, inDb.CropCycle)) {
                        changes.Add(Tuple.Create(plot.Id, plot.CropCycle));
                    }
                }
            }

            SaveCropCycle(changes, conn, br);
        }

        /// <summary> Enregistre les dates des cultures </summary>
        /// <param name="cropCycles">Dates cultures </param>
        /// <param name="conn">Connexion</param>
        /// <param name="br">Resultat métier</param>
        /// <returns>Les plotIds modifiés</returns>
        public static List<Guid> SaveCropCycle(IReadOnlyCollection<Tuple<Guid, CropCycle>> cropCycles, ConnectBase conn, BusinessResult br) {
            // Empty input returns an empty list without a database call.
            if (cropCycles.Count == 0) {
                return new List<Guid>();
            }

            // NeedStore is 0 when both dates are null, which deletes an existing row instead of
            // storing an empty one. ISNULL with the same fallback date makes null equal null but
            // differ from any real date. So an update happens only when a date really changes.
            // OUTPUT reports the plot of each inserted, updated or deleted row, so untouched plots
            // are absent from the result.
            var sql = @"
MERGE INTO PV.PlotCropCycle Dst
USING (
    SELECT
        @DomainId AS DomainId, PlotIds.Value1 AS PlotId, StartDates.Value1 AS StartDate, EndDates.Value1 AS EndDate,
        CASE WHEN (StartDates.Value1 IS NULL AND EndDates.Value1 IS NULL) THEN 0 ELSE 1 END AS NeedStore
    FROM @PlotIds PlotIds
        INNER JOIN @StartDates StartDates ON PlotIds.N = StartDates.N
        INNER JOIN @EndDates EndDates ON PlotIds.N = EndDates.N) Src
ON Dst.DomainId = Src.DomainId AND Dst.PlotId = Src.PlotId
WHEN NOT MATCHED AND Src.NeedStore = 1 THEN INSERT (DomainId, PlotId, StartDate, EndDate) VALUES (Src.DomainId, Src.PlotId, Src.StartDate, Src.EndDate)
WHEN MATCHED AND Src.NeedStore = 1 AND (
        ISNULL(Dst.StartDate, '1753-01-01') <> ISNULL(Src.StartDate, '1753-01-01') OR 
        ISNULL(Dst.EndDate, '1753-01-01') <> ISNULL(Src.EndDate, '1753-01-01')
    )
    THEN UPDATE SET StartDate=Src.StartDate, EndDate=Src.EndDate
WHEN MATCHED AND Src.NeedStore = 0 THEN DELETE
OUTPUT ISNULL(INSERTED.PlotId, DELETED.PlotId) AS PlotId
;";

            // The returned list holds the PlotId column of every row the MERGE changed.
            return SqlQueryService.ExecuteReader<Guid>(sql, "PlotId", conn, br,
                SqlQueryService.CreateDomainIdParameter(),
                SqlQueryService.CreateNListParameter("@PlotIds", cropCycles.Select(item => item.Item1)),
                SqlQueryService.CreateNListParameter("@StartDates", cropCycles.Select(item => item.Item2.StartDate)),
                SqlQueryService.CreateNListParameter("@EndDates", cropCycles.Select(item => item.Item2.EndDate)));
        }

        /// <summary> Sauvegarde la date de fin de culture des parcelles </summary>
        /// <param name="plotIdsEndDates">Les dates de fin de culture</param>
        /// <param name="conn">Connexion</param>
        /// <param name="br">Résultat métier</param>
        /// <returns>Les plotIds modifiés</returns>
        public static List<Guid> SetCropCycleEnd(IReadOnlyCollection<Tuple<Guid, DateTime>> plotIdsEndDates, ConnectBase conn, BusinessResult br) {
            if (plotIdsEndDates.Count == 0) {
                return new List<Guid>();
            }

            // Duplicate plot ids make ToDictionary throw.
            var plotsEnd = plotIdsEndDates.ToDictionary(item => item.Item1, item => item.Item2);
            // The loaded cycles are edited in place and then saved whole, so StartDate keeps its
            // stored value.
            var cropCycles = PlotLoader.LoadCropCycle(plotIdsEndDates.Select(item => item.Item1), conn, br);
            for (var idx = 0; idx < cropCycles.Count; idx++) {
                var c = cropCycles[idx];
                var end = plotsEnd[c.Item1];
                // A cycle already ending on the requested date is marked null and dropped below.
                // The others get the new end date.
                if (c.Item2.EndDate == end) {
                    cropCycles[idx] = null;
                } else {
                    c.Item2.EndDate = end;
                }
            }

            cropCycles.RemoveAll(item => item == null);

            // SaveCropCycle then filters again on the database side and returns only the plots
            // actually written.
            return SaveCropCycle(cropCycles, conn, br);
        }
        #endregion

        /// <summary> Met a jour les spe/snas de ces parcelles pour revenir de (oui à non) ou de (non à oui) </summary>
        /// <param name="plotIds">Les parcelles</param>
        /// <param name="isCalculated">non à oui</param>
        /// <param name="connect">Connexion</param>
        /// <param name="br">Résultat métier</param>
        public static void SetZntSurfaceIsCalculated(IList<Guid> plotIds, bool isCalculated, bool snasDeducted, ConnectBase connect, BusinessResult br) {
            // Each loaded tuple holds the plot id, a flag compared with snasDeducted, and the
            // plot's spreading surfaces.
            var znts = PlotLoader.LoadZnts(plotIds, 1, connect, br);
            foreach (var (_, _, item3) in znts) {
                // Surfaces already at the requested flag are nulled and removed; the rest are
                // flipped in place. Afterwards each list holds only the surfaces that changed.
                for (var idx = 0; idx < item3.Count; idx++) {
                    if (item3[idx].IsCalculated == isCalculated) {
                        item3[idx] = null;
                    } else {
                        item3[idx].IsCalculated = isCalculated;
                    }
                }
                item3.RemoveAll(item => item == null);
            }

            // A plot is dropped only when no surface changed and its flag already equals
            // snasDeducted. A plot with no changed surface but a different flag stays, so the new
            // snasDeducted value is written.
            znts.RemoveAll(item => item.Item3.Count == 0 && item.Item2 == snasDeducted);
            
            if (znts.Count == 0) {
                return;
            }
            
            // Each plot is sent with snasDeducted and only its changed surfaces.
            UpdateZnts(znts.Select(item => Tuple.Create(item.Item1, snasDeducted, (IList<PlotZNTSpreadingSurface>)item.Item3)).ToList(), 1, connect, br);
        }

        /// <summary> Sauvegarde le champ d'origine de la surface spe originelle d'un plot </summary>
        /// <param name="plotIds">Les parcelles</param>
        /// <param name="origin">L'origine du calcul</param>
        /// <param name="connect">Connexion</param>
        /// <param name="br">Résultat métier</param>
        public static void SetSpeSurfaceCalculationOrigin(IList<Guid> plotIds, SpeCalculationOrigin origin, ConnectBase connect, BusinessResult br) {
            if (plotIds.Count == 0) {
                return;
            }

            // The final condition skips plots whose three columns already hold the origin, so
            // unchanged rows are not rewritten. The origin is stored as its integer enum value.
            var sql =
@"
UPDATE PV.Plot
SET 
    IsSPEManureSurfaceCalcul=@SpeCalculationOrigin, 
    IsSPELiquidManureSurfaceCalcul=@SpeCalculationOrigin,
    IsSPEOtherSurfaceCalcul=@SpeCalculationOrigin
WHERE 
    DomainId = @DomainId 
    AND Id IN (SELECT id FROM @PlotIds)
    AND (
        IsSPEManureSurfaceCalcul <> @SpeCalculationOrigin 
        OR IsSPELiquidManureSurfaceCalcul <> @SpeCalculationOrigin 
        OR IsSPEOtherSurfaceCalcul <> @SpeCalculationOrigin
    )
";
            
            // Complete is called only when br reports success after execution. A failure recorded
            // in br leaves the session uncompleted.
            using (var session = new DataAccessSession<SqlDataExceptionHandlerPlot>(connect, br))
            using (var cmd = session.CreateSqlCommand(sql)) {
                cmd.SetParam("DomainId", SqlQueryService.GetCurrentDomainId());
                cmd.SetParam("SpeCalculationOrigin", (int) origin);
                cmd.Parameters.Add(SqlQueryService.CreateTableParameter<Guid>("@PlotIds", plotIds));
                SyncSqlQueryService.UseContextInQuery(SyncConcept, cmd);
                cmd.ExecuteNonQuery();
                if (br.IsSuccess) {
                    session.Complete();
                }
            }
        }

        /// <summary> Met a jour l'aire des parcelles </summary>
        /// <param name="surfaces">La surface en Ha</param>
        /// <param name="toRefUnitFactor">Le facteur de conversion de l'unité de surface actuelle en Ha</param>
        /// <param name="decimalCount">Le nombre de décimales d'arrondie (la somme doit être égale à la surface)</param>
        /// <param name="connect">La connexion</param>
        /// <param name="br">Le résultat métier</param>
        public static void UpdateSurface(IList<Tuple<Guid, decimal>> surfaces, decimal toRefUnitFactor, int decimalCount, ConnectBase connect, BusinessResult br) {
            if (surfaces.Count == 0) {
                return;
            }

            // The domain id is read once and reused for every plot.
            var domainId = SqlQueryService.GetCurrentDomainId(true);
            var sqlBuilder = new StringBuilder();
            // All three SPE statements read the old Surface column, so they must run before the
            // final Surface update. With Surface 2, SPE 2 and new surface 3, the SPE equals the
            // old surface after rounding and becomes 3. With SPE 1.5 and new 1, 1 <= 1.5, so the
            // SPE is cut to 1. With SPE 1.5 and new 3, it is unchanged.
            sqlBuilder.Append(@"
-- Modifie les spe dont la surface va devenir plus grande que la surface de la parcelle
UPDATE PV.Plot
SET SPEManureSurface = @Surface
WHERE
    DomainId = @DomainId AND Id = @Id
    AND (
        (@Surface <= SPEManureSurface) OR 
        (ROUND(SPEManureSurface * @UnitFactor, @DecimalCount) = ROUND(Surface * @UnitFactor, @DecimalCount)))
;
UPDATE PV.Plot
SET SPELiquidManureSurface = @Surface
WHERE
    DomainId = @DomainId AND Id = @Id
    AND (
        (@Surface <= SPELiquidManureSurface) OR 
        (ROUND(SPELiquidManureSurface * @UnitFactor, @DecimalCount) = ROUND(Surface * @UnitFactor, @DecimalCount)))
;
UPDATE PV.Plot
SET SPEOtherSurface = @Surface
WHERE
    DomainId = @DomainId AND Id = @Id
    AND (
        (@Surface <= SPEOtherSurface) OR 
        (ROUND(SPEOtherSurface * @UnitFactor, @DecimalCount) = ROUND(Surface * @UnitFactor, @DecimalCount)))
;
");
            // A ZNT row is deleted when its spreading surface, rounded to 3 decimals, exceeds the
            // new surface. It is also deleted when it is not calculated and matches the old plot
            // surface in the display unit. P.Surface is still the old value at this point.
            sqlBuilder.Append(@"
-- Modifie les znt (supprime les Plot_ZNTKind dont la surface serait identique à la surface de la parcelle)
DELETE ZNT
FROM PV.Plot_ZNTKind ZNT
   INNER JOIN PV.Plot P ON ZNT.DomainId = P.DomainId AND ZNT.PlotId = P.Id 
WHERE
   ZNT.DomainId = @DomainId 
   AND P.Id = @Id
   AND (
      (ROUND(@Surface, 3) < ROUND(ZNT.SpreadingSurface, 3)) OR
      ((ROUND(P.Surface * @UnitFactor, @DecimalCount) = ROUND(ZNT.SpreadingSurface * @UnitFactor, @DecimalCount)) AND (ZNT.IsCalculated = 0))
   )
;
");
            // Multiplying by old over new surface keeps yield times surface constant: 10 on 2 ha
            // resized to 4 ha becomes 5. This must run before Surface is overwritten.
            sqlBuilder.Append(@"
-- Modifie le rendement réalisé sur les parcelles verrouillées
UPDATE PV.Plot
SET PV.Plot.RealizedYield = PV.Plot.RealizedYield * PV.Plot.Surface / @Surface
WHERE
    PV.Plot.DomainId = @DomainId
    AND PV.Plot.Id = @Id
    AND PV.Plot.RealizedYield IS NOT NULL
    AND PV.Plot.IsRealizedYieldLocked = 1
;
");
            sqlBuilder.Append(@"
-- Modifie la surface sur la parcelle
UPDATE PV.Plot
SET PV.Plot.Surface = @Surface
WHERE 
    PV.Plot.DomainId = @DomainId
    AND PV.Plot.Id = @Id
;
");
            using (var session = new DataAccessSession<SqlDataExceptionHandlerPlot>(connect, br))
            using (var cmd = session.CreateSqlCommand(sqlBuilder.ToString())) {
                // One command carries the whole batch. Parameters are cleared and reset for each
                // plot, and all plots run inside one session.
                foreach (var item in surfaces) {
                    cmd.ClearParams();
                    cmd.SetParam("@Id", item.Item1);
                    cmd.SetParam("@DomainId", domainId);
                    // Surfaces are sent as decimal(18,7).
                    cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("@Surface", item.Item2, 18, 7));
                    cmd.SetParam("@DecimalCount", decimalCount);
                    // UnitFactor converts hectares to the current unit, so comparisons round in
                    // that unit. A toRefUnitFactor of 0.01 gives 100, so 1.2345 ha compares as
                    // 123.45 rounded to decimalCount places. A zero factor makes this division
                    // throw.
                    cmd.SetParam("@UnitFactor", Decimal.One / toRefUnitFactor);
                    cmd.ExecuteNonQuery();
                }

                if (br.IsSuccess) {
                    session.Complete();
                }
            }
        }

    }
}
