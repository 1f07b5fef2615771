/*
 * Exchanges seed records between the local database and the synchronization system. LoadData runs
 * the same SeedDalService.LoadSeeds query three times, switching SyncAction on the shared
 * SyncSqlQueryService.CurrentSyncContext between Add, Update and Delete, and copies the
 * last-entity markers back to the context. UpdateData applies incoming deletes, adds and updates.
 * It recreates seeds that could not be deleted, turns adds into updates (or the reverse) depending
 * on whether the ids exist, drops entries with deleted linked data or still-used seeds, and
 * renames name clashes before writing updates and then adds. Seeds and ids the sender must correct
 * are returned in an UpdateDataResult, and every reload from the centre briefly switches the
 * shared LoadingMode to SyncCenter.
 */
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Supply.Seed;
using Lanlavik.PV.Core.Supply;
using Lanlavik.PV.Sync;
using Lanlavik.ServiceModel;
using Lanlavik.Data;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Lanlavik.Progiciel.Data;



namespace Lanlavik.PV.Core.Supply.Seed
{
	using Seed = Lanlavik.PV.Common.Supply.Seed.Seed;

	/// <summary>
	/// Synchronization service for PV objects
	/// </summary>
	public class SyncSeedService : SyncServiceBase, ISyncSeedService
	{

		/// <summary>
		/// Loads the entities to export in parameter of synchro
		/// </summary>
		/// <param name="syncContext">The synchronization context</param>
		/// <param name="addedEntities">The entities added in the database</param>
		/// <param name="updatedEntities">The entities updated in the database</param>
		/// <param name="deletedEntityIds">The entities id deleted in the database</param>
		/// <param name="businessResult">Result of the operation</param>
		/// <returns>the updated SyncContext</returns>
		public override SyncContext LoadData(SyncContext syncContext, out System.Collections.IEnumerable addedEntities,
											 out System.Collections.IEnumerable updatedEntities, out System.Collections.IEnumerable deletedEntityIds,
											 out BusinessResult businessResult)
		{
			// Only syncContext is checked. The out parameters are assigned before any load, so
			// each is defined even when a later step is skipped.
			ParameterHelper.CheckNullParameter(syncContext, "syncContext");
			BusinessResult<SeedCollection> myResult;
			SeedCollection allSeeds = null;

			// An out collection whose load step is skipped because of earlier violations stays
			// null for the caller.
			addedEntities = null;
			updatedEntities = null;
			deletedEntityIds = null;
			businessResult = new BusinessResult();

			// The same filter serves all three loads, so what separates added, updated and deleted
			// rows is the SyncAction set on the shared context before each call.
			var filter = new SeedFilter()
			{
				FilterInfoLevels = FilterInfoLevels.All,
				SyncFilter = syncContext.Parameters
			};

			// LoadSeeds is static and reads the sync state from this static property, so it has to
			// be set before the first load.
			SyncSqlQueryService.CurrentSyncContext = syncContext;

			//Ajoutées
			SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Add;
			myResult = SeedDalService.LoadSeeds(filter);
			// The cast fills the non-generic out parameter. The next lines copy the last-added
			// marker that the load left on the shared context back into syncContext.
			addedEntities = (IEnumerable<Seed>)myResult.Value;
			businessResult.Merge(myResult);
			syncContext.LastAddedEntityId = SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId;

			//Modifiées
			if (!businessResult.HasViolations())
			{
				// Reached only when the add load merged without violations, so a failed add leaves
				// both the updated and the deleted collections null.
				SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Update;
				myResult = SeedDalService.LoadSeeds(filter);
				updatedEntities = (IEnumerable<Seed>)myResult.Value;
				businessResult.Merge(myResult);
				syncContext.LastUpdatedEntityId = SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId;
			}

			if (!businessResult.HasViolations())
			{
				//Supprimées
				SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.Delete;
				myResult = SeedDalService.LoadSeeds(filter);
				// For deletions only identifiers are returned. The query below is deferred, so
				// allSeeds is enumerated when the caller reads deletedEntityIds, not here.
				allSeeds = myResult.Value;
				businessResult.Merge(myResult);
				deletedEntityIds = from seed in allSeeds
								   select seed.Id;
				syncContext.LastDeletedEntityId = SyncSqlQueryService.CurrentSyncContext.LastDeletedEntityId;
			}

			// Returns the instance passed in, now carrying the three last-entity markers.
			return syncContext;
		}

		/// <summary>
		/// Updates the database with incoming data
		/// </summary>
		/// <param name="syncContext">The synchronization context</param>
		/// <param name="addedEntities">The entities added in the sync system</param>
		/// <param name="updatedEntities">The entities updated in the sync system</param>
		/// <param name="deletedEntityIds">The entities id deleted in the sync system</param>
		/// <param name="switchedEntityIds">The dictionary containing oldId / newId switched to the new entity Ids</param>
		/// <param name="businessResult">Result of the operation</param>
		/// <returns>The result of the update</returns>
		public override UpdateDataResult UpdateData(SyncContext syncContext, System.Collections.IEnumerable addedEntities,
													System.Collections.IEnumerable updatedEntities, System.Collections.IEnumerable deletedEntityIds,
													Dictionary<object, object> switchedEntityIds, out BusinessResult businessResult)
		{
			// The incoming collections are cast straight away, so entity elements must be Seed and
			// deleted ids must be Guid, or the Cast enumeration throws.
			ParameterHelper.CheckNullParameter(syncContext, "syncContext");
			businessResult = new BusinessResult();

			var updateDataResult = new UpdateDataResult();

			var seedsToAdd = new SeedCollection(addedEntities.Cast<Seed>());

			var seedsToUpdate = new SeedCollection(updatedEntities.Cast<Seed>());

			List<Guid> seedIdsToDelete = deletedEntityIds.Cast<Guid>().ToList();


			// These three collections become the returned result: seeds the sender must add back,
			// seeds whose stored version replaces the incoming one, and incoming ids that were not
			// applied here.
			var addedSeeds = new SeedCollection();
			var updatedSeeds = new SeedCollection();
			var seedIdsNotDeleted = new List<Guid>();

			// Unlike in LoadData, this filter carries no SyncFilter. It is only handed to the DAL
			// delete, update and add calls.
			var filter = new SeedFilter()
			{
				FilterInfoLevels = FilterInfoLevels.All
			};
			var syncFilter = syncContext.Parameters;

			List<Guid> existingSeedIds = new List<Guid>();
			List<Guid> unexistingSeedIds = new List<Guid>();
			List<Guid> seedIdsToRecreate = new List<Guid>();
			List<Guid> violatingTimingEmissionIds;
			List<Guid> violatingTimingEmissionIdsForUpdate;
			//Services
			SeedDalService dalService = new SeedDalService();
			SeedRuleService ruleService = new SeedRuleService();
			SeedHelperService helperService = new SeedHelperService();
			var commonRuleService = new CommonRuleService();
			var commonRule = new CommonRule();
			// This object is used only to append sync messages to businessResult.
			var syncServiceBase = new SyncSeedRuleService();
			var idsToLoad = new List<Guid>();
			var seeds = new SeedCollection();
			BusinessResult<SeedCollection> myResult;
			BusinessResult<SetReferentialAssociationResult> associationResult;
			BusinessResult myResultVoid;
			Guid seedId;
			string newname = string.Empty;
			string oldname = string.Empty;
			bool notAssociatedMessageAdded = false;
			SyncSqlQueryService.CurrentSyncContext = syncContext;
			// Marks the following DAL and rule calls as coming from synchronization. It is set
			// back to Default just before the result is built.
			ServiceContextPV.Current.CallerKind = ServiceCallerKind.Synchro;


			#region RECREATION DES SEMENCES SUPPRIMEES MALGRE TOUT

			// Ids already absent locally are dropped first, then the rest are deleted with the
			// Tablet scope. Ids refused with UsingError are reloaded from the centre into
			// addedSeeds and removed from seedIdsToDelete. Example: deleting A, B and C, where C
			// is absent and B is still in use: the lookup leaves A and B, the delete refuses B, B
			// is returned for re-adding, and the deleted count becomes 1.
			if (EnumerableHelper.IsNotNullOrEmpty(seedIdsToDelete))
			{
				myResultVoid = new BusinessResult();

				seedIdsToDelete = commonRuleService.GetExistingIds(seedIdsToDelete, "PV.Seed", "SeedId", null, myResultVoid);

				businessResult.Merge(myResultVoid);

				if (businessResult.IsSuccess)
				{
					// The delete runs only while businessResult is still successful, which
					// includes the outcome of the existence lookup just merged.
					myResultVoid = dalService.DeleteSeeds(new List<Guid>(seedIdsToDelete), DeleteScope.Tablet, filter, null);
				}
				seedIdsToRecreate = commonRule.GetViolatedEntityIds(myResultVoid, "Id", new int[] {
				BusinessErrorKindsPV.EntityRef.UsingError//une des raisons de non suppression est l'utilisation dans la phytosanitaire pour reconstituer les données qui n'ont pas étaient supprimer
			});
				//S'il restes des semences a recréer, on ne les supprime pas, mais on les recharges dans la base
				if (EnumerableHelper.IsNotNullOrEmpty(seedIdsToRecreate))
				{
					// On recupère les données du Siège du tablette pour les recharger dans la base
					SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.SyncCenter;

					myResult = SeedDalService.LoadSeeds(new SeedFilter() { SyncFilter = new SyncFilter() { IdsToLoad = seedIdsToRecreate }, FilterInfoLevels = FilterInfoLevels.All });
					addedSeeds.AddRange(myResult.Value);
					businessResult.Merge(myResult);

					//On supprime ces ID de la liste des ID a supprimer car on va les réajouter
					seedIdsToDelete.RemoveAll(undeletedSeedIds => seedIdsToRecreate.Contains(undeletedSeedIds));

					// Restoring Normal matters because later loads must read local data again.
					SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.Normal;

				}
				// Without a delete, myResultVoid holds the lookup result already merged above.
				else if (businessResult.IsSuccess)
				{
					businessResult.Merge(myResultVoid);
				}
			}

			#endregion


			#region RECONNAISSANCE DES SEMENCES / PRODUITS DE RECOLTE ASSOCIES

			//Si on est pas en mode résolution des conflits ET que la modif concerne les semences, on reconnaît les produits de récoltes ET semences correspondant
			if (!syncContext.IsUpdatingConflictedData &&
				syncContext.DataKind != DataKinds.ProductHarvest &&
				syncFilter.RecognizeReferentialAssociation)
			{
				// Recognition runs only outside conflict resolution, when the data kind is not
				// ProductHarvest and the sync filter asks for it. An associated seed stays in
				// seedsToAdd and is also put in updatedSeeds so the association is sent back. The
				// not-associated message is added once per batch, on an empty Seed. The loop stops
				// at the first seed after which businessResult is unsuccessful, and that includes
				// a failure left by the delete step.
				foreach (var seed in seedsToAdd)
				{
					associationResult = helperService.SetReferentialAssociation(seed);
					businessResult.Merge(associationResult);

					if (!businessResult.IsSuccess)
					{
						break;
					}
					else
					{
						if (associationResult.Value == SetReferentialAssociationResult.Associated)
						{
							updatedSeeds.Add(seed);

							syncServiceBase.AddBusinessSyncMessage(seed, new SyncSeedMessageParameters() { MessageId = string.Empty, ErrorKind = BusinessErrorKindsPV.Sync.SupplyRef.AssociatedReferentialSupply }, null, businessResult);
						}
						else
						{
							if (!notAssociatedMessageAdded)
							{
								var supply = new Seed();
								syncServiceBase.AddBusinessSyncMessage(supply, new SyncSeedMessageParameters() { MessageId = string.Empty, ErrorKind = BusinessErrorKindsPV.Sync.SupplyRef.NotAssociatedReferentialSupply }, null, businessResult);
								notAssociatedMessageAdded = true;
							}
						}
					}
				}

			}

			#endregion RECONNAISSANCE DES SEMENCES / PRODUITS DE RECOLTE ASSOCIES

			#region PRÉ-VALIDATION DES SEMENCES AJOUTÉES

			// Si la semence existe déjà, il faudra déclarer les Id reçus comme une MAJ
			if (seedsToAdd != null && seedsToAdd.Any())
			{
				// Added seeds whose id already exists locally are not inserted. They are moved to
				// updates unless the synchronization code is DeleteSeedAtCenter, in which case
				// they are dropped. Example: adds {A, B} with A already stored: A joins
				// seedsToUpdate (or is discarded) and only B is inserted.
				myResultVoid = new BusinessResult();
				existingSeedIds = commonRuleService.GetExistingIds(seedsToAdd.Select(item => item.Id).ToList(), "PV.Seed", "SeedId", null, myResultVoid);
				businessResult.Merge(myResultVoid);

				if (!myResultVoid.HasViolations() && existingSeedIds != null && existingSeedIds.Any())
				{
					//Valide l'ajout uniquement lorsqu'on n'est pas dans l'action de supprémier
					if (EnumHelperPV.EnumValueOf<TaskPVKind>(syncContext.SynchronizationCode) != TaskPVKind.DeleteSeedAtCenter)
					{
						// This must run before the RemoveAll below, which takes those seeds out of
						// seedsToAdd.
						seedsToUpdate.AddRange(seedsToAdd.Where(item => existingSeedIds.Contains(item.Id)));
					}
					seedsToAdd.RemoveAll(item => existingSeedIds.Contains(item.Id));
				}
			}

			#endregion PRÉ-VALIDATION DES SEMENCES AJOUTÉES

			#region PRÉ-VALIDATION DES SEMENCES MODIFIÉES

			// The opposite case: updates for ids no longer stored locally are not applied. Their
			// ids go to seedIdsNotDeleted, which is returned as EntityIdsToDelete, and each one
			// gets a DeletedModified message. The step is skipped during conflict resolution.
			if (!syncContext.IsUpdatingConflictedData)
			{
				//Si la semence n'existe plus, on l'enlève des semences à mettre à jour et on le note spécialement en tant que semence à ajouter
				myResultVoid = new BusinessResult();
				unexistingSeedIds = commonRuleService.GetUnexistingIds(seedsToUpdate.Select(item => item.Id).ToList(), "PV.Seed", "SeedId", null, myResultVoid);

				businessResult.Merge(myResultVoid);

				if (!myResultVoid.HasViolations() && unexistingSeedIds != null && unexistingSeedIds.Any())
				{
					// Ids and messages are collected before the RemoveAll, which would otherwise
					// leave nothing to select.
					seedIdsNotDeleted.AddRange(
						seedsToUpdate
						.Where(item => unexistingSeedIds.Contains(item.Id))
						.Select(item => item.Id));

					foreach (var seed in seedsToUpdate.Where(item =>
						unexistingSeedIds.Contains(item.Id))
					)
					{
						syncServiceBase.AddBusinessSyncMessage(seed, new SyncSeedMessageParameters()
						{
							MessageId = "Core.Supply.Seed.Message.SyncSeedMessage",
							ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DeletedModified
						}, null, businessResult);
					}

					seedsToUpdate.RemoveAll(item =>
						unexistingSeedIds.Contains(item.Id));

				}
			}

			#endregion PRÉ-VALIDATION DES SEMENCES MODIFIÉES

			#region VALIDATION SEMENCES

			// Only DescriptionDataDeleted violations remove seeds here. A rejected add is reported
			// back as an id not applied. A rejected update is reloaded from the centre and
			// returned in updatedSeeds.
			idsToLoad = new List<Guid>();

			myResultVoid = ruleService.CheckLinkedData(seedsToAdd);

			if (myResultVoid.HasViolations())
			{
				businessResult.Merge(myResultVoid);

				foreach (Guid guidwrongSupply in commonRule.GetViolatedEntityIds(myResultVoid, "Id", new int[] { BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted }))
				{
					// The Contains check avoids adding an id twice when the existence check above
					// already listed it.
					if (!seedIdsNotDeleted.Contains(guidwrongSupply))
					{
						seedIdsNotDeleted.Add(guidwrongSupply);
						seedsToAdd.RemoveAll(item => item.Id == guidwrongSupply);
					}
				}
			}


			myResultVoid = ruleService.CheckLinkedData(seedsToUpdate);

			if (myResultVoid.HasViolations())
			{
				businessResult.Merge(myResultVoid);

				foreach (Guid wronSeedGuid in commonRule.GetViolatedEntityIds(myResultVoid, "Id", new int[] { BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted }))
				{
					seedsToUpdate.RemoveAll(item => item.Id == wronSeedGuid);

					if (!idsToLoad.Contains(wronSeedGuid))
					{
						//On récupèrera ensuite les informations
						idsToLoad.Add(wronSeedGuid);
					}
				}
			}


			if (idsToLoad.Any())
			{
				// On recupère les données du Siège du tablette pour les recharger dans la base
				SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.SyncCenter;
				// The centre versions of the rejected updates are returned so the sender replaces
				// its copies.
				myResult = SeedDalService.LoadSeeds(new SeedFilter() { SyncFilter = new SyncFilter() { IdsToLoad = idsToLoad }, FilterInfoLevels = FilterInfoLevels.All },
													connect: null);

				seeds = myResult.Value;

				if (!myResult.HasViolations() && seeds != null && seeds.Any())
				{
					updatedSeeds.AddRange(seeds);
				}

				businessResult.Merge(myResult);
				SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.Normal;
			}


			#endregion


			#region UNICIDE CANEVAS

			// Seeds that CheckSeedUnicity flags are renamed. The candidate name is checked against
			// every centre name plus all incoming names, and each new name is appended to that
			// list so the next rename takes it into account. Skipped during conflict resolution.
			if (!syncContext.IsUpdatingConflictedData)
			{
				myResultVoid = ruleService.CheckSeedUnicity(seedsToAdd, false);
				violatingTimingEmissionIds = commonRule.GetViolatedEntityIds(myResultVoid, "Id", new int[] { BusinessErrorKindsPV.FieldRef.Unicity });
				businessResult.Merge(myResultVoid);

				myResultVoid = ruleService.CheckSeedUnicity(seedsToUpdate, false);
				violatingTimingEmissionIdsForUpdate = commonRule.GetViolatedEntityIds(myResultVoid, "Id", new int[] { BusinessErrorKindsPV.FieldRef.Unicity });
				businessResult.Merge(myResultVoid);

				if (violatingTimingEmissionIds.Any() || violatingTimingEmissionIdsForUpdate.Any())
				{
					SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.SyncCenter;
					// Loads all centre seeds with an empty SyncFilter. Only their names are used
					// below.
					myResult = SeedDalService.LoadSeeds(new SeedFilter() { SyncFilter = new SyncFilter(), FilterInfoLevels = FilterInfoLevels.All });

					seeds = myResult.Value;
					businessResult.Merge(myResult);
					SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.Normal;


					// When the centre returns no seeds, nothing is renamed even if clashes were
					// found.
					if (seeds != null && seeds.Count > 0)
					{
						var supplyNamesCenter = seeds.Select(item => item.SupplyDescription.Name).ToList();
						supplyNamesCenter.AddRange(seedsToAdd.Select(item => item.SupplyDescription.Name).ToList());
						supplyNamesCenter.AddRange(seedsToUpdate.Select(item => item.SupplyDescription.Name).ToList());

						if (violatingTimingEmissionIds.Any())
						{
							foreach (var item in violatingTimingEmissionIds)
							{
								// Find returns the stored instance, so the rename changes it in
								// place. Removing and re-adding it moves it to the end of
								// seedsToAdd.
								var supply = seedsToAdd.Find(value => value.Id == item);
								oldname = supply.SupplyDescription.Name;
								newname = commonRule.FindAvailableName(supply.SupplyDescription.Name, supplyNamesCenter);
								supply.SupplyDescription.Name = newname;

								seedsToAdd.RemoveAll(value => value.Id == item);
								seedsToAdd.Add(supply);

								// Any earlier copy in updatedSeeds, for example one added by the
								// association step, is replaced so the new name is what gets sent
								// back.
								var supplyUpdateToDelete = updatedSeeds.FirstOrDefault(value => value.Id == supply.Id);
								if (supplyUpdateToDelete != null)
								{
									updatedSeeds.Remove(supplyUpdateToDelete);
								}
								updatedSeeds.Add(supply);

								supplyNamesCenter.Add(newname);

								syncServiceBase.AddBusinessSyncMessage(supply, new SyncSeedMessageParameters() {
									MessageId = "Core.Supply.Seed.Message.SyncSeedMessageRenamedExisting",
									ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.RenamedExisting,
									OldValue = oldname
								}
												, null, businessResult);
							}

						}

						if (violatingTimingEmissionIdsForUpdate.Any())
						{

							foreach (var item in violatingTimingEmissionIdsForUpdate)
							{
								// Same renaming as for adds, applied to the updates and reported
								// with the same message kind and the old name.
								var supply = seedsToUpdate.Find(value => value.Id == item);
								oldname = supply.SupplyDescription.Name;
								newname = commonRule.FindAvailableName(supply.SupplyDescription.Name, supplyNamesCenter);
								supply.SupplyDescription.Name = newname;

								seedsToUpdate.RemoveAll(value => value.Id == item);
								seedsToUpdate.Add(supply);

								var supplyUpdateToDelete = updatedSeeds.FirstOrDefault(value => value.Id == supply.Id);
								if (supplyUpdateToDelete != null)
								{
									updatedSeeds.Remove(supplyUpdateToDelete);
								}
								updatedSeeds.Add(supply);

								supplyNamesCenter.Add(newname);
								syncServiceBase.AddBusinessSyncMessage(supply, new SyncSeedMessageParameters()
								{
									MessageId = "Core.Supply.Seed.Message.SyncSeedMessageRenamedExisting",
									ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.RenamedExisting,
									OldValue = oldname
								}
												, null, businessResult);
							}
						}

					}
				}

			}

			#endregion
			//L’idée est de refuser la synchronisation des données modifiées pour lesquelles une association a déjà été créée.
			if (!syncContext.FarmGroupMerged || ServiceContextPV.CurrentOrganismMobilityMode != OrganismMobilityMode.Mobile)
			{

				// This block runs unless the farm group was merged while the organism is in Mobile
				// mode, and never during conflict resolution. Updates that CheckSeedUsed rejects
				// are not applied. Their centre versions are reloaded instead.
				if (!syncContext.IsUpdatingConflictedData)
				{
					idsToLoad = new List<Guid>();
					foreach (var updatedSeed in seedsToUpdate)
					{
						myResultVoid = ruleService.CheckSeedUsed(updatedSeed);
						if (myResultVoid.HasViolations())
						{
							businessResult.Merge(myResultVoid);
							if (!idsToLoad.Contains(updatedSeed.Id))
							{
								//On récupèrera ensuite les informations
								idsToLoad.Add(updatedSeed.Id);
							}
						}
					}

					if (idsToLoad.Any())
					{
						// The rejected updates are removed before the reload so they are neither
						// written nor counted.
						seedsToUpdate.RemoveAll(item => idsToLoad.Contains(item.Id));

						// On recupère les données du Siège du tablette pour les recharger dans la base
						SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.SyncCenter;
						myResult = SeedDalService.LoadSeeds(new SeedFilter() { SyncFilter = new SyncFilter() { IdsToLoad = idsToLoad }, FilterInfoLevels = FilterInfoLevels.All },
															connect: null);

						seeds = myResult.Value;

						SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.Normal;
						if (!myResult.HasViolations() && seeds != null && seeds.Any())
						{
							// Drops earlier entries for the same ids, such as renamed copies, so
							// each reloaded seed appears only once in updatedSeeds.
							updatedSeeds.RemoveAll(item => seeds.Select(item1 => item1.Id).Contains(item.Id));
							updatedSeeds.AddRange(seeds);
						}

						businessResult.Merge(myResult);

					}

				}


			}

			// Writes happen only if every step so far succeeded, and updates are written before
			// adds.
			if (businessResult.IsSuccess && seedsToUpdate.Any())
			{
				myResultVoid = dalService.UpdateSeeds(seedsToUpdate, filter, null);
				businessResult.Merge(myResultVoid);
			}

			if (businessResult.IsSuccess && seedsToAdd.Any())
			{
				myResultVoid = dalService.AddSeeds(seedsToAdd, filter, null, out seedId);
				businessResult.Merge(myResultVoid);
			}
			// Resets the caller kind before the result is assembled.
			ServiceContextPV.Current.CallerKind = ServiceCallerKind.Default;

			// The counts come from the filtered lists, so recreated, moved, rejected and renamed
			// seeds are counted where they ended up. They are set even when the writes were
			// skipped.
			updateDataResult.EntitiesToAdd = addedSeeds;
			updateDataResult.EntitiesToUpdate = updatedSeeds;
			updateDataResult.EntityIdsToDelete = seedIdsNotDeleted;
			updateDataResult.SynchronizedElementsInfos = new SynchronizedElementsInfos();
			updateDataResult.SynchronizedElementsInfos.AddedEntitiesCount = seedsToAdd.Count;
			updateDataResult.SynchronizedElementsInfos.DeletedEntitiesCount = seedIdsToDelete.Count;
			updateDataResult.SynchronizedElementsInfos.UpdatedEntitiesCount = seedsToUpdate.Count;

			return updateDataResult;
		}


		/// <summary>
		/// Adds the filters required to load related data
		/// </summary>
		/// <param name="syncContext">The synchronization context</param>
		/// <returns>
		/// The filter queries per table required to select tuples
		/// </returns>
		public static Dictionary<SyncVersion, string> AddFilterCTTable(SyncContext syncContext)
		{
			// Returns the farm-group filter queries for the PV.Seed table, keyed by SyncVersion.
			return SyncHelper.GetFarmGroupFilterQueries(syncContext, "PV.Seed", true);
		}
	}
}
