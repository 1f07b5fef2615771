/*
 * Persists derived plot data (ZNT and SPE spreading surfaces, crop dates) and removes dependent
 * rows when a plot's state changes: growth stages on actions, the linked ferti plot, excluded
 * areas and planted grapes. Each write method opens a DataAccessSession on the given connection
 * and business result, runs parameterized SQL, and calls Complete only while the result is still
 * successful. The batch methods return at once on an empty input list. The three cleanup methods
 * compare each incoming plot with the stored plot of the same id in actualPlots, and skip incoming
 * plots that have no stored counterpart.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Rules;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Common.Map.Znt;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Core.Fertilizing;
using Lanlavik.PV.Core.Map.Spreading;
using Lanlavik.PV.Core.Map.Znt;

namespace Lanlavik.PV.Core.Parcels.Plot
{
   public partial class PlotDalService
   {
      /// <summary>
      /// The species check writes into a local result, so the caller's result is not marked failed
      /// by it. The clear runs only when that check does not succeed.
      /// </summary>
      private static void DeleteGrowthStageOnActions(Common.Parcels.Plot.Plot plot, ConnectBase connect, BusinessResult businessResult)
      {
         var br = new BusinessResult();
         PlotRuleService.CheckBotanicalSpeciesChanged(plot, connect, br);

         if (!br.IsSuccess)
         {
            // Nulls the growth stage on every action support row for the plot's support in the
            // current domain. The row's action must join to an operation, and both must be in the
            // same domain.
            string clearQuery =
@"
UPDATE PV.ActionSupport SET
    PV.ActionSupport.GrowthStageId = NULL
WHERE PV.ActionSupport.SupportId = @SupportId
AND PV.ActionSupport.DomainId = @DomainId
AND PV.ActionSupport.ActionId IN (  SELECT PV.Action.Id
                                    FROM PV.Action
                                    INNER JOIN PV.Operation ON PV.Action.OperationId = PV.Operation.Id
                                    WHERE PV.Action.DomainId = @DomainId
                                    AND PV.Operation.DomainId = @DomainId );";

            using (DataAccessSession<SqlDataExceptionHandlerAction> dataAccessSession = new DataAccessSession<SqlDataExceptionHandlerAction>(connect, businessResult))
            {
               using (DataAccessCommand cmdDeleteGrowthStageOnActions = dataAccessSession.CreateSqlCommand(clearQuery))
               {
                  cmdDeleteGrowthStageOnActions.Parameters.Clear();
                  cmdDeleteGrowthStageOnActions.Parameters.Add(SqlQueryService.CreateGuidParameter("@SupportId", plot.PlotDescription.SupportId));
                  cmdDeleteGrowthStageOnActions.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                  cmdDeleteGrowthStageOnActions.ExecuteNonQuery();

                  // Errors recorded in businessResult during the update leave the session
                  // uncompleted.
                  if (businessResult.IsSuccess)
                  {
                     dataAccessSession.Complete();
                  }
               }
            }
         }
      }

      /// <summary>
      /// Surfaces are multiplied by a factor before they are stored. In International mode the
      /// factor comes from PlotUnitConversionValue, so a factor of 2 turns a surface of 3 into 6.
      /// In any other mode the factor is 1 and values pass through unchanged.
      /// </summary>
      private void UpdatePlotZNTSpreadingSurfaces(IList<Tuple<Guid, bool, IList<PlotZNTSpreadingSurface>>> plotIdSurfaces, UnitConversionMode unitConversionMode, Lanlavik.Progiciel.Data.Connect connect, BusinessResult br)
      {
         decimal plotUnitConversionValue = unitConversionMode == UnitConversionMode.International ? PlotUnitConversionValue(connect, br) : 1M;
         UpdateZnts(plotIdSurfaces, plotUnitConversionValue, connect, br);
      }

      /// <summary>
      /// Item1 of each tuple is the plot id, Item2 is the flag written to
      /// PV.Plot.ZNTComputedWithSnas, and Item3 holds that plot's surfaces per ZNT kind. Both
      /// statements run in one session, which completes only if the result is still successful
      /// after both.
      /// </summary>
      public static void UpdateZnts(IList<Tuple<Guid, bool, IList<PlotZNTSpreadingSurface>>> plotIdSurfaces, decimal plotUnitConversionValue, ConnectBase connect, BusinessResult br)
      {
         if (plotIdSurfaces.Count == 0)
            return;

         using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandlerPlot>(connect, br))
         {
            // Three parallel lists are joined on their position N to rebuild one row per plot and
            // ZNT kind. Plots missing from PV.Plot in the domain drop out through the inner join.
            // A row is kept only if its surface differs from the plot surface or it is calculated.
            // With a plot surface of 10, a manual surface of 10 stores nothing and deletes any
            // existing row, while a manual 8 inserts or updates. HOLDLOCK keeps the match and the
            // write consistent when merges run concurrently.
            string sqlZNTStore =
@"
MERGE INTO PV.Plot_ZNTKind WITH (HOLDLOCK) Dst
USING (
   SELECT 
      @DomainId AS DomainId, A.Value1 AS PlotId, A.Value2 AS ZNTKindId, B.Value1 AS SpreadingSurface, C.Value1 AS IsCalculated, P.Surface AS PlotSurface,
      CASE WHEN (P.Surface != B.Value1 OR C.Value1 != 0) THEN 1 ELSE 0 END AS NeedStore
   FROM @PlotZntIds A
      INNER JOIN @Surfaces B ON A.N = B.N
      INNER JOIN @IsCalculateds C ON A.N = C.N
      INNER JOIN PV.Plot P ON P.DomainId = @DomainId AND A.Value1 = P.Id) Src 
ON Dst.DomainId = Src.DomainId AND Dst.PlotId = Src.PlotId AND Dst.ZNTKindId = Src.ZNTKindId
WHEN NOT MATCHED AND Src.NeedStore = 1 THEN INSERT (DomainId, PlotId, ZNTKindId, SpreadingSurface, IsCalculated) VALUES (Src.DomainId, Src.PlotId, Src.ZNTKindId, Src.SpreadingSurface, Src.IsCalculated)
WHEN MATCHED AND Src.NeedStore = 1 THEN UPDATE SET SpreadingSurface = Src.SpreadingSurface, IsCalculated = Src.IsCalculated
WHEN MATCHED AND Src.NeedStore = 0 THEN DELETE
;
";
            using (var dataAccessCommand = dataAccessSession.CreateSqlCommand(sqlZNTStore))
            {
               // This flattens the input into one (plot id, surface) pair per ZNT surface. Each of
               // the three lists below enumerates it in the same order, so position N refers to
               // the same pair in all three lists.
               var items = plotIdSurfaces.SelectMany(item => item.Item3.Select(item2 => Tuple.Create(item.Item1, item2)));
               dataAccessCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
               dataAccessCommand.Parameters.Add(SqlQueryService.CreateNListParameter("@PlotZntIds", items.Select(item => Tuple.Create(item.Item1, item.Item2.ZNTKindId)).ToList()));
               // The conversion is applied here, so the MERGE compares the plot surface with the
               // converted value.
               dataAccessCommand.Parameters.Add(SqlQueryService.CreateNListParameter("@Surfaces", items.Select(item => item.Item2.SpreadingSurface * plotUnitConversionValue).ToList()));
               dataAccessCommand.Parameters.Add(SqlQueryService.CreateNListParameter("@IsCalculateds", items.Select(item => item.Item2.IsCalculated ? 1 : 0).ToList()));
               dataAccessCommand.ExecuteNonQuery();
            }

            // The comma after {1} makes V one more common table expression. The text returned by
            // GetContextSetAndWith therefore has to leave the statement inside an open WITH list.
            sqlZNTStore = string.Format(CultureInfo.InvariantCulture,
@"
{0}
{1},
V AS (
   SELECT PIds.Value1 AS PlotId, Zcws.Value1 AS ZNTComputedWithSnas
   FROM @PlotIds PIds 
      INNER JOIN @ZNTComputedWithSnas Zcws ON PIds.N = Zcws.N)

UPDATE PV.Plot
SET ZNTComputedWithSnas = V.ZNTComputedWithSnas
FROM PV.Plot
    INNER JOIN V ON PV.Plot.Id = V.PlotId
WHERE PV.Plot.DomainId = @DomainId
", SyncSqlQueryService.ContextDeclare, SyncSqlQueryService.GetContextSetAndWith(string.Empty));

            using (var dataAccessCommand = dataAccessSession.CreateSqlCommand(sqlZNTStore))
            {
               dataAccessCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
               // Two parallel lists hold one plot id and one flag per input tuple, aligned by
               // position through N in the CTE.
               dataAccessCommand.Parameters.Add(SqlQueryService.CreateNListParameter("@PlotIds", plotIdSurfaces.Select(item => item.Item1).ToList()));
               dataAccessCommand.Parameters.Add(SqlQueryService.CreateNListParameter("@ZNTComputedWithSnas", plotIdSurfaces.Select(item => item.Item2 ? 1 : 0).ToList()));
               // Supplies the sync context value, for the Parcel and NGini concepts, to the
               // context declaration placed at the top of the statement.
               SyncSqlQueryService.AddContextParameter(SyncConcept.Parcel | SyncConcept.NGini, dataAccessCommand);
               dataAccessCommand.ExecuteNonQuery();
            }

            if (br.IsSuccess)
            {
               dataAccessSession.Complete();
            }
         }
      }

      /// <summary>
      /// One prepared update command exists for each SPE kind's pair of columns (surface and
      /// calculation flag). Each incoming surface is routed to the matching command through the
      /// kind dictionary built below, one row per execution.
      /// </summary>
      public static void UpdateSpes(IList<Tuple<Guid, IList<PlotSPESpreadingSurface>>> plotIdSurfaces, ConnectBase connect, BusinessResult br)
      {
			if (plotIdSurfaces.Count == 0)
				return;

			using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandlerPlot>(connect, br))
			using (var cmdManure = dataAccessSession.CreateSqlCommand(
@"UPDATE PV.Plot
SET 
    SPEManureSurface = @Surface,
    IsSPEManureSurfaceCalcul = @IsSurfaceCalcul
WHERE 
    PV.Plot.Id = @Id AND
    PV.Plot.DomainId = @DomainId"))
			using (var cmdLiquidManure = dataAccessSession.CreateSqlCommand(
@"UPDATE PV.Plot
SET 
    SPELiquidManureSurface = @Surface,
    IsSPELiquidManureSurfaceCalcul = @IsSurfaceCalcul
WHERE 
    PV.Plot.Id = @Id AND
    PV.Plot.DomainId = @DomainId"))
			using (var cmdOther = dataAccessSession.CreateSqlCommand(
@"UPDATE PV.Plot
SET 
    SPEOtherSurface = @Surface, 
    IsSPEOtherSurfaceCalcul = @IsSurfaceCalcul
WHERE PV.Plot.Id = @Id AND PV.Plot.DomainId = @DomainId"))
			{
				// This maps each loaded SPE kind id to its command; kinds other than the three
				// handled ones map to null. Each surface's SPEKindId must therefore be among the
				// loaded kinds and map to a handled kind, because the loop uses the mapped command
				// directly.
				var speKindCommands = LoadSPEKinds(LoadingLevel.LevelFour, dataAccessSession.Connection as Lanlavik.Progiciel.Data.Connect, br).ToDictionary(item => item.SPEKindId, item =>
				{
					switch (item.Kind)
					{
						case SPEKinds.Manure: return cmdManure;
						case SPEKinds.LiquidManure: return cmdLiquidManure;
						case SPEKinds.Other: return cmdOther;
						default: return null;
					}
				});

				// The domain id is read once and reused for every execution.
				int domainId = SqlQueryService.GetCurrentDomainId(true);

				foreach (var plotIdSurface in plotIdSurfaces)
				{
					foreach (var speSurface in plotIdSurface.Item2)
					{
						var cmd = speKindCommands[speSurface.SPEKindId];
						// The commands are reused across rows, so the parameters are cleared to
						// keep values from the previous surface out of the next execution.
						cmd.ClearParams();
						cmd.SetParam("Id", plotIdSurface.Item1);
						cmd.SetParam("DomainId", domainId);
						cmd.SetParam("Surface", speSurface.SpreadingSurface);
						// The calculation origin is stored as its integer enum value.
						cmd.SetParam("IsSurfaceCalcul", (int)speSurface.IsSurfaceCalculated);
						cmd.ExecuteNonQuery();
					}
				}

				if (br.IsSuccess)
				{
					dataAccessSession.Complete();
				}
			}
      }

		/// <summary>
		/// One reused command runs a full overwrite of all six dates and both lock flags for each
		/// plot, so null dates in PlotCrop are written as they are.
		/// </summary>
		public static void UpdateCropDates(IReadOnlyCollection<Common.Parcels.Plot.Plot> plots, ConnectBase connect, BusinessResult br)
		{
			if (plots.Count == 0)
				return;

			string sql = @"
UPDATE PV.Plot
SET
    EstimatedSowingDate = @EstimatedSowingDate,
    SowingDate = @SowingDate,
    EstimatedHarvestDate = @EstimatedHarvestDate,
    HarvestingDate = @HarvestingDate,
    EstimatedDestructionDate = @EstimatedDestructionDate,
    DestructionDate = @DestructionDate,
    IsSowingDateLocked = @IsSowingDateLocked,
    IsHarvestingDateLocked = @IsHarvestingDateLocked
WHERE PV.Plot.Id = @Id AND PV.Plot.DomainId = @DomainId
";
			using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandlerPlot>(connect, br))
			using (var cmd = dataAccessSession.CreateSqlCommand(sql))
			{
				foreach (var plot in plots)
				{
					cmd.ClearParams();
               cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
               cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", plot.Id));
               cmd.Parameters.Add(SqlQueryService.CreateDateParameter("@EstimatedSowingDate", plot.PlotCrop.EstimatedSowingDate));
               cmd.Parameters.Add(SqlQueryService.CreateDateParameter("@SowingDate", plot.PlotCrop.SowingDate));
               cmd.Parameters.Add(SqlQueryService.CreateDateParameter("@EstimatedHarvestDate", plot.PlotCrop.EstimatedHarvestingDate));
               cmd.Parameters.Add(SqlQueryService.CreateDateParameter("@HarvestingDate", plot.PlotCrop.HarvestingDate));
               cmd.Parameters.Add(SqlQueryService.CreateDateParameter("@EstimatedDestructionDate", plot.PlotCrop.EstimatedDestructionDate));
               cmd.Parameters.Add(SqlQueryService.CreateDateParameter("@DestructionDate", plot.PlotCrop.DestructionDate));
               cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@IsSowingDateLocked", (int)plot.PlotCrop.IsSowingDateLocked));
               cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@IsHarvestingDateLocked", (int)plot.PlotCrop.IsHarvestingDateLocked));
					cmd.ExecuteNonQuery();
				}

				if (br.IsSuccess)
				{
					dataAccessSession.Complete();
				}
			}
		}

		/// <summary>
		/// Finds the ferti plot linked to plotId in the current domain and deletes it through
		/// FertiDalService on this session's connection, passing on the filter's info levels. A
		/// null businessResult is replaced by a local one, so errors are still tracked internally
		/// even though the caller does not see them.
		/// </summary>
		private static void DeleteFertiPlot(Guid plotId, PlotFilter plotFilter, ConnectBase connect, BusinessResult businessResult)
		{
			ParameterHelper.CheckNullParameter(plotId, "plotId");

			if (businessResult == null)
				businessResult = new BusinessResult();

			using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandlerPlot>(connect, businessResult))
			{
				Guid fertiPlotId = Guid.Empty;
				const string query = @"SELECT PV.FertiPlot.Id
                                FROM PV.FertiPlot
                                WHERE PV.FertiPlot.DomainId = @DomainId
                                AND PV.FertiPlot.PlotId = @PlotId;";

				using (var cmd = dataAccessSession.CreateSqlCommand(query))
				{
					cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
					cmd.SetParam("@PlotId", plotId);
					using (var reader = cmd.ExecuteReader())
					{
						// Only the first matching row is read, so at most one ferti plot is
						// deleted per call.
						if (reader.Read())
						{
							fertiPlotId = reader.GetValue<Guid>("Id");
						}
					}
				}

				// When no row matched, fertiPlotId stays Guid.Empty and nothing is deleted.
				if (!GuidHelper.IsNullOrEmpty(fertiPlotId))
				{
					FertiDalService.DeleteFertiPlots(new List<Guid>() {fertiPlotId}, new FertiPlotFilter() {FilterInfoLevels = plotFilter.FilterInfoLevels}, dataAccessSession.Connection as Progiciel.Data.Connect, businessResult);
				}

				if (businessResult.IsSuccess)
				{
					dataAccessSession.Complete();
				}
			}
		}

		/// <summary>
		/// This collects (plot id, SPE kind id) pairs whose surface is Manual in the update but was
		/// not Manual in the stored plot. The excluded areas tied to those pairs are then deleted.
		/// For example, a stored kind K with a non-Manual origin that arrives as Manual yields the
		/// pair (plot, K).
		/// </summary>
		private static void DeleteExcludedSpeAreaNotCalculatedAnymore(IEnumerable<Common.Parcels.Plot.Plot> plotsToUpdate, Dictionary<Guid, Common.Parcels.Plot.Plot> actualPlots, ConnectBase connect, BusinessResult br)
		{
			var modifications = new List<Tuple<Guid, Guid>>();

			foreach (Common.Parcels.Plot.Plot plotToUpdate in plotsToUpdate)
			{
				// Plots whose incoming SPE surfaces are all non-Manual cannot yield a pair, so
				// they are skipped before the lookup is built.
				if (actualPlots.TryGetValue(plotToUpdate.Id, out var actualPlot) &&
				    !plotToUpdate.PlotSurfaces.PlotSPESpreadingSurfaces.All(item => item.IsSurfaceCalculated != SpeCalculationOrigin.Manual))
				{
					var actualSpeSpreadingSurfaceBySpeKindId = actualPlot.PlotSurfaces.PlotSPESpreadingSurfaces.ToDictionary(item => item.SPEKindId);

					foreach (var plotSurface in plotToUpdate.PlotSurfaces.PlotSPESpreadingSurfaces)
					{
						if (plotSurface.IsSurfaceCalculated == SpeCalculationOrigin.Manual)
						{
							// Kinds that are absent from the stored plot are ignored. Only a
							// switch from a stored non-Manual origin counts.
							if (actualSpeSpreadingSurfaceBySpeKindId.TryGetValue(plotSurface.SPEKindId, out var actualSpeSpreadingSurface) &&
							    actualSpeSpreadingSurface.IsSurfaceCalculated != SpeCalculationOrigin.Manual)
							{
								modifications.Add(Tuple.Create(plotToUpdate.Id, plotSurface.SPEKindId));
							}
						}
					}
				}
			}

         if (modifications.Count == 0)
            return;

			// GetIds resolves the collected pairs to excluded area ids, which are then deleted
			// through the same service.
			var excludedAreaDalService = new ExcludedAreaDalService() {Connect = connect as Progiciel.Data.Connect, Br = br};
			List<Guid> idsToDelete = excludedAreaDalService.GetIds(modifications);
			excludedAreaDalService.Delete(idsToDelete);
		}

		/// <summary>
		/// Works like the SPE variant with a boolean flag. A ZNT kind that is stored as calculated
		/// and arrives as not calculated has its excluded ZNT areas deleted.
		/// </summary>
		private static void DeleteExcludedZntAreaNotCalculatedAnymore(IEnumerable<Common.Parcels.Plot.Plot> plotsToUpdate, Dictionary<Guid, Common.Parcels.Plot.Plot> actualPlots, ConnectBase connect, BusinessResult br)
		{
			var modifications = new List<Tuple<Guid, Guid>>();

			foreach (Common.Parcels.Plot.Plot plotToUpdate in plotsToUpdate)
			{
				if (actualPlots.TryGetValue(plotToUpdate.Id, out var actualPlot) &&
				    !plotToUpdate.PlotSurfaces.PlotZNTSpreadingSurfaces.All(item => item.IsCalculated))
				{
					var actualZntSpreadingSurfaceByZntKindId = actualPlot.PlotSurfaces.PlotZNTSpreadingSurfaces.ToDictionary(item => item.ZNTKindId);

					foreach (var plotSurface in plotToUpdate.PlotSurfaces.PlotZNTSpreadingSurfaces)
					{
						if (!plotSurface.IsCalculated)
						{
							if (actualZntSpreadingSurfaceByZntKindId.TryGetValue(plotSurface.ZNTKindId, out var actualZntSpreadingSurface) &&
							    actualZntSpreadingSurface.IsCalculated)
							{
								modifications.Add(Tuple.Create(plotToUpdate.Id, plotSurface.ZNTKindId));
							}
						}
					}
				}
			}

         if (modifications.Count == 0)
            return;

			var excludedZntAreaDalService = new ExcludedZntAreaDalService() {Connect = connect, Br = br};
			List<Guid> idsToDelete = excludedZntAreaDalService.GetIds(modifications);
			excludedZntAreaDalService.Delete(idsToDelete);
		}

		/// <summary>
		/// Supprime les plantedGrapes si le plot passe en pas planté ou en maraichage.
		/// </summary>
		private static void DeletePlantedGrapesWhenAttachmentKindChanged(IEnumerable<Common.Parcels.Plot.Plot> plotsToUpdate, Dictionary<Guid, Common.Parcels.Plot.Plot> actualPlots, PlotChanges changes, ConnectBase connect, BusinessResult br)
		{
			var modifications = new List<Guid>();

			foreach (var plotToUpdate in plotsToUpdate)
			{
				// Only a move away from AgriculturalCulture counts. Plots that stay in
				// AgriculturalCulture, or that were not in it before, are left alone.
				if (actualPlots.TryGetValue(plotToUpdate.Id, out var actualPlot) && 
					actualPlot.PlotCrop.AttachmentKind == AttachmentKind.AgriculturalCulture
					&& plotToUpdate.PlotCrop.AttachmentKind != AttachmentKind.AgriculturalCulture)
				{
					modifications.Add(plotToUpdate.Id);
				}
			}

			if (modifications.Count == 0)
				return;

			// All affected plots are handled in one delete call, filtered by the set of their ids.
			new PlantedGrapeDalService
			{
				Connect = connect as Progiciel.Data.Connect,
				Br = br
			}.Delete(new PlantedGrapeFilter()
			{
				PlotIds = new HashSet<Guid>(modifications)
			});

			// When a change tracker is supplied, each affected plot's entry is marked so that
			// callers know its planted grapes changed. With a null tracker the deletion still
			// happens.
			if (changes != null)
			{
				foreach (var plotId in modifications)
				{
					changes.Get(plotId).PlantedGrapesChanged = true;
				}
			}
		}

   }
}
