/*
 * Builds the server-to-device list of used concepts as a single UsedConcept whose operations, crop
 * lists, harvests and supply ids are loaded with OnlyLoadUsed and limited to the device filter's
 * farm groups. Loading happens only when the parameters are a DeviceSyncFilter and the function
 * manager does not give right type none for "217". Each section runs only if its flag is set in
 * UsedConceptToSync, in the order operations, crop lists, harvests, supplies. A failure in any
 * section returns the context at once, leaving addedEntities as the empty collection created at
 * the start. Updated entities and deleted ids are always empty, and the last-entity markers are
 * cleared only when the method reaches its end.
 */
namespace Lanlavik.PV.Core.UsedConcept
{
	#region Using Directives

	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.ComponentModel.Design;
	using System.Linq;

	using Lanlavik.Data;
	using Lanlavik.PV.Common;
	using Lanlavik.PV.Common.BusinessFilter;
	using Lanlavik.PV.Common.Harvest;
	using Lanlavik.PV.Common.List.Crop;
	using Lanlavik.PV.Common.List.Operation;
	using Lanlavik.PV.Common.Mobility;
	using Lanlavik.PV.Common.Right;
	using Lanlavik.PV.Common.Settings;
	using Lanlavik.PV.Common.Supply;
	using Lanlavik.PV.Common.Supply.Fertilizer;
	using Lanlavik.PV.Common.Supply.OtherSupply;
	using Lanlavik.PV.Common.Supply.Seed;
	using Lanlavik.PV.Common.Sync;
	using Lanlavik.PV.Common.UsedConcept;
	using Lanlavik.PV.Common.UserDirectory;
	using Lanlavik.PV.Core.Harvest;
	using Lanlavik.PV.Core.List.Crop;
	using Lanlavik.PV.Core.List.Operation;
	using Lanlavik.PV.Core.Settings;
	using Lanlavik.PV.Core.Supply.Fertilizer;
	using Lanlavik.PV.Core.Supply.OtherSupply;
	using Lanlavik.PV.Core.Supply.Phyto;
	using Lanlavik.PV.Core.Supply.Seed;
	using Lanlavik.PV.Sync;
	using Lanlavik.Progiciel.ServiceModel;
	using Lanlavik.Rights;

	using Harvest = Lanlavik.PV.Common.Harvest.Harvest;
	using Operation = Lanlavik.PV.Common.List.Operation.Operation;

	#endregion




	/// <summary>
	/// Service sync des concepts utilisés
	/// </summary>
	public class SyncUsedConceptService : SyncServiceBase, ISyncUsedConceptService
	{
		/// <inheritdoc/>
		public override SyncContext LoadData(SyncContext syncContext, out IEnumerable addedEntities, out IEnumerable updatedEntities, out IEnumerable deletedEntityIds, out BusinessResult businessResult)
		{
			// Only syncContext is checked; the outputs below are created before any early return.
			ParameterHelper.CheckNullParameter(syncContext, "syncContext");

			// Empty collections are assigned first so every early return hands back valid, empty
			// outputs.
			addedEntities = new UsedConceptCollection();
			updatedEntities = new UsedConceptCollection();
			deletedEntityIds = new List<Guid>();
			businessResult = new BusinessResult();

			BusinessResult businessResultFunctions;
			// Errors from loading the functions are recorded in businessResult; any violation ends
			// the load with nothing returned.
			FunctionManager functionManager = ComputeRightDalService.GetFunctions(null, businessResult, false);
			if (businessResult.HasViolations())
			{
				return syncContext;
			}

			// Without a device filter or with right type none, nothing is loaded but the
			// last-entity markers are still cleared below.
			if (syncContext.Parameters is DeviceSyncFilter && !FunctionManagerServerHelper.IsRightTypeNone(functionManager, "217"))
			{
				SyncUsedConcept usedConceptToSync = ((DeviceSyncFilter)syncContext.Parameters).UsedConceptToSync;

				// One UsedConcept holds every list; SyncPCFormatUsedConceptService likewise reads
				// only index 0.
				UsedConceptCollection usedConceptCollection = new UsedConceptCollection { new UsedConcept() };

				// Stockage du contexte de synchronisation actuel
				SyncSqlQueryService.CurrentSyncContext = syncContext;
				// Sets the shared static context to Read before the loaders below run their
				// queries.
				SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Read;

				// Chargement des interventions
				if (usedConceptToSync.HasFlag(SyncUsedConcept.Operations))
				{
					// Errors getting the current third are recorded in businessResult.
					Guid currentThirdId = PVContextService.GetCurrentThird(null, businessResult);
					Int32 domainId = ServiceContext.Current.DomainId;

					// The out argument assigns businessResult from the settings load; a null or
					// non-DefaultFilterSettings result ends the load with nothing returned.
					DefaultFilterSettings thirdUserSettings = new DefaultFilterSettingsDalService().LoadDataBaseSettings(PVContextLevel.ThirdUser, currentThirdId, domainId, null, out businessResult) as DefaultFilterSettings;
					if (thirdUserSettings == null)
					{
						return syncContext;
					}

					// Only the operation filter takes the user's HarvestYearId; the other sections
					// filter by farm groups alone.
					OperationFilter operationFilter = new OperationFilter
					{
						FilterInfoLevels = FilterInfoLevels.Full,
						OnlyLoadUsed = true,
						SyncFilter = syncContext.Parameters,
						DefaultFilterSettings = new DefaultFilterSettings { FarmGroupIds = syncContext.Parameters.FarmGroupIds, HarvestYearId = thirdUserSettings.HarvestYearId },
					};

					// The loader's result is merged, and any failure stops before the next
					// section.
					usedConceptCollection[0].Operations = new InputOperationService().LoadOperations(operationFilter, out businessResultFunctions);
					businessResult.Merge(businessResultFunctions);
					if (!businessResult.IsSuccess)
					{
						return syncContext;
					}
				}

				// Chargement des listes d'assolements envoyées
				if (usedConceptToSync.HasFlag(SyncUsedConcept.Crops))
				{
					CropFilter cropFilter = new CropFilter
					{
						FilterInfoLevels = FilterInfoLevels.Full,
						OnlyLoadUsed = true,
						SyncFilter = syncContext.Parameters,
						DefaultFilterSettings = new DefaultFilterSettings { FarmGroupIds = syncContext.Parameters.FarmGroupIds },
					};

					InputCropService inputCropService = new InputCropService();

					// Same pattern as operations: merge, then return early on failure.
					usedConceptCollection[0].Crops = inputCropService.LoadCrops(cropFilter, out businessResultFunctions);
					businessResult.Merge(businessResultFunctions);
					if (!businessResult.IsSuccess)
					{
						return syncContext;
					}
				}

				// Chargement des cultures envoyées
				if (usedConceptToSync.HasFlag(SyncUsedConcept.Harvests))
				{
					HarvestFilter harvestFilter = new HarvestFilter
					{
						FilterInfoLevels = FilterInfoLevels.Full,
						OnlyLoadUsed = true,
						SyncFilter = syncContext.Parameters,
						DefaultFilterSettings = new DefaultFilterSettings { FarmGroupIds = syncContext.Parameters.FarmGroupIds },
					};

					InputHarvestService inputCropService = new InputHarvestService();

					// Harvests come wrapped in a BusinessResult; Value is taken only after the
					// success check.
					BusinessResult<HarvestCollection> usedHarvestCollection = inputCropService.LoadHarvests(harvestFilter);
					businessResult.Merge(usedHarvestCollection);
					if (!businessResult.IsSuccess)
					{
						return syncContext;
					}

					usedConceptCollection[0].Harvests = usedHarvestCollection.Value;
				}

				// Chargement des intrants envoyés
				if (usedConceptToSync.HasFlag(SyncUsedConcept.Supplies))
				{
					// Supplies holds only Ids, gathered in order from seeds, other supplies,
					// fertilizers and phyto.
					usedConceptCollection[0].Supplies = new SupplyCollection();

					// Semences
					BusinessResult<SeedCollection> seedCollection = SeedDalService.LoadSeeds(new SeedFilter
					{
						FilterInfoLevels = FilterInfoLevels.Full,
						OnlyLoadUsed = true,
						SyncFilter = syncContext.Parameters,
						DefaultFilterSettings = new DefaultFilterSettings { FarmGroupIds = syncContext.Parameters.FarmGroupIds },
					});

					businessResult.Merge(seedCollection);
					if (!businessResult.IsSuccess)
					{
						return syncContext;
					}

					foreach (Seed seed in seedCollection.Value)
					{
						// Only the Id is copied from each seed.
						usedConceptCollection[0].Supplies.Add(new Supply { Id = seed.Id });
					}

					// Autres Intrants
					BusinessResult<OtherSupplyCollection> otherSupplyCollection = OtherSupplyDalService.LoadOtherSupplies(new OtherSupplyFilter
					{
						FilterInfoLevels = FilterInfoLevels.Full,
						OnlyLoadUsed = true,
						SyncFilter = syncContext.Parameters,
						DefaultFilterSettings = new DefaultFilterSettings { FarmGroupIds = syncContext.Parameters.FarmGroupIds },
					});

					businessResult.Merge(otherSupplyCollection);
					if (!businessResult.IsSuccess)
					{
						return syncContext;
					}

					foreach (OtherSupply otherSupply in otherSupplyCollection.Value)
					{
						// Other supplies are flattened to Ids the same way.
						usedConceptCollection[0].Supplies.Add(new Supply { Id = otherSupply.Id });
					}

					// Engrais
					FertilizerFilter fertilizerFilter = new FertilizerFilter
					{
						FilterInfoLevels = FilterInfoLevels.Full,
						OnlyLoadUsed = true,
						SyncFilter = syncContext.Parameters,
						DefaultFilterSettings = new DefaultFilterSettings { FarmGroupIds = syncContext.Parameters.FarmGroupIds },
					};

					FertilizerDalService fertilizerDalService = new FertilizerDalService();
					BusinessResult<FertilizerCollection> fertilizerCollection = fertilizerDalService.LoadFertilizers(fertilizerFilter);

					businessResult.Merge(fertilizerCollection);
					if (!businessResult.IsSuccess)
					{
						return syncContext;
					}

					foreach (Fertilizer fertilizer in fertilizerCollection.Value)
					{
						// Fertilizers are flattened to Ids the same way.
						usedConceptCollection[0].Supplies.Add(new Supply { Id = fertilizer.Id });
					}

					// Phyto
					List<Guid> usedPhytoList = PhytoDalService.GetUsedPhytoIds(syncContext.Parameters.FarmGroupIds[0], null, businessResult);

					// Phyto ids are appended before the success check, unlike the other supply
					// kinds.
					usedConceptCollection[0].Supplies.AddRange(usedPhytoList.Select(id => new Supply { Id = id }));

					if (!businessResult.IsSuccess)
					{
						return syncContext;
					}
				}

				// Reached only when every selected section succeeded.
				addedEntities = usedConceptCollection;
			}

			// Clears the last-entity markers on both the loaded and the not-authorized paths.
			syncContext.LastAddedEntityId = null;
			syncContext.LastDeletedEntityId = null;
			syncContext.LastUpdatedEntityId = null;

			return syncContext;
		}
	}
}
