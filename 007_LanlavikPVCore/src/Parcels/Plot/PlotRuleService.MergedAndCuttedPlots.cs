/*
 * Applies the plot consistency rules used when plots are saved, merged or cut, and assigns plot
 * EDI codes and external ids. The check methods query the database through a connection supplied
 * by the caller or a local one, and report problems as errors in a BusinessResult instead of
 * throwing. When the caller passes a null result, a local one is created, so those errors are not
 * visible to the caller. Code numbering runs UpdatePlotCodes first, which passes a running highest
 * code by reference to UpdatePlotCode for each plot in turn. CheckCuttedPlot calls CheckEmptyCrop
 * on its own local connection for each cutting plot.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Parcels.Plot;
using Microsoft.Data.SqlClient;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.Progiciel.Data;

namespace Lanlavik.PV.Core.Parcels.Plot
{
	public partial class PlotRuleService
	{
		/// <summary>
		/// Returns the incoming Direct-seed or Undersown plots that would leave two plots of the
		/// same kind under one main plot. It compares the stored plots with the incoming ones, then
		/// flags only plots that are new or whose kind or main plot changed.
		/// </summary>
		public static List<Common.Parcels.Plot.Plot> GetDuplicateUndersownPlot(IEnumerable<Common.Parcels.Plot.Plot> plots, ConnectBase conn, BusinessResult businessResult)
		{
			var duplicatePlots = new List<Common.Parcels.Plot.Plot>();
			// Dirty plots take no part in the check and are never returned.
			var copiedPlots = plots.Where(item => item.PlotCrop.PVPlotKindId != (int)PVPlotKinds.Dirty).ToList();
			var plotQB = new PlotQueryBuilder();
			plotQB.Fields.Add("PV.Plot.Id", "PV.Plot.PVPlotKindId", "PV.Plot.MainPlotId");
			// Loads every stored Main, Sown, Direct-seed and Undersown plot under the same main
			// plots, so stored siblings that are not in the input are compared too.
			plotQB.MainPlotIds = copiedPlots.Select(item => item.PlotCrop.MainPlotId).Distinct().ToList();
			plotQB.Kinds = PVPlotKinds.Main | PVPlotKinds.Sown | PVPlotKinds.Directseed | PVPlotKinds.Undersown;
			plotQB.Build();
			
			var returnedPlots = new List<Common.Parcels.Plot.Plot>();
			var selectBR = new BusinessResult();

			using (var accessManager = new DataAccessSession<SqlDataExceptionHandler<object>>(conn, selectBR))
			{
				using (DataAccessCommand command = accessManager.CreateSqlCommand(plotQB.Query))
				{
					plotQB.CopyParams(command.Parameters);
					using (DataAccessReaderResult dar = command.ExecuteReader())
					{
						while (dar.Read())
						{
							var plot = new Common.Parcels.Plot.Plot();
							plot.PlotCrop = new PlotCrop();
							plot.Id = dar.GetValue<Guid>("Id");
							plot.PlotCrop.PVPlotKindId = dar.GetValue<int>("PVPlotKindId");
							plot.PlotCrop.MainPlotId = dar.GetValue<Guid>("MainPlotId");
							returnedPlots.Add(plot);
						}
					}
					// The session is completed only when the read succeeded; any read error still
					// reaches the caller through the merge below.
					if (selectBR.IsSuccess)
					{
						accessManager.Complete();
					}
				}
			}
			businessResult.Merge(selectBR);

			// Stored rows become the base state, and the incoming plots are laid over them so the
			// check sees the state after the save.
			var dbPlotsDictionnary = returnedPlots.ToDictionary(item => item.Id);
			var updatedPlotIds = new HashSet<Guid>();
			foreach (var plot in copiedPlots)
			{
				if (dbPlotsDictionnary.TryGetValue(plot.Id, out var outputPlot))
				{
					// A stored plot that changed kind or main plot takes the incoming values, so
					// it is grouped under its new main plot below.
					if (outputPlot.PlotCrop.PVPlotKindId != plot.PlotCrop.PVPlotKindId
						|| outputPlot.PlotCrop.MainPlotId != plot.PlotCrop.MainPlotId)
					{
						outputPlot.PlotCrop.PVPlotKindId = plot.PlotCrop.PVPlotKindId;
						outputPlot.PlotCrop.MainPlotId = plot.PlotCrop.MainPlotId;

						updatedPlotIds.Add(plot.Id);
					}
				}
				else
				{
					returnedPlots.Add(plot);
					// A new plot is added to both the list and the dictionary, so incoming Ids
					// must be distinct; Add throws on a repeated new Id.
					dbPlotsDictionnary.Add(plot.Id, plot);
					updatedPlotIds.Add(plot.Id);
				}
			}

			// Grouping is done after the merge, so moved and new plots are counted under their new
			// main plot.
			var returnedPlotsDictionnary = returnedPlots.GroupBy(item => item.PlotCrop.MainPlotId).ToDictionary(item => item.Key, item => item.ToList());

			foreach (var plot in copiedPlots)
			{
				if (plot.PlotCrop.PVPlotKindId == (int)PVPlotKinds.Directseed || plot.PlotCrop.PVPlotKindId == (int)PVPlotKinds.Undersown)
				{

					// Every incoming plot is in returnedPlots under its own MainPlotId, so the
					// indexer always finds a group. For example, main plot M holds stored
					// Undersown U1 and a new Undersown U2 arrives under M: U2 sees U1 with the
					// same kind.
					if (returnedPlotsDictionnary[plot.PlotCrop.MainPlotId].Exists(item => item.Id != plot.Id && item.PlotCrop.PVPlotKindId == plot.PlotCrop.PVPlotKindId))
					{
						// Only new or changed plots are reported; in the example U2 is returned
						// and the unchanged U1 is not.
						if (updatedPlotIds.Contains(plot.Id))
						{
							duplicatePlots.Add(plot);
						}
					}
				}
			}
			return duplicatePlots;
		}

		/// <summary>
		/// Adds a crop-consistency error on the merging plot's CropId when the merged plots of the
		/// same kind already have harvest-visible actions and the merging plot's harvest shares no
		/// botanical species with their harvests.
		/// </summary>
		public static void CheckMergedPlots(Common.Parcels.Plot.Plot mergingPlot, HashSet<Guid> mergedPlotIds, Connect connect, BusinessResult businessResult)
		{
			if (businessResult == null)
			{
				businessResult = new BusinessResult();
			}
			
			// Dirty plots are exempt from the crop check.
			if (mergingPlot.PlotCrop.PVPlotKindId == (int)PVPlotKinds.Dirty)
			{
				return;
			}

			// Returns 1 only when such actions exist and the INTERSECT of the species is empty;
			// with no such actions, or with a shared species, it returns 0.
			const string sqlSelectActions =
				  @" IF EXISTS ( SELECT PV.Action.Id
                                                            FROM PV.Action
                                                            INNER JOIN PV.ActionSupport ON PV.Action.Id = PV.ActionSupport.ActionId 
                                                            INNER JOIN PV.Plot ON PV.ActionSupport.SupportId = PV.Plot.SupportId
                                                            INNER JOIN PV.Operation ON PV.Action.OperationId = PV.Operation.Id
                                                            WHERE PV.Action.DomainId = @DomainId
                                                            AND PV.ActionSupport.DomainId = @DomainId
                                                            AND PV.Plot.DomainId = @DomainId
                                                            AND PV.Plot.Id IN (SELECT Id FROM @MergedPlotIds)
                                                            AND PV.Plot.PVPlotKindId = @PVPlotKindId
                                                            AND PV.Operation.DomainId = @DomainId
                                                            AND PV.Operation.IsHarvestVisible = 1)
                                                    IF EXISTS ( SELECT DISTINCT PV.Harvest.BotanicalSpeciesId
                                                                FROM PV.Plot
                                                                INNER JOIN PV.Harvest ON PV.Plot.CropId = PV.Harvest.Id
                                                                WHERE PV.Plot.DomainId = @DomainId
                                                                AND PV.Harvest.DomainId = @DomainId
                                                                AND PV.Plot.Id IN (SELECT Id FROM @MergedPlotIds)
                                                                AND PV.Plot.PVPlotKindId = @PVPlotKindId

                                                                INTERSECT

                                                                SELECT DISTINCT PV.Harvest.BotanicalSpeciesId
                                                                FROM PV.Plot
                                                                INNER JOIN PV.Harvest ON PV.Plot.CropId = PV.Harvest.Id
                                                                WHERE PV.Plot.DomainId = @DomainId
                                                                AND PV.Harvest.DomainId = @DomainId
                                                                AND PV.Harvest.Id = @MergingPlotHarvestId
                                                                AND PV.Plot.PVPlotKindId = @PVPlotKindId)
                                                        SELECT 0
                                                    ELSE 
                                                        SELECT 1
                                                ELSE
                                                    SELECT 0;";
			
			Connect connectLocal = null;

			try
			{
				// The local connection is released in the finally block through the matching
				// DisposeConnectLocal call, also when the query throws.
				connectLocal = DalHelper.GetConnectLocal(connect);

				using (var command = connectLocal.CreateSqlCommand(sqlSelectActions))
				{
					command.Parameters.Clear();
					command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
					command.Parameters.Add(SqlQueryService.CreateIntParameter("@PVPlotKindId", mergingPlot.PlotCrop.PVPlotKindId));
					command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@MergedPlotIds", mergedPlotIds));
					command.Parameters.Add(SqlQueryService.CreateGuidParameter("@MergingPlotHarvestId", mergingPlot.PlotCrop.CropId ?? Guid.Empty));

					// A result of 1 means the crop was changed on plots that already carry
					// harvest-visible actions.
					if ((int)command.ExecuteScalar() > 0)
					{
						businessResult.AddError(() => mergingPlot.PlotCrop.CropId,
												BusinessErrorKindsPV.FieldRef.Consistency,
												ResourcesString.GetString("Core.Parcels.Plot.%Activity%.Message.CropChangedError"));
					}
				}
			}
			catch (SqlException e)
			{
				// SQL errors are converted into business errors for the merging plot and are not
				// rethrown.
				var analyzer = new SqlDataExceptionHandlerPlot();
				analyzer.Analyze(e, mergingPlot, businessResult);
			}
			finally
			{
				DalHelper.DisposeConnectLocal(connectLocal, connect);
			}
		}

		/// <summary>
		/// Checks, for each cutting plot, that its crop shares a botanical species with the cut
		/// plot's harvest whenever the cut plot already has harvest-visible actions. One error is
		/// added per failing cutting plot.
		/// </summary>
		public static void CheckCuttedPlot(Guid cuttedPlotId, IEnumerable<Common.Parcels.Plot.Plot> cuttingPlots, Connect connect, BusinessResult businessResult)
		{
			if (businessResult == null)
			{
				businessResult = new BusinessResult();
			}

			// Only the first cutting plot's kind is tested: if it is Dirty, the whole check is
			// skipped. An empty collection passes this test and the loop below does nothing.
			if (cuttingPlots.Any() && cuttingPlots.First().PlotCrop.PVPlotKindId == (int)PVPlotKinds.Dirty)
			{
				return;
			}

			// Same logic as the merge query, but for the single cut plot and with no plot-kind
			// filter.
			const string sqlSelectActions =
				  @"  IF EXISTS ( SELECT PV.Action.Id
                                                            FROM PV.Action
                                                            INNER JOIN PV.Operation
                                                            ON PV.Action.OperationId = PV.Operation.Id
                                                            INNER JOIN PV.ActionSupport
                                                            ON PV.Action.Id = PV.ActionSupport.ActionId
                                                            INNER JOIN PV.Plot
                                                            ON PV.ActionSupport.SupportId = PV.Plot.SupportId
                                                            WHERE PV.Action.DomainId = @DomainId
                                                            AND PV.Operation.DomainId = @DomainId
                                                            AND PV.ActionSupport.DomainId = @DomainId
                                                            AND PV.Plot.DomainId = @DomainId
                                                            AND PV.Operation.IsHarvestVisible = 1 
                                                            AND PV.Plot.Id = @CuttedPlotId)
                                                    IF EXISTS ( SELECT DISTINCT PV.Harvest.BotanicalSpeciesId
                                                                FROM PV.Plot
                                                                INNER JOIN PV.Harvest
                                                                ON PV.Plot.CropId = PV.Harvest.Id
                                                                WHERE PV.Plot.DomainId = @DomainId
                                                                AND PV.Harvest.DomainId = @DomainId
                                                                AND PV.Plot.Id = @CuttedPlotId

                                                                INTERSECT

                                                                SELECT DISTINCT PV.Harvest.BotanicalSpeciesId
                                                                FROM PV.Plot
                                                                INNER JOIN PV.Harvest
                                                                ON PV.Plot.CropId = PV.Harvest.Id
                                                                WHERE PV.Plot.DomainId = @DomainId
                                                                AND PV.Harvest.DomainId = @DomainId
                                                                AND PV.Harvest.Id = @CuttingPlotHarvestId)
                                                        SELECT 0
                                                    ELSE 
                                                        SELECT 1
                                                ELSE
                                                    SELECT 0;";

			Connect connectLocal = null;

			try
			{
				connectLocal = DalHelper.GetConnectLocal(connect);

				foreach (Common.Parcels.Plot.Plot cuttingPlot in cuttingPlots)
				{
					// A cutting plot is skipped when it and the cut plot both have no crop.
					if (!CheckEmptyCrop(cuttedPlotId, connectLocal, cuttingPlot))
					{
						using (var command = connectLocal.CreateSqlCommand(sqlSelectActions))
						{
							command.Parameters.Clear();
							command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
							command.Parameters.Add(SqlQueryService.CreateGuidParameter("@CuttedPlotId", cuttedPlotId));
							command.Parameters.Add(SqlQueryService.CreateGuidParameter("@CuttingPlotHarvestId", cuttingPlot.PlotCrop.CropId ?? Guid.Empty));

							if ((int)command.ExecuteScalar() > 0)
							{
								businessResult.AddError(() => cuttingPlot.PlotCrop.CropId,
														BusinessErrorKindsPV.FieldRef.Consistency,
														ResourcesString.GetString("Core.Parcels.Plot.%Activity%.Message.CropChangedError"));
							}
						}
					}
				}
			}
			catch (SqlException e)
			{
				var analyzer = new SqlDataExceptionHandlerPlot();
				// The error handler receives a plot holding only the cut plot's Id. An exception
				// also stops the loop, so any cutting plots left are not checked.
				analyzer.Analyze(e, new Common.Parcels.Plot.Plot { Id = cuttedPlotId }, businessResult);
			}
			finally
			{
				DalHelper.DisposeConnectLocal(connectLocal, connect);
			}
		}

		/// <summary>
		/// Returns true only when the cutting plot's CropId is null or empty and the stored CropId
		/// of the cut plot is NULL. When the cutting plot has a crop, no query runs and the result
		/// is false.
		/// </summary>
		private static bool CheckEmptyCrop(Guid cuttedPlotId, Connect connectLocal, Common.Parcels.Plot.Plot cuttingPlot)
		{
			const string sqlSelectCrop = @"SELECT PV.Plot.CropId
                                    FROM PV.Plot
                                    WHERE PV.Plot.Id = @CuttedPlotId
                                    AND DomainId = @DomainId";
			
			var result = false;
			if (cuttingPlot.PlotCrop.CropId.IsNullOrEmpty())
			{
				using (var command = connectLocal.CreateSqlCommand(sqlSelectCrop))
				{
					command.Parameters.Clear();
					command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
					command.Parameters.Add(SqlQueryService.CreateGuidParameter("@CuttedPlotId", cuttedPlotId));

					if (command.ExecuteScalar() == DBNull.Value)
					{
						result = true;
					}
				}
			}

			return result;
		} 

		/// <summary>
		/// Update the ediCodes of the plots list.
		/// </summary>
		/// <param name="plots">List of plots to update in database</param>
		/// <param name="changes">To store potential changes</param> 
		/// <param name="conn">Connection to database</param>
		/// <param name="br">Will hold possible errors</param>
		public static void UpdatePlotCodes(IReadOnlyCollection<Common.Parcels.Plot.Plot> plots, PlotChanges changes, ConnectBase conn, BusinessResult br)
		{
			// Null EDI codes are filled in, in the collection's order; plots that already have a
			// code keep it.
			if (br == null)
			{
				br = new BusinessResult();
			}
			// Starting point is the highest numeric code in the batch, or 0 if none parses; for
			// codes "3", "7", "A1" and null it is 7.
			var lastPlotCode = plots.Select(item => int.TryParse(item.PlotDescription.EDICode, out var r) ? r : default(int?)).Max() ?? 0;
			foreach (var plot in plots)
			{
				var prevEdiCode = plot.PlotDescription.EDICode;
				// lastPlotCode is shared across the loop, so each numbered plot raises the floor
				// for the next one.
				UpdatePlotCode(plot, plots, ref lastPlotCode, conn, br);

				// Only codes that really changed are written to changes.
				if (changes != null && plot.PlotDescription.EDICode != prevEdiCode)
				{
					changes.Get(plot.Id).EdiCode = plot.PlotDescription.EDICode;
				}
			}
		}

		/// <summary>
		/// For Main, Sown and Dirty plots the code from GetNewPlotCode is pushed above
		/// lastPlotCode. For example, with lastPlotCode 7, a returned "5" becomes "8", and a later
		/// "12" is kept and raises lastPlotCode to 12.
		/// </summary>
		private static void UpdatePlotCode(Common.Parcels.Plot.Plot plot, IReadOnlyCollection<Common.Parcels.Plot.Plot> plots, ref int lastPlotCode, ConnectBase conn, BusinessResult br)
		{
			// We want to update EDI code only for null ones
			if (!string.IsNullOrEmpty(plot.PlotDescription.EDICode))
			{
				return;
			}
						
			plot.PlotDescription.EDICode = PlotDalService.GetNewPlotCode(plot, conn, br); 
			if (plot.PlotCrop.PVPlotKindId == (int)PVPlotKinds.Main || plot.PlotCrop.PVPlotKindId == (int)PVPlotKinds.Sown || plot.PlotCrop.PVPlotKindId == (int)PVPlotKinds.Dirty)
			{
				// Convert.ToInt32 gives 0 for a null string and throws FormatException for a
				// non-numeric one.
				if (Convert.ToInt32(plot.PlotDescription.EDICode, CultureInfo.InvariantCulture) <= lastPlotCode)
				{
					lastPlotCode++;
					plot.PlotDescription.EDICode = lastPlotCode.ToString(CultureInfo.InvariantCulture);
				}
				else
				{
					lastPlotCode = Convert.ToInt32(plot.PlotDescription.EDICode, CultureInfo.InvariantCulture);
				}
			}

			// This fallback runs only if GetNewPlotCode left the code empty. It reads the main
			// plot's code from the same batch, so the main plot must already have a code or come
			// earlier in the loop; main code "8" gives "8#" for Direct-seed and "8$" for
			// Undersown.
			if (string.IsNullOrEmpty(plot.PlotDescription.EDICode))
			{
				var parcelSupportCode = plots.Where(item => item.Id == plot.PlotCrop.MainPlotId).Select(item => item.PlotDescription.EDICode).FirstOrDefault();
				if (parcelSupportCode != null)
				{
					if (plot.PlotCrop.PVPlotKindId == (int)PVPlotKinds.Directseed)
					{
						plot.PlotDescription.EDICode = parcelSupportCode + "#";
					}
					if (plot.PlotCrop.PVPlotKindId == (int)PVPlotKinds.Undersown)
					{
						plot.PlotDescription.EDICode = parcelSupportCode + "$";
					}
				}
			}
		}

		// codes unicity
		
		/// <summary>
		/// Returns the next unused plot code from the database.
		/// If plot.Id is defined, it works as if plot.Id is not used in plots.
		/// </summary>
		/// <param name="plot">Unused plot code for this plot will be determined</param>
		/// <param name="plots">All the neighbouring plots</param>
		/// <param name="businessResult">Will hold possible errors</param>
		public static void SetCodeUnicity(Common.Parcels.Plot.Plot plot, Common.Parcels.Plot.PlotCollection plots, BusinessResult businessResult)
		{
			// The code from GetNewPlotCode is raised above the numeric codes of neighbours in the
			// same farm and harvest year. Main and Sown are compared with each other, and Dirty
			// only with Dirty.
			ParameterHelper.CheckNullParameter(plot, nameof(plot));
			ParameterHelper.CheckNullParameter(plots, nameof(plots));
			if (businessResult == null)
			{
				businessResult = new BusinessResult();
			}

			// No connection is passed here, unlike in UpdatePlotCode.
			string newPlotCode = PlotDalService.GetNewPlotCode(plot, null, businessResult);
			if (plot.PlotCrop.PVPlotKindId == (int)PVPlotKinds.Main || plot.PlotCrop.PVPlotKindId == (int)PVPlotKinds.Dirty || plot.PlotCrop.PVPlotKindId == (int)PVPlotKinds.Sown)
			{
				// int.Parse throws if the returned code is not numeric.
				int codeToTest = int.Parse(newPlotCode, CultureInfo.InvariantCulture);
				var referenceTestedCodeList = plots.Where(element => element.PlotDescription.FarmId == plot.PlotDescription.FarmId
													&& element.PlotDescription.HarvestYearId == plot.PlotDescription.HarvestYearId
													&& (
														(((element.PlotCrop.PVPlotKindId == (int)PVPlotKinds.Main || element.PlotCrop.PVPlotKindId == (int)PVPlotKinds.Sown)
														  && (plot.PlotCrop.PVPlotKindId == (int)PVPlotKinds.Main || plot.PlotCrop.PVPlotKindId == (int)PVPlotKinds.Sown)))
														|| (element.PlotCrop.PVPlotKindId == (int)PVPlotKinds.Dirty && plot.PlotCrop.PVPlotKindId == (int)PVPlotKinds.Dirty)
													));
				foreach (var existingPlot in referenceTestedCodeList)
				{
					if (!existingPlot.PlotDescription.EDICode.IsNullOrEmpty())
					{
						int existingCode = -1;
						// Each existing code at or above the candidate moves it one past that
						// code. Because the candidate only grows, one pass leaves it above every
						// numeric neighbour code: with a start of 4 and neighbours 2, 9 and 5, the
						// result is 10. Non-numeric codes are ignored.
						if ((int.TryParse(existingPlot.PlotDescription.EDICode, out existingCode)) && existingCode >= codeToTest)
						{
							codeToTest = existingCode + 1;
						}
					}
				}
				// Other plot kinds keep the code from GetNewPlotCode unchanged.
				newPlotCode = codeToTest.ToString();
			}
			plot.PlotDescription.EDICode = newPlotCode;
		}

		/// <summary>
		/// Returns the next unused plot externalId from the database.
		/// </summary>
		/// <param name="plot">Unused plot code for this plot will be determined</param>
		/// <param name="businessResult">Will hold possible errors</param>
		public static void SetExternalIdUnicity(Common.Parcels.Plot.Plot plot, BusinessResult businessResult)
		{
			// Returns 1 if any plot in the current domain already uses the external id.
			const string sqlSelectExtId =
				@"  IF EXISTS ( SELECT PV.Plot.Id
                                            FROM PV.Plot
                                            WHERE PV.Plot.ExternalId = @ExternalId
                                            AND PV.Plot.DomainId = @DomainId)
                                    SELECT 1
                                ELSE
                                    SELECT 0;";

			ParameterHelper.CheckNullParameter(plot, nameof(plot));

			if (businessResult == null)
			{
				businessResult = new BusinessResult();
			}

			// This method always opens its own connection and does not take one from the caller.
			using (var connect = new Connect())
			{
				using (var command = connect.CreateSqlCommand(sqlSelectExtId))
				{
					connect.Open();
					try
					{
						bool exists = false;
						int suffixeToStringified = 1;
						string stringToTest = plot.PlotDescription.ExternalId;
						// exists becomes true once a free value is found; it ends the loop and is
						// written back to the plot.
						while (!exists)
						{
							command.Parameters.Clear();
							command.Parameters.Add(SqlQueryService.CreateStringParameter("@ExternalId", stringToTest, false));
							command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
							if ((int)command.ExecuteScalar() > 0)
							{
								// The suffix is always added to the original id, so "F12" is
								// followed by "F12_1", then "F12_2", and the first free one is
								// kept.
								stringToTest = plot.PlotDescription.ExternalId + "_" + suffixeToStringified.ToString();
								suffixeToStringified++;
							}
							else
							{
								exists = true;
								plot.PlotDescription.ExternalId = stringToTest;
							}
						}
					}
					catch (SqlException e)
					{
						var analyzer = new SqlDataExceptionHandlerPlot();
						analyzer.Analyze(e, plot, businessResult);
						// Unlike the check methods, this one rethrows after the error is recorded.
						throw;
					}
				}
			}
		}

		/// <summary>
		/// Reports each plot whose MainPlotId is returned by GetUnexistingIds for the PV.Plot
		/// table. Nothing is checked for an empty collection.
		/// </summary>
		public void CheckMainPlotExistence(PlotCollection plots, BusinessResult businessResult)
		{
			if (businessResult == null)
			{
				businessResult = new BusinessResult();
			}

			// Each distinct MainPlotId is looked up once.
			var ids = new List<Guid>();
			if (plots.Any())
			{

				foreach (var plot in plots)
				{
					if (!ids.Contains(plot.PlotCrop.MainPlotId))
					{
						ids.Add(plot.PlotCrop.MainPlotId);
					}
				}

				var communRuleService = new CommonRuleService();
				var unexistingIds = communRuleService.GetUnexistingIds(ids, "PV.Plot", "MainPlotId", null, businessResult);
				if (unexistingIds.Any())
				{
					foreach (var plot in plots)
					{
						if (unexistingIds.Contains(plot.PlotCrop.MainPlotId))
						{
							// The static IsSynchronizing flag chooses the channel: normally a
							// DeletedMainPlot error naming the plot, and during synchronization a
							// sync message with the same error kind.
							if (!SyncPlotRuleService.IsSynchronizing)
							{
								businessResult.AddError(() => plot.Id, BusinessErrorKindsPV.Sync.PlotRef.DeletedMainPlot, plot.PlotDescription.Name);
							}
							else
							{
								// on synchronization instead of throw an exception we send a message to sync resume
								SyncPlotRuleService.AddBusinessSyncMessage(plot, new SyncPlotMessageParameters()
								{
									MessageId = "Core.Parcels.Plot.Message.DeletedMainPlotSyncMessage",
									ErrorKind = BusinessErrorKindsPV.Sync.PlotRef.DeletedMainPlot
								}, null, businessResult);                                
							}
						}
					}
				}
			}
		}
	}
}
