/*
 * Data-access helpers for crops, harvests, seeds, meadow exports and crop associations, each
 * working on the caller's connection and recording errors in the given BusinessResult. Each method
 * opens a DataAccessSession, runs one or more parameterized commands scoped to the current domain,
 * and completes the session only if the BusinessResult still reports success afterwards. Lists of
 * crop ids are sent as one table-valued parameter, so each of those methods issues a single
 * statement no matter how many ids it gets. Some updates also attach a sync context to the
 * command, and one method locks seed records through the sync service.
 */
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Harvest;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Harvest;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common.List.Crop;

namespace Lanlavik.PV.Core.List.Crop
{
	public partial class CropDalService
	{
		#region Public Methods

		#region UpdateMeadowExports
		/// <summary>
		/// Writes the N, P and K export values of each meadow export row in one session, running
		/// three updates per export. Non-null values are divided by unitConv[yieldUnitId] before
		/// saving, so unitConv must contain yieldUnitId whenever any value is set. For example, an
		/// N value of 30 with a factor of 10 is stored as 3.
		/// </summary>
		public static void UpdateMeadowExports(Guid cropId, Guid yieldUnitId, IEnumerable<MeadowExport> meadowExports, Dictionary<Guid, decimal> unitConv, ConnectBase connect, Lanlavik.Data.BusinessResult br)
		{
			using (DataAccessSession<SqlDataExceptionHandler<MeadowExport>> session = new DataAccessSession<SqlDataExceptionHandler<MeadowExport>>(connect, br))
			{
				foreach (MeadowExport meadow in meadowExports)
				{
					//On sauvegarde les N,P et K des champs PrairiesExport/Pâturages					
					List<FertiElements> readResiduesFertiElts = new List<FertiElements>() { FertiElements.N, FertiElements.P, FertiElements.K };

					// The order is N, then P, then K; each element gets its own update with its
					// own value.
					foreach (FertiElements eFertiElts in readResiduesFertiElts)
					{
						// A new command is built per element because the element id and value
						// parameters change each time.
						using (DataAccessCommand cmd = session.CreateSqlCommand(UpdateMeadowExportQuery))
						{
							cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@CropId", cropId));
							// The element id is taken by parsing the enum's string value as an
							// integer with the invariant culture, so that string must be numeric.
							cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@FertiElementId", int.Parse(EnumHelperPV.StringValueOf(eFertiElts), System.Globalization.CultureInfo.InvariantCulture)));
							cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@CropDestinationId", meadow.CropDestinationId));
							cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

							decimal? valueToSave = null;
							// Only N, P and K are in the loop list, so each pass picks one of the
							// three values; any other element would leave the value null.
							switch (eFertiElts)
							{
								case FertiElements.N:
									valueToSave = meadow.MeadowExportNValue;
									break;
								case FertiElements.P:
									valueToSave = meadow.MeadowExportPValue;
									break;
								case FertiElements.K:
									valueToSave = meadow.MeadowExportKValue;
									break;
							}

							// A null value is passed on unconverted, and in that case the
							// conversion factor is not looked up at all.
							if (valueToSave != null)
								valueToSave = valueToSave / unitConv[yieldUnitId];

							cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("@MeadowExport", valueToSave));

							cmd.ExecuteNonQuery();
						}
					}
				}

				// If any command recorded an error in br, the session is disposed without
				// Complete, so none of the updates are completed together.
				if (br.IsSuccess)
				{
					session.Complete();
				}
			}
		}
		#endregion

		#region SetIsVisibleForHarvest
		public static void SetIsVisibleForHarvest(bool isVisible, Guid id, ConnectBase connect, Lanlavik.Data.BusinessResult br)
		{
			Lanlavik.PV.Common.Harvest.Harvest harvest = new Common.Harvest.Harvest();
			harvest.Id = id;
			// The flag is stored as a smallint: true becomes 1 and false becomes 0.
			short isVisibleValue = (short) (isVisible ? 1 : 0);
			harvest.HarvestDescription.IsVisible = isVisibleValue;

			using (DataAccessSession<SqlDataExceptionHandlerHarvest> session = new DataAccessSession<SqlDataExceptionHandlerHarvest>(connect, br))
			{
				using (DataAccessCommand cmd = session.CreateSqlCommand(SetIsVisibleForHarvestQuery))
				{
					cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
					cmd.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsVisible", isVisibleValue));
					cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@CropId", id));

					cmd.ExecuteNonQuery();
				}
				if (br.IsSuccess)
				{
					session.Complete();
				}
			}
		}
		#endregion

		#region SetIsCustomForHarvest
		/// <summary>
		/// Sets the custom flag (1 or 0) on the record identified by id, inside the Parcel sync
		/// context.
		/// </summary>
		public static void SetIsCustomForHarvest(bool isCustom, Guid id, ConnectBase connect, Lanlavik.Data.BusinessResult br)
		{
			using (DataAccessSession<SqlDataExceptionHandlerHarvest> session = new DataAccessSession<SqlDataExceptionHandlerHarvest>(connect, br))
			{
				using (DataAccessCommand cmd = session.CreateSqlCommand(SetIsCustomForHarvestQuery))
				{
					cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
					cmd.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsCustom", (short) (isCustom ? 1 : 0)));
					cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", id));
					// Attaches the Parcel sync context to this command so the update runs under
					// that context.
					SyncSqlQueryService.UseContextInQuery(SyncConcept.Parcel, cmd);
					cmd.ExecuteNonQuery();
				}

				if (br.IsSuccess)
				{
					session.Complete();
				}
			}
		}
		#endregion

		#region IsCropUsedByPlot
		/// <summary>
		/// Returns true when the count query finds at least one plot using the crop.
		/// </summary>
		public static bool IsCropUsedByPlot(Guid id, ConnectBase connect, Lanlavik.Data.BusinessResult br)
		{
			bool result = false;

			using (DataAccessSession<SqlDataExceptionHandlerCrop> session = new DataAccessSession<SqlDataExceptionHandlerCrop>(connect, br))
			{
				using (DataAccessCommand cmd = session.CreateSqlCommand(IsCropUsedByPlotQuery))
				{
					cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
					cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@CropId", id));

					// A null scalar gives 0 through GetValueOrDefault, so a missing result counts
					// as "not used".
					var resultCount = cmd.ExecuteScalar().CommandResultAsInt;
					result = (resultCount.GetValueOrDefault() > 0);
				}

				if (br.IsSuccess)
				{
					session.Complete();
				}
			}

			return result;
		}
		#endregion

		#region UpdateHarvestsAndSeedsVisibilityForLastNotVisibleCropWithThisBotaSpe
		/// <summary>
		/// Updates harvest and seed visibility for the given botanical species in a single
		/// statement with no result.
		/// </summary>
		public static void UpdateHarvestsAndSeedsVisibilityForLastNotVisibleCropWithThisBotaSpe(int botaSpeId, ConnectBase connect, Lanlavik.Data.BusinessResult br)
		{
			using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, br))
			{
				using (DataAccessCommand cmd = session.CreateSqlCommand(UpdateHarvestsAndSeedsVisibilityForLastNotVisibleCropWithThisBotaSpeQuery))
				{
					cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
					cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@BotanicalSpecyId", botaSpeId));

					cmd.ExecuteNonQuery();
				}

				if (br.IsSuccess)
				{
					session.Complete();
				}
			}
		}
		#endregion

		#region SimulateUpdateOnSeedsForLastNotVisibleCropWithThisBotaSpe
		/// <summary>
		/// Reads the seed ids linked to the botanical species and then locks each seed record under
		/// the SeedVariety sync context.
		/// </summary>
		public static void SimulateUpdateOnSeedsForLastNotVisibleCropWithThisBotaSpe(int botaSpeId, ConnectBase connect, Lanlavik.Data.BusinessResult br)
		{
			using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, br))
			{
				List<Guid> seedIds = new List<Guid>();

				using (DataAccessCommand cmd = session.CreateSqlCommand(SelectSeedIdsForLastNotVisibleCropWithThisBotaSpe))
				{
					cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
					cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@BotanicalSpecyId", botaSpeId));

					// All ids are read into a list first, so the reader is closed before the lock
					// calls reuse the session's connection.
					using (DataAccessReaderResult reader = cmd.ExecuteReader())
					{
						while (reader.Read())
						{
							seedIds.Add(SqlQueryService.GetGuidFromDataReader(reader, "SeedId"));
						}
					}
				}

				foreach (Guid seedId in seedIds)
				{
					// Each lock targets table PV.Seed with SeedId as the key column, passed as a
					// string; the session connection must be a Connect for the cast to work.
					SyncSqlQueryService.LockRecordWithSyncContext(SyncConcept.SeedVariety, "PV.Seed", new List<TableKeyColumn>() { new TableKeyColumn() { Name = "SeedId", Value = seedId.ToString() } }, (Connect)session.Connection, br);
				}

				if (br.IsSuccess)
				{
					session.Complete();
				}
			}
		}
		#endregion

		#region SetDefaultPACSpecificationIdForVariety
		/// <summary>
		/// Runs one update for the given botanical species that uses both the current domain and
		/// the Lanlavik domain.
		/// </summary>
		public static void SetDefaultPACSpecificationIdForVariety(int botaSpeId, ConnectBase connect, Lanlavik.Data.BusinessResult br)
		{
			using (DataAccessSession< SqlDataExceptionHandlerVariety> session = new DataAccessSession<SqlDataExceptionHandlerVariety>(connect, br))
			{
				using (DataAccessCommand cmd = session.CreateSqlCommand(SetDefaultPACSpecificationIdForVarietyQuery))
				{
					cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
					cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@BotanicalSpeciesId", botaSpeId));
					// Both the current domain id and the Lanlavik domain id are passed, so the
					// query can read defaults from one domain and apply them in the other.
					cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));

					cmd.ExecuteNonQuery();
				}

				if (br.IsSuccess)
				{
					session.Complete();
				}
			}
		}
		#endregion

		#region SetIsVisibleForCrop

		/// <summary>
		/// Sets visibility on all listed crops with one statement under the Parcel sync context;
		/// the bool is turned into a short parameter.
		/// </summary>
		public static void SetIsVisibleForCrop(IEnumerable<Guid> cropIds, bool isVisible, ConnectBase connect, Lanlavik.Data.BusinessResult br)
		{
			using (DataAccessSession<SqlDataExceptionHandlerCrop> session = new DataAccessSession<SqlDataExceptionHandlerCrop>(connect, br))
			{
				using (DataAccessCommand cmd = session.CreateSqlCommand(SetIsVisibleForCropQuery))
				{
					cmd.Parameters.Add(SqlQueryService.CreateShortWithBoolParameter("@Visibility", isVisible));
					cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@CropIds", cropIds));
					cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
					SyncSqlQueryService.UseContextInQuery(SyncConcept.Parcel, cmd);

					cmd.ExecuteNonQuery();
				}

				if (br.IsSuccess)
				{
					session.Complete();
				}
			}
		}
		#endregion

		#region IsCropWithSameBotaSpeStillExisting
		/// <summary>
		/// Queries crops with the given botanical species, leaving out the listed crop ids.
		/// </summary>
		public static bool IsCropWithSameBotaSpeStillExisting(int botaSpeId, IEnumerable<Guid> excludedCropIds, ConnectBase connect, Lanlavik.Data.BusinessResult br)
		{
			bool result = false;

			using (DataAccessSession<SqlDataExceptionHandlerCrop> session = new DataAccessSession<SqlDataExceptionHandlerCrop>(connect, br))
			{
				using (DataAccessCommand cmd = session.CreateSqlCommand(IsCropWithSameBotaSpeStillExistingQuery))
				{
					cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
					cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@EBId", botaSpeId));
					cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@CropIds", excludedCropIds));

					using (DataAccessReaderResult reader = cmd.ExecuteReader())
					{
						// The result is true only when the query returns no row; one or more rows
						// give false, and false is also returned if the session fails before this
						// point.
						result = !reader.Read();
					}
				}

				if (br.IsSuccess)
				{
					session.Complete();
				}
			}

			return result;
		}
		#endregion

		#region DeleteCropResidues
		/// <summary>
		/// Deletes crop residue rows for every listed crop in one statement.
		/// </summary>
		public static void DeleteCropResidues(IEnumerable<Guid> cropIds, ConnectBase connect, Lanlavik.Data.BusinessResult br)
		{
			using (DataAccessSession<SqlDataExceptionHandlerCrop> session = new DataAccessSession<SqlDataExceptionHandlerCrop>(connect, br))
			{
				using (DataAccessCommand cmd = session.CreateSqlCommand(DeleteCropResiduesQuery))
				{
					cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
					cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@CropIds", cropIds));

					cmd.ExecuteNonQuery();
				}

				if (br.IsSuccess)
				{
					session.Complete();
				}
			}
		}
		#endregion

		#region DeleteCropDestinations
		/// <summary>
		/// Deletes crop destination rows for every listed crop in one statement.
		/// </summary>
		public static void DeleteCropDestinations(IEnumerable<Guid> cropIds, ConnectBase connect, Lanlavik.Data.BusinessResult br)
		{
			using (DataAccessSession<SqlDataExceptionHandlerCrop> session = new DataAccessSession<SqlDataExceptionHandlerCrop>(connect, br))
			{
				using (DataAccessCommand cmd = session.CreateSqlCommand(DeleteCropDestinationsQuery))
				{
					cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
					cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@CropIds", cropIds));

					cmd.ExecuteNonQuery();
				}

				if (br.IsSuccess)
				{
					session.Complete();
				}
			}
		}
		#endregion

		#region DeleteSeedFilterSettingsIfBotaSpeUnused
		/// <summary>
		/// Deletes seed filter settings for the listed crops in one statement.
		/// </summary>
		public static void DeleteSeedFilterSettingsIfBotaSpeUnused(IEnumerable<Guid> cropIds, ConnectBase connect, Lanlavik.Data.BusinessResult br)
		{
			using (DataAccessSession<SqlDataExceptionHandlerCrop> session = new DataAccessSession<SqlDataExceptionHandlerCrop>(connect, br))
			{
				using (DataAccessCommand cmd = session.CreateSqlCommand(DeleteSeedFilterSettingsIfBotaSpeUnusedQuery))
				{
					cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
					cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@CropIds", cropIds));

					cmd.ExecuteNonQuery();
				}

				if (br.IsSuccess)
				{
					session.Complete();
				}
			}
		}
		#endregion

		#region IsCropsUsed

		/// <summary>
		/// Returns the ids of the listed crops that the query reports as in use.
		/// </summary>
		public static HashSet<Guid> IsCropsUsed(IEnumerable<Guid> cropIds, ConnectBase connect, Lanlavik.Data.BusinessResult br)
		{
			HashSet<Guid> ids = new HashSet<Guid>();

			using (DataAccessSession<SqlDataExceptionHandlerCrop> session = new DataAccessSession<SqlDataExceptionHandlerCrop>(connect, br))
			{
				// The command comes straight from connect rather than from the session, but it
				// still runs inside the session's using block.
				using (Microsoft.Data.SqlClient.SqlCommand cmd = connect.CreateSqlCommand(IsCropsUsedQuery))
				{
					cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
					cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@cropIds", cropIds));

					using (Microsoft.Data.SqlClient.SqlDataReader reader = cmd.ExecuteReader())
					{
						while (reader.Read())
						{
							// The HashSet collapses any repeated CropId values into one entry.
							ids.Add(SqlQueryService.GetGuidFromDataReader(reader, "CropId"));
						}
					}
				}


				if (br.IsSuccess)
				{
					session.Complete();
				}
			}

			return ids;
		}
		#endregion

		#region AddOrUpdatePERCropAssociation

		/// <summary>
		/// Inserts or updates the row that links a crop to its OFAG and norm crop ids in the
		/// current domain.
		/// </summary>
		public static void AddOrUpdatePERCropAssociation(Common.List.Crop.Crop crop, ConnectBase connect, Lanlavik.Data.BusinessResult businessResult)
		{
			// A null crop or null description makes the method return without touching the
			// database or businessResult.
			if(crop?.CropDescription != null)
			{
				using (DataAccessSession<SqlDataExceptionHandlerCrop> session = new DataAccessSession<SqlDataExceptionHandlerCrop>(connect, businessResult))
				{
					// The merge matches on CropId and DomainId together: an existing pair gets
					// both link ids overwritten, and a missing pair gets a new row.
					string query = @"   merge into PV.PERCropAssociation as PER
                                        using (values (@CropId, @DomainId)) as Src(CropId,DomainId)
                                            on PER.CropId = Src.CropId AND PER.DomainId = Src.DomainId
	                                    when matched then
                                            update
                                            set OFAGCropId = @OFAGCropId,
                                                NormCropId = @NormCropId
	                                    when not matched then
		                                        insert (CropId, DomainId, OFAGCropId, NormCropId)
		                                        values ( @CropId,  @DomainId, @OFAGCropId, @NormCropId );";

					using (DataAccessCommand cmd = session.CreateSqlCommand(query))
					{
						cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
						// Null OFAG or norm ids are passed through nullable parameters, so the
						// merge can write or overwrite them as empty links.
						cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@CropId", crop.Id));
						cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@OFAGCropId", crop.CropDescription.OFAGCropId));
						cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@NormCropId", crop.CropDescription.NormCropId));
						cmd.ExecuteNonQuery();
					}

					if (businessResult.IsSuccess)
					{
						session.Complete();
					}
				}
			}
		}

		#endregion

		#region DeletePERCropAssociation
		/// <summary>
		/// Removes the crop association rows for every listed crop in one statement.
		/// </summary>
		public static void DeletePERCropAssociations(IEnumerable<Guid> cropIds, ConnectBase connect, Lanlavik.Data.BusinessResult br)
		{
			using (DataAccessSession<SqlDataExceptionHandlerCrop> session = new DataAccessSession<SqlDataExceptionHandlerCrop>(connect, br))
			{
				using (DataAccessCommand cmd = session.CreateSqlCommand(DeletePERCropAssociationsQuery))
				{
					cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
					cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@CropIds", cropIds));

					cmd.ExecuteNonQuery();
				}

				if (br.IsSuccess)
				{
					session.Complete();
				}
			}		
		}
		#endregion

		#endregion

	}
}
