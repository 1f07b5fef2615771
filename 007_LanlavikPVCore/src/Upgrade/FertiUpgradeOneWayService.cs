/*
 * Runs a one-off fertilization recalculation over one database after a version migration, and
 * records the upgrade status before the work, on failure and on success. FertiUpgrade finds one
 * identification per domain that still has non-updated advices or queued plot recalculations. It
 * switches the ambient ServiceContext to each domain and runs UpdateFertiNeeded, then switches
 * back to the context captured beforehand. UpdateFertiNeeded recalculates first from open,
 * not-yet-updated fertilization advices, then from queued farm/harvest-year pairs. Both phases go
 * through UpdateFertiData, which handles one farm at a time and stops at the first failure; in
 * mobile mode each phase fetches change-tracking data first and deletes it afterwards.
 */
namespace Lanlavik.PV.Core.Upgrade
{
	using System;
	using System.Collections.Generic;
	using System.Data.Common;
	using System.Globalization;
	using System.Linq;
	using System.Transactions;
	using Lanlavik.Data;
	using Lanlavik.Diagnostics;
	using Lanlavik.PV.Common;
	using Lanlavik.PV.Common.Action;
	using Lanlavik.PV.Common.Advice;
	using Lanlavik.PV.Common.BusinessFilter;
	using Lanlavik.PV.Common.DalTools;
	using Lanlavik.PV.Common.Fertilizing;
	using Lanlavik.PV.Common.Parcels.Plot;
	using Lanlavik.PV.Common.Settings;
	using Lanlavik.PV.Common.Supply;
	using Lanlavik.PV.Common.Sync;
	using Lanlavik.PV.Common.Third.Farm;
	using Lanlavik.PV.Core.Action;
	using Lanlavik.PV.Core.Advice;
	using Lanlavik.PV.Core.Fertilizing;
	using Lanlavik.PV.Core.Parcels.Plot;
	using Lanlavik.PV.Core.Sync;
	using Lanlavik.PV.Sync;
	using Lanlavik.Progiciel.Data;
	using Lanlavik.Progiciel.ServiceModel;
	using Lanlavik.ServiceModel;
	using Microsoft.Data.SqlClient;

	/// <summary>
	/// Service permettant de mettre à jour la fumure après une migration de version pour la version 26.2.48
	/// </summary>
	public class FertiUpgradeOneWayService : ServiceBase, IFertiUpgradeOneWayService
	{
		#region méthodes publiques
		/// <summary>
		/// Met à jour la fumure.
		/// </summary>
		/// <param name="databaseName">Le nom de la base de données</param>
		/// <param name="dataSource">Adresse du serveur</param>
		public void FertiUpgrade(string dataSource, string databaseName)
		{
			// Collects violations from every step; its IsSuccess alone decides which status the
			// finally block writes.
			var businessResult = new BusinessResult();
			try
			{
				Trace.WriteLine("Début de la mise à jour fumure (FertiUpgrade)", TraceLevel.Info);
				// Status "2" is written before any work, so even a run that throws ends with "-1"
				// or "3" from the finally block.
				businessResult.Merge(UpgradeDatabaseDalService.UpdateIsUpgradedProperty(dataSource, databaseName, "2"));
				var identificationInfosResult = GetFertiUpgradeIdentificationInfos(databaseName);
				if (!identificationInfosResult.HasViolations())
				{
					// Captures the caller's domain, client and user so the ambient context can be
					// restored once every domain has been processed.
					var globalIdentificationInfo = new IdentificationInfo()
					{
						ClientId = ServiceContext.Current.ClientId,
						UserId = new Guid(ServiceContext.Current.UserId),
						DomainId = ServiceContext.Current.DomainId,
					};
					foreach (var identificationInfo in identificationInfosResult.Value)
					{
						// Every service called afterwards reads ServiceContext.Current, so the
						// context must be switched before UpdateFertiNeeded runs for this domain.
						UpdateServiceContext(identificationInfo);
						var updFertiNeededResult = UpdateFertiNeeded(databaseName);
						updFertiNeededResult.CleanBusinessResultViolations(BusinessViolationLevel.None);
						// A failing domain does not stop the loop; later domains still run, but
						// the final status becomes "-1".
						businessResult.Merge(updFertiNeededResult);
					}

					UpdateServiceContext(globalIdentificationInfo);
				}
			}
			catch (Exception ex)
			{
				// Turning the exception into an error with code 0 makes IsSuccess false, so the
				// finally block writes "-1" with the message and stack trace logged.
				businessResult.AddError(0, ex.Message + "\n\n" + ex.StackTrace);
			}
			finally
			{
				if (!businessResult.IsSuccess)
				{
					Trace.WriteLine("Echec de la mise à jour fumure (FertiUpgrade) : " + businessResult.GetAllViolationMessages(), TraceLevel.Info);
					businessResult.Merge(UpgradeDatabaseDalService.UpdateIsUpgradedProperty(dataSource, databaseName, "-1"));
				}
				else
				{
					Trace.WriteLine("Mise à jour fumure réussie (FertiUpgrade)", TraceLevel.Info);
					businessResult.Merge(UpgradeDatabaseDalService.UpdateIsUpgradedProperty(dataSource, databaseName, "3"));
				}
			}
		}
		#endregion


		/// <summary>
		/// Runs the advice phase, then the plot phase only if the advice phase left the result
		/// successful; one SyncManagerService instance serves both phases. With no open advices the
		/// advice phase is skipped and the plot phase still runs.
		/// </summary>
		private static BusinessResult UpdateFertiNeeded(string databaseName)
		{
			var result = new BusinessResult();
			var syncManagerService = new SyncManagerService();
			var advicesResult = LoadNotClosedAdvices();
			result.Merge(advicesResult);
			// A failed advice load skips both phases, because result is then not successful.
			if (result.IsSuccess && advicesResult.Value.IsNotNullOrEmpty())
			{
				Trace.WriteLine("BDD : " + databaseName + " / Nombre de conseils non cloturés : " + advicesResult.Value.Count.ToString(CultureInfo.CurrentCulture), TraceLevel.Info);
				var changeTrackingRun = 0;
				BusinessResult<List<SyncContext>> syncContextListResult = null;
				// Only mobile organisms fetch change-tracking data; changeTrackingRun comes back
				// through the out parameter and must be passed unchanged to the later delete.
				if (ServiceContextPV.CurrentOrganismMobilityMode == OrganismMobilityMode.Mobile)
				{
					syncContextListResult = syncManagerService.GetChangeTrackingSyncData(SyncChangeTrackingContext.ActionAdvice, out changeTrackingRun);
					result.Merge(syncContextListResult);
				}

				// The finally block deletes the fetched change-tracking data even when the
				// recalculation throws.
				try
				{
					// If the change-tracking fetch failed, no recalculation happens, but cleanup
					// still runs when a value was returned.
					if (result.IsSuccess)
					{
						result.Merge(UpdateFertiDataFromAdvices(advicesResult.Value));
					}
				}
				finally
				{
					if (ServiceContextPV.CurrentOrganismMobilityMode == OrganismMobilityMode.Mobile)
					{
						// A null result (non-mobile) or a fetch without a value skips the delete.
						if (syncContextListResult?.Value != null)
						{
							result.Merge(syncManagerService.DeleteChangeTrackingUpdateData(changeTrackingRun, syncContextListResult.Value));
						}
					}
				}
			}

			if (result.IsSuccess)
			{
				result.Merge(UpdateFertiDataFromPlots(databaseName, syncManagerService));
			}

			return result;
		}

		/// <summary>
		/// Walks the queue of farms with harvest years awaiting recalculation, recalculates each
		/// single farm/year from its plot ids, and removes the years that succeeded from the queue.
		/// An empty queue returns before any change-tracking fetch.
		/// </summary>
		private static BusinessResult UpdateFertiDataFromPlots(string databaseName, SyncManagerService syncManagerService)
		{
			var result = new BusinessResult();
			var parcelsToUpdateListResult = new FertiParcelsToUpdateService().Load();
			result.Merge(parcelsToUpdateListResult);
			if (!result.IsSuccess || parcelsToUpdateListResult.Value.IsNullOrEmpty())
			{
				return result;
			}

			Trace.WriteLine("BDD : " + databaseName + " / Nombre d'assolements nécessitant un recalcul  : " + parcelsToUpdateListResult.Value.Count.ToString(CultureInfo.CurrentCulture), TraceLevel.Info);
			var changeTrackingRun = 0;
			BusinessResult<List<SyncContext>> syncContextListResult = null;
			if (ServiceContextPV.CurrentOrganismMobilityMode == OrganismMobilityMode.Mobile)
			{
				syncContextListResult = syncManagerService.GetChangeTrackingSyncData(SyncChangeTrackingContext.ActionAdvice, out changeTrackingRun);
				result.Merge(syncContextListResult);
			}

			// Declared outside the try so the finally block can dequeue the years already
			// completed for the farm that was interrupted by a return or an exception.
			Guid farmId = Guid.Empty;
			List<Guid> harvestYearIds = new List<Guid>();
			try
			{
				foreach (var parcelsToUpdateList in parcelsToUpdateListResult.Value)
				{
					// Stops before the next farm once any step has failed.
					if (!result.IsSuccess)
					{
						break;
					}

					farmId = parcelsToUpdateList.FarmId;
					// The list only ever holds years of the current farm;
					// DeleteFertiParcelsToUpdate also clears it after deleting.
					harvestYearIds.Clear();
					foreach (var harvestYearId in parcelsToUpdateList.HarvestYearIds)
					{
						var recalcParams = new UpdateFertiDataParams();
						// Each recalculation covers exactly one farm and one harvest year.
						recalcParams.HarvestYearIds = new List<Guid> { harvestYearId };
						recalcParams.FarmIds = new List<Guid> { farmId };
						recalcParams.IsCalcFertiPlotsEnable = false;
						var plotIdsResult = new InputPlotService().LoadPlotIdsToCalc(parcelsToUpdateList.FarmId, harvestYearId);
						result.Merge(plotIdsResult);
						if (!result.IsSuccess)
						{
							// After a failed year, the next year's plot-id load is merged into an
							// already failing result, so the method returns here.
							return result;
						}

						if (plotIdsResult.Value.IsNullOrEmpty()) // Cas des exploitations où il n'existe pas de parcelles de type "Culture" non cachées pour la campagne en question (mais uniquement des landmarks)
						{
							// A year with no plot ids still counts as done, so it leaves the queue
							// and is not picked up again.
							harvestYearIds.Add(harvestYearId);
							continue;
						}

						recalcParams.PlotIds = plotIdsResult.Value;
						// UpdateFertiData reports only through result, so a failure shows as
						// result.IsSuccess being false and the year is not recorded.
						UpdateFertiData(recalcParams, result);
						if (result.IsSuccess)
						{
							harvestYearIds.Add(harvestYearId);
						}
					}

					// Example: farm F with years Y1 and Y2 both successful gives Delete(F, [Y1,
					// Y2]), and the list is then empty.
					DeleteFertiParcelsToUpdate(farmId, harvestYearIds, result);
				}
			}
			finally
			{
				// After a normal finish the list is already empty and this does nothing; after an
				// early return or exception it dequeues the years completed for the current farm.
				DeleteFertiParcelsToUpdate(farmId, harvestYearIds, result);
				if (ServiceContextPV.CurrentOrganismMobilityMode == OrganismMobilityMode.Mobile)
				{
					if (syncContextListResult?.Value != null)
					{
						result.Merge(syncManagerService.DeleteChangeTrackingUpdateData(changeTrackingRun, syncContextListResult.Value));
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Does nothing when no farm was reached (Guid.Empty) or no year completed; clearing after
		/// the delete keeps the repeated call in finally from deleting twice.
		/// </summary>
		private static void DeleteFertiParcelsToUpdate(Guid farmId, List<Guid> harvestYearIds, BusinessResult businessResult)
		{
			if (farmId != Guid.Empty && harvestYearIds.IsNotNullOrEmpty())
			{
				businessResult.Merge(new FertiParcelsToUpdateService().Delete(farmId, harvestYearIds));
				harvestYearIds.Clear();
			}
		}

		/// <summary>
		/// Example: advices (F1, Y1), (F1, null) and (F2, Y2) give FarmIds [F1, F2], HarvestYearIds
		/// [Y1, Y2] and links F1→[Y1], F2→[Y2].
		/// </summary>
		private static BusinessResult UpdateFertiDataFromAdvices(AdviceCollection advices)
		{
			var recalcParams = new UpdateFertiDataParams();
			recalcParams.Advices = advices;
			recalcParams.FarmIds = advices.Select(item => item.FarmId).Distinct().ToList();
			recalcParams.HarvestYearIds = advices.Where(item => item.HarvestYearId != null).Select(item => item.HarvestYearId.Value).Distinct().ToList();
			recalcParams.FarmIdsHarvestYearIdsLinks = new Dictionary<Guid, List<Guid>>();
			foreach (var advice in recalcParams.Advices)
			{
				if (!recalcParams.FarmIdsHarvestYearIdsLinks.ContainsKey(advice.FarmId))
				{
					// An advice without a harvest year adds no year, as line 231 filters out
					// nulls. A harvest year can be added more than once per
					// farm when several advices share it.
					recalcParams.FarmIdsHarvestYearIdsLinks.Add(advice.FarmId, advice.HarvestYearId == null ? new List<Guid>() : new List<Guid> { advice.HarvestYearId.Value });
				}
				else if (advice.HarvestYearId != null)
				{
					recalcParams.FarmIdsHarvestYearIdsLinks[advice.FarmId].Add(advice.HarvestYearId.Value);
				}
			}

			BusinessResult result = new BusinessResult();
			UpdateFertiData(recalcParams, result);
			return result;
		}

		/// <summary>
		/// For each farm it asks FertiLongService what to recompute, then recalculates plots,
		/// fertilized plot needs and fertilizing actions in that order, and finally marks the
		/// farm's advices as updated. The first failure returns and leaves later farms untouched.
		/// FarmIds on the parameter object is overwritten, so after the call it holds only the last
		/// farm processed.
		/// </summary>
		public static void UpdateFertiData(UpdateFertiDataParams updateFertiDataParams, BusinessResult businessResult)
		{
			BusinessResult irrigationSchemeBusinessResult = null;

			// Liste des exploitations (triées) à prendre en compte, il n'y en a pas toujours dans UpdateFertiDataParams
			List<Guid> farmIds = null;
			var farmIdsParams = new LoadFarmIdsParams();

			if (updateFertiDataParams.FarmIds.IsNotNullOrEmpty())
			{
				farmIdsParams.FarmIds = updateFertiDataParams.FarmIds;
				farmIds = updateFertiDataParams.FarmIds;
			}

			// Null or empty FarmIds returns without adding anything to businessResult.
			if (farmIds.IsNullOrEmpty())
			{
				return;
			}

			foreach (Guid farmId in farmIds)
			{
				// The loop enumerates the list captured before it started, so replacing the
				// property with a one-farm list does not disturb the iteration.
				updateFertiDataParams.FarmIds = new List<Guid> { farmId };

				var fertiDataToUpdateResult = new FertiLongService().GetFertiDataToUpdate(updateFertiDataParams);
				businessResult.Merge(fertiDataToUpdateResult);
				// A null value ends processing for this and all following farms; no violation is
				// added here.
				if (!businessResult.IsSuccess || fertiDataToUpdateResult.Value == null)
				{
					return;
				}

				if (fertiDataToUpdateResult.Value.CalcPlots.IsNotNullOrEmpty())
				{
					var calcAndSavePlotresult = new InputPlotService().CalcAndSavePlot(fertiDataToUpdateResult.Value.CalcPlots);
					businessResult.Merge(calcAndSavePlotresult);
					if (!businessResult.IsSuccess)
					{
						return;
					}
				}

				if (fertiDataToUpdateResult.Value.CalcWithSavingFertiPlots.IsNotNullOrEmpty())
				{
					// Ré-calcul des besoins de toutes les parcelles soumises (exploitation si pas de culture sélectionnée sinon culture sélectionnée)
					irrigationSchemeBusinessResult = UpdateFertiPlots(fertiDataToUpdateResult.Value.CalcWithSavingFertiPlots.DeepCopy(), ServiceLevel.CalcNeededOnly);
					businessResult.Merge(irrigationSchemeBusinessResult);
					if (!businessResult.IsSuccess)
					{
						return;
					}
				}

				if (fertiDataToUpdateResult.Value.CalcActionIds.IsNotNullOrEmpty())
				{
					var updateActionsResult = UpdateActions(fertiDataToUpdateResult.Value.CalcActionIds);
					businessResult.Merge(updateActionsResult);
					if (!businessResult.IsSuccess)
					{
						return;
					}
				}

				if (updateFertiDataParams.Advices.IsNotNullOrEmpty())
				{
					// Only this farm's advices are marked and saved; those of other farms are
					// saved on their own iteration.
					var adviceCollection = new AdviceCollection(updateFertiDataParams.Advices.Where(item => item.FarmId == farmId).Cast<Advice>());
					foreach (Advice advice in adviceCollection)
					{
						// Setting IsUpdated to 1 removes these advices from LoadNotClosedAdvices
						// (NotUpdated) and from the IsUpdated = 0 check in the domain query, so a
						// rerun skips them.
						advice.IsUpdated = 1;
					}

					var updateAdviceResult = new AdviceService().UpdateAdvice(adviceCollection, AdviceInfoLevel.Basic);
					businessResult.Merge(updateAdviceResult);
					if (!businessResult.IsSuccess)
					{
						return;
					}
				}
			}
		}

		/// <summary>
		/// An empty action load returns the load's result without calling FertiService.
		/// </summary>
		private static BusinessResult UpdateActions(List<Guid> actionIds)
		{
			BusinessResult businessResult = new BusinessResult();
			BusinessResult<ActionCollection> actionResult = LoadActions(actionIds);
			businessResult.Merge(actionResult);

			if (!businessResult.IsSuccess || actionResult.Value.IsNullOrEmpty())
			{
				return businessResult;
			}

			var fertiPlotResult = new FertiService().UpdateFertilizingActions(actionResult.Value, null, null, ActionModes.Calc);
			businessResult.Merge(fertiPlotResult);
			return businessResult;
		}

		/// <summary>
		/// Limits loading to planting supplies with fertilizer, irrigation and seeding details.
		/// Value is created before loading and is never null, and violations from the out parameter
		/// are merged after the load.
		/// </summary>
		private static BusinessResult<ActionCollection> LoadActions(List<Guid> actionIds)
		{
			var result = new BusinessResult<ActionCollection>();
			result.Value = new ActionCollection();
			var filter = new ActionFilter()
			{
				SupplyCategories = SupplyCategories.Planting,
				DefaultFilterSettings = new DefaultFilterSettings(),
				Ids = new HashSet<Guid>(actionIds),
				LoadingLevel = LoadingLevel.Short,
				ActionInfoLevel = ActionInfoLevels.Fertilizer | ActionInfoLevels.Irrigation | ActionInfoLevels.Seeding,
				ActionFilterSettings = new ActionFilterSettings(),
			};

			result.Value.AddRange(new InputActionService().LoadActions(actionIds, filter.LoadingLevel, filter.ActionInfoLevel, filter, out BusinessResult businessResult));
			result.Merge(businessResult);
			return result;
		}

		/// <summary>
		/// A null or empty collection returns an empty result without calling the service;
		/// otherwise the out result of CalcAndSave replaces the initial one.
		/// </summary>
		private static BusinessResult UpdateFertiPlots(FertiPlotCollection fertiPlots, ServiceLevel fertiServiceLevel)
		{
			BusinessResult businessResult = new BusinessResult();
			if (fertiPlots.IsNotNullOrEmpty())
			{
				new FertiService().CalcAndSave(fertiPlots, fertiServiceLevel, out businessResult);
			}

			return businessResult;
		}

		/// <summary>
		/// Selects fertilization advices that are both not closed and not yet updated, at basic
		/// detail.
		/// </summary>
		private static BusinessResult<AdviceCollection> LoadNotClosedAdvices()
		{
			var filter = new AdviceFilter()
			{
				AdviceInfoLevel = AdviceInfoLevel.Basic,
				AdviceCloseState = AdviceCloseStates.NotClosed,
				AdviceUpdateState = AdviceUpdateStates.NotUpdated,
				DefaultFilterSettings = new DefaultFilterSettings(),
				AdviceKind = AdviceKind.Fertilization,
			};

			return new AdviceService().LoadAdvices(filter);
		}

		#region Service applicatif / conteneur
		/// <summary>
		/// Takes domain, client and user from the identification, keeps application radical, data
		/// set label and language from the current context, and copies the result into
		/// ServiceContext.Current for all later calls.
		/// </summary>
		private static void UpdateServiceContext(IdentificationInfo identificationInfo)
		{
			var extCtx = new Progiciel.ServiceModel.ExternalContextV1();
			extCtx.DomainId = identificationInfo.DomainId;
			extCtx.ClientId = identificationInfo.ClientId;
			extCtx.UserId = identificationInfo.UserId.ToString();
			extCtx.RadicalApplication = ServiceContext.Current.RadicalApplication.ToString();
			extCtx.DataSetLabel = ServiceContext.Current.DataSetLabel;
			extCtx.Language = ServiceContext.Current.Language.ToString();
			ServiceContext.Current.CopyFromExternalContext(extCtx);
		}
		#endregion

	    /// <summary>
	    /// Reads the domains to process in a new transaction scope (RequiresNew), apart from any
	    /// ambient transaction. A domain qualifies when it has a company, a system-role user, and
	    /// either an advice with IsUpdated = 0 or a row in FertiParcelsToUpdate.
	    /// </summary>
	    public static BusinessResult<HashSet<IdentificationInfo>> GetFertiUpgradeIdentificationInfos(string databaseName)
	    {
			var outputData1 = new HashSet<IdentificationInfo>();
			BusinessResult<HashSet<IdentificationInfo>> businessResult = new BusinessResult<HashSet<IdentificationInfo>>();
			using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
			{
				using (Connect connect = new Connect(databaseName))
				{
					connect.Open();

					string sqlStatement = @"  
SELECT U.DomainId as DomainId, L.ProviderClientId as ClientId ,U.Id as UserId                                                        
FROM PV.Users as U
    INNER JOIN IP.Licence as L ON L.DomainId = U.DomainId
    INNER JOIN PV.Third on (U.DomainId = PV.Third.DomainId AND U.Id = PV.Third.UserId)
    INNER JOIN PV.UserRole_Third on (PV.UserRole_Third.DomainId = PV.Third.DomainId AND PV.UserRole_Third.ThirdId = PV.Third.Id)
    INNER JOIN PV.UserRole on (PV.UserRole.DomainId = PV.UserRole_Third.DomainId AND PV.UserRole.Id = PV.UserRole_Third.UserRoleId)                                                     
WHERE 
    (
        EXISTS ( SELECT 1 FROM PV.Advice WHERE PV.Advice.IsUpdated = 0 AND PV.Advice.DomainId = U.DomainId)
        OR EXISTS (SELECT 1
		    FROM PV.FertiParcelsToUpdate
            WHERE DomainId = U.DomainId)
    )
    AND EXISTS (SELECT 1 FROM PV.Company WHERE PV.Company.DomainId = U.DomainId)
    AND PV.UserRole.IsSystem = 1 ; ";
					using (SqlCommand readCommand = connect.CreateSqlCommand(sqlStatement))
					{
						using (SqlDataReader reader = readCommand.ExecuteReader())
						{
						   while (reader.Read())
						   {
								int domainId = reader.GetIntFromDataReader("DomainId");
								// The joins can return several rows per domain; only the first row
								// is kept. Example: rows (D1, U1), (D1, U2), (D2, U3) give D1 with
								// U1 and D2 with U3, and with no ORDER BY the user kept depends on
								// row order.
								IdentificationInfo outputData = outputData1.FirstOrDefault(x => x.DomainId == domainId);
								if (outputData == null)
								{
									 outputData = new IdentificationInfo();
									 outputData.DomainId = domainId;
									 outputData.ClientId = reader.GetStringFromDataReader("ClientId");
									 outputData.UserId = reader.GetGuidFromDataReader("UserId");
									 outputData1.Add(outputData);
								}
						   }
						}
					}

					// Nothing in this method adds a violation, so the scope completes whenever
					// reading finishes without throwing.
					if(!businessResult.HasViolations())
					{
						transactionScope.Complete();
					}
				}
			}

			// An empty set means no domain qualifies; FertiUpgrade then runs no loop and writes
			// the success status.
			businessResult.Value = outputData1;
			return businessResult;
	    }
	}
}
