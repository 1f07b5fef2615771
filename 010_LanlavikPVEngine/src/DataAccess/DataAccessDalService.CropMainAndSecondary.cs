/*
 * Reads the plot-management settings for a third party, and builds the two crop-summary report
 * queries over a caller-supplied set of plot ids. LoadPlotSettings runs inside a transaction
 * scope, reads its result into an object and releases the local connection in its finally block.
 * The two report loaders instead return an open data reader created with
 * CommandBehavior.CloseConnection, so the caller must close that reader to release the connection.
 * All three obtain their connection through DalHelper.GetConnectLocal, and on a SqlException they
 * let SqlDataExceptionHandler record the error in the BusinessResult before rethrowing it. In the
 * report loaders the SQL text is put together in a fixed order: temp tables, main SELECT and
 * joins, the year-dependent fertilizer join, WHERE and GROUP BY, then the caller's orderBy.
 */
using System;
using System.Data;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Engine.DataAccess
{
	/// <summary>
	/// Service for DataAccess
	/// </summary>
	public partial class DataAccessDalService
	{
		#region LoadPlotSettings

        /// <summary>
        /// Method used to manage the DataBase (request) of LoadPlotSettings
        /// </summary>
        /// <param name="thirdId">thirdId</param>
        /// <param name="connect">structure of connection information to Data Base</param>
        /// <param name="businessResult">businessResult</param>
		private static PlotSettings LoadPlotSettings(Guid thirdId, Connect connect, out BusinessResult businessResult)
		{
			// The out parameter is assigned before anything can fail, so the catch block can
			// record SQL errors into it before the exception is rethrown.
			businessResult = new BusinessResult();
			// Stays null when the query returns no row at all, and callers receive that null.
			PlotSettings plotSettings = null;
			// Declared outside the try so the finally block can pass whatever was obtained to
			// DisposeConnectLocal, including null if GetConnectLocal itself threw.
			Connect connectLocal = null;
			// The scope option is taken from the caller's connect. The scope is completed only on
			// the success path below; if an exception escapes, the scope is disposed without being
			// completed.
			using (var scope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
			{
				try
				{
					connectLocal = DalHelper.GetConnectLocal(connect);

                    // The batch returns one of three row sets. First it looks for rows matching
                    // both @DomainId and @ThirdId. If none exist, it looks for rows in @DomainId
                    // whose ThirdId is NULL. If those do not exist either, it returns every row of
                    // the @LanlavikDomainId domain with no ThirdId filter. For example, a third
                    // with no settings of its own, in a domain that has a NULL-third row, gets
                    // that domain row. Each IF EXISTS repeats the WHERE of the SELECT it guards,
                    // so both must be changed together.
                    var SQL = @"  IF EXISTS(
                                                            SELECT 
                                                                PV.PlotSettings.Id,
                                                                PV.PlotSettings.IsUndersownCropsManaged,
                                                                PV.PlotSettings.IsSecondaryCropsManaged,
                                                                PV.PlotSettings.IsSPEManaged,
                                                                PV.PlotSettings.IsZNTManaged,
                                                                PV.PlotSettings.IsSPEManureManaged,
                                                                PV.PlotSettings.IsSPELiquidManureManaged,
                                                                PV.PlotSettings.IsSPEOtherManaged,
                                                                PV.PlotSettings.ThirdId
                                                            FROM
                                                                PV.PlotSettings
                                                            WHERE
                                                                PV.PlotSettings.DomainId = @DomainId
                                                                AND
                                                                PV.PlotSettings.ThirdId = @ThirdId
                                                )
                                                BEGIN
                                                        SELECT 
                                                            PV.PlotSettings.Id,
                                                            PV.PlotSettings.IsUndersownCropsManaged,
                                                            PV.PlotSettings.IsSecondaryCropsManaged,
                                                            PV.PlotSettings.IsSPEManaged,
                                                            PV.PlotSettings.IsZNTManaged,
                                                            PV.PlotSettings.IsSPEManureManaged,
                                                            PV.PlotSettings.IsSPELiquidManureManaged,
                                                            PV.PlotSettings.IsSPEOtherManaged,
                                                            PV.PlotSettings.ThirdId
                                                        FROM
                                                            PV.PlotSettings
                                                        WHERE
                                                            PV.PlotSettings.DomainId = @DomainId
                                                            AND
                                                            PV.PlotSettings.ThirdId = @ThirdId
                                                END

                                                ELSE

                                                BEGIN

	                                                IF EXISTS(
		                                                SELECT 
                                                                    PV.PlotSettings.Id,
                                                                    PV.PlotSettings.IsUndersownCropsManaged,
                                                                    PV.PlotSettings.IsSecondaryCropsManaged,
                                                                    PV.PlotSettings.IsSPEManaged,
                                                                    PV.PlotSettings.IsZNTManaged,
                                                                    PV.PlotSettings.IsSPEManureManaged,
                                                                    PV.PlotSettings.IsSPELiquidManureManaged,
                                                                    PV.PlotSettings.IsSPEOtherManaged,
                                                                    PV.PlotSettings.ThirdId
		                                                FROM
			                                                PV.PlotSettings
		                                                WHERE
			                                                    PV.PlotSettings.DomainId = @DomainId
				                                                AND
				                                                PV.PlotSettings.ThirdId IS NULL
                                                            )
			                                                BEGIN
				                                                SELECT 
                                                                        PV.PlotSettings.Id,
                                                                        PV.PlotSettings.IsUndersownCropsManaged,
                                                                        PV.PlotSettings.IsSecondaryCropsManaged,
                                                                        PV.PlotSettings.IsSPEManaged,
                                                                        PV.PlotSettings.IsZNTManaged,
                                                                        PV.PlotSettings.IsSPEManureManaged,
                                                                        PV.PlotSettings.IsSPELiquidManureManaged,
                                                                        PV.PlotSettings.IsSPEOtherManaged,
                                                                        PV.PlotSettings.ThirdId
		                                                FROM
			                                                PV.PlotSettings
		                                                WHERE
			                                                PV.PlotSettings.DomainId = @DomainId
			                                                AND
			                                                PV.PlotSettings.ThirdId IS NULL
			                                                END
	                                                ELSE
			                                                BEGIN
       			                                                SELECT 
                                                                        PV.PlotSettings.Id,
                                                                        PV.PlotSettings.IsUndersownCropsManaged,
                                                                        PV.PlotSettings.IsSecondaryCropsManaged,
                                                                        PV.PlotSettings.IsSPEManaged,
                                                                        PV.PlotSettings.IsZNTManaged,
                                                                        PV.PlotSettings.IsSPEManureManaged,
                                                                        PV.PlotSettings.IsSPELiquidManureManaged,
                                                                        PV.PlotSettings.IsSPEOtherManaged,
                                                                        PV.PlotSettings.ThirdId
				                                                FROM
						                                                PV.PlotSettings
				                                                WHERE
						                                                PV.PlotSettings.DomainId = @LanlavikDomainId 
			                                                    END
                                                END ";

					// The using block disposes the command, and with it the reader inside, before
					// the transaction scope is completed.
					using (var cmd = connectLocal.CreateSqlCommand(SQL))
					{
						cmd.Parameters.Clear();
						// The parameterless domain parameter has to bind @DomainId, which the
						// first two branches of the batch use.
						cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
						// @LanlavikDomainId is read only by the last fallback branch, but it is
						// always bound because the batch references it either way.
						cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
						// @ThirdId is compared with '=', so it matches only rows whose ThirdId
						// equals the given value. The NULL-third rows are reached only through the
						// second branch.
						cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId));

						using (var reader = cmd.ExecuteReader())
						{
							// Every row read replaces the previous object, so when a branch
							// returns several rows (the last fallback has no third filter), the
							// settings come from the last row the reader delivers.
							while (reader.Read())
							{
								// A new object per row means that no field carries over from an
								// earlier row.
								plotSettings = new PlotSettings();

								// SettingsId comes from the row's Id column. The ThirdId column is
								// selected but not read back here.
								plotSettings.SettingsId = SqlQueryService.GetGuidFromDataReader(reader, "Id");
								// Each management flag is read with the small-int reader helper
								// and assigned as it comes back.
								plotSettings.IsUndersownCropsManaged = SqlQueryService.GetSmallIntFromDataReader(reader, "IsUndersownCropsManaged");
								plotSettings.IsSecondaryCropsManaged = SqlQueryService.GetSmallIntFromDataReader(reader, "IsSecondaryCropsManaged");
								plotSettings.IsSPEManaged = SqlQueryService.GetSmallIntFromDataReader(reader, "IsSPEManaged");
								plotSettings.IsZNTManaged = SqlQueryService.GetSmallIntFromDataReader(reader, "IsZNTManaged");
								plotSettings.IsSPEManureManaged = SqlQueryService.GetSmallIntFromDataReader(reader, "IsSPEManureManaged");
								plotSettings.IsSPELiquidManureManaged = SqlQueryService.GetSmallIntFromDataReader(reader, "IsSPELiquidManureManaged");
								plotSettings.IsSPEOtherManaged = SqlQueryService.GetSmallIntFromDataReader(reader, "IsSPEOtherManaged");
							}
						}
					}

					// The scope is completed only when nothing recorded a violation. Otherwise it
					// is left uncompleted, and disposing it at the end of the using block leaves
					// the work uncommitted.
					if (!businessResult.HasViolations())
					{
						scope.Complete();
					}
				}
				catch (SqlException ex)
				{
					// The handler turns the SqlException into entries on businessResult, and then
					// 'throw;' rethrows the original exception with its stack, so callers still
					// see the failure.
					new SqlDataExceptionHandler<object>().Analyze(ex, businessResult);
					throw;
				}
				finally
				{
					// Runs on success and on failure. It receives both the local and the caller's
					// connect, so DalHelper decides what the local one needs on release.
					DalHelper.DisposeConnectLocal(connectLocal, connect);
				}
			}

			// Returned after the scope has ended, so the value may be null (no row) or come from
			// whichever branch of the batch matched.
			return plotSettings;
		}

		#endregion

        /// <summary>
        /// LoadCropMainAndSecondaryForFertiPlot is a public method to load crops data for a plot filtered from agreement setting report
        /// </summary>
        /// <param name="filter">filter is the CropFertiPlotsMainAndSecondaryPrintingFilter object including method parameters</param>
        /// <param name="orderBy">orderBy is the method parameter to sort data</param>
        /// <param name="connect">connect is the Data.Connect structure object including database connection information</param>
        /// <param name="businessResult">businessResult is the Lanlavik.Data.BusinessResult structure object including violations and messages</param>
        /// <returns>cropFertiPlot a IDataReader object to read crops data from plots filtered from agreement setting report</returns>
        public static IDataReader LoadCropMainAndSecondaryForFertiPlot(CropFertiPlotsMainAndSecondaryPrintingFilter filter, string orderBy, Connect connect, BusinessResult businessResult)
		{
			#region Initialization

            // The filter is checked before any connection is taken, because HarvestYearId and
            // PlotIds are read from it further down.
            ParameterHelper.CheckNullParameter(filter, "filter");

			// Unlike LoadPlotSettings, this method releases no connection itself. The connection's
			// lifetime is handed to the returned reader.
			Connect connectLocal;
			String sql = "";

			// When the caller passes null, a local instance receives any SQL error analysis, so in
			// that case only the rethrown exception reaches the caller.
			if (businessResult == null)
			{
				businessResult = new BusinessResult();
			}

			// Taken outside the try, so a failure here is not routed through the SqlException
			// handler below.
			connectLocal = DalHelper.GetConnectLocal(connect);

			#endregion Initialization

			try
			{
				// @TablePVPlotKind folds plot kinds into two groups: kind 1 keeps 1 and every
				// other kind becomes 2. @TableSurfCrop then sums the surface per crop and folded
				// kind, counting only requested plots that have a FertiPlot row. For example, two
				// plots of the same crop, of kinds 1 and 3, with surfaces 2.5 and 1.5, give the
				// rows (crop, 1, 2.5) and (crop, 2, 1.5).
				sql = @"
                                DECLARE @TablePVPlotKind TABLE (Id int, IdNew int) 
							    INSERT INTO @TablePVPlotKind (Id, IdNew) 
								    (SELECT
	                                    PVPlotKind.Id,
                                        (CASE PVPlotKind.Id
	                                            WHEN 1 THEN 1
	                                            ELSE 2 END)
                                        FROM
                                            PV_System.PVPlotKind AS PVPlotKind )

                                    DECLARE @TableSurfCrop TABLE (Id uniqueidentifier, IdPVPlotKindIdNew int, SurfTot decimal(18,7), DomainId int)
                                    INSERT INTO @TableSurfCrop (Id,IdPVPlotKindIdNew,SurfTot, DomainId)
                                    (
										SELECT
											Plot.CropId,
											TablePVPlotKind.IdNew,
											SUM(Plot.Surface),
											Plot.DomainId
										FROM
											PV.Plot AS Plot
                                            INNER JOIN PV.FertiPlot AS FertiPlot ON (Plot.DomainId = FertiPlot.DomainId AND Plot.Id = FertiPlot.PlotId)
											INNER JOIN @TablePVPlotKind AS TablePVPlotKind ON (Plot.PVPlotKindId = TablePVPlotKind.Id)
										WHERE 
										Plot.DomainId = @DomainId 
										AND
										Plot.Id IN (SELECT Id FROM @PlotIds)
										GROUP BY Plot.CropId, TablePVPlotKind.IdNew, Plot.DomainId
                                    );

                                SELECT
                                    PV.Harvest.Name                 AS NOM_CULTURE,
                                    PV.Harvest.Id                   AS IDT_CULTURE,
                                    TableSurfCrop.SurfTot           AS SURF_TOT_CULT,
                                    TablePVPlotKind.IdNew           AS CULT_TYPE_PARCELLE,
                                    SUM(CASE WHEN PV_System.SupplyKind.SupplyFertilizerKindId = @OrganicFertilizerId THEN (PV.FertilizerDataSet.N / 1000000) * PV.ActionSupport_Supply.Quantity  ELSE 0 END )  AS ORG_DOSE_N,
                                    SUM(CASE WHEN PV_System.SupplyKind.SupplyFertilizerKindId = @OrganicFertilizerId THEN (PV.FertilizerDataSet.P2O5 / 1000000) * PV.ActionSupport_Supply.Quantity  ELSE 0 END )     AS ORG_DOSE_P,
                                    SUM(CASE WHEN PV_System.SupplyKind.SupplyFertilizerKindId = @OrganicFertilizerId THEN (PV.FertilizerDataSet.K2O / 1000000) * PV.ActionSupport_Supply.Quantity  ELSE 0 END )     AS ORG_DOSE_K,
                                    SUM(CASE WHEN PV_System.SupplyKind.SupplyFertilizerKindId = @MineralFertilizerId THEN (PV.FertilizerDataSet.N / 1000000) * PV.ActionSupport_Supply.Quantity  ELSE 0 END )     AS MIN_DOSE_N,
                                    SUM(CASE WHEN PV_System.SupplyKind.SupplyFertilizerKindId = @MineralFertilizerId THEN (PV.FertilizerDataSet.P2O5 / 1000000) * PV.ActionSupport_Supply.Quantity  ELSE 0 END )     AS MIN_DOSE_P,
                                    SUM(CASE WHEN PV_System.SupplyKind.SupplyFertilizerKindId = @MineralFertilizerId THEN (PV.FertilizerDataSet.K2O / 1000000) * PV.ActionSupport_Supply.Quantity  ELSE 0 END )     AS MIN_DOSE_K,
                                    PV.Plot.FarmId                                                    AS IDT_EXPLOIT,
                                    COUNT(PV.FertilizerDataSet.FertilizerSupplyId)                      AS NB_FERTILISANT
                                FROM
                                    PV.FertiPlot
                                    INNER JOIN PV.Plot  ON (PV.FertiPlot.DomainId = PV.Plot.DomainId AND PV.FertiPlot.PlotId = PV.Plot.Id)
                                    INNER JOIN @TablePVPlotKind AS TablePVPlotKind ON (PV.Plot.PVPlotKindId = TablePVPlotKind.Id)
                                    INNER JOIN @TableSurfCrop AS TableSurfCrop ON (PV.Plot.DomainId = TableSurfCrop.DomainId AND PV.Plot.CropId = TableSurfCrop.Id AND TablePVPlotKind.IdNew = TableSurfCrop.IdPVPlotKindIdNew)
                                    INNER JOIN PV.Harvest ON (PV.Harvest.DomainId = PV.Plot.DomainId AND PV.Harvest.Id = PV.Plot.CropId)
                                    LEFT OUTER JOIN PV.ActionSupport ON (PV.Plot.DomainId = PV.ActionSupport.DomainId AND PV.ActionSupport.SupportId = PV.Plot.SupportId)
                                    LEFT OUTER JOIN PV.Action ON (PV.ActionSupport.DomainId = PV.Action.DomainId AND PV.Action.Id = PV.ActionSupport.ActionId AND PV.Action.ActionStatusId = @ActionStatusId)
                                    LEFT OUTER JOIN PV.ActionSupply ON (PV.Action.DomainId = PV.ActionSupply.DomainId AND PV.Action.Id = PV.ActionSupply.ActionId) 
                                    LEFT OUTER JOIN PV.ActionSupport_Supply ON (PV.ActionSupport_Supply.DomainId = PV.Action.DomainId AND PV.ActionSupport_Supply.ActionId = PV.Action.Id AND PV.ActionSupport.SupportId = PV.ActionSupport_Supply.SupportId AND PV.ActionSupply.SupplyId = PV.ActionSupport_Supply.SupplyId )
                                    LEFT OUTER JOIN PV.Supply ON (PV.Supply.DomainId = PV.ActionSupport_Supply.DomainId AND PV.ActionSupport_Supply.SupplyId = PV.Supply.Id )
                                    LEFT OUTER JOIN PV_System.SupplyKind ON (PV.Supply.SupplyKindId = PV_System.SupplyKind.Id)
                                  ";

				// Either branch adds the FertilizerDataSet join, so the SELECT, which references
				// that table, always has it. Only the year condition differs between the two
				// versions.
				if (!GuidHelper.IsNullOrEmpty(filter.HarvestYearId))
				{
					// With a harvest year, both the year-specific fertilizer data and the data
					// that has no year can join to the same supply line.
					sql += " LEFT OUTER JOIN PV.FertilizerDataSet  ON (PV.FertilizerDataSet.DomainId = PV.ActionSupport_Supply.DomainId AND PV.FertilizerDataSet.FertilizerSupplyId = PV.ActionSupport_Supply.SupplyId AND (PV.FertilizerDataSet.HarvestYearId = @HarvestYearId OR PV.FertilizerDataSet.HarvestYearId IS NULL)) ";
				}
				else
				{
					// Without a harvest year, only fertilizer data whose HarvestYearId is NULL
					// joins. This text never mentions @HarvestYearId, which matches the parameter
					// being left out below.
					sql += " LEFT OUTER JOIN PV.FertilizerDataSet  ON (PV.FertilizerDataSet.DomainId = PV.ActionSupport_Supply.DomainId AND PV.FertilizerDataSet.FertilizerSupplyId = PV.ActionSupport_Supply.SupplyId AND PV.FertilizerDataSet.HarvestYearId IS NULL) ";
				}

				// WHERE and GROUP BY must come after all the joins, including the conditional one.
				// Grouping by SurfTot and FarmId besides crop and folded kind gives one row per
				// crop, kind and farm, with the crop/kind surface total repeated on each.
				sql += @"       WHERE
                                    PV.FertiPlot.DomainId = @DomainId 
                                    AND
                                    PV.FertiPlot.PlotId IN (SELECT Id FROM @PlotIds)
                                GROUP BY PV.Harvest.Name, PV.Harvest.Id, TablePVPlotKind.IdNew, TableSurfCrop.SurfTot, PV.Plot.FarmId
                                ";

				// orderBy is appended verbatim after GROUP BY. It must therefore be empty or a
				// complete trailing clause that refers to columns valid after grouping, such as
				// the output aliases.
				sql += orderBy;

				// The command is not wrapped in a using block, because the reader it returns must
				// outlive this method.
				var cmd = connectLocal.CreateSqlCommand(sql);
				cmd.Parameters.Clear();
				cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
				// The action-status value is passed as-is into the LEFT JOIN condition on
				// PV.Action. LoadCropMainAndSecondaryFromPlot passes a different value.
				cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@ActionStatusId", 4));
				// These two ids are compared with SupplyFertilizerKindId to split each dose into
				// its ORG_ and MIN_ columns. A supply of any other kind adds 0 to all six columns.
				cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@OrganicFertilizerId", 2));//ORGANIC_FERTILIZER
                cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@MineralFertilizerId", 1));//MINERAL_FERTILIZER

				// Uses the same test as the join choice above, so @HarvestYearId is bound exactly
				// when the SQL text references it.
				if (!GuidHelper.IsNullOrEmpty(filter.HarvestYearId))
				{
					cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", filter.HarvestYearId));
				}
				// The plot ids are sent as one table-valued parameter, which both the
				// @TableSurfCrop insert and the main WHERE read with IN.
				cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", filter.PlotIds));

				// CloseConnection ties the connection to the reader: closing the reader closes the
				// connection, and nothing else in this method releases it.
				return cmd.ExecuteReader(CommandBehavior.CloseConnection);
			}
			catch (SqlException ex)
			{
				// Same error path as LoadPlotSettings: the analysis goes into businessResult, then
				// the original exception propagates.
				new SqlDataExceptionHandler<object>().Analyze(ex, businessResult);
				throw;
			}
		}

		#region LoadCropMainAndSecondaryFromPlot

		/// <summary>
		/// LoadCropMainAndSecondaryFromPlot is a public method to load crops data from plots filtered from agreement setting report
		/// </summary>
		/// <param name="filter">filter is the CropPlotsMainAndSecondaryPrintingFilter object including method parameters</param>
		/// <param name="orderBy">orderBy is the method parameter to sort data</param>
		/// <param name="connect">connect is the Data.Connect structure object including database connection information</param>
		/// <param name="businessResult">businessResult is the Lanlavik.Data.BusinessResult structure object including violations and messages</param>
		/// <returns>cropPlot a IDataReader object to read crops data from plots filtered from agreement setting report</returns>

		public static IDataReader LoadCropMainAndSecondaryFromPlot(CropPlotsMainAndSecondaryPrintingFilter filter, string orderBy, Connect connect, BusinessResult businessResult)
		{
			#region Initialization		

            // The filter is checked first for the same reason as in the FertiPlot variant:
            // HarvestYearId and PlotIds are read from it later.
            ParameterHelper.CheckNullParameter(filter, "filter");

			Connect connectLocal;
			string sql = "";

			// Here too, a null businessResult is replaced by a local instance that the caller
			// never sees.
			if (businessResult == null)
			{
				businessResult = new BusinessResult();
			}

			// As in the FertiPlot variant, this connection is not released in this method but
			// through the returned reader.
			connectLocal = DalHelper.GetConnectLocal(connect);

			#endregion Initialization			

			try
			{
				// This version starts from PV.Plot without requiring a FertiPlot row, so
				// @TableSurfCrop sums the surface of every requested plot per crop and folded
				// kind. Harvest is LEFT JOINed, and the surface join also matches a NULL CropId
				// with a NULL surface key. Plots without a crop therefore still produce a row,
				// with NULL NOM_CULTURE and IDT_CULTURE. For example, an uncropped kind-1 plot of
				// 3.0 gives a row with a NULL crop, kind 1 and SURF_TOT_CULT 3.0.
				sql = @"
                                DECLARE @TablePVPlotKind TABLE (Id int, IdNew int) 
							    INSERT INTO @TablePVPlotKind (Id, IdNew) 
								    (SELECT
	                                    PVPlotKind.Id,
                                        (CASE PVPlotKind.Id
	                                            WHEN 1 THEN 1
	                                            ELSE 2 END)
                                        FROM
                                            PV_System.PVPlotKind AS PVPlotKind );

                                    DECLARE @TableSurfCrop TABLE (Id uniqueidentifier, IdPVPlotKindIdNew int, SurfTot decimal(18,7), DomainId int)
                                    INSERT INTO @TableSurfCrop (Id,IdPVPlotKindIdNew,SurfTot, DomainId)
                                    (
										SELECT
											Plot.CropId,
											TablePVPlotKind.IdNew,
											SUM(Plot.Surface),
											Plot.DomainId
										FROM
											PV.Plot AS Plot
											INNER JOIN @TablePVPlotKind AS TablePVPlotKind ON (Plot.PVPlotKindId = TablePVPlotKind.Id)
										WHERE 
										Plot.DomainId = @DomainId 
										AND
										Plot.Id IN (SELECT Id FROM @PlotIds)
										GROUP BY Plot.CropId, TablePVPlotKind.IdNew, Plot.DomainId
                                    );

                                SELECT
                                    PV.Harvest.Name                                                     AS NOM_CULTURE,
                                    PV.Harvest.Id                                                       AS IDT_CULTURE,
                                    TableSurfCrop.SurfTot                                               AS SURF_TOT_CULT,
                                    TablePVPlotKind.IdNew                                               AS CULT_TYPE_PARCELLE,
                                    SUM(CASE WHEN PV_System.SupplyKind.SupplyFertilizerKindId = @OrganicFertilizerId THEN (PV.FertilizerDataSet.N / 1000000) * PV.ActionSupport_Supply.Quantity  ELSE 0 END )  AS ORG_DOSE_N,
                                    SUM(CASE WHEN PV_System.SupplyKind.SupplyFertilizerKindId = @OrganicFertilizerId THEN (PV.FertilizerDataSet.P2O5 / 1000000) * PV.ActionSupport_Supply.Quantity  ELSE 0 END )     AS ORG_DOSE_P,
                                    SUM(CASE WHEN PV_System.SupplyKind.SupplyFertilizerKindId = @OrganicFertilizerId THEN (PV.FertilizerDataSet.K2O / 1000000) * PV.ActionSupport_Supply.Quantity  ELSE 0 END )     AS ORG_DOSE_K,
                                    SUM(CASE WHEN PV_System.SupplyKind.SupplyFertilizerKindId = @MineralFertilizerId THEN (PV.FertilizerDataSet.N / 1000000) * PV.ActionSupport_Supply.Quantity  ELSE 0 END )     AS MIN_DOSE_N,
                                    SUM(CASE WHEN PV_System.SupplyKind.SupplyFertilizerKindId = @MineralFertilizerId THEN (PV.FertilizerDataSet.P2O5 / 1000000) * PV.ActionSupport_Supply.Quantity  ELSE 0 END )     AS MIN_DOSE_P,
                                    SUM(CASE WHEN PV_System.SupplyKind.SupplyFertilizerKindId = @MineralFertilizerId THEN (PV.FertilizerDataSet.K2O / 1000000) * PV.ActionSupport_Supply.Quantity  ELSE 0 END )     AS MIN_DOSE_K,
                                    PV.Plot.FarmId                                                      AS IDT_EXPLOIT,
                                    COUNT(PV.FertilizerDataSet.FertilizerSupplyId)                      AS NB_FERTILISANT
                                FROM
                                    PV.Plot 
                                    INNER JOIN @TablePVPlotKind AS TablePVPlotKind ON (PV.Plot.PVPlotKindId = TablePVPlotKind.Id)
                                    INNER JOIN @TableSurfCrop AS TableSurfCrop ON (PV.Plot.DomainId = TableSurfCrop.DomainId AND (PV.Plot.CropId = TableSurfCrop.Id OR (PV.Plot.CropId IS NULL AND TableSurfCrop.Id IS NULL)) AND TablePVPlotKind.IdNew = TableSurfCrop.IdPVPlotKindIdNew)
                                    LEFT OUTER JOIN PV.Harvest ON (PV.Harvest.DomainId = PV.Plot.DomainId AND PV.Harvest.Id = PV.Plot.CropId)
                                    LEFT OUTER JOIN PV.ActionSupport ON (PV.Plot.DomainId = PV.ActionSupport.DomainId AND PV.ActionSupport.SupportId = PV.Plot.SupportId)
                                    LEFT OUTER JOIN PV.Action ON (PV.ActionSupport.DomainId = PV.Action.DomainId AND PV.Action.Id = PV.ActionSupport.ActionId AND PV.Action.ActionStatusId = @ActionStatusId)
                                    LEFT OUTER JOIN PV.ActionSupply ON (PV.Action.DomainId = PV.ActionSupply.DomainId AND PV.Action.Id = PV.ActionSupply.ActionId) 
                                    LEFT OUTER JOIN PV.ActionSupport_Supply ON (PV.ActionSupport_Supply.DomainId = PV.Action.DomainId AND PV.ActionSupport_Supply.ActionId = PV.Action.Id AND PV.ActionSupport.SupportId = PV.ActionSupport_Supply.SupportId AND PV.ActionSupply.SupplyId = PV.ActionSupport_Supply.SupplyId )
                                    LEFT OUTER JOIN PV.Supply ON (PV.Supply.DomainId = PV.ActionSupport_Supply.DomainId AND PV.ActionSupport_Supply.SupplyId = PV.Supply.Id )
                                    LEFT OUTER JOIN PV_System.SupplyKind ON (PV.Supply.SupplyKindId = PV_System.SupplyKind.Id)

                                  ";

				// The same two-way choice of the FertilizerDataSet join as in the FertiPlot
				// variant: year-specific data plus data with no year, or only data with no year.
				if (!GuidHelper.IsNullOrEmpty(filter.HarvestYearId))
				{
					sql += " LEFT OUTER JOIN PV.FertilizerDataSet  ON (PV.FertilizerDataSet.DomainId = PV.ActionSupport_Supply.DomainId AND PV.FertilizerDataSet.FertilizerSupplyId = PV.ActionSupport_Supply.SupplyId AND (PV.FertilizerDataSet.HarvestYearId = @HarvestYearId OR PV.FertilizerDataSet.HarvestYearId IS NULL)) ";
				}
				else
				{
					sql += " LEFT OUTER JOIN PV.FertilizerDataSet  ON (PV.FertilizerDataSet.DomainId = PV.ActionSupport_Supply.DomainId AND PV.FertilizerDataSet.FertilizerSupplyId = PV.ActionSupport_Supply.SupplyId AND PV.FertilizerDataSet.HarvestYearId IS NULL) ";
				}

				// Filters on PV.Plot rather than PV.FertiPlot, because FertiPlot is not joined in
				// this query. The grouping keys are the same as in the FertiPlot variant.
				sql += @"       WHERE
                                    PV.Plot.DomainId = @DomainId 
                                    AND
                                    PV.Plot.Id IN (SELECT Id FROM @PlotIds)
                                GROUP BY PV.Harvest.Name, PV.Harvest.Id, TablePVPlotKind.IdNew, TableSurfCrop.SurfTot, PV.Plot.FarmId
                                ";

				// Appended verbatim as the last part of the text, under the same constraints as in
				// the FertiPlot variant.
				sql += orderBy;

				// The command is left undisposed here so that the returned reader stays usable.
				var cmd = connectLocal.CreateSqlCommand(sql);
				cmd.Parameters.Clear();
				cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
				// The action-status value here differs from the FertiPlot variant's, so the two
				// reports join actions of different statuses.
				cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@ActionStatusId", 1));
				cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@OrganicFertilizerId", 2));//ORGANIC_FERTILIZER
                cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@MineralFertilizerId", 1));//MINERAL_FERTILIZER

				// Kept in step with the join choice above, so @HarvestYearId is bound only when
				// the SQL text refers to it.
				if (!GuidHelper.IsNullOrEmpty(filter.HarvestYearId))
				{
					cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", filter.HarvestYearId));
				}
				// Both the surface pre-aggregation and the main WHERE read this table-valued
				// parameter.
				cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", filter.PlotIds));

				// The caller takes over the reader and must close it to close the connection.
				return cmd.ExecuteReader(CommandBehavior.CloseConnection);
			}
			catch (SqlException ex)
			{
				// The error is recorded in businessResult and then rethrown unchanged.
				new SqlDataExceptionHandler<object>().Analyze(ex, businessResult);
				throw;
			}
		}

		#endregion LoadCropMainAndSecondaryFromPlot
	}
}
