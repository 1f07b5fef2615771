/*
 * Stores average livestock records and their links to effluent fertilizers in the
 * PV.AverageLivestock and PV.AverageLivestock_Fertilizer tables, using hand-written SQL filtered
 * on the domain id. Inserts, updates and deletes take one record at a time: they write the main
 * row, then reconcile the record's fertilizer links, which create, refresh or remove the matching
 * effluent stocks through EffluentStockDalService, and they pass fortnight meadow presences to
 * FortnightMeadowPresenceDalService. Most write methods run inside a TransactionScope that is
 * completed only when the shared BusinessResult holds no violations, so a SQL error or rule
 * violation anywhere in the chain leaves the scope uncommitted; the animal-category update uses a
 * DataAccessSession instead. Loading builds its SQL from the filter, can cap the row count with a
 * threshold, and reports whether an earlier harvest year already holds records for the same farms.
 * Generation copies such records into a new harvest year.
 */
namespace Lanlavik.PV.Core.Fertilizing.AverageLivestock {
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Linq;
	using System.Transactions;

	using Microsoft.Data.SqlClient;

	using Lanlavik.Data;
	using Lanlavik.PV.Common;
	using Lanlavik.PV.Common.Settings;
	using Lanlavik.PV.Common.Sync;
	using Lanlavik.PV.Common.BusinessFilter;
	using Lanlavik.PV.Common.DalTools;
	using Lanlavik.PV.Common.Fertilizing;
	using Lanlavik.PV.Common.Fertilizing.AverageLivestock;
	using Lanlavik.PV.Common.Fertilizing.EffluentStock;
	using Lanlavik.PV.Common.Threshold;
	using Lanlavik.PV.Common.List.AnimalCategory;
	using Lanlavik.PV.Core.Fertilizing.EffluentStock;
	using Lanlavik.PV.Core.List.AnimalCategory;


	/// <summary>
	/// Entity that hold all methods accesses in database for AverageLivestock.
	/// </summary>
	public class AverageLivestockDalService {

		/// <summary>
		/// Sync concept passed to SyncSqlQueryService.UseContextInQuery before each insert, update
		/// and delete of the main PV.AverageLivestock rows. The harvest-year delete and the
		/// animal-category update run their commands without it.
		/// </summary>
		public static SyncConcept SyncConcept => SyncConcept.AverageLivestock;

		/// <summary>
		/// Add several  AverageLivestock to the database. 
		/// </summary>
		/// <param name="averageLivestockFilter">Filter holder used to know the infoLevels of AverageLivestocks to add.</param>
		/// <param name="averageLivestocks">AverageLivestocks to add.</param>
		/// <param name="connect">Connect object ("null" will be replaced by a new Connect), !!! Attention : transaction are rolled back when exceptions occurs.</param>
		/// <param name="businessResult">A ref object used as a container for conflicts and errors details.</param>
		public void AddAverageLivestocks(AverageLivestockFilter averageLivestockFilter, AverageLivestockCollection averageLivestocks, Lanlavik.Progiciel.Data.Connect connect, Lanlavik.Data.BusinessResult businessResult) {
			ParameterHelper.CheckNullParameter(averageLivestocks, "averageLivestocks");
			ParameterHelper.CheckNullParameter(averageLivestockFilter, "averageLivestockFilter");

			// The sync check gets true only when the filter's info levels, masked with
			// SyncInfoLevel, equal SyncSession. The update, delete and fertilizer-link methods
			// repeat the same masked test.
			SyncSqlQueryService.CheckSyncNullParameter((averageLivestockFilter.FilterInfoLevels & SyncSqlQueryService.SyncInfoLevel) == Lanlavik.PV.Common.BusinessFilter.FilterInfoLevels.SyncSession);

			// When the caller passes no result, a local one is created so the loop can still
			// record violations and decide whether to complete the scope. The caller then never
			// sees those violations, so pass a result to learn why nothing was committed.
			if (businessResult == null) {
				businessResult = new Lanlavik.Data.BusinessResult();
			}

			String addQuery = String.Empty;
			// The scope option is derived from the caller's connect. Per the parameter contract, a
			// null connect is replaced by a new one. The finally block hands both the handler and
			// the caller's object to DisposeConnectLocal, which decides what to release.
			using (TransactionScope tst = Lanlavik.Data.TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect))) {
				Lanlavik.Progiciel.Data.Connect connecthandler = DalHelper.GetConnectLocal(connect);
				try {
					// The insert names every stored column, DomainId included. A placeholder added
					// to VALUES without a matching parameter below makes ExecuteNonQuery raise a
					// SqlException; the catch turns that into an analysis of the current record
					// and stops the loop.
					addQuery = @"   INSERT INTO PV.AverageLivestock (   PV.AverageLivestock.Id
                                                                                        , PV.AverageLivestock.Quantity
                                                                                        , PV.AverageLivestock.AttendanceTime
                                                                                        , PV.AverageLivestock.BuildingPresence
                                                                                        , PV.AverageLivestock.MeadowPresence
                                                                                        , PV.AverageLivestock.N
                                                                                        , PV.AverageLivestock.NManageable
                                                                                        , PV.AverageLivestock.P
                                                                                        , PV.AverageLivestock.K
                                                                                        , PV.AverageLivestock.AnimalCategoryId
                                                                                        , PV.AverageLivestock.FarmId
                                                                                        , PV.AverageLivestock.HarvestYearId
                                                                                        , PV.AverageLivestock.DomainId
                                                                                        , PV.AverageLivestock.IsNManageableUsed
                                                                                        , PV.AverageLivestock.IsLocked
                                                                                        , PV.AverageLivestock.CourseTime
                                                                                        , PV.AverageLivestock.MilkProduction
                                                                                        , PV.AverageLivestock.TotalConcentrate
                                                                                        , PV.AverageLivestock.PotatoOrBeetFodder
                                                                                        , PV.AverageLivestock.FreeStall
                                                                                        , PV.AverageLivestock.FertilizerProductionKindId 
                                                                                        , PV.AverageLivestock.AbsentUGB 
                                                                                        , PV.AverageLivestock.CourseTimeDay 
                                                                                        , PV.AverageLivestock.MeadowPresenceDay 
                                                                                        , PV.AverageLivestock.MeadowPresenceHour
                                                                                        , PV.AverageLivestock.AverageDailyGain
                                                                                        , PV.AverageLivestock.LiveWeight
                                                                                        , PV.AverageLivestock.AbsentDay
                                                                                        , PV.AverageLivestock.CourseTimeNumber
                                                                                        , PV.AverageLivestock.MeadowPresenceNumber
                                                                                        , PV.AverageLivestock.CustomFodderConsumption
                                                                                        , PV.AverageLivestock.SummeringNumber
                                                                                        , PV.AverageLivestock.SummeringDay
                                                                                        , PV.AverageLivestock.SummeringConcentrate
                                                                                        , PV.AverageLivestock.GrassConsumption)
                                                    VALUES (@Id
                                                            , @Quantity
                                                            , @AttendanceTime
                                                            , @BuildingPresence
                                                            , @MeadowPresence
                                                            , @N
                                                            , @NManageable
                                                            , @P
                                                            , @K
                                                            , @AnimalCategoryId
                                                            , @FarmId
                                                            , @HarvestYearId
                                                            , @DomainId
                                                            , @IsNManageableUsed
                                                            , @IsLocked
                                                            , @CourseTime
                                                            , @MilkProduction
                                                            , @TotalConcentrate
                                                            , @PotatoOrBeetFodder
                                                            , @FreeStall
                                                            , @FertilizerProductionKindId
                                                            , @AbsentUGB
                                                            , @CourseTimeDay
                                                            , @MeadowPresenceDay
                                                            , @MeadowPresenceHour
                                                            , @AverageDailyGain
                                                            , @LiveWeight
                                                            , @AbsentDay
                                                            , @CourseTimeNumber
                                                            , @MeadowPresenceNumber
                                                            , @CustomFodderConsumption
                                                            , @SummeringNumber
                                                            , @SummeringDay
                                                            , @SummeringConcentrate
                                                            , @GrassConsumption);";
					// Null entries are skipped silently. Each remaining record gets its own
					// command, and its fertilizer links and fortnight meadow presences are written
					// on the same handler before the next record starts.
					foreach (AverageLivestock averageLivestock in averageLivestocks) {
						if (averageLivestock != null) {
							try {
								using (var addAverageLivestocksCommand = connecthandler.CreateSqlCommand(addQuery)) {
									addAverageLivestocksCommand.Parameters.Clear();
									// Properties that may be empty use the Nullable parameter
									// creators, so a missing value is stored as NULL. Required
									// values use the plain creators. The IsNManageableUsed,
									// IsLocked and FreeStall flags are bound as small integers.
									addAverageLivestocksCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", averageLivestock.Id));
									addAverageLivestocksCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@Quantity", averageLivestock.Quantity));
									addAverageLivestocksCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@AttendanceTime", averageLivestock.AttendanceTime));
									addAverageLivestocksCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@BuildingPresence", averageLivestock.BuildingPresence));
									addAverageLivestocksCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@MeadowPresence", averageLivestock.MeadowPresence));
									addAverageLivestocksCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@N", averageLivestock.N));
									addAverageLivestocksCommand.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@NManageable", averageLivestock.NManageable));
									addAverageLivestocksCommand.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@P", averageLivestock.P));
									addAverageLivestocksCommand.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@K", averageLivestock.K));
									addAverageLivestocksCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@AnimalCategoryId", averageLivestock.AnimalCategoryId));
									addAverageLivestocksCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", averageLivestock.FarmId));
									addAverageLivestocksCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", averageLivestock.HarvestYearId));
									addAverageLivestocksCommand.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsNManageableUsed", averageLivestock.IsNManageableUsed));
									addAverageLivestocksCommand.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsLocked", averageLivestock.IsLocked));
									addAverageLivestocksCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@CourseTime", averageLivestock.CourseTime));
									addAverageLivestocksCommand.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@MilkProduction", averageLivestock.MilkProduction));
									addAverageLivestocksCommand.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@TotalConcentrate", averageLivestock.TotalConcentrate));
									// On insert this column is always written as 0, whatever the
									// entity holds. UpdateAverageLivestocks stores the entity's
									// own value, so a record keeps 0 until its first update.
									addAverageLivestocksCommand.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@PotatoOrBeetFodder", 0)); //deprecated
									addAverageLivestocksCommand.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@FreeStall", averageLivestock.FreeStall));
									addAverageLivestocksCommand.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@AbsentUGB", averageLivestock.AbsentUGB));
									addAverageLivestocksCommand.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@CourseTimeDay", averageLivestock.CourseTimeDay));
									addAverageLivestocksCommand.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@MeadowPresenceDay", averageLivestock.MeadowPresenceDay));
									addAverageLivestocksCommand.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@MeadowPresenceHour", averageLivestock.MeadowPresenceHour));
									addAverageLivestocksCommand.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@AverageDailyGain", averageLivestock.AverageDailyGain));
									addAverageLivestocksCommand.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@LiveWeight", averageLivestock.LiveWeight));
									addAverageLivestocksCommand.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@AbsentDay", averageLivestock.AbsentDay));
									addAverageLivestocksCommand.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@CourseTimeNumber", averageLivestock.CourseTimeNumber));
									addAverageLivestocksCommand.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@MeadowPresenceNumber", averageLivestock.MeadowPresenceNumber));
									addAverageLivestocksCommand.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@CustomFodderConsumption", averageLivestock.CustomFodderConsumption));
									addAverageLivestocksCommand.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@SummeringNumber", averageLivestock.SummeringNumber));
									// The entity property is SummeringDays, while the column and
									// placeholder are SummeringDay. The loader reads that column
									// back into SummeringDays.
									addAverageLivestocksCommand.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@SummeringDay", averageLivestock.SummeringDays));
									addAverageLivestocksCommand.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@SummeringConcentrate", averageLivestock.SummeringConcentrate));
									addAverageLivestocksCommand.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@GrassConsumption", averageLivestock.GrassConsumption));
									// FertilizerProductionKind.Undefined is stored as NULL; any
									// other kind is stored as its integer enum value.
									// LoadAverageLivestocks turns that integer back into the enum
									// through EnumHelperPV.EnumValueOf.
									if (averageLivestock.FertilizerProduction != FertilizerProductionKind.Undefined) {
										addAverageLivestocksCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@FertilizerProductionKindId", (int) averageLivestock.FertilizerProduction));
									} else {
										addAverageLivestocksCommand.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@FertilizerProductionKindId", null));
									}

									// The domain comes from CreateDomainIdParameter, not from any
									// entity property. The reads and deletes in this class bind
									// the same parameter, so a row is only reachable under the
									// domain it was inserted with.
									addAverageLivestocksCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
									SyncSqlQueryService.UseContextInQuery(SyncConcept, addAverageLivestocksCommand);
									addAverageLivestocksCommand.ExecuteNonQuery();
								}
								// Fertilizer links are added with an EffluentStockFilter that
								// copies the caller's info levels and source harvest year and sets
								// the record's farm. Along the way, AddAverageLivestockFertilizers
								// may create or refresh effluent stocks for the record's farm and
								// harvest year. Both child writes share connecthandler and
								// businessResult, so any violation they record also keeps this
								// scope from completing.
								AddAverageLivestockFertilizers(new EffluentStockFilter() { FilterInfoLevels = averageLivestockFilter.FilterInfoLevels, SourceFarmId = averageLivestock.FarmId, SourceHarvestYearId = averageLivestockFilter.SourceHarvestYearId }, averageLivestock.AverageLivestockFertilizers, averageLivestock.Id, averageLivestock.FarmId, averageLivestock.HarvestYearId, connecthandler, businessResult);
								FortnightMeadowPresenceDalService.Add(averageLivestock.FortnightMeadowPresences, averageLivestock.Id, connecthandler, businessResult);
							} catch (SqlException sqlEx) {
								new SqlDataExceptionHandlerAverageLivestock().Analyze(sqlEx, averageLivestock, businessResult);
								break;
							}
						}
					}
					// Complete is reached only with an empty violation list. Disposing a
					// TransactionScope that was never completed rolls back the inserts made in it.
					if (!businessResult.HasViolations()) {
						tst.Complete();
					}
				} finally {
					// The handler is released in finally, so it is handed back even when an
					// exception other than SqlException escapes the loop.
					DalHelper.DisposeConnectLocal(connecthandler, connect);
				}
			}
		}

		/// <summary>
		/// Loads AverageLivestock from the database.
		/// </summary>
		/// <param name="averageLivestockFilter">Filter holder used to know the AverageLivestock infoLevels to get back.</param>
		/// <returns>A BusinessResult-wrapped AverageLivestock.</returns>
		public Lanlavik.Data.BusinessResult<LoadAverageLivestockResult> LoadAverageLivestocks(AverageLivestockFilter averageLivestockFilter) {
			ParameterHelper.CheckNullParameter(averageLivestockFilter, "averageLivestockFilter");

			// Here the sync check uses HasFlag on SyncInfoLevel, rather than the masked equality
			// test used by the write methods.
			SyncSqlQueryService.CheckSyncNullParameter(averageLivestockFilter.FilterInfoLevels.HasFlag(SyncSqlQueryService.SyncInfoLevel));

			Lanlavik.Data.BusinessResult<LoadAverageLivestockResult> loadAverageLivestockResult = new Lanlavik.Data.BusinessResult<LoadAverageLivestockResult>();
			// Two objects are built. The BusinessResult wrapper collects violations, and the
			// LoadAverageLivestockResult value is attached to it only after a successful read.
			LoadAverageLivestockResult loadAverageLivestockResults = new LoadAverageLivestockResult();
			AverageLivestockCollection averageLivestocks;

			// The sync action is read once and steers two things. A Delete action loads only ids.
			// An Insert action under a pure sync filter skips the earlier-harvest-year check and
			// never builds its query.
			SyncAction syncAction = SyncSqlQueryService.GetSyncAction();

			using (var connect = new Lanlavik.Progiciel.Data.Connect()) {
				connect.Open();

				string getHasExistingAverageLivestockQuery = String.Empty;
				// Both queries are built together. The main SELECT is returned, and the existence
				// query comes back through the ref string, which stays empty when the check is not
				// wanted. SetHasExistingAverageLivestock applies the same condition before running
				// it.
				string getAverageLivestockQuery = GetLoadAverageLivesStocksQuery(averageLivestockFilter, syncAction, ref getHasExistingAverageLivestockQuery);
				try {
					using (var loadAverageLivestocksCommand = connect.CreateSqlCommand(getAverageLivestockQuery)) {
						// The threshold stays 0 unless the filter carries the sync flag or asks to
						// respect the threshold. Ordinary loads therefore pass 0 to CompleteQuery,
						// and the row-count test never involves it.
						int thresholdValue = 0;

						if (averageLivestockFilter.FilterInfoLevels.HasFlag(SyncSqlQueryService.SyncInfoLevel) || averageLivestockFilter.RespectThreshold) {
							Lanlavik.Data.BusinessResult tempBR = new Lanlavik.Data.BusinessResult();
							// Threshold lookup errors are collected in a temporary result and
							// merged in. On failure the method returns at once, before any row or
							// the earlier-year flag is read, and the using block still closes the
							// connection.
							thresholdValue = ThresholdService.GetThresholdValue(ThresholdConcept.AverageLivestock, connect, tempBR);
							loadAverageLivestockResult.Merge(tempBR);
							if (!loadAverageLivestockResult.IsSuccess) {
								return loadAverageLivestockResult;
							}
						}

						// Parameters are bound before CompleteQuery receives the command with the
						// table name, key column and threshold. The binding rules mirror the WHERE
						// clauses built by GetLoadAverageLivesStocksQuery.
						SetLoadAverageLivestocksCommandParameters(averageLivestockFilter, loadAverageLivestocksCommand);
						SqlQueryService.CompleteQuery(loadAverageLivestocksCommand, "PV.AverageLivestock", "Id", thresholdValue);

						using (var dataReader = loadAverageLivestocksCommand.ExecuteReader()) {
							averageLivestocks = new AverageLivestockCollection();

							while (dataReader.Read()) {
								// A row is kept if the filter carries the sync flag. Otherwise,
								// for a filter that is not pure sync, it is kept if the threshold
								// is ignored or the kept count has not passed the threshold.
								// Example with threshold 100 and RespectThreshold: rows are added
								// while Count is 0 to 100, so 101 rows are kept. The 102nd read
								// finds Count 101 and takes the else branch.
								if ((averageLivestockFilter.FilterInfoLevels != SyncSqlQueryService.SyncInfoLevel && (!averageLivestockFilter.RespectThreshold || averageLivestocks.Count <= thresholdValue)) || averageLivestockFilter.FilterInfoLevels.HasFlag(SyncSqlQueryService.SyncInfoLevel)) {
									AverageLivestock currentAverageLivestock = new AverageLivestock();

									// The id goes through SyncSqlQueryService.GetEntityId rather
									// than the plain Guid reader used for the other Guid columns.
									currentAverageLivestock.Id = SyncSqlQueryService.GetEntityId<Guid>(dataReader, "Id");

									// For a Delete sync action only the id is filled in; every
									// other property keeps the default it got from the
									// constructor.
									if (syncAction != SyncAction.Delete) {
										currentAverageLivestock.Quantity = SqlQueryService.GetDecimalFromDataReader(dataReader, "Quantity");
										currentAverageLivestock.AttendanceTime = SqlQueryService.GetDecimalFromDataReader(dataReader, "AttendanceTime");
										currentAverageLivestock.BuildingPresence = SqlQueryService.GetDecimalFromDataReader(dataReader, "BuildingPresence");
										currentAverageLivestock.MeadowPresence = SqlQueryService.GetDecimalFromDataReader(dataReader, "MeadowPresence");
										currentAverageLivestock.N = SqlQueryService.GetDecimalFromDataReader(dataReader, "N");
										currentAverageLivestock.NManageable = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "NManageable");
										currentAverageLivestock.P = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "P");
										currentAverageLivestock.K = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "K");
										currentAverageLivestock.AnimalCategoryId = SqlQueryService.GetGuidFromDataReader(dataReader, "AnimalCategoryId");
										currentAverageLivestock.FarmId = SqlQueryService.GetGuidFromDataReader(dataReader, "FarmId");
										currentAverageLivestock.HarvestYearId = SqlQueryService.GetGuidFromDataReader(dataReader, "HarvestYearId");
										currentAverageLivestock.IsNManageableUsed = SqlQueryService.GetSmallIntFromDataReader(dataReader, "IsNManageableUsed");
										currentAverageLivestock.IsLocked = SqlQueryService.GetSmallIntFromDataReader(dataReader, "IsLocked");
										currentAverageLivestock.CourseTime = SqlQueryService.GetDecimalFromDataReader(dataReader, "CourseTime");
										currentAverageLivestock.MilkProduction = SqlQueryService.GetNullableIntFromDataReader(dataReader, "MilkProduction");
										currentAverageLivestock.TotalConcentrate = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "TotalConcentrate");
										currentAverageLivestock.PotatoOrBeetFodder = SqlQueryService.GetSmallIntFromDataReader(dataReader, "PotatoOrBeetFodder");
										currentAverageLivestock.FreeStall = SqlQueryService.GetSmallIntFromDataReader(dataReader, "FreeStall");
										currentAverageLivestock.AbsentUGB = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "AbsentUGB");
										currentAverageLivestock.CourseTimeDay = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "CourseTimeDay");
										currentAverageLivestock.MeadowPresenceDay = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "MeadowPresenceDay");
										currentAverageLivestock.MeadowPresenceHour = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "MeadowPresenceHour");
										currentAverageLivestock.AverageDailyGain = SqlQueryService.GetNullableIntFromDataReader(dataReader, "AverageDailyGain");
										currentAverageLivestock.LiveWeight = SqlQueryService.GetNullableIntFromDataReader(dataReader, "LiveWeight");
										currentAverageLivestock.AbsentDay = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "AbsentDay");
										currentAverageLivestock.CourseTimeNumber = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "CourseTimeNumber");
										currentAverageLivestock.MeadowPresenceNumber = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "MeadowPresenceNumber");
										currentAverageLivestock.CustomFodderConsumption = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "CustomFodderConsumption");
										currentAverageLivestock.SummeringNumber = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "SummeringNumber");
										currentAverageLivestock.SummeringDays = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "SummeringDay");
										currentAverageLivestock.SummeringConcentrate = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "SummeringConcentrate");
										currentAverageLivestock.GrassConsumption = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "GrassConsumption");
										// The nullable integer is turned into text and parsed back
										// to the enum by EnumHelperPV.EnumValueOf. This reverses
										// the insert, which writes Undefined as NULL.
										currentAverageLivestock.FertilizerProduction = EnumHelperPV.EnumValueOf<FertilizerProductionKind>(SqlQueryService.GetNullableIntFromDataReader(dataReader, "FertilizerProductionKindId").ToString());
									}

									averageLivestocks.Add(currentAverageLivestock);
								} else {
									if (averageLivestockFilter.FilterInfoLevels == SyncSqlQueryService.SyncInfoLevel) {
										break;
									}

									// The blocking HasTooManyItems violation ends reading. The
									// success check below then gates whether the collection is
									// attached to the result and whether children are loaded.
									loadAverageLivestockResult.Violations.Add(Lanlavik.Data.BusinessErrorKindsPV.Rule.HasTooManyItems, Lanlavik.Data.BusinessViolationLevel.Blocking);
									break;
								}
							}
						}

						if (loadAverageLivestockResult.IsSuccess) {
							if (averageLivestockFilter.FilterInfoLevels.HasFlag(SyncSqlQueryService.SyncInfoLevel)) {
								// Only sync loads record the last entity id. SaveLastEntityId
								// receives the loaded collection, an id selector and the
								// threshold.
								SyncSqlQueryService.SaveLastEntityId<AverageLivestock, Guid>(averageLivestocks, item => item.Id, thresholdValue);
							}

							loadAverageLivestockResults.AverageLivestocks = averageLivestocks;
							loadAverageLivestockResult.Value = loadAverageLivestockResults;

							// Child data is fetched only when rows were loaded and the info level
							// asks for fertilizers or fortnight meadow presences. Each loaded
							// record then costs one or two extra queries.
							if (averageLivestocks.IsNotNullOrEmpty()) {
								if (averageLivestockFilter.AverageLivestockInfoLevel.HasFlag(AverageLivestockInfoLevel.Fertilizers) || averageLivestockFilter.AverageLivestockInfoLevel.HasFlag(AverageLivestockInfoLevel.FortnightMeadowPresences)) {
									LoadAverageLivestockEffluentsAndFortnightMeadowPresence(averageLivestockFilter, loadAverageLivestockResult, connect);
								}
							}
						}
					}

					//Test if there is an AverageLivestock for the same farm in a previous harvest year
					bool hasExistingAverageLivestock;
					// The earlier-harvest-year check runs after the main reader has closed, and it
					// runs whether or not loading succeeded. Its flag is stored on the
					// LoadAverageLivestockResult object that was assigned to Value when loading
					// succeeded.
					SetHasExistingAverageLivestock(averageLivestockFilter, syncAction, connect, getHasExistingAverageLivestockQuery, out hasExistingAverageLivestock);
					loadAverageLivestockResults.HasExistingAverageLivestock = hasExistingAverageLivestock;
				} catch (SqlException sqlEx) {
					// A SqlException from either query is analyzed into the result instead of
					// propagating. Value stays unset if the failure came before the assignment.
					new SqlDataExceptionHandlerAverageLivestock().Analyze(sqlEx, loadAverageLivestockResult);
				}
			}

			return loadAverageLivestockResult;
		}

		private void LoadAverageLivestockEffluentsAndFortnightMeadowPresence(AverageLivestockFilter averageLivestockFilter, Lanlavik.Data.BusinessResult<LoadAverageLivestockResult> businessResult, Lanlavik.Progiciel.Data.Connect connect) {
			// Each record gets its own fertilizer and fortnight presence queries. The fertilizer
			// query uses a one-element id list, so the flat list it returns belongs to that
			// record. The loop returns at the first failure, leaving later records without
			// children. If the fertilizer load catches a SqlException it returns null, and that
			// null becomes the record's fertilizer collection.
			foreach (AverageLivestock averageLivestock in businessResult.Value.AverageLivestocks) {
				if (businessResult.IsSuccess && averageLivestockFilter.AverageLivestockInfoLevel.HasFlag(AverageLivestockInfoLevel.Fertilizers)) {
					averageLivestock.AverageLivestockFertilizers = LoadAverageLivestockFertilizers(new List<Guid>() { averageLivestock.Id }, connect, businessResult);
				}

				if (businessResult.IsSuccess && averageLivestockFilter.AverageLivestockInfoLevel.HasFlag(AverageLivestockInfoLevel.FortnightMeadowPresences)) {
					averageLivestock.FortnightMeadowPresences = FortnightMeadowPresenceDalService.Load(averageLivestock.Id, connect, businessResult);
				}

				if (!businessResult.IsSuccess) {
					return;
				}
			}
		}

		private static void SetLoadAverageLivestocksCommandParameters(AverageLivestockFilter averageLivestockFilter, Microsoft.Data.SqlClient.SqlCommand loadAverageLivestocksCommand) {
			// The branches mirror GetLoadAverageLivesStocksQuery. Lazy loads bind the id table.
			// Other normal loads bind farm ids and harvest year only when present, matching the IS
			// NULL clauses the query uses when they are absent. Sync loads bind harvest years and
			// farm groups under the same emptiness tests as the query. Changing a condition on one
			// side without the other leaves a placeholder in the SQL with no value.
			if (averageLivestockFilter.FilterInfoLevels != Lanlavik.PV.Common.BusinessFilter.FilterInfoLevels.SyncSession) {
				if (averageLivestockFilter.LoadingLevel == LoadingLevel.Lazy) {
					loadAverageLivestocksCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@IdsToLoad", averageLivestockFilter.Ids));
				} else {
					if (averageLivestockFilter.DefaultFilterSettings.FarmIds != null && averageLivestockFilter.DefaultFilterSettings.FarmIds.Any()) {
						loadAverageLivestocksCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", averageLivestockFilter.DefaultFilterSettings.FarmIds));
					}
					if (!averageLivestockFilter.DefaultFilterSettings.HarvestYearId.IsNullOrEmpty()) {
						loadAverageLivestocksCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", averageLivestockFilter.DefaultFilterSettings.HarvestYearId));
					}
				}
			} else {
				//  SyncFilter
				if (averageLivestockFilter.SyncFilter.HarvestYearIds != null && averageLivestockFilter.SyncFilter.HarvestYearIds.Any()) {
					loadAverageLivestocksCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@HarvestYearIds", averageLivestockFilter.SyncFilter.HarvestYearIds));
				}
				if (averageLivestockFilter.SyncFilter.FarmGroupIds != null && averageLivestockFilter.SyncFilter.FarmGroupIds.Any()) {
					loadAverageLivestocksCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", averageLivestockFilter.SyncFilter.FarmGroupIds));
				}
			}

			// The domain id is bound in every branch, because both query shapes filter on
			// @DomainId.
			loadAverageLivestocksCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
		}

		private static void SetHasExistingAverageLivestock(AverageLivestockFilter averageLivestockFilter, SyncAction syncAction, Lanlavik.Progiciel.Data.Connect connect, string hasExistingAverageLivestockQuery, out bool hasExistingAverageLivestock) {
			// The flag defaults to false. That is also the answer for a pure sync Insert load,
			// where the existence query was never built and is not run.
			hasExistingAverageLivestock = false;
			if (averageLivestockFilter.FilterInfoLevels != SyncSqlQueryService.SyncInfoLevel || syncAction != SyncAction.Insert) {
				using (var hasExistingAverageLivestockCommand = connect.CreateSqlCommand(hasExistingAverageLivestockQuery)) {
					// These bindings repeat the farm and harvest-year tests used when the
					// existence query was assembled, so every placeholder in it has a value.
					if (averageLivestockFilter.DefaultFilterSettings.FarmIds.IsNotNullOrEmpty()) {
						hasExistingAverageLivestockCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", averageLivestockFilter.DefaultFilterSettings.FarmIds));
					}
					if (!averageLivestockFilter.DefaultFilterSettings.HarvestYearId.IsNullOrEmpty()) {
						hasExistingAverageLivestockCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", averageLivestockFilter.DefaultFilterSettings.HarvestYearId));
					}

					hasExistingAverageLivestockCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
					// The IF EXISTS batch selects 1 or 0 in both outcomes, so ExecuteScalar yields
					// an int and the cast holds; 1 becomes true.
					hasExistingAverageLivestock = (int) hasExistingAverageLivestockCommand.ExecuteScalar() > 0;
				}
			}
		}

		private static string GetLoadAverageLivesStocksQuery(AverageLivestockFilter averageLivestockFilter, SyncAction syncAction, ref string hasExistingAverageLivestockQuery) {
			// The SELECT, FROM and WHERE keywords in this text, and in the clauses appended below,
			// carry a leading @. The finished command is passed to SqlQueryService.CompleteQuery
			// before it executes. DomainId is selected, but the loader does not read it into the
			// entity.
			string loadAverageLivestocksQuery = @" @SELECT  PV.AverageLivestock.Id AS Id
                                                        , PV.AverageLivestock.Quantity AS Quantity
                                                        , PV.AverageLivestock.AttendanceTime AS AttendanceTime
                                                        , PV.AverageLivestock.BuildingPresence AS BuildingPresence
                                                        , PV.AverageLivestock.MeadowPresence AS MeadowPresence
                                                        , PV.AverageLivestock.N AS N
                                                        , PV.AverageLivestock.NManageable AS NManageable
                                                        , PV.AverageLivestock.P AS P
                                                        , PV.AverageLivestock.K AS K
                                                        , PV.AverageLivestock.AnimalCategoryId AS AnimalCategoryId
                                                        , PV.AverageLivestock.FarmId AS FarmId
                                                        , PV.AverageLivestock.HarvestYearId AS HarvestYearId
                                                        , PV.AverageLivestock.IsNManageableUsed AS IsNManageableUsed
                                                        , PV.AverageLivestock.IsLocked AS IsLocked
                                                        , PV.AverageLivestock.CourseTime AS CourseTime
                                                        , PV.AverageLivestock.MilkProduction AS MilkProduction
                                                        , PV.AverageLivestock.TotalConcentrate AS TotalConcentrate
                                                        , PV.AverageLivestock.PotatoOrBeetFodder AS PotatoOrBeetFodder
                                                        , PV.AverageLivestock.FreeStall AS FreeStall
                                                        , PV.AverageLivestock.FertilizerProductionKindId AS FertilizerProductionKindId
                                                        , PV.AverageLivestock.AbsentUGB AS AbsentUGB
                                                        , PV.AverageLivestock.CourseTimeDay AS CourseTimeDay
                                                        , PV.AverageLivestock.MeadowPresenceDay AS MeadowPresenceDay
                                                        , PV.AverageLivestock.MeadowPresenceHour AS MeadowPresenceHour
                                                        , PV.AverageLivestock.AverageDailyGain AS AverageDailyGain
                                                        , PV.AverageLivestock.LiveWeight AS LiveWeight
                                                        , PV.AverageLivestock.AbsentDay AS AbsentDay
                                                        , PV.AverageLivestock.CourseTimeNumber AS CourseTimeNumber
                                                        , PV.AverageLivestock.MeadowPresenceNumber AS MeadowPresenceNumber
                                                        , PV.AverageLivestock.CustomFodderConsumption AS CustomFodderConsumption
                                                        , PV.AverageLivestock.SummeringNumber AS SummeringNumber
                                                        , PV.AverageLivestock.SummeringDay AS SummeringDay
                                                        , PV.AverageLivestock.SummeringConcentrate AS SummeringConcentrate
                                                        , PV.AverageLivestock.GrassConsumption AS GrassConsumption
                                                        , PV.AverageLivestock.DomainId AS DomainId
                                                @FROM PV.AverageLivestock";

			// Normal loads filter by domain, then either by an explicit id list for lazy loading
			// or by harvest year and farms. Example: HarvestYearId set and FarmIds [A, B] gives
			// DomainId = @DomainId AND HarvestYearId = @HarvestYearId AND FarmId IN (SELECT Id
			// FROM @FarmIds). With neither set, the result is HarvestYearId IS NULL AND FarmId IS
			// NULL.
			if (averageLivestockFilter.FilterInfoLevels != SyncSqlQueryService.SyncInfoLevel) {
				loadAverageLivestocksQuery += " @WHERE PV.AverageLivestock.DomainId = @DomainId";

				if (averageLivestockFilter.LoadingLevel == LoadingLevel.Lazy) {
					loadAverageLivestocksQuery += " AND PV.AverageLivestock.Id IN (SELECT Id FROM @IdsToLoad)";
				} else {
					if (!averageLivestockFilter.DefaultFilterSettings.HarvestYearId.IsNullOrEmpty()) {
						loadAverageLivestocksQuery += " AND PV.AverageLivestock.HarvestYearId = @HarvestYearId";
					} else {
						loadAverageLivestocksQuery += " AND PV.AverageLivestock.HarvestYearId IS NULL";
					}
					if (averageLivestockFilter.DefaultFilterSettings.FarmIds.IsNotNullOrEmpty()) {
						loadAverageLivestocksQuery += " AND PV.AverageLivestock.FarmId IN (SELECT Id FROM @FarmIds);";
					} else {
						loadAverageLivestocksQuery += " AND PV.AverageLivestock.FarmId IS NULL;";
					}
				}
			} else {
				// Sync loads join PV.Farm on farm id and domain so rows can be narrowed by farm
				// group. With no farm groups and no harvest years, every row of the domain is
				// returned.
				loadAverageLivestocksQuery += @" INNER JOIN PV.Farm ON (PV.AverageLivestock.FarmId = PV.Farm.FarmId AND PV.AverageLivestock.DomainId = PV.Farm.DomainId)
                                                     @WHERE PV.AverageLivestock.DomainId = @DomainId";
				//apply filter
				if (averageLivestockFilter.SyncFilter.FarmGroupIds.IsNotNullOrEmpty()) {
					loadAverageLivestocksQuery += " AND PV.Farm.FarmGroupId IN (select Id from @FarmGroupIds)";
				}
				if (averageLivestockFilter.SyncFilter.HarvestYearIds.IsNotNullOrEmpty()) {
					loadAverageLivestocksQuery += " and PV.AverageLivestock.HarvestYearId in (select Id from @HarvestYearIds)";
				}
			}

			// The existence query is built under the same condition SetHasExistingAverageLivestock
			// checks before running it. It looks for rows in a visible harvest year whose YearId
			// is below that of the filter's harvest year, so years are ordered by YearId, not by
			// id. Example: a filter year with YearId 5 matches rows of the same farms in visible
			// years with YearId 4 or less.
			if (averageLivestockFilter.FilterInfoLevels != SyncSqlQueryService.SyncInfoLevel || syncAction != SyncAction.Insert) {
				hasExistingAverageLivestockQuery = @"   IF EXISTS ( SELECT PV.AverageLivestock.Id
                                                                    FROM PV.AverageLivestock
                                                                        INNER JOIN PV.HarvestYear
                                                                        ON PV.AverageLivestock.HarvestYearId = PV.HarvestYear.Id
                                                                    WHERE PV.AverageLivestock.DomainId = @DomainId
                                                                    AND PV.HarvestYear.DomainId = @DomainId
                                                                    AND PV.HarvestYear.IsVisible = 1";

				if (!averageLivestockFilter.DefaultFilterSettings.HarvestYearId.IsNullOrEmpty()) {
					hasExistingAverageLivestockQuery += " AND PV.HarvestYear.YearId < (SELECT TOP 1 PV.HarvestYear.YearId FROM PV.HarvestYear WHERE PV.HarvestYear.Id = @HarvestYearId)";
				} else {
					hasExistingAverageLivestockQuery += " AND PV.HarvestYear.YearId < (SELECT TOP 1 PV.HarvestYear.YearId FROM PV.HarvestYear WHERE PV.HarvestYear.Id IS NULL)";
				}

				// The farm condition repeats the main query's rule: listed farms when given,
				// otherwise rows without a farm.
				if (averageLivestockFilter.DefaultFilterSettings.FarmIds.IsNotNullOrEmpty()) {
					hasExistingAverageLivestockQuery += " AND PV.AverageLivestock.FarmId IN (SELECT Id FROM @FarmIds)";
				} else {
					hasExistingAverageLivestockQuery += " AND PV.AverageLivestock.FarmId IS NULL";
				}

				// Closing the IF EXISTS and selecting 1 or 0 gives ExecuteScalar a single integer
				// either way.
				hasExistingAverageLivestockQuery += @"  )
                                                            SELECT 1
                                                        ELSE
                                                            SELECT 0;";
			}

			return loadAverageLivestocksQuery;
		}

		/// <summary>
		/// Updates several AverageLivestock to the database. 
		/// </summary>
		/// <param name="averageLivestockFilter">Filter holder used to know the infoLevels of AverageLivestocks to update.</param>
		/// <param name="averageLivestocks">AverageLivestock to update.</param>
		/// <param name="businessResult">A ref object used as a container for conflicts and errors details.</param>
		public void UpdateAverageLivestocks(AverageLivestockFilter averageLivestockFilter, AverageLivestockCollection averageLivestocks, Lanlavik.Data.BusinessResult businessResult) {
			ParameterHelper.CheckNullParameter(averageLivestocks, "averageLivestocks");
			ParameterHelper.CheckNullParameter(averageLivestockFilter, "averageLivestockFilter");

			// Same masked sync check as the insert.
			SyncSqlQueryService.CheckSyncNullParameter((averageLivestockFilter.FilterInfoLevels & SyncSqlQueryService.SyncInfoLevel) == Lanlavik.PV.Common.BusinessFilter.FilterInfoLevels.SyncSession);

			if (businessResult == null) {
				businessResult = new Lanlavik.Data.BusinessResult();
			}

			string updateQuery = String.Empty;

			// Unlike the insert, this method opens its own connection in a RequiresNew scope. Its
			// writes commit or roll back independently of any transaction the caller holds, and
			// the using declaration closes the connection when the scope block ends.
			using (var transaction = Lanlavik.Data.TransactionScopeHelper.GetNewTransactionScope(System.Transactions.TransactionScopeOption.RequiresNew)) {
				using Lanlavik.Progiciel.Data.Connect connecthandler = new Lanlavik.Progiciel.Data.Connect();
				connecthandler.Open();

				// The update rewrites every stored column except Id and DomainId, and matches on
				// both. A record of another domain is therefore left unchanged and counts as
				// missing.
				updateQuery = @"   UPDATE PV.AverageLivestock 
                                                        SET PV.AverageLivestock.Quantity = @Quantity
                                                            , PV.AverageLivestock.AttendanceTime = @AttendanceTime
                                                            , PV.AverageLivestock.BuildingPresence = @BuildingPresence
                                                            , PV.AverageLivestock.MeadowPresence = @MeadowPresence
                                                            , PV.AverageLivestock.N = @N
                                                            , PV.AverageLivestock.NManageable = @NManageable
                                                            , PV.AverageLivestock.P = @P
                                                            , PV.AverageLivestock.K = @K
                                                            , PV.AverageLivestock.AnimalCategoryId = @AnimalCategoryId
                                                            , PV.AverageLivestock.FarmId = @FarmId
                                                            , PV.AverageLivestock.HarvestYearId = @HarvestYearId
                                                            , PV.AverageLivestock.IsNManageableUsed = @IsNManageableUsed
                                                            , PV.AverageLivestock.IsLocked = @IsLocked
                                                            , PV.AverageLivestock.CourseTime = @CourseTime
                                                            , PV.AverageLivestock.MilkProduction = @MilkProduction
                                                            , PV.AverageLivestock.TotalConcentrate = @TotalConcentrate
                                                            , PV.AverageLivestock.PotatoOrBeetFodder = @PotatoOrBeetFodder
                                                            , PV.AverageLivestock.FreeStall = @FreeStall
                                                            , PV.AverageLivestock.FertilizerProductionKindId = @FertilizerProductionKindId
                                                            , PV.AverageLivestock.AbsentUGB = @AbsentUGB
                                                            , PV.AverageLivestock.CourseTimeDay = @CourseTimeDay
                                                            , PV.AverageLivestock.MeadowPresenceDay = @MeadowPresenceDay
                                                            , PV.AverageLivestock.MeadowPresenceHour = @MeadowPresenceHour
                                                            , PV.AverageLivestock.AverageDailyGain = @AverageDailyGain
                                                            , PV.AverageLivestock.LiveWeight = @LiveWeight
                                                            , PV.AverageLivestock.AbsentDay = @AbsentDay
                                                            , PV.AverageLivestock.CourseTimeNumber = @CourseTimeNumber
                                                            , PV.AverageLivestock.MeadowPresenceNumber = @MeadowPresenceNumber
                                                            , PV.AverageLivestock.CustomFodderConsumption = @CustomFodderConsumption
                                                            , PV.AverageLivestock.SummeringNumber = @SummeringNumber
                                                            , PV.AverageLivestock.SummeringDay = @SummeringDay
                                                            , PV.AverageLivestock.SummeringConcentrate = @SummeringConcentrate
                                                            , PV.AverageLivestock.GrassConsumption = @GrassConsumption
                                                        WHERE PV.AverageLivestock.DomainId = @DomainId
                                                        AND PV.AverageLivestock.Id = @Id;";

				// Null entries are skipped. For each record, the main row is updated, its
				// fertilizer links are reconciled against the database, and fortnight presences
				// are updated when requested. All these steps share connecthandler and
				// businessResult.
				foreach (AverageLivestock averageLivestock in averageLivestocks) {
					if (averageLivestock != null) {
						try {
							var quantityKeptDictionnary = new Dictionary<Guid, bool?>();

							using (var updateAverageLivestocksCommand = connecthandler.CreateSqlCommand(updateQuery)) {
								updateAverageLivestocksCommand.Parameters.Clear();
								updateAverageLivestocksCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@Quantity", averageLivestock.Quantity));
								updateAverageLivestocksCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@AttendanceTime", averageLivestock.AttendanceTime));
								updateAverageLivestocksCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@BuildingPresence", averageLivestock.BuildingPresence));
								updateAverageLivestocksCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@MeadowPresence", averageLivestock.MeadowPresence));
								updateAverageLivestocksCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@N", averageLivestock.N));
								updateAverageLivestocksCommand.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@NManageable", averageLivestock.NManageable));
								updateAverageLivestocksCommand.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@P", averageLivestock.P));
								updateAverageLivestocksCommand.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@K", averageLivestock.K));
								updateAverageLivestocksCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@AnimalCategoryId", averageLivestock.AnimalCategoryId));
								updateAverageLivestocksCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", averageLivestock.FarmId));
								updateAverageLivestocksCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", averageLivestock.HarvestYearId));
								updateAverageLivestocksCommand.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsNManageableUsed", averageLivestock.IsNManageableUsed));
								updateAverageLivestocksCommand.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsLocked", averageLivestock.IsLocked));
								updateAverageLivestocksCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@CourseTime", averageLivestock.CourseTime));
								updateAverageLivestocksCommand.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@MilkProduction", averageLivestock.MilkProduction));
								updateAverageLivestocksCommand.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@TotalConcentrate", averageLivestock.TotalConcentrate));
								// Unlike the insert, the update stores the entity's own
								// PotatoOrBeetFodder value.
								updateAverageLivestocksCommand.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@PotatoOrBeetFodder", averageLivestock.PotatoOrBeetFodder));
								updateAverageLivestocksCommand.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@FreeStall", averageLivestock.FreeStall));
								updateAverageLivestocksCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", averageLivestock.Id));
								updateAverageLivestocksCommand.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@AbsentUGB", averageLivestock.AbsentUGB));
								updateAverageLivestocksCommand.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@CourseTimeDay", averageLivestock.CourseTimeDay));
								updateAverageLivestocksCommand.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@MeadowPresenceDay", averageLivestock.MeadowPresenceDay));
								updateAverageLivestocksCommand.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@MeadowPresenceHour", averageLivestock.MeadowPresenceHour));
								updateAverageLivestocksCommand.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@AverageDailyGain", averageLivestock.AverageDailyGain));
								updateAverageLivestocksCommand.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@LiveWeight", averageLivestock.LiveWeight));
								updateAverageLivestocksCommand.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@AbsentDay", averageLivestock.AbsentDay));
								updateAverageLivestocksCommand.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@CourseTimeNumber", averageLivestock.CourseTimeNumber));
								updateAverageLivestocksCommand.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@MeadowPresenceNumber", averageLivestock.MeadowPresenceNumber));
								updateAverageLivestocksCommand.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@CustomFodderConsumption", averageLivestock.CustomFodderConsumption));
								updateAverageLivestocksCommand.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@SummeringNumber", averageLivestock.SummeringNumber));
								updateAverageLivestocksCommand.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@SummeringDay", averageLivestock.SummeringDays));
								updateAverageLivestocksCommand.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@SummeringConcentrate", averageLivestock.SummeringConcentrate));
								updateAverageLivestocksCommand.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@GrassConsumption", averageLivestock.GrassConsumption));
								if (averageLivestock.FertilizerProduction != FertilizerProductionKind.Undefined) {
									updateAverageLivestocksCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@FertilizerProductionKindId", (int) averageLivestock.FertilizerProduction));
								} else {
									updateAverageLivestocksCommand.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@FertilizerProductionKindId", null));
								}

								updateAverageLivestocksCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
								SyncSqlQueryService.UseContextInQuery(SyncConcept, updateAverageLivestocksCommand);
								// Zero affected rows means no row with this id exists in the
								// domain. A blocking NotExistError is attached to the record, and
								// the method still goes on to its fertilizer links; the violation
								// later keeps the scope from completing.
								if (updateAverageLivestocksCommand.ExecuteNonQuery() == 0) {
									businessResult.EntitiesRef[averageLivestock].Violations.Add(Lanlavik.Data.BusinessErrorKindsPV.EntityRef.NotExistError, Lanlavik.Data.BusinessViolationLevel.Blocking, "Common.Message.ErrorEntityNotExist");
								}
							}

							//Update averageLivestockFertilizers
							var dataBaseAverageLivestockFertilizers = LoadAverageLivestockFertilizers(new List<Guid>() { averageLivestock.Id }, connecthandler, businessResult);

							//Update or add
							foreach (AverageLivestockFertilizer averageLivestockFertilizer in averageLivestock.AverageLivestockFertilizers) {
								// Links are reconciled by FertilizerId. A link in both lists is
								// updated and removed from the database list, a link only on the
								// entity is added, and whatever remains in the database list is
								// deleted afterwards. Example: database {F1, F2} and entity {F2,
								// F3} update F2, add F3 and leave {F1} for deletion.
								AverageLivestockFertilizer dataBaseAverageLivestockFertilizer = dataBaseAverageLivestockFertilizers.Find(dataBaseAverageLivestockFertilizer => dataBaseAverageLivestockFertilizer.FertilizerId == averageLivestockFertilizer.FertilizerId);
								if (dataBaseAverageLivestockFertilizer != null) {
									//update
									AverageLivestockFertilizerCollection temporaryAverageLivestockFertilizers = new AverageLivestockFertilizerCollection();
									temporaryAverageLivestockFertilizers.Add(averageLivestockFertilizer);
									// Each matching link is updated through a one-element
									// collection, which rewrites only its Distribution.
									UpdateAverageLivestockFertilizers(temporaryAverageLivestockFertilizers, averageLivestock, connecthandler, businessResult);
									dataBaseAverageLivestockFertilizers.RemoveAll(dataBaseAverageLivestockFertilizer1 => dataBaseAverageLivestockFertilizer1.FertilizerId == averageLivestockFertilizer.FertilizerId);
								} else {
									//add
									EffluentStockFilter effluentStockFilter = new EffluentStockFilter();
									effluentStockFilter.FilterInfoLevels = averageLivestockFilter.FilterInfoLevels;
									AverageLivestockFertilizerCollection newAverageLivestockFertilizers = new AverageLivestockFertilizerCollection();
									newAverageLivestockFertilizers.Add(averageLivestockFertilizer);
									// This filter carries only the info levels, unlike the insert
									// path, which also sets source farm and harvest year.
									// AddAverageLivestockFertilizers takes farm and harvest year
									// from its explicit arguments, here the record's own.
									AddAverageLivestockFertilizers(effluentStockFilter, newAverageLivestockFertilizers, averageLivestock.Id, averageLivestock.FarmId, averageLivestock.HarvestYearId, connecthandler, businessResult);
								}
							}

							//Delete
							DeleteAverageLivestockFertilizers(new Lanlavik.PV.Common.BusinessFilter.FilterBase() { FilterInfoLevels = averageLivestockFilter.FilterInfoLevels }, dataBaseAverageLivestockFertilizers.Select(dataBaseAverageLivestockFertilizer => dataBaseAverageLivestockFertilizer.FertilizerId).ToList(), averageLivestock.Id, connecthandler, businessResult);
							UpdateEstimatedProduction(businessResult, connecthandler, quantityKeptDictionnary, new EffluentStockDalService());

							//Update fortnight meadow presences
							if (averageLivestockFilter.AverageLivestockInfoLevel.HasFlag(AverageLivestockInfoLevel.FortnightMeadowPresences)) {
								// Fortnight meadow presences are rewritten only when the info
								// level requests them, whereas AddAverageLivestocks always writes
								// them.
								FortnightMeadowPresenceDalService.Update(averageLivestock.FortnightMeadowPresences, averageLivestock.Id, connecthandler, businessResult);
							}
						} catch (SqlException sqlEx) {
							// A SqlException in any of the record's steps is analyzed against that
							// record and stops the loop; later records are not processed.
							new SqlDataExceptionHandlerAverageLivestock().Analyze(sqlEx, averageLivestock, businessResult);
							break;
						}
					}
				}

				// As with the insert, Complete requires an empty violation list, so a missing row
				// or a failed link operation rolls back every record in this call.
				if (!businessResult.HasViolations()) {
					transaction.Complete();
				}
			}
		}

		private static void UpdateEstimatedProduction(Lanlavik.Data.BusinessResult businessResult, Lanlavik.Progiciel.Data.Connect connect, Dictionary<Guid, bool?> quantityKeptDictionnary, EffluentStockDalService effluentStockDalService) {
			// UpdateEstimatedProduction is called for each key whose value is true, with null
			// treated like false, and the loop stops at the first call that leaves a violation.
			// Example: {A: true, B: null, C: true} updates A, skips B, and updates C only if A
			// left no violations.
			foreach (var item in quantityKeptDictionnary) {
				if (item.Value ?? false) {
					effluentStockDalService.UpdateEstimatedProduction(item.Key, connect, businessResult);
					if (businessResult.HasViolations()) {
						return;
					}
				}
			}
		}

		/// <summary>
		/// Updates AverageLivestocks to the database when AnimalCategory IsLocked or IsNManageableUsed has changed. 
		/// </summary>
		/// <param name="animalCategory">The animalCategory whose values are applied.</param>
		/// <param name="connect">Connect object ("null" will be replaced by a new Connect), !!! Attention : transaction are rolled back when exceptions occurs.</param>
		/// <returns>A BusinessResult holding the errors details.</returns>
		public static Lanlavik.Data.BusinessResult<Guid> UpdateAverageLikeStocksWithAnimalCat(Lanlavik.PV.Common.List.AnimalCategory.AnimalCategory animalCategory, Lanlavik.Data.ConnectBase connect) {
			ParameterHelper.CheckNullParameter(animalCategory, "animalCategory");

			Lanlavik.Data.BusinessResult<Guid> businessResult = new Lanlavik.Data.BusinessResult<Guid>();
			// The category's flags are pushed to every record of that category in the current
			// domain. The nutrient columns N, P, K and NManageable are overwritten only when the
			// category is locked. Example: IsLocked 1 sets all six columns; IsLocked 0 sets only
			// IsNManageableUsed and IsLocked.
			string updateQuery = @"UPDATE PV.AverageLivestock SET";

			// The trailing comma in the nutrient block depends on the IsNManageableUsed assignment
			// that always follows it.
			if (animalCategory.IsLocked == 1) {
				updateQuery += @"
                                            N = @N,
                                            P = @P,
                                            K = @K,
                                            NManageable = @NManageable,";
			}

			updateQuery += @"
                                        IsNManageableUsed = @IsNManageableUsed,
                                        IsLocked = @IsLocked
                                        WHERE AnimalCategoryId = @AnimalCategoryId
                                        AND DomainId = @DomainId";

			// Failures are collected through a DataAccessSession typed with the average-livestock
			// exception handler, on the ConnectBase handed in, rather than a TransactionScope.
			// dbSession.Complete is called only while the result is still successful.
			using (DataAccessSession<SqlDataExceptionHandlerAverageLivestock> dbSession = new DataAccessSession<SqlDataExceptionHandlerAverageLivestock>(connect, businessResult)) {
				using (Lanlavik.Data.SqlClient.DataAccessCommand updateAverageLivestocksCommand = dbSession.CreateSqlCommand(updateQuery)) {
					// This uses the same IsLocked test as the SQL text, so the four nutrient
					// parameters exist exactly when their placeholders do.
					if (animalCategory.IsLocked == 1) {
						updateAverageLivestocksCommand.SetParam("@N", animalCategory.N);
						updateAverageLivestocksCommand.SetParam("@P", animalCategory.P);
						updateAverageLivestocksCommand.SetParam("@K", animalCategory.K);
						updateAverageLivestocksCommand.SetParam("@NManageable", animalCategory.NManageable);
					}
					// Both flags are bound as plain ints, and the domain comes from
					// GetCurrentDomainId rather than CreateDomainIdParameter.
					updateAverageLivestocksCommand.SetParam("@IsNManageableUsed", (int) animalCategory.IsNManageableUsed);
					updateAverageLivestocksCommand.SetParam("@IsLocked", (int) animalCategory.IsLocked);
					updateAverageLivestocksCommand.SetParam("@AnimalCategoryId", animalCategory.Id);
					updateAverageLivestocksCommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
					updateAverageLivestocksCommand.ExecuteNonQuery();
				}

				if (businessResult.IsSuccess) {
					dbSession.Complete();
				}
			}

			return businessResult;
		}

		/// <summary>
		/// Deletes several AverageLivestock from the database. 
		/// </summary>
		/// <param name="averageLivestockFilter">Filter holder used to know the infoLevels of AverageLivestocks to delete.</param>
		/// <param name="averageLivestockIds">AverageLivestock to delete.</param>
		/// <param name="businessResult">A ref object used as a container for conflicts and errors details.</param>
		public void DeleteAverageLivestocks(AverageLivestockFilter averageLivestockFilter, List<Guid> averageLivestockIds, Lanlavik.Data.BusinessResult businessResult) {
			ParameterHelper.CheckNullParameter(averageLivestockIds, "averageLivestockIds");
			ParameterHelper.CheckNullParameter(averageLivestockFilter, "averageLivestockFilter");

			// Same masked sync check as the insert.
			SyncSqlQueryService.CheckSyncNullParameter((averageLivestockFilter.FilterInfoLevels & SyncSqlQueryService.SyncInfoLevel) == Lanlavik.PV.Common.BusinessFilter.FilterInfoLevels.SyncSession);

			if (businessResult == null) {
				businessResult = new Lanlavik.Data.BusinessResult();
			}

			String deleteQuery = String.Empty;
			string getAverageLivestockFertilizersQuery = String.Empty;

			//Si liste vide on ne fait pas l'appel base
			if (averageLivestockIds.Any()) {
				// An empty id list skips the database entirely. Otherwise a RequiresNew scope with
				// its own connection makes the deletion commit or roll back independently of the
				// caller.
				using (TransactionScope transaction = Lanlavik.Data.TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew)) {
					using Lanlavik.Progiciel.Data.Connect connecthandler = new Lanlavik.Progiciel.Data.Connect();
					try {
						connecthandler.Open();

						//Delete average livestock
						deleteQuery = @"   DELETE PV.AverageLivestock 
                                                                FROM PV.AverageLivestock 
                                                                WHERE PV.AverageLivestock.Id IN (SELECT Id FROM @AverageLivestockIds) 
                                                                AND DomainId = @DomainId;";

						//Delete average livestock fertilizers
						getAverageLivestockFertilizersQuery = @"  SELECT PV.AverageLivestock_Fertilizer.FertilizerId AS FertilizerId
                                                        FROM PV.AverageLivestock_Fertilizer
                                                        WHERE PV.AverageLivestock_Fertilizer.AverageLivestockId = @Id
                                                        AND PV.AverageLivestock_Fertilizer.DomainId = @DomainId;";

						// For each record, its fertilizer ids are read first and passed to
						// DeleteAverageLivestockFertilizers, then its fortnight presences are
						// deleted; the parent rows go last, in one statement. The order matters
						// because DeleteAverageLivestockFertilizers reads the parent's farm and
						// harvest year through GetFarmIdAndHarvestYearId, which finds nothing once
						// the parent row is gone.
						List<Guid> averageLivestockFertilizerIds = null;
						foreach (Guid averageLivestockId in averageLivestockIds) {
							using (var getAverageLivestockFertilizersCommand = connecthandler.CreateSqlCommand(getAverageLivestockFertilizersQuery)) {
								getAverageLivestockFertilizersCommand.Parameters.Clear();
								getAverageLivestockFertilizersCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
								getAverageLivestockFertilizersCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", averageLivestockId));
								using (var dataReader = getAverageLivestockFertilizersCommand.ExecuteReader()) {
									// The list is rebuilt for each record, so only that record's
									// fertilizer ids reach the delete call. A record without links
									// passes an empty list, which
									// DeleteAverageLivestockFertilizers does nothing with.
									averageLivestockFertilizerIds = new List<Guid>();
									while (dataReader.Read()) {
										averageLivestockFertilizerIds.Add(SqlQueryService.GetGuidFromDataReader(dataReader, "FertilizerId"));
									}
								}
							}

							// Deleting each link also lets the effluent stock logic refresh or
							// remove the matching stock, with its violations going into the shared
							// result.
							DeleteAverageLivestockFertilizers(new Lanlavik.PV.Common.BusinessFilter.FilterBase() { FilterInfoLevels = averageLivestockFilter.FilterInfoLevels }, averageLivestockFertilizerIds, averageLivestockId, connecthandler, businessResult);
							FortnightMeadowPresenceDalService.Delete(averageLivestockId, connecthandler, businessResult);
						}

						// One DELETE with a table-valued id list removes all parents. Ids not
						// found in the domain are simply not matched and raise no violation.
						using (var deleteAverageLivestocksCommand = connecthandler.CreateSqlCommand(deleteQuery)) {
							deleteAverageLivestocksCommand.Parameters.Clear();
							deleteAverageLivestocksCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
							deleteAverageLivestocksCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@AverageLivestockIds", averageLivestockIds));
							SyncSqlQueryService.UseContextInQuery(SyncConcept, deleteAverageLivestocksCommand);
							deleteAverageLivestocksCommand.ExecuteNonQuery();
						}

						if (!businessResult.HasViolations()) {
							transaction.Complete();
						}
					} catch (SqlException sqlEx) {
						// The SqlException is analyzed instead of rethrown, and Complete is never
						// reached, so the scope rolls back everything deleted so far.
						new SqlDataExceptionHandlerAverageLivestock().Analyze(sqlEx, businessResult);
					}
				}
			}
		}

		/// <summary>
		/// Deletes AverageLivestock from the database when harvestYear is deleted. 
		/// </summary>
		/// <param name="harvestYearIds">The harvestYearIds that delete AverageLivestock with.</param>
		/// <param name="connect">Connect object ("null" will be replaced by a new Connect), !!! Attention : transaction are rolled back when exceptions occurs.</param>
		/// <param name="businessResult">A ref object used as a container for conflicts and errors details.</param>
		public void DeleteAverageLivestocksFromHarvestYear(List<Guid> harvestYearIds, Lanlavik.Progiciel.Data.Connect connect, Lanlavik.Data.BusinessResult businessResult) {
			ParameterHelper.CheckNullParameter(harvestYearIds, "harvestYearIds");

			if (businessResult == null) {
				businessResult = new Lanlavik.Data.BusinessResult();
			}

			String deleteQuery = String.Empty;
			String deleteAverageLivestockFertilizerQuery = String.Empty;

			//Si liste vide on ne fait pas l'appel base
			if (harvestYearIds.Any()) {
				// Unlike DeleteAverageLivestocks, this method uses the caller's connect, takes its
				// scope option from it, and removes rows in bulk by harvest year instead of record
				// by record.
				using (TransactionScope transaction = Lanlavik.Data.TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect))) {
					Lanlavik.Progiciel.Data.Connect connecthandler = DalHelper.GetConnectLocal(connect);
					try {
						//Delete average livestock
						deleteQuery = @"   DELETE PV.AverageLivestock 
                                                                FROM PV.AverageLivestock 
                                                                WHERE PV.AverageLivestock.HarvestYearId IN (SELECT Id FROM @HarvestYearIds) 
                                                                AND PV.AverageLivestock.DomainId = @DomainId;";

						//Delete average livestock fertilizers
						deleteAverageLivestockFertilizerQuery = @" DELETE PV.AverageLivestock_Fertilizer
                                                                        FROM PV.AverageLivestock_Fertilizer
                                                                            INNER JOIN PV.AverageLivestock 
                                                                            ON PV.AverageLivestock_Fertilizer.AverageLivestockId = PV.AverageLivestock.Id
                                                                        WHERE PV.AverageLivestock.HarvestYearId IN (SELECT Id FROM @HarvestYearIds)
                                                                        AND PV.AverageLivestock.DomainId = @DomainId
                                                                        AND PV.AverageLivestock_Fertilizer.DomainId = @DomainId;";

						// Links are removed first, through a join on the parent table, which needs
						// the parent rows present; reversing the two commands would leave the join
						// empty and the links in place. This bulk path does not touch effluent
						// stocks or fortnight meadow presences.
						using (var deleteAverageLivestockFertilizerCommand = connecthandler.CreateSqlCommand(deleteAverageLivestockFertilizerQuery)) {
							deleteAverageLivestockFertilizerCommand.Parameters.Clear();
							deleteAverageLivestockFertilizerCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
							deleteAverageLivestockFertilizerCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@HarvestYearIds", harvestYearIds));
							deleteAverageLivestockFertilizerCommand.ExecuteNonQuery();
						}

						// The parent delete runs without SyncSqlQueryService.UseContextInQuery,
						// unlike the one in DeleteAverageLivestocks.
						using (var deleteAverageLivestocksCommand = connecthandler.CreateSqlCommand(deleteQuery)) {
							deleteAverageLivestocksCommand.Parameters.Clear();
							deleteAverageLivestocksCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
							deleteAverageLivestocksCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@HarvestYearIds", harvestYearIds));
							deleteAverageLivestocksCommand.ExecuteNonQuery();
						}

						if (!businessResult.HasViolations()) {
							transaction.Complete();
						}
					} catch (SqlException sqlEx) {
						new SqlDataExceptionHandlerAverageLivestock().Analyze(sqlEx, businessResult);

					} finally {
						// The handler is released in finally, whether the deletes succeeded, were
						// analyzed as SQL errors, or threw something else.
						DalHelper.DisposeConnectLocal(connecthandler, connect);
					}
				}
			}
		}

		/// <summary>
		/// Generates AverageLivestocks.
		/// </summary>
		/// <param name="defaultFilterSettings">Configuration of AverageLivestocks generation.</param>
		/// <param name="currentHarvestYearId">Current harvest year id.</param>
		/// <returns>A BusinessResult-wrapped collection of AverageLivestock.</returns>
		public Lanlavik.Data.BusinessResult<AverageLivestockCollection> GenerateAverageLivestocks(DefaultFilterSettings defaultFilterSettings, Guid currentHarvestYearId) {
			ParameterHelper.CheckNullParameter(defaultFilterSettings, "defaultFilterSettings");

			Lanlavik.Progiciel.Data.Connect connect = null;
			System.Transactions.TransactionScope transaction = null;

			//Get AverageLivestock for previous harvest year and last selected farm
			AverageLivestockFilter averageLivestockFilter = new AverageLivestockFilter();
			// The source records are those of the settings' farms and harvest year, the year being
			// copied from. currentHarvestYearId is the year they are copied into.
			averageLivestockFilter.DefaultFilterSettings = defaultFilterSettings;
			averageLivestockFilter.DefaultFilterSettings.FarmIds = defaultFilterSettings.FarmIds;
			//ATTENTION : Changement de comportement en 2.14.01 -> Harvest year pris dans le filtre
			averageLivestockFilter.SourceHarvestYearId = defaultFilterSettings.HarvestYearId;

			AnimalCategoryDalService animalCategoryDalService = new AnimalCategoryDalService();
			AnimalCategoryFilter animalCategoryFilter = new AnimalCategoryFilter();

			// The loaded records carry these info levels. The same filter later goes to
			// AddAverageLivestocks, where its FilterInfoLevels and SourceHarvestYearId are reused
			// for the fertilizer links.
			averageLivestockFilter.AverageLivestockInfoLevel = AverageLivestockInfoLevel.Quantity | AverageLivestockInfoLevel.Distribution | AverageLivestockInfoLevel.FortnightMeadowPresences;

			Lanlavik.Data.BusinessResult<LoadAverageLivestockResult> loadAverageLivestockResult = LoadAverageLivestocks(averageLivestockFilter);

			// If the load failed or found no records, no transaction is opened. The merged result
			// below then returns whatever collection was loaded, or null.
			if (!loadAverageLivestockResult.HasViolations() && loadAverageLivestockResult.Value.AverageLivestocks.IsNotNullOrEmpty()) {

				// Category ids from every source record are loaded in one lazy call, and its
				// violations go into the load result.
				List<Guid> animalCategoryIds = loadAverageLivestockResult.Value.AverageLivestocks.Select(item => item.AnimalCategoryId).ToList();
				animalCategoryFilter.LoadingLevel = LoadingLevel.Lazy;
				AnimalCategoryCollection animalCategories = animalCategoryDalService.LoadAnimalCategories(animalCategoryFilter, animalCategoryIds, loadAverageLivestockResult);

				// Inserts run in a new, independent scope, on a connection opened here and passed
				// to AddAverageLivestocks.
				using (transaction = Lanlavik.Data.TransactionScopeHelper.GetNewTransactionScope(System.Transactions.TransactionScopeOption.RequiresNew)) {
					using var connecthandler = connect = new Lanlavik.Progiciel.Data.Connect();
					connecthandler.Open();

					foreach (AverageLivestock item in loadAverageLivestockResult.Value.AverageLivestocks) {
						// Each copy gets a fresh Guid and the target harvest year before
						// insertion, so the records inserted and returned are new rows, not the
						// source ones.
						item.Id = Guid.NewGuid();
						item.HarvestYearId = currentHarvestYearId;

						// Category values override the copied ones. N and NManageable are replaced
						// only when not null, P and K always (null included), and both flags
						// always. Example: source N 12 and P 5, with category N null, P null and K
						// 3, gives N 12, P null and K 3. A record whose category was not found
						// keeps its copied values.
						Lanlavik.PV.Common.List.AnimalCategory.AnimalCategory animalCategory = animalCategories.FirstOrDefault(item2 => item2.Id == item.AnimalCategoryId);

						if (animalCategory != null) {
							if (animalCategory.N != null) {
								item.N = (decimal) animalCategory.N;
							}
							item.P = animalCategory.P;
							item.K = animalCategory.K;

							if (animalCategory.NManageable != null) {
								item.NManageable = animalCategory.NManageable;
							}

							item.IsNManageableUsed = animalCategory.IsNManageableUsed;
							item.IsLocked = animalCategory.IsLocked;

						}
					}

					// AddAverageLivestocks gets this open connection and uses the load result as
					// its violation container. Insert errors therefore land in the result merged
					// below.
					AddAverageLivestocks(averageLivestockFilter, loadAverageLivestockResult.Value.AverageLivestocks, connecthandler, loadAverageLivestockResult);

					if (!loadAverageLivestockResult.HasViolations()) {
						transaction.Complete();
					}
				}
			}
			// The returned result merges every violation from the load, the category lookup and
			// the insert. Its Value is the modified collection even when the insert was not
			// committed.
			Lanlavik.Data.BusinessResult<AverageLivestockCollection> generateAverageLivestocks = new Lanlavik.Data.BusinessResult<AverageLivestockCollection>();

			generateAverageLivestocks.Merge(loadAverageLivestockResult);

			if (loadAverageLivestockResult.Value != null) {
				generateAverageLivestocks.Value = loadAverageLivestockResult.Value.AverageLivestocks;
			}

			return generateAverageLivestocks;
		}

		/// <summary>
		/// Adds AverageLivestockFertilizers to the database. 
		/// </summary>
		/// <param name="filter">Filter holder.</param>
		/// <param name="averageLivestockFertilizers">Effluents fertilizer to add.</param>
		/// <param name="averageLivestockId">Id of the AverageLivestock to add AverageLivestockFertilizer for.</param>
		/// <param name="farmId">Farm id of farm associated with effluents quantity and unit.</param>
		/// <param name="harvestYearId">Harvest year id id of harvest year associated with effluents quantity and unit.</param>
		/// <param name="connect">Connect object ("null" will be replaced by a new Connect), !!! Attention : transaction are rolled back when exceptions occurs.</param>
		/// <param name="businessResult">A ref object used as a container for conflicts and errors details.</param>	
		private void AddAverageLivestockFertilizers(EffluentStockFilter filter, AverageLivestockFertilizerCollection averageLivestockFertilizers, Guid averageLivestockId, Guid farmId, Guid harvestYearId, Lanlavik.Progiciel.Data.Connect connect, Lanlavik.Data.BusinessResult businessResult) {
			ParameterHelper.CheckNullParameter(averageLivestockFertilizers, "averageLivestockFertilizers");
			ParameterHelper.CheckNullParameter(averageLivestockId, "averageLivestockId");
			ParameterHelper.CheckNullParameter(farmId, "farmId");
			ParameterHelper.CheckNullParameter(harvestYearId, "harvestYearId");
			ParameterHelper.CheckNullParameter(filter, "filter");

			SyncSqlQueryService.CheckSyncNullParameter((filter.FilterInfoLevels & SyncSqlQueryService.SyncInfoLevel) == Lanlavik.PV.Common.BusinessFilter.FilterInfoLevels.SyncSession);

			if (businessResult == null) {
				businessResult = new Lanlavik.Data.BusinessResult();
			}

			// These holders are declared outside the loop, so their values carry from one
			// fertilizer to the next. updateRequired and the comparison result are cleared only
			// after they trigger an update, and effluentStockId keeps the last stock id assigned.
			EffluentStock effluentStockToAdd = null;
			EffluentStock existingEffluentStock = null;
			EffluentStockCollection loadEffluentStockResults = null;
			bool? hasCorrectEstimatedProduction = null;
			bool? compareCalculatedProductionToEstimatedProductionResult = null;
			bool updateRequired = false;
			Guid effluentStockId = Guid.Empty;

			using (TransactionScope transaction = Lanlavik.Data.TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect))) {
				Lanlavik.Progiciel.Data.Connect connecthandler = DalHelper.GetConnectLocal(connect);

				// Each link row stores the record id, fertilizer id, distribution and domain.
				// Distribution is the only value UpdateAverageLivestockFertilizers later changes.
				String addAverageLivestockFertilizerQuery = @"
INSERT INTO PV.AverageLivestock_Fertilizer (PV.AverageLivestock_Fertilizer.AverageLivestockId,
                                            PV.AverageLivestock_Fertilizer.FertilizerId,
                                            PV.AverageLivestock_Fertilizer.Distribution,
                                            PV.AverageLivestock_Fertilizer.DomainId)
VALUES (@AverageLivestockId,
        @FertilizerId,
        @Distribution,
        @DomainId);";
				try {
					EffluentStockRuleService effluentStockRuleService = new EffluentStockRuleService();
					EffluentStockDalService effluentStockDalService = new EffluentStockDalService();
					foreach (AverageLivestockFertilizer averageLivestockFertilizer in averageLivestockFertilizers) {
						// Null links and links without a FertilizerId are skipped without a
						// violation.
						if (averageLivestockFertilizer != null && !averageLivestockFertilizer.FertilizerId.IsNullOrEmpty()) {
							try {
								//Manage effluent first
								if (filter.FilterInfoLevels != Lanlavik.PV.Common.BusinessFilter.FilterInfoLevels.SyncSession) {
									// The existence check has three outcomes. Null leaves stocks
									// alone. False leads to creating a stock for this fertilizer,
									// farm and harvest year. True leads to comparing the existing
									// stock's productions, if the fertilizer is already linked to
									// records of that farm and year.
									hasCorrectEstimatedProduction = effluentStockRuleService.CheckEffluentStockExistence(new EffluentStock() { FertilizerId = averageLivestockFertilizer.FertilizerId, FarmId = farmId, HarvestYearId = harvestYearId }, connecthandler, businessResult);
									if (!businessResult.HasViolations() && hasCorrectEstimatedProduction != null) {
										if (!(bool) hasCorrectEstimatedProduction) {
											// Le CalculatedProduction dans PV.Effluent_Stock n'est pas à jour : 
											// Si on ne met pas à jour le CalculatedProduction dans PV.Effluent_Stock ,
											// ce dernier se met à jour lors de la première sortie de la pop up, 
											// donc lors la première sortie de la pop up, si la qtté à épandre change un contrôle 
											// va lister toutes les lignes PV.Effluent_Stock pour voir si il y a du CalculatedProduction à faire 
											// et de ce fait  des EffluentStock à mettre à jour, on aura un time out 
											// si il y a énormement d'EffluentStock car le contrôle le check uniquement. 
											// Il faut le faire à la création de l'EffluentStock.

											//Create EffluentStock
											effluentStockToAdd = new EffluentStock();
											// The new stock starts from default values with 0m
											// passed in, then gets the fertilizer and the stock
											// carried over from the previous harvest year. It is
											// added with a null connect, which the parameter docs
											// describe as replaced by a new Connect.
											// updateRequired schedules UpdateEstimatedProduction
											// for after the link insert below.
											EffluentStockRule.InitializeDefaultValues(effluentStockToAdd, harvestYearId, farmId, 0m);
											effluentStockToAdd.FertilizerId = averageLivestockFertilizer.FertilizerId;
											effluentStockToAdd.PreviousHarvestYearStock = effluentStockDalService.GetPreviousHarvestYearStock(averageLivestockFertilizer.FertilizerId, farmId, harvestYearId, connecthandler, businessResult);
											if (!businessResult.HasViolations()) {
												effluentStockDalService.AddEffluentStocks(new EffluentStockFilter() { FilterInfoLevels = filter.FilterInfoLevels }, new EffluentStockCollection { effluentStockToAdd }, null, businessResult);
											}
											effluentStockId = effluentStockToAdd.Id;
											updateRequired = true;
										} else {
											//Compare Estimated Production
											bool? result = new AverageLivestockRuleService().CheckAverageLivestockFertilizerExistence(averageLivestockFertilizer.FertilizerId, farmId, harvestYearId, connecthandler, businessResult);
											if (!businessResult.HasViolations() && result != null && (bool) result) {
												EffluentStockFilter filterForLoadEffluentStock = new EffluentStockFilter() {
													DefaultFilterSettings = new DefaultFilterSettings() {
														HarvestYearId = harvestYearId,
														FarmIds = new List<Guid> { farmId }
													},
													FilterInfoLevels = Lanlavik.PV.Common.BusinessFilter.FilterInfoLevels.Normal
												};

												// Under a sync filter, the shared sync context is
												// switched to Full loading mode just for this stock
												// lookup and set back to Normal right after it.
												if ((filter.FilterInfoLevels & SyncSqlQueryService.SyncInfoLevel) == SyncSqlQueryService.SyncInfoLevel) {
													SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.Full;
												}

												//Got effluentStockId
												loadEffluentStockResults = effluentStockDalService.LoadEffluentStocks(filterForLoadEffluentStock, averageLivestockFertilizer.FertilizerId, connecthandler, businessResult);
												//If we found the effluent, we got the Id
												if (loadEffluentStockResults != null) {
													// The first stock returned for this farm, harvest
													// year and fertilizer supplies effluentStockId; if
													// none is returned, effluentStockId is left
													// unchanged.
													existingEffluentStock = loadEffluentStockResults.FirstOrDefault();
													if (existingEffluentStock != null) {
														effluentStockId = existingEffluentStock.Id;
													}
												}

												if ((filter.FilterInfoLevels & SyncSqlQueryService.SyncInfoLevel) == SyncSqlQueryService.SyncInfoLevel) {
													SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.Normal;
												}

												// A true comparison result triggers
												// UpdateEstimatedProduction once the link row has
												// been inserted.
												compareCalculatedProductionToEstimatedProductionResult = effluentStockDalService.CompareCalculatedProductionToEstimatedProduction(effluentStockId, connecthandler, businessResult);
											}
										}
									}
								}

								// The link row is inserted for every link that was not skipped,
								// after any stock creation, so the stock already exists when its
								// estimated production is updated below.
								using (var addAverageLivestockFertilizersCommand = connecthandler.CreateSqlCommand(addAverageLivestockFertilizerQuery)) {
									addAverageLivestockFertilizersCommand.Parameters.Clear();
									addAverageLivestockFertilizersCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@AverageLivestockId", averageLivestockId));
									addAverageLivestockFertilizersCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FertilizerId", averageLivestockFertilizer.FertilizerId));
									addAverageLivestockFertilizersCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@Distribution", averageLivestockFertilizer.Distribution));
									addAverageLivestockFertilizersCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
									addAverageLivestockFertilizersCommand.ExecuteNonQuery();
								}

								//Description of the following if :
								//updateRequired => créatio d'effluentStock
								//compareCalculatedProductionToEstimatedProductionResult => différence entre le CalculatedProduction et l'EstimatedPrduction
								if (updateRequired || (compareCalculatedProductionToEstimatedProductionResult != null && (bool) compareCalculatedProductionToEstimatedProductionResult)) {
									// Both flags are cleared after the update, so the next
									// fertilizer starts with no pending update unless its own
									// checks set one.
									effluentStockDalService.UpdateEstimatedProduction(effluentStockId, connecthandler, businessResult);
									compareCalculatedProductionToEstimatedProductionResult = null;
									updateRequired = false;
								}

							} catch (SqlException sqlEx) {
								// A SqlException for one link is analyzed against that link and
								// stops the loop; the remaining links are not inserted.
								new SqlDataExceptionHandlerAverageLivestockFertilizer().Analyze(sqlEx, averageLivestockFertilizer, businessResult);
								break;
							}
						}
					}

					//EffluentStockSynthesis
					businessResult.Merge(EffluentStockSynthesisDalService.TryInitialize(farmId, harvestYearId, connecthandler));
					if (!businessResult.HasViolations()) {
						transaction.Complete();
					}
				} finally {
					// The handler goes back through DisposeConnectLocal with the caller's connect,
					// including when a non-SQL exception leaves the method.
					DalHelper.DisposeConnectLocal(connecthandler, connect);
				}
			}
		}

		/// <summary>
		/// Loads AverageLivestockFertilizers from the database.
		/// </summary>
		/// <param name="averageLivestockIds">Ids AverageLivestock to load AverageLivestockFertilizers for.</param>
		/// <param name="connect">Connect object ("null" will be replaced by a new Connect), !!! Attention : transaction are rolled back when exceptions occurs.</param>
		/// <param name="businessResult">A ref object used as a container for conflicts and errors details.</param>
		/// <returns>AverageLivestockFertilizerCollection</returns>
		private AverageLivestockFertilizerCollection LoadAverageLivestockFertilizers(List<Guid> averageLivestockIds, Lanlavik.Progiciel.Data.Connect connect, Lanlavik.Data.BusinessResult businessResult) {
			ParameterHelper.CheckNullParameter(averageLivestockIds, "averageLivestockIds");

			if (businessResult == null) {
				businessResult = new Lanlavik.Data.BusinessResult();
			}

			String getEffluentQuery = String.Empty;

			Lanlavik.Progiciel.Data.Connect connecthandler = DalHelper.GetConnectLocal(connect);

			AverageLivestockFertilizerCollection loadEffluentResults = null;
			AverageLivestockFertilizer averageLivestockFertilizer = null;

			using (TransactionScope transaction = Lanlavik.Data.TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect))) {
				try {
					// The inner join on PV.Fertilizer drops links whose fertilizer row is missing,
					// and it supplies the fertilizer's FarmGroupId, which may be NULL. Rows carry
					// no livestock id, so callers pass one id at a time when they need a list per
					// record.
					getEffluentQuery = @"   SELECT  PV.AverageLivestock_Fertilizer.FertilizerId AS FertilizerId
                                                                        , PV.AverageLivestock_Fertilizer.Distribution AS Distribution
                                                                        , PV.Fertilizer.FarmGroupId
                                                                FROM PV.AverageLivestock_Fertilizer
                                                                    INNER JOIN PV.Fertilizer
                                                                    ON PV.AverageLivestock_Fertilizer.FertilizerId = PV.Fertilizer.FertilizerId
                                                                WHERE PV.AverageLivestock_Fertilizer.AverageLivestockId IN (SELECT Id FROM @AverageLivestockIds)
                                                                AND PV.AverageLivestock_Fertilizer.DomainId = @DomainId;";

					using (var loadEffluentCommand = connecthandler.CreateSqlCommand(getEffluentQuery)) {
						loadEffluentCommand.Parameters.Clear();
						loadEffluentCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
						loadEffluentCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@AverageLivestockIds", averageLivestockIds));

						using (var dataReader = loadEffluentCommand.ExecuteReader()) {
							// An empty collection means the record has no links. Null is returned
							// only when a SqlException was caught.
							loadEffluentResults = new AverageLivestockFertilizerCollection();
							while (dataReader.Read()) {

								averageLivestockFertilizer = new AverageLivestockFertilizer();
								averageLivestockFertilizer.FertilizerId = SqlQueryService.GetGuidFromDataReader(dataReader, "FertilizerId");
								averageLivestockFertilizer.Distribution = SqlQueryService.GetDecimalFromDataReader(dataReader, "Distribution");
								averageLivestockFertilizer.FarmGroupId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "FarmGroupId");

								loadEffluentResults.Add(averageLivestockFertilizer);
							}
						}
					}

					if (!businessResult.HasViolations()) {
						transaction.Complete();
					}
				} catch (SqlException sqlEx) {
					new SqlDataExceptionHandlerAverageLivestockFertilizer().Analyze(sqlEx, businessResult);
					// Returning null here skips transaction.Complete, and the finally block still
					// releases the handler.
					return null;
				} finally {
					DalHelper.DisposeConnectLocal(connecthandler, connect);
				}
			}
			return loadEffluentResults;
		}

		/// <summary>
		/// Updates AverageLivestockFertilizers to the database. 
		/// </summary>
		/// <param name="averageLivestockFertilizers">AverageLivestockFertilizer to update.</param>
		/// <param name="averageLivestock">The average livestock to update the average livestock fertilizer.</param>
		/// <param name="connect">Connect object ("null" will be replaced by a new Connect), !!! Attention : transaction are rolled back when exceptions occurs.</param>
		/// <param name="businessResult">A ref object used as a container for conflicts and errors details.</param>	
		private void UpdateAverageLivestockFertilizers(AverageLivestockFertilizerCollection averageLivestockFertilizers, AverageLivestock averageLivestock, Lanlavik.Progiciel.Data.Connect connect, Lanlavik.Data.BusinessResult businessResult) {
			ParameterHelper.CheckNullParameter(averageLivestockFertilizers, "averageLivestockFertilizers");
			ParameterHelper.CheckNullParameter(averageLivestock, "averageLivestock");

			if (businessResult == null) {
				businessResult = new Lanlavik.Data.BusinessResult();
			}

			var addAverageLivestockFertilizerQuery = String.Empty;
			Lanlavik.Progiciel.Data.Connect connecthandler = null;

			using (TransactionScope tst = Lanlavik.Data.TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect))) {
				connecthandler = DalHelper.GetConnectLocal(connect);
				try {
					// Only Distribution is rewritten, with the row matched on fertilizer, record
					// and domain.
					addAverageLivestockFertilizerQuery = @" UPDATE  PV.AverageLivestock_Fertilizer
                                                                SET PV.AverageLivestock_Fertilizer.Distribution = @Distribution
                                                                WHERE PV.AverageLivestock_Fertilizer.FertilizerId = @FertilizerId
                                                                AND PV.AverageLivestock_Fertilizer.AverageLivestockId = @AverageLivestockId
                                                                AND PV.AverageLivestock_Fertilizer.DomainId = @DomainId;";
					foreach (AverageLivestockFertilizer averageLivestockFertilizer in averageLivestockFertilizers) {

						try {
							using (var updateAverageLivestockFertilizersCommand = connecthandler.CreateSqlCommand(addAverageLivestockFertilizerQuery)) {
								updateAverageLivestockFertilizersCommand.Parameters.Clear();
								updateAverageLivestockFertilizersCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
								updateAverageLivestockFertilizersCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@Distribution", averageLivestockFertilizer.Distribution));
								updateAverageLivestockFertilizersCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@AverageLivestockId", averageLivestock.Id));
								updateAverageLivestockFertilizersCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FertilizerId", averageLivestockFertilizer.FertilizerId));

								// Zero rows means the link does not exist. A blocking violation is
								// attached to that link, and it stops the enclosing update from
								// completing as well.
								if (updateAverageLivestockFertilizersCommand.ExecuteNonQuery() == 0) {
									businessResult.EntitiesRef[averageLivestockFertilizer].Violations.Add(Lanlavik.Data.BusinessErrorKindsPV.EntityRef.NotExistError, Lanlavik.Data.BusinessViolationLevel.Blocking, "Common.Message.ErrorEntityNotExist");
								}
							}

						} catch (SqlException sqlEx) {
							// A SqlException is analyzed against the failing link and stops the
							// loop; later links keep their old distribution.
							new SqlDataExceptionHandlerAverageLivestockFertilizer().Analyze(sqlEx, averageLivestockFertilizer, businessResult);
							break;
						}
					}

					if (!businessResult.HasViolations()) {
						tst.Complete();
					}
				} finally {
					DalHelper.DisposeConnectLocal(connecthandler, connect);
				}
			}
		}

		/// <summary>
		/// Delete AverageLivestockFertilizers from the database. 
		/// </summary>
		/// <param name="filter">Filter holder.</param>
		/// <param name="ids">If of AverageLivestockFertilizer to delete.</param>
		/// <param name="averageLivestockId">Effluent id to delete AverageLivestockFertilizer for.</param>
		/// <param name="connect">Connect object ("null" will be replaced by a new Connect), !!! Attention : transaction are rolled back when exceptions occurs.</param>
		/// <param name="businessResult">A ref object used as a container for conflicts and errors details.</param>
		private void DeleteAverageLivestockFertilizers(FilterBase filter, List<Guid> ids, Guid averageLivestockId, Lanlavik.Progiciel.Data.Connect connect, Lanlavik.Data.BusinessResult businessResult) {
			ParameterHelper.CheckNullParameter(ids, "ids");
			ParameterHelper.CheckNullParameter(averageLivestockId, "averageLivestockId");
			ParameterHelper.CheckNullParameter(filter, "filter");

			SyncSqlQueryService.CheckSyncNullParameter((filter.FilterInfoLevels & SyncSqlQueryService.SyncInfoLevel) == Lanlavik.PV.Common.BusinessFilter.FilterInfoLevels.SyncSession);

			if (businessResult == null) {
				businessResult = new Lanlavik.Data.BusinessResult();
			}

			String deleteQuery = String.Empty;

			Lanlavik.Progiciel.Data.Connect connecthandler = null;

			bool? hasCorrectEstimatedProduction = null;
			bool? compareCalculatedProductionToEstimatedProduction = null;
			EffluentStock effluentStockToDelete = null;
			EffluentStockCollection loadEffluentStockResults = null;

			// An empty id list skips the database entirely, including the parent lookup.
			if (ids.Any()) {
				System.Guid farmId;
				System.Guid harvestYearId;

				using (TransactionScope tst = Lanlavik.Data.TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect))) {
					connecthandler = DalHelper.GetConnectLocal(connect);
					try {
						//Delete average livestock fertilizer
						deleteQuery = @" DELETE PV.AverageLivestock_Fertilizer
                                                                    FROM PV.AverageLivestock_Fertilizer
                                                                    WHERE PV.AverageLivestock_Fertilizer.FertilizerId = @FertilizerId
                                                                    AND PV.AverageLivestock_Fertilizer.AverageLivestockId = @AverageLivestockId
                                                                    AND PV.AverageLivestock_Fertilizer.DomainId = @DomainId;";

						// The parent's farm and harvest year are read once for all links. If the
						// parent row is missing, both come back as Guid.Empty, and the stock
						// lookups below search with those values.
						GetFarmIdAndHarvestYearId(averageLivestockId, connecthandler, out farmId, out harvestYearId, businessResult);

						// For each fertilizer, the code finds its effluent stock, compares
						// productions while the link still exists, deletes the link, then asks
						// whether other records of the same farm and year still use the
						// fertilizer. If they do and the comparison was true, the stock's
						// estimated production is refreshed; if none do, the stock is deleted.
						foreach (Guid id in ids) {
							try {
								//Manage Effluent
								//Select effluentStock by FertilizerId, FarmId and HarvestYearId
								EffluentStockFilter filterForLoadEffluentStock = new EffluentStockFilter() {
									DefaultFilterSettings = new DefaultFilterSettings() {
										HarvestYearId = harvestYearId,
										FarmIds = new List<Guid> { farmId }
									},
									FilterInfoLevels = Lanlavik.PV.Common.BusinessFilter.FilterInfoLevels.Normal
								};

								if ((filter.FilterInfoLevels & SyncSqlQueryService.SyncInfoLevel) == SyncSqlQueryService.SyncInfoLevel) {
									SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.Full;
								}

								loadEffluentStockResults = new EffluentStockDalService().LoadEffluentStocks(filterForLoadEffluentStock, id, connecthandler, businessResult);

								if (loadEffluentStockResults != null) {
									effluentStockToDelete = loadEffluentStockResults.FirstOrDefault();
								}

								if ((filter.FilterInfoLevels & SyncSqlQueryService.SyncInfoLevel) == SyncSqlQueryService.SyncInfoLevel) {
									SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.Normal;
								}

								if (effluentStockToDelete != null) {
									// The comparison runs before the link is removed, so it
									// reflects the state that still includes this record's link.
									compareCalculatedProductionToEstimatedProduction = new EffluentStockDalService().CompareCalculatedProductionToEstimatedProduction(effluentStockToDelete.Id, connecthandler, businessResult);
								}

								using (var deleteAverageLivestockFertilizerCommand = connecthandler.CreateSqlCommand(deleteQuery)) {
									deleteAverageLivestockFertilizerCommand.Parameters.Clear();
									deleteAverageLivestockFertilizerCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
									deleteAverageLivestockFertilizerCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FertilizerId", id));
									deleteAverageLivestockFertilizerCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@AverageLivestockId", averageLivestockId));
									deleteAverageLivestockFertilizerCommand.ExecuteNonQuery();
								}

								//Manage Effluent
								//Check if remove is necessary
								hasCorrectEstimatedProduction = new AverageLivestockRuleService().CheckAverageLivestockFertilizerExistence(id, farmId, harvestYearId, connecthandler, businessResult);

								if (!businessResult.HasViolations() && hasCorrectEstimatedProduction != null) {
									if ((bool) hasCorrectEstimatedProduction) {
										//Check if estimatedProduction = calculatedProduction
										if (compareCalculatedProductionToEstimatedProduction != null && (bool) compareCalculatedProductionToEstimatedProduction
										   && effluentStockToDelete != null) {
											//Update estimatedProduction with calculatedProduction
											new EffluentStockDalService().UpdateEstimatedProduction(effluentStockToDelete.Id, connecthandler, businessResult);
											compareCalculatedProductionToEstimatedProduction = null;
										}

									} else {
										if (effluentStockToDelete != null) {
											// The stock is deleted with a filter carrying the
											// caller's info levels, on the same connection and
											// result.
											new EffluentStockDalService().DeleteEffluentStocks(new EffluentStockFilter() { FilterInfoLevels = filter.FilterInfoLevels }, new List<Guid>() { effluentStockToDelete.Id }, connecthandler, businessResult);
										}
									}
								} else {
									// A null answer or any violation stops the loop, leaving later
									// links in place. With a violation recorded, Complete is
									// skipped as well.
									break;
								}
							} catch (SqlException sqlEx) {
								new SqlDataExceptionHandlerAverageLivestockFertilizer().Analyze(sqlEx, businessResult);
								// A SqlException is analyzed without tying it to a specific link,
								// and the loop stops.
								break;
							}
						}

						if (!businessResult.HasViolations()) {
							tst.Complete();
						}
					} finally {
						DalHelper.DisposeConnectLocal(connecthandler, connect);
					}
				}
			}
		}

		/// <summary>
		/// Gets the FarmIds associated to an averageLivestockId. 
		/// </summary>
		/// <param name="averageLivestockId">AverageLivestock id to search FarmId for.</param>
		/// <param name="connect">Connect object ("null" will be replaced by a new Connect), !!! Attention : transaction are rolled back when exceptions occurs.</param>
		/// <param name="farmId">The Farm Id</param>
		/// <param name="harvestYearId">The HarvestYearId</param>
		/// <param name="businessResult">A ref object used as a container for conflicts and errors details.</param>
		private void GetFarmIdAndHarvestYearId(Guid averageLivestockId, Lanlavik.Progiciel.Data.Connect connect, out System.Guid farmId, out System.Guid harvestYearId, Lanlavik.Data.BusinessResult businessResult) {
			ParameterHelper.CheckNullParameter(averageLivestockId, "averageLivestockId");

			if (businessResult == null) {
				businessResult = new Lanlavik.Data.BusinessResult();
			}

			// Both outputs start as Guid.Empty and stay that way when no row matches. The loop
			// keeps the values of the last row read.
			farmId = System.Guid.Empty;
			harvestYearId = System.Guid.Empty;
			String getAverageLivestockFarmIdQuery = String.Empty;

			// No transaction scope is opened here; the read runs on the connection GetConnectLocal
			// supplies. A SqlException is analyzed with the fertilizer handler, and the outputs
			// keep whatever was read before the failure.
			Lanlavik.Progiciel.Data.Connect connecthandler = DalHelper.GetConnectLocal(connect);
			try {
				//Get affected FarmIds for AverageLivestockId
				getAverageLivestockFarmIdQuery = @" SELECT  PV.AverageLivestock.FarmId AS FarmId
                                                        , PV.AverageLivestock.HarvestYearId AS HarvestYearId
                                                FROM PV.AverageLivestock
                                                WHERE PV.AverageLivestock.Id = @AverageLivestockId
                                                AND PV.AverageLivestock.DomainId = @DomainId;";

				using (var getAverageLivestockFarmIdsCommand = connecthandler.CreateSqlCommand(getAverageLivestockFarmIdQuery)) {
					getAverageLivestockFarmIdsCommand.Parameters.Clear();
					getAverageLivestockFarmIdsCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
					getAverageLivestockFarmIdsCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@AverageLivestockId", averageLivestockId));

					using (var dataReader = getAverageLivestockFarmIdsCommand.ExecuteReader()) {
						while (dataReader.Read()) {
							farmId = SqlQueryService.GetGuidFromDataReader(dataReader, "FarmId");
							harvestYearId = SqlQueryService.GetGuidFromDataReader(dataReader, "HarvestYearId");
						}
					}
				}

			} catch (SqlException sqlEx) {
				new SqlDataExceptionHandlerAverageLivestockFertilizer().Analyze(sqlEx, businessResult);
			} finally {
				DalHelper.DisposeConnectLocal(connecthandler, connect);
			}
		}
	}
}
