/*
 * Writes action data back to the database: it updates each action's PV.Action row or locks it for
 * sync, merges weather rows through a table-valued parameter, hides actions by id, and rebuilds
 * per-plot supply and harvest rows when several users share an action. UpdateActionDescriptions
 * and UpdateActionsWeathers run inside one data-access session on the caller's Connect and
 * complete it only when the BusinessResult is still successful. The multi-user path goes from
 * UpdateProdFactsInMultiUsers to UpdateActionSupportProdFactInMultiUsers, then to equipments,
 * thirds, supplies and harvests in that order, stopping as soon as the shared result fails. The
 * supply and harvest steps add the flag of the part they rebuilt to actionInfoLevels, which is
 * carried back out by ref or by return value.
 */
using System.Data;
using System.Transactions;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common.Sync;
using Microsoft.Data.SqlClient;

using ICD = Lanlavik.PV.Common.DalTools;
using ICA = Lanlavik.PV.Common.Action;
using ICPU = Lanlavik.PV.Common.List.Unit;
using IDS = Lanlavik.Data.SqlClient;

namespace Lanlavik.PV.Core.Action
{
	// Inside the namespace, so that IC names Lanlavik.PV.Common and not the namespace Lanlavik.IC.
	using IC = Lanlavik.PV.Common;

	/// <summary>
	/// Service d'accès aux données des actions.
	/// </summary>
	public partial class ActionDalService
	{

		#region Private Methods

		/// <summary>
		/// Mise à jour des descriptions d'actions 
		/// </summary>
		/// <param name="actions">Collection d'action à sauvegarder</param>
		/// <param name="actionInfoLevels">Niveau d'information qui spécifient le traitement de l'état</param>
		/// <param name="connect">Connexion en cours</param>
		/// <param name="actionFilter">filtre de sélection des actions</param>
		/// <param name="unitConversions">dictionnaire des conversions d'unités</param>
		/// <param name="drenchVolumeUnitId">l'ID l'unite du volume arrosé</param>
		/// <returns>Résultat associé</returns>
		private BusinessResult UpdateActionDescriptions(ICA.ActionCollection actions, ICA.ActionInfoLevels actionInfoLevels, ICA.ActionFilter actionFilter, Connect connect, Dictionary<Guid, decimal> unitConversions, Guid drenchVolumeUnitId)
		{
			// The result starts successful, so an empty collection returns it at once without
			// opening a session.
			BusinessResult businessResult = new BusinessResult();
			if (!actions.Any())
			{
				return businessResult;
			}

			// Every update and lock in the loop runs in this single session, tied to the caller's
			// connection and to businessResult, so violations recorded here decide whether the
			// session is completed at the end.
			using (ICD.DataAccessSession<ICD.SqlDataExceptionHandler<object>> session = new ICD.DataAccessSession<ICD.SqlDataExceptionHandler<object>>(connect, businessResult))
			{
				foreach (ICA.Action action in (List<ICA.Action>)actions)
				{
					// interruption si au moins une erreur fatale
					if (!businessResult.IsSuccess)
					{
						break;
					}

					// Any violation of kind EntityRef.NotExistError already in the result also
					// ends the loop, even while IsSuccess is still true; the remaining actions are
					// then neither updated nor locked.
					BusinessViolationCollection columnsNotFound = businessResult.AllViolations(BusinessErrorKindsPV.EntityRef.NotExistError);
					if (columnsNotFound != null && columnsNotFound.Any())
					{
						break;
					}

					// The row UPDATE runs only when the filter asks for RemoveTraceabilityLog or
					// the info levels carry SkipUnlock. With a null filter and no SkipUnlock,
					// neither this block nor the lock block below runs, so the action is skipped.
					if ((actionFilter != null && actionFilter.FilterInfoLevels == IC.BusinessFilter.FilterInfoLevels.RemoveTraceabilityLog) || (actionInfoLevels & ICA.ActionInfoLevels.SkipUnlock) == ICA.ActionInfoLevels.SkipUnlock)
					{
						// The StartTime and FinishTime assignments are added to the statement only
						// when a filter exists and IsActionTimeExcluded is false; with a null
						// filter those columns keep their stored values. Only this fixed text is
						// interpolated, and the values are still sent as parameters.
						string sqlRequest =
							$@"
UPDATE PV.Action
SET
    PV.Action.ActionStatusId = @ActionStatusId,
    PV.Action.MotivationId = @MotivationId,
    PV.Action.EfficiencyId = @EfficiencyId,
    PV.Action.HarvestYearId = @HarvestYearId,
    PV.Action.OperationId = @OperationId,
    PV.Action.StartingDate = @StartingDate,
    PV.Action.EndingDate = @EndingDate,
    PV.Action.Duration = @Duration,
    PV.Action.MotivationComment = @MotivationComment,
    PV.Action.FarmGroupId = @FarmGroupId,
    PV.Action.DrenchVolume = @DrenchVolume, 
    PV.Action.BurryingModeId = @BurryingModeId, 
    PV.Action.BurryingDelayId = @BurryingDelayId,
    PV.Action.Comment = @Comment,
    PV.Action.IsVisible = @IsVisible,
    PV.Action.IsBellatroPreco = @IsBellatroPreco,
    PV.Action.LastModificationUTCDate = @LastModificationUTCDate,
    PV.Action.AdviceId = @AdviceId,
    PV.Action.AgronomistThirdId = @AgronomistThirdId,
    PV.Action.AgronomicJustification = @AgronomicJustification,
    PV.Action.ActionOriginId = @ActionOriginId,
    PV.Action.LastUserModificationUTCDate = @LastUserModificationUTCDate,
    PV.Action.LastUserModificationUserId = @LastUserModificationUserId,
    PV.Action.IsDiagPhytoExcluded = @IsDiagPhytoExcluded,
    PV.Action.DiagPhytoExcludedDate = @DiagPhytoExcludedDate,
    PV.Action.DiagPhytoExcludedUserId = @DiagPhytoExcludedUserId
    {(actionFilter != null && !actionFilter.IsActionTimeExcluded ? ",PV.Action.StartTime = @StartTime,PV.Action.FinishTime = @FinishTime" : string.Empty)}
WHERE PV.Action.Id = @Id
    AND PV.Action.DomainId = @DomainId;";

						try
						{
							using (SqlCommand command = session.Connection.CreateSqlCommand(sqlRequest))
							{
								// Domainisation
								command.Parameters.Clear();
								// The DomainId parameter limits the WHERE clause to the current
								// domain, so an Id that belongs to another domain matches no row,
								// and the statement then changes nothing without raising an error.
								command.Parameters.Add(ICD.SqlQueryService.CreateDomainIdParameter());
								command.Parameters.Add(ICD.SqlQueryService.CreateGuidParameter("@Id", action.Id));
								command.Parameters.Add(ICD.SqlQueryService.CreateIntParameter("@ActionStatusId", action.ActionDescription.ActionStatusId));
								command.Parameters.Add(ICD.SqlQueryService.CreateNullableGuidParameter("@MotivationId", action.ActionDescription.MotivationId));
								command.Parameters.Add(ICD.SqlQueryService.CreateGuidParameter("@HarvestYearId", action.ActionDescription.HarvestYearId));
								command.Parameters.Add(ICD.SqlQueryService.CreateGuidParameter("@OperationId", action.ActionDescription.OperationId));
								command.Parameters.Add(ICD.SqlQueryService.CreateDateParameter("@StartingDate", action.ActionDescription.StartingDate));
								command.Parameters.Add(ICD.SqlQueryService.CreateNullableDateParameter("@EndingDate", action.ActionDescription.EndingDate));
								command.Parameters.Add(ICD.SqlQueryService.CreateNullableDecimalParameter("@Duration", action.ActionDescription.Duration));
								command.Parameters.Add(ICD.SqlQueryService.CreateStringParameter("@MotivationComment", action.ActionDescription.MotivationComment, false));
								command.Parameters.Add(ICD.SqlQueryService.CreateGuidParameter("@FarmGroupId", action.ActionDescription.FarmGroupId));
								command.Parameters.Add(ICD.SqlQueryService.CreateStringParameter("@Comment", action.ActionDescription.Comment, false));
								command.Parameters.Add(ICD.SqlQueryService.CreateNullableSmallIntParameter("@IsVisible", action.ActionDescription.IsVisible));
								command.Parameters.Add(ICD.SqlQueryService.CreateNullableGuidParameter("@AdviceId", action.ActionDescription.AdviceId));
								command.Parameters.Add(ICD.SqlQueryService.CreateNullableIntParameter("@EfficiencyId", action.ActionDescription.EfficiencyId));
								command.Parameters.Add(ICD.SqlQueryService.CreateSmallIntParameter("@IsBellatroPreco", action.ActionDescription.IsBellatroPreco));
								// LastModificationUTCDate is stamped with the current UTC time at
								// save, while LastUserModificationUTCDate is copied from the
								// action as given.
								command.Parameters.Add(ICD.SqlQueryService.CreateDateParameter("@LastModificationUTCDate", DateTimeHelper.GetDateTimeUTCNow()));
								command.Parameters.Add(ICD.SqlQueryService.CreateNullableGuidParameter("@AgronomistThirdId", action.ActionDescription.AgronomistThirdId));
								command.Parameters.Add(ICD.SqlQueryService.CreateStringParameter("@AgronomicJustification", action.ActionDescription.AgronomicJustification, false));
								command.Parameters.Add(ICD.SqlQueryService.CreateDateParameter("@LastUserModificationUTCDate", action.ActionDescription.LastUserModificationUTCDate));
								command.Parameters.Add(ICD.SqlQueryService.CreateNullableGuidParameter("@LastUserModificationUserId", action.ActionDescription.LastUserModificationUserId));
								// The boolean is stored as a smallint, 1 for true and 0 for false.
								command.Parameters.Add(ICD.SqlQueryService.CreateSmallIntParameter("@IsDiagPhytoExcluded", (short)(action.ActionDescription.IsDiagPhytoExcluded ? 1 : 0)));
								command.Parameters.Add(ICD.SqlQueryService.CreateDateParameter("@DiagPhytoExcludedDate", action.ActionDescription.DiagPhytoExcludedDate));
								command.Parameters.Add(ICD.SqlQueryService.CreateNullableGuidParameter("@DiagPhytoExcludedUserId", action.ActionDescription.DiagPhytoExcludedUserId));

								// An origin of None is written as SQL NULL; any other origin is
								// written as its integer enum value.
								int? lastUserModificationOrigin = null;
								if (action.ActionDescription.LastUserModificationOrigin != ICA.ActionOrigins.None)
								{
									lastUserModificationOrigin = (int)action.ActionDescription.LastUserModificationOrigin;
								}
								command.Parameters.Add(ICD.SqlQueryService.CreateNullableIntParameter("@ActionOriginId", lastUserModificationOrigin));

								if (actionFilter != null && !actionFilter.IsActionTimeExcluded)
								{
									command.Parameters.Add(ICD.SqlQueryService.CreateNullableIntParameter("StartTime", action.ActionDescription.StartTime));
									command.Parameters.Add(ICD.SqlQueryService.CreateNullableIntParameter("FinishTime", action.ActionDescription.FinishTime));
								}
								// The drench volume is converted to the reference unit when there
								// is no filter or the filter is in StandardUnitConversion mode; in
								// any other mode the value is written as entered.
								decimal drenchVolume = action.ActionDescription.DrenchVolume;
								if (actionFilter == null || actionFilter.UnitConversionMode == IC.List.Unit.UnitConversionMode.StandardUnitConversion)
								{
									// Conversion en unité de référence.
									drenchVolume = ICPU.CommonUnitRuleDalService.ConvertToReferenceUnit(drenchVolumeUnitId, drenchVolume, unitConversions).Value;
								}
								command.Parameters.Add(ICD.SqlQueryService.CreateDecimalParameter("@DrenchVolume", drenchVolume));
								// Guid.Empty is treated as "no burying mode" and stored as NULL
								// instead of an empty identifier; the burying delay below follows
								// the same rule.
								if (Guid.Empty == action.ActionDescription.BurryingModeId)
								{
									command.Parameters.Add(ICD.SqlQueryService.CreateNullableGuidParameter("@BurryingModeId", null));
								}
								else
								{
									command.Parameters.Add(ICD.SqlQueryService.CreateNullableGuidParameter("@BurryingModeId", action.ActionDescription.BurryingModeId));
								}
								if (Guid.Empty == action.ActionDescription.BurryingDelayId)
								{
									command.Parameters.Add(ICD.SqlQueryService.CreateNullableGuidParameter("@BurryingDelayId", null));
								}
								else
								{
									command.Parameters.Add(ICD.SqlQueryService.CreateNullableGuidParameter("@BurryingDelayId", action.ActionDescription.BurryingDelayId));
								}

								// The sync context of SyncConcept is attached to the command just
								// before it runs.
								SyncSqlQueryService.UseContextInQuery(SyncConcept, command);

								// The UPDATE is run through ExecuteScalar and its return value is
								// discarded.
								command.ExecuteScalar();
							}
							// continue skips the lock block below, so an action whose row was
							// updated is not also locked in the same pass.
							continue;
						}
						catch (SqlException sqlException)
						{
							// A SQL error is turned into violations for this action and ends the
							// loop; whether the session is completed afterwards depends on whether
							// those violations make IsSuccess false.
							SqlDataExceptionHandlerAction sqlDataExceptionHandlerAction = new SqlDataExceptionHandlerAction();
							sqlDataExceptionHandlerAction.Analyze(sqlException, action, businessResult);
							break;
						}
					}
					// This block is reached only when the update block was not taken, that is,
					// when SkipUnlock is absent and the filter is not null and is not
					// RemoveTraceabilityLog.
					if (actionFilter != null && actionFilter.FilterInfoLevels != IC.BusinessFilter.FilterInfoLevels.RemoveTraceabilityLog)
					{
						// The lock key is the single Id column, with the action id passed as a
						// string.
						var tabkey = new List<IC.TableKeyColumn>()
                    {
                        new()
                        {
                            Name = "Id",
                            Value = action.Id.ToString()
                        }
                    };
						// The lock result is merged into the shared result, so a failed lock stops
						// the loop at the next iteration and prevents the session from being
						// completed.
						businessResult.Merge(SyncSqlQueryService.LockRecordWithSyncContext(SyncConcept, "PV.Action", tabkey, session.Connection));

					}
				}

				// Completion is skipped whenever any step recorded a failure.
				if (businessResult.IsSuccess)
				{
					session.Complete();
				}
			}

			return businessResult;
		}

		/// <summary>
		/// Mise à jour des ActionWeathers
		/// </summary>
		/// <param name="actions">Collection d'action à sauvegarder</param>
		/// <param name="connect">Connexion en cours</param>
		/// <param name="actionInfoLevels">Niveau d'information</param>
		/// <returns>Résultat associé</returns>
		private static BusinessResult UpdateActionsWeathers(ICA.ActionCollection actions, Connect connect, ICA.ActionInfoLevels actionInfoLevels)
		{
			// A null collection is rejected here before anything else is checked.
			IC.ParameterHelper.CheckNullParameter(actions, "actions");
			BusinessResult businessResult = new BusinessResult();

			// Nothing is written unless the ActionWeather flag is present in the info levels; an
			// empty collection also returns the fresh, successful result.
			if (!actions.Any() || !((actionInfoLevels & ICA.ActionInfoLevels.ActionWeather) == ICA.ActionInfoLevels.ActionWeather))
			{
				return businessResult;
			}

			Dictionary<Guid, decimal> unitConversionsForWindSpeed;
			Guid windSpeedUnit;
			// The wind-speed conversion rules are loaded before any session is opened; if loading
			// fails, the method returns without touching the database.
			GetUnitRuleForWeatherSpeedConversion(out unitConversionsForWindSpeed, out windSpeedUnit, connect, businessResult);
			if (!businessResult.IsSuccess)
			{
				return businessResult;
			}

			using (ICD.DataAccessSession<SqlDataExceptionHandlerActionWeather> session = new ICD.DataAccessSession<SqlDataExceptionHandlerActionWeather>(connect, businessResult))
			{
				// The in-memory table holds one row per action and is sent as a
				// PV.ActionWeatherTableType parameter, so all weather rows are saved in a single
				// statement.
				using (DataTable actionWeatherTable = ActionWeathersTable.Create())
				{
					// The MERGE is keyed on ActionId and DomainId, which allows one weather row
					// per action in each domain: an existing row is updated and a missing one is
					// inserted. HOLDLOCK keeps the matched range locked between the match and the
					// insert, so two concurrent saves cannot both insert for the same action.
					string commandText = @" 
                        MERGE 
                                INTO PV.ActionWeather WITH (HOLDLOCK) AS AWeather
                        USING @ActionWeathersTable AWT
                                ON (AWeather.ActionId = AWT.ActionId AND AWeather.DomainId = AWT.DomainId)
                        WHEN MATCHED THEN
                                UPDATE SET
                                AWeather.ActionId = AWT.ActionId,
                                AWeather.WeatherId = AWT.WeatherId,
                                AWeather.Hygrometry = AWT.Hygrometry,                            
                                AWeather.Temperature = AWT.Temperature,                            
                                AWeather.ThreeDaysPrecipitation = AWT.ThreeDaysPrecipitation,                            
                                AWeather.WeatherKindId = AWT.WeatherKindId,                            
                                AWeather.WindDirection = AWT.WindDirection,                            
                                AWeather.WindSpeed = AWT.WindSpeed
                        WHEN NOT MATCHED THEN
                                INSERT (
                                        ActionId, 
                                        WeatherId, 
                                        DomainId, 
                                        Hygrometry, 
                                        Temperature, 
                                        ThreeDaysPrecipitation, 
                                        WeatherKindId, 
                                        WindDirection, 
                                        WindSpeed) 
                                VALUES (
                                        AWT.ActionId, 
                                        AWT.WeatherId, 
                                        AWT.DomainId, 
                                        AWT.Hygrometry, 
                                        AWT.Temperature, 
                                        AWT.ThreeDaysPrecipitation, 
                                        AWT.WeatherKindId, 
                                        AWT.WindDirection, 
                                        AWT.WindSpeed) ;";

					// Only actions whose weather is present and has a non-empty Id add a row; all
					// other actions keep their stored weather row unchanged.
					foreach (ICA.Action action in actions.Where(item => item.ActionWeather != null && !GuidHelper.IsNullOrEmpty(item.ActionWeather.Id)))
					{
						ActionWeathersData actionWeatherData = new ActionWeathersData();
						// The current domain id is written into each row so that the ON clause of
						// the MERGE matches rows in that domain.
						actionWeatherData.DomainId = ICD.SqlQueryService.GetCurrentDomainId();
						actionWeatherData.WeatherId = action.ActionWeather.Id;
						actionWeatherData.ActionId = action.Id;
						actionWeatherData.Hygrometry = action.ActionWeather.Hygrometry;
						actionWeatherData.Temperature = action.ActionWeather.Temperature;
						actionWeatherData.ThreeDaysPrecipitation = action.ActionWeather.ThreeDaysPrecipitation;
						actionWeatherData.WeatherKindId = action.ActionWeather.WeatherKindId;
						actionWeatherData.WindDirection = action.ActionWeather.WindDirection;
						// Wind speed is stored in the reference unit, converted from windSpeedUnit
						// with the rules loaded above.
						actionWeatherData.WindSpeed = ICPU.CommonUnitRuleDalService.ConvertToReferenceUnit(windSpeedUnit, action.ActionWeather.WindSpeed, unitConversionsForWindSpeed);
						ActionWeathersTable.Insert(actionWeatherTable, actionWeatherData);
					}

					// The MERGE also runs when no action added a row; with an empty source it
					// changes nothing.
					using (IDS.DataAccessCommand command = session.CreateSqlCommand(commandText))
					{
						command.Parameters.Add(ICD.SqlQueryService.CreateDataTableParameter("@ActionWeathersTable", "PV.ActionWeatherTableType", actionWeatherTable));
						command.ExecuteNonQuery();
					}

					// The session is completed only if the exception handler recorded no failure
					// while the statement ran.
					if (businessResult.IsSuccess)
					{
						session.Complete();
					}
				}
			}

			return businessResult;
		}

		/// <summary>
		/// Mise à jour du champ IsVisible de la table PV.Action.
		/// </summary>
		/// <param name="actionIds">Identifiants des actions à modifier.</param>
		/// <param name="connect">Connexion en cours</param>
		public static void UpdateFertilizingActionVisibility(List<Guid> actionIds, Connect connect)
		{
			// The transaction scope option is taken from the given Connect, so this update can run
			// inside the caller's transaction.
			using (TransactionScope newTransactionScope = TransactionScopeHelper.GetNewTransactionScope(ICD.DalHelper.GetTransactionScopeOption(connect)))
			{
				// The local connection is always released in the finally block, including when the
				// statement throws.
				Connect connectLocal = ICD.DalHelper.GetConnectLocal(connect);
				try
				{
					string commandText =
						$@"UPDATE PV.Action SET IsVisible = 0 WHERE Id IN (SELECT id FROM @ActionIds) AND DomainId = @DomainId;";
					using (SqlCommand command = connectLocal.CreateSqlCommand(commandText))
					{
						command.Parameters.Clear();
						// Domainisation.
						command.Parameters.Add(ICD.SqlQueryService.CreateDomainIdParameter());
						command.Parameters.Add(ICD.SqlQueryService.CreateGuidTableParameter("@ActionIds", actionIds));
						command.ExecuteNonQuery();
					}
					// The scope is completed only after the statement succeeds; if an exception
					// occurs first, the scope is disposed without completion.
					newTransactionScope.Complete();
				}
				finally
				{
					ICD.DalHelper.DisposeConnectLocal(connectLocal, connect);
				}
			}
		}

		/// <summary>
		/// Mise à jour dans le cas de multi-users
		/// </summary>
		/// <param name="actions">Collection d'action à sauvegarder</param>
		/// <param name="actionInfoLevels">Niveau d'informations</param>
		/// <param name="connect">Connexion en cours</param>
		/// <param name="actionFilter">filtre sélection des actions</param>
		/// <returns>Résultat associé</returns>
		private static BusinessResult UpdateProdFactsInMultiUsers(ICA.ActionCollection actions, ref ICA.ActionInfoLevels actionInfoLevels, ICA.ActionFilter actionFilter, Connect connect)
		{
			BusinessResult businessResult = new BusinessResult();
			// actionFilter is dereferenced without a null check, so callers must pass a filter.
			// Nothing is done when the filter is RemoveTraceabilityLog or a merge level other than
			// None is set.
			if (actionFilter.FilterInfoLevels != IC.BusinessFilter.FilterInfoLevels.RemoveTraceabilityLog &&
				actionFilter.MergeLevel == IC.Third.MergeFarmGroup.MergeLevel.None)
			{
				foreach (ICA.Action action in (List<ICA.Action>)actions)
				{
					// After the first failure, the loop still runs through the remaining actions
					// but does no work for them.
					if (businessResult.IsSuccess)
					{
						// Each action collects its violations in its own result, which is merged
						// into the overall result after that action is done.
						BusinessResult currentBr = new BusinessResult();
						// The supports are rebuilt only when the MultiUserPlot flag is absent and
						// IsSamePlotsInDB returns false for this action.
						if (((actionInfoLevels & ICA.ActionInfoLevels.MultiUserPlot) != ICA.ActionInfoLevels.MultiUserPlot)
							&& !IsSamePlotsInDB(actionFilter, connect, action, currentBr))
						{
							// The dictionary holds only this action object, so the loads done
							// through it fill in this same action.
							Dictionary<Guid, ICA.Action> allActionsInMultiUsers = new Dictionary<Guid, ICA.Action>();
							allActionsInMultiUsers.Add(action.Id, action);
							// Example: plots with worked surfaces of 2.5 and 1.5 give a
							// totalWorkedSurface of 4, which is then used when the quantities are
							// redistributed.
							decimal totalWorkedSurface = action.ActionPlots.Select(item => item.WorkedSurface).Sum();
							// The returned levels replace the shared variable, so a flag added
							// while handling one action stays set for the actions after it, and
							// those actions skip that part.
							actionInfoLevels = UpdateActionSupportProdFactInMultiUsers(actionInfoLevels, actionFilter, connect, action, currentBr, allActionsInMultiUsers, totalWorkedSurface);
						}
						businessResult.Merge(currentBr);
					}
				}
			}

			return businessResult;
		}

		/// <summary>
		/// Mise à jour des supports dans le cas de multi-users
		/// </summary>
		/// <param name="actionInfoLevels">Niveau d'informations</param>
		/// <param name="actionFilter">filtre sélection des actions</param>
		/// <param name="connect">Connexion en cours</param>
		/// <param name="action">Action en cours</param>
		/// <param name="currentBr">Résultat en cours</param>
		/// <param name="multiUsersActions">Actions chargées</param>
		/// <param name="totalWorkedSurface">Surface totale travaillée</param>
		/// <returns>Infos niveaux mises à jour</returns>
		private static ICA.ActionInfoLevels UpdateActionSupportProdFactInMultiUsers(ICA.ActionInfoLevels actionInfoLevels, ICA.ActionFilter actionFilter, Connect connect, ICA.Action action, BusinessResult currentBr, Dictionary<Guid, ICA.Action> multiUsersActions, decimal totalWorkedSurface)
		{
			// unitConversions stays null when currentBr has already failed, but every step below
			// is then skipped as well.
			Dictionary<Guid, decimal> unitConversions = null;
			if (currentBr.IsSuccess)
			{
				// These conversions are for the ActionSupport unit usage and are used by the
				// supply and harvest loads.
				unitConversions = ICPU.CommonUnitRuleDalService.GetUnitConversions(ICPU.UnitUsageKinds.ActionSupport, connect, currentBr);
			}

			// Equipments, thirds, supplies, harvests
			if (currentBr.IsSuccess)
			{
				// Each step runs only while currentBr is still successful, in a fixed order:
				// equipments, thirds, supplies, then harvests.
				currentBr.Merge(UpdateEquipmentsInMultiUsers(ref actionInfoLevels, connect, action, multiUsersActions, totalWorkedSurface));
			}
			if (currentBr.IsSuccess)
			{
				currentBr.Merge(UpdateThirdsInMultiUsers(ref actionInfoLevels, connect, action, multiUsersActions, totalWorkedSurface));
			}

			if (currentBr.IsSuccess)
			{
				currentBr.Merge(UpdateSuppliesInMultiUsers(ref actionInfoLevels, connect, action, multiUsersActions, totalWorkedSurface, unitConversions));
			}

			if (currentBr.IsSuccess)
			{
				currentBr.Merge(UpdateHarvestsInMultiUsers(ref actionInfoLevels, actionFilter, connect, action, multiUsersActions, totalWorkedSurface, unitConversions));
			}
			// The levels are returned with the flags added by the steps that ran.
			return actionInfoLevels;
		}

		/// <summary>
		/// Mise à jour des récoltes dans le cas de multi-users
		/// </summary>
		/// <param name="actionInfoLevels">Niveau d'informations, updated by reference</param>
		/// <param name="actionFilter">filtre sélection des actions</param>
		/// <param name="connect">Connexion en cours</param>
		/// <param name="action">Action en cours</param>
		/// <param name="multiUsersActions">Actions chargées</param>
		/// <param name="totalWorkedSurface">Surface totale</param>
		/// <param name="unitConversions">Conversions</param>
		/// <returns>Résultat associé</returns>
		private static BusinessResult UpdateHarvestsInMultiUsers(ref ICA.ActionInfoLevels actionInfoLevels, ICA.ActionFilter actionFilter, Connect connect, ICA.Action action,
			Dictionary<Guid, ICA.Action> multiUsersActions, decimal totalWorkedSurface, Dictionary<Guid, decimal> unitConversions)
		{
			BusinessResult result = new BusinessResult();
			// The harvests are rebuilt only when they are not already flagged in the info levels.
			if ((actionInfoLevels & ICA.ActionInfoLevels.ActionHarvests) != ICA.ActionInfoLevels.ActionHarvests)
			{
				LoadActionHarvests(multiUsersActions, actionFilter, unitConversions, connect, result);
				// If the action has no harvests or the load failed, the flag is left unset.
				if (action.ActionHarvests != null && action.ActionHarvests.Any() && result.IsSuccess)
				{
					foreach (ICA.ActionHarvest actionHarvest in action.ActionHarvests)
					{
						// On sauvegarde la quantité totale
						decimal totalQty = actionHarvest.ActionSupportProdFacts.Select(item => item.Quantity).Sum();

						// On efface la collection de sauvegarde des actionSupports
						actionHarvest.ActionSupportProdFacts = new ICA.ActionSupportProdFactCollection<ICA.ActionSupportHarvest>();

						// Pour chaque pao on rajoute un ASX pour cette action, avec une quantité nulle.
						foreach (ICA.ActionPlot actionPlot in action.ActionPlots)
						{
							// The supports are rebuilt with one row for each plot of the action,
							// replacing the previous rows, so plots that were removed lose their
							// rows.
							actionHarvest.ActionSupportProdFacts.Add(ActionRule.CreateActionSupportHarvest(action, actionPlot, actionHarvest));
						}

						// On fait la réparition de la quantité
						new ActionRule().UpdateActionSupportProdFactsQuantity<ICA.ActionSupportHarvest>(action, actionHarvest.ActionSupportProdFacts, totalWorkedSurface, totalQty);
					}

					// The flag is set once all harvests have been rebuilt.
					actionInfoLevels |= ICA.ActionInfoLevels.ActionHarvests;
				}
			}

			return result;
		}

		/// <summary>
		/// Mise à jour des supplies dans le cas de multi-users
		/// </summary>
		/// <param name="actionInfoLevels">Niveau d'informations, updated by reference</param>
		/// <param name="connect">Connect bdd</param>
		/// <param name="action">Action en cours</param>
		/// <param name="multiUsersActions">Actions chargées</param>
		/// <param name="totalWorkedSurface">Surface totale</param>
		/// <param name="unitConversions">Conversions</param>
		/// <returns>Résultat associé</returns>
		private static BusinessResult UpdateSuppliesInMultiUsers(ref ICA.ActionInfoLevels actionInfoLevels, Connect connect, ICA.Action action, Dictionary<Guid, ICA.Action> multiUsersActions, decimal totalWorkedSurface, Dictionary<Guid, decimal> unitConversions)
		{
			BusinessResult result = new BusinessResult();
			// The supplies follow the same rule as the harvests: they are rebuilt only when their
			// flag is absent.
			if ((actionInfoLevels & ICA.ActionInfoLevels.Supplies) != ICA.ActionInfoLevels.Supplies)
			{
				// The supplies are loaded with a null filter into the dictionary that holds this
				// action.
				LoadActionSupplies(multiUsersActions, null, unitConversions, connect, result);
				if (action.ActionSupplies != null && action.ActionSupplies.Any() && result.IsSuccess)
				{
					foreach (ICA.ActionSupply actionSupply in action.ActionSupplies)
					{
						// On sauvegarde la quantité totale
						decimal totalQty = actionSupply.ActionSupportProdFacts.Select(item => item.Quantity).Sum();

						// On efface la collection de sauvegarde des actionSupports
						actionSupply.ActionSupportProdFacts = new ICA.ActionSupportProdFactCollection<ICA.ActionSupportSupply>();

						// Pour chaque pao on rajoute un ASX pour cette action, avec une quantité nulle.
						foreach (ICA.ActionPlot actionPlot in action.ActionPlots)
						{
							ICA.ActionSupportProdFactCollection<ICA.ActionSupportSupply> supports = actionSupply.ActionSupportProdFacts;
							// Each new support row takes ProdFactId from the supply and SupportId
							// from the plot, and starts with a quantity of zero until the
							// redistribution below.
							supports.Add(new ICA.ActionSupportSupply
							{
								ProdFactId = actionSupply.ProdFactId,
								SupportId = actionPlot.SupportId,
								Quantity = decimal.Zero
							});
						}

						// Example: if the old support rows held 10 and 5, then totalQty is 15, and
						// that total is passed with the surface total to set the quantities on the
						// new per-plot rows.
						new ActionRule().UpdateActionSupportProdFactsQuantity<ICA.ActionSupportSupply>(action, actionSupply.ActionSupportProdFacts, totalWorkedSurface, totalQty);
					}

					// redéfinition du niveau info action
					actionInfoLevels |= ICA.ActionInfoLevels.Supplies;
				}
			}

			return result;
		}
		#endregion
	}
}
