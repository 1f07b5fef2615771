using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.PV.Common;
using Lanlavik.PV.Sync;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Equipment;
using Lanlavik.PV.Common.List.Unit;

namespace Lanlavik.PV.Core.Equipment
{
	using Equipment = Lanlavik.PV.Common.Equipment.Equipment;

	/// <summary>
	/// Classe chargée de fournir les informations de synchronisation des matériels
	/// </summary>
	public class SyncEquipmentService : SyncServiceBase, ISyncEquipmentService
	{
		#region LoadData methods

		/// <summary>
		/// Méthode exposée du service permettant le chargement de filtres de synchronisation des matériels
		/// </summary>
		/// <param name="syncContext">Contexte de synchronisation</param>
		/// <param name="addedEntities">Entités ajoutées</param>
		/// <param name="updatedEntities">Entités modifiées</param>
		/// <param name="deletedEntityIds">Ids des entités supprimées</param>
		/// <param name="businessResult">Résultat de l'opération</param>
		/// <returns>Retourne le contexte de synchronisation généré</returns>
		public override SyncContext LoadData(SyncContext syncContext, out IEnumerable addedEntities, out IEnumerable updatedEntities, out IEnumerable deletedEntityIds, out BusinessResult businessResult)
		{
			ParameterHelper.CheckNullParameter(syncContext, "syncContext");

			// Holds the raw collection returned for deletions so only the ids are handed out;
			// stays null if that load never runs.
			EquipmentCollection deleteEntityIds = null;
			addedEntities = null;
			updatedEntities = null;
			deletedEntityIds = null;
			// Starts empty so the merged violations of each load decide whether the next load
			// runs; callers always get a non-null result.
			businessResult = new BusinessResult();

			var equipmentFilter = new EquipmentFilter
			{
				SyncFilter = syncContext.Parameters,
				FilterInfoLevels = FilterInfoLevels.Log,
				DefaultFilterSettings = new DefaultFilterSettings(),
				EquipmentMode = EquipmentMode.All,
				UnitConversionMode = UnitConversionMode.MasterToUser
			};

			EquipmentDalService equipmentDalService = new EquipmentDalService();
			BusinessResult<EquipmentCollection> equipmentOutput;
			// The same info levels are used for all three loads so added, updated and deleted
			// equipment carry the same detail.
			EquipmentInfoLevels equipmentInfoLevels = EquipmentInfoLevels.Log | EquipmentInfoLevels.Description | EquipmentInfoLevels.FarmGroup;

			// L'action de synchronisation doit être renseignée afin de récupérer l'id de la dernière entité récupérée
			SyncSqlQueryService.CurrentSyncContext = syncContext;
			// The DAL reads the shared context's action to choose which set to return; each load
			// must set it first, or the same set would be loaded again.
			SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.InsertedEntities;
			equipmentOutput = equipmentDalService.LoadEquipments(equipmentFilter, equipmentInfoLevels);
			businessResult.Merge(equipmentOutput);
			addedEntities = equipmentOutput.Value;
			// The last id is read back from the shared context after the load, so it must be
			// copied before the action is switched for the next load.
			syncContext.LastAddedEntityId = SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId;

			// Updates are loaded only while no load has failed; otherwise updatedEntities stays
			// null.
			if (!(businessResult.HasViolations()))
			{
				SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.UpdatedEntities;
				equipmentOutput = equipmentDalService.LoadEquipments(equipmentFilter, equipmentInfoLevels);
				businessResult.Merge(equipmentOutput);
				updatedEntities = equipmentOutput.Value;
				syncContext.LastUpdatedEntityId = SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId;
			}

			// Deletions follow the same rule, so any earlier violation leaves deletedEntityIds
			// null.
			if (!(businessResult.HasViolations()))
			{
				SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.DeletedEntityIds;
				equipmentOutput = equipmentDalService.LoadEquipments(equipmentFilter, equipmentInfoLevels);
				businessResult.Merge(equipmentOutput);
				deleteEntityIds = equipmentOutput.Value;

				// Only ids go out for deletions; a null collection leaves deletedEntityIds null
				// rather than empty.
				if (!(deleteEntityIds == null))
					deletedEntityIds = deleteEntityIds.Select(equipment => equipment.Id);

				syncContext.LastDeletedEntityId = SyncSqlQueryService.CurrentSyncContext.LastDeletedEntityId;
			}

			return syncContext;
		}

		#endregion

		#region UpdateData methods

		/// <summary>
		/// Méthode exposée du service pour gérer la synchronisation de la table des matériels
		/// </summary>
		/// <param name="syncContext">Contexte de synchronisation</param>
		/// <param name="addedEntities">Entités ajoutées</param>
		/// <param name="updatedEntities">Entités modifiées</param>
		/// <param name="deletedEntityIds">Ids des entités supprimées</param>
		/// <param name="switchedEntityIds">Table des ids d'entités à échanger</param>
		/// <param name="businessResult">Résultat de l'opération</param>
		/// <returns>Retourne le résulats de la synchronisation des matériels</returns>
		public override UpdateDataResult UpdateData(SyncContext syncContext, IEnumerable addedEntities, IEnumerable updatedEntities, IEnumerable deletedEntityIds, Dictionary<object, object> switchedEntityIds, out BusinessResult businessResult)
		{
			ParameterHelper.CheckNullParameter(syncContext, "syncContext");
			ParameterHelper.CheckNullParameter(addedEntities, "addedEntities");
			ParameterHelper.CheckNullParameter(updatedEntities, "updatedEntities");
			ParameterHelper.CheckNullParameter(deletedEntityIds, "deletedEntityIds");

			UpdateDataResult updateDataResult = new UpdateDataResult();
			businessResult = new BusinessResult();
			BusinessResult businessResultTemp = null;

			EquipmentDalService equipmentDalService = new EquipmentDalService();
			EquipmentRuleService equipmentRuleService = new EquipmentRuleService();
			SyncEquipmentRuleService syncEquipmentRuleService = new SyncEquipmentRuleService();
			CommonRule commonRule = new CommonRule();

			EquipmentFilter equipmentFilter = new EquipmentFilter()
			{
				SyncFilter = new SyncFilter()
				{
					IdsToLoad = new List<Guid>(),
					EquipmentInfoLevels = syncContext.Parameters.EquipmentInfoLevels
				},
				FilterInfoLevels = FilterInfoLevels.Log,
				DefaultFilterSettings = new DefaultFilterSettings(),
				EquipmentMode = EquipmentMode.All,
				UnitConversionMode = UnitConversionMode.MasterToUser
			};
			// Reset to an empty list so later steps can add ids needing a reload from the master.
			equipmentFilter.SyncFilter.IdsToLoad = new List<Guid>();

			// Working copies: items are moved between insert and update and removed from both
			// below, and the final counts are read from these lists.
			EquipmentCollection equipmentsToInsert = new EquipmentCollection(addedEntities.Cast<Equipment>().ToList());
			EquipmentCollection equipmentsToUpdate = new EquipmentCollection(updatedEntities.Cast<Equipment>().ToList());
			List<Guid> idsToDelete = deletedEntityIds.Cast<Guid>().ToList();
			List<Guid> equipmentsToInsertIds = null;
			List<Guid> existingIdsAdded = null;
			List<Guid> unexistingIds = null;
			List<Guid> equipmentsWithInvalidParents = new List<Guid>();
			List<Equipment> updatedEquipments = new List<Equipment>();

			// Captured before any removal so the existence check below covers every received
			// addition.
			equipmentsToInsertIds = equipmentsToInsert.Select(equipment => equipment.Id).ToList();

			// Set before the delete and load calls so they run with the DAL caller kind and this
			// sync context.
			ServiceContextPV.Current.CallerKind = ServiceCallerKind.ServiceDal;
			SyncSqlQueryService.CurrentSyncContext = syncContext;

			//Suppression des équipements n'existant plus sur le master
			if (businessResult.IsSuccess && idsToDelete.Any())
			{
				BusinessResult equipmentDalDeleteResult = null;

				equipmentDalDeleteResult = equipmentDalService.DeleteEquipments(equipmentFilter, new List<Guid>(idsToDelete));
				// Equipment still referenced locally cannot be deleted; each such id is kept and
				// reloaded from the master instead of being dropped.
				if (equipmentDalDeleteResult.AllViolations(BusinessErrorKindsPV.EntityRef.UsingError) != null && equipmentDalDeleteResult.AllViolations(BusinessErrorKindsPV.EntityRef.UsingError).Any())
				{
					List<Guid> idsToLoad = new List<Guid>();

					foreach (BusinessViolation violation in equipmentDalDeleteResult.AllViolations(BusinessErrorKindsPV.EntityRef.UsingError))
					{
						Guid equipmentIdNotDeleted = (Guid)violation.EntityRefKey["Id"];

						idsToLoad.Add(equipmentIdNotDeleted);
						// Removed so the deleted count reported at the end covers only equipment
						// actually deleted.
						idsToDelete.Remove(equipmentIdNotDeleted);
					}

					if (equipmentDalDeleteResult.AllViolations().Any(item => item.ErrorKind != BusinessErrorKindsPV.EntityRef.UsingError))
						businessResult.Merge(equipmentDalDeleteResult);

					SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.UpdateData;

					// This reuses the context's own filter object, so the ids and the cleared
					// company and farm group ids stay on syncContext.Parameters after this call.
					SyncFilter syncFilter = syncContext.Parameters;
					syncFilter.IdsToLoad = idsToLoad;

					EquipmentFilter equipmentsFilter = new EquipmentFilter()
					{
						FilterInfoLevels = equipmentFilter.FilterInfoLevels,
						SyncFilter = syncFilter,
						EquipmentMode = EquipmentMode.All
					};
					// Cleared so the reload is limited to the listed ids regardless of the company
					// or farm group scope.
					equipmentsFilter.SyncFilter.CompanyIds = null;
					equipmentsFilter.SyncFilter.FarmGroupIds = null;
					equipmentsFilter.UnitConversionMode = UnitConversionMode.MasterToUser;

					BusinessResult<EquipmentCollection> equipmentsOutput = equipmentDalService.LoadEquipments(equipmentsFilter, equipmentsFilter.SyncFilter.EquipmentInfoLevels);

					// Restored right after the load so later loads on the shared context use the
					// default mode.
					SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.Default;
					businessResult.Merge(equipmentsOutput);

					EquipmentCollection equipmentsPreviouslyUsed = equipmentsOutput.Value;
					
					// The reloaded equipment is sent back so the other side re-adds the items it
					// deleted that are still in use here.
					updateDataResult.EntitiesToAdd = equipmentsPreviouslyUsed;
				}
				else
				{
					// A delete with no in-use violation has its result merged here; when items
					// were in use, it is merged above only if it holds other errors.
					businessResult.Merge(equipmentDalDeleteResult);
				}
			}

			if (!(businessResult.HasViolations()) && equipmentsToInsertIds != null && equipmentsToInsertIds.Any())
			{
				existingIdsAdded = new CommonRuleService().GetExistingIds<Guid>(equipmentsToInsertIds, "PV.Equipment", "Id", null, businessResult);
			}

			//Suppression des matériels déjà présents en ajouts
			if (existingIdsAdded != null && existingIdsAdded.Any())
			{
				// An addition whose id already exists locally is applied as an update rather than
				// inserted twice.
				equipmentsToUpdate.AddRange(equipmentsToInsert.Where(item => existingIdsAdded.Contains(item.Id)));
				equipmentsToInsert.RemoveAll(item => existingIdsAdded.Contains(item.Id));
			}


			//Cas du Userr1 : gestion des modifications de matériels non existants
			if (!syncContext.IsUpdatingConflictedData)
			{
				// Runs only outside conflict handling: updates for equipment missing locally are
				// dropped and reported as deleted-then-modified, not inserted.
				unexistingIds = new CommonRuleService().GetUnexistingIds<Guid>(equipmentsToUpdate.Select(item => item.Id).ToList(), "PV.Equipment", "Id", null, businessResult);
				if (businessResult.IsSuccess && unexistingIds != null && unexistingIds.Any())
				{
					foreach (Guid unExistingEquipmentId in unexistingIds)
					{
						Equipment unExistingEquipment = equipmentsToUpdate.First(item => item.Id == unExistingEquipmentId);

						equipmentsToUpdate.Remove(unExistingEquipment);
						syncEquipmentRuleService.AddBusinessSyncMessage(unExistingEquipment, new SyncEquipmentMessageParameters
						{
							MessageId = "Core.Equipment.Message.GenericEquipmentSyncMessage",
							ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DeletedModified
						}, null, businessResult);
					}
				}

				// Vérification des parents
				businessResultTemp = equipmentRuleService.CheckLinkedData(equipmentsToInsert);
				if (businessResultTemp.HasViolations())
				{
					businessResult.Merge(businessResultTemp);
					// Only missing farm group or description data counts as an invalid parent; the
					// id is recorded once and sent back for deletion.
					foreach (Guid equipmentId in commonRule.GetViolatedEntityIds(businessResultTemp, "Id", BusinessErrorKindsPV.Sync.CommonRef.FarmGroupDeleted, BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted))
					{
						if (!equipmentsWithInvalidParents.Contains(equipmentId))
						{
							equipmentsWithInvalidParents.Add(equipmentId);
							// On retire le matériel de la liste pour éviter l'insert
							equipmentsToInsert.RemoveAll(item => item.Id == equipmentId);
						}
					}
				}

				// Vérification des parents
				businessResultTemp = equipmentRuleService.CheckLinkedData(equipmentsToUpdate);
				if (businessResultTemp.HasViolations())
				{
					businessResult.Merge(businessResultTemp);
					foreach (Guid equipmentId in commonRule.GetViolatedEntityIds(businessResultTemp, "Id", BusinessErrorKindsPV.Sync.CommonRef.FarmGroupDeleted, BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted))
					{
						if (!equipmentsWithInvalidParents.Contains(equipmentId))
						{
							equipmentsWithInvalidParents.Add(equipmentId);
							// On retire le matériel de la liste pour éviter la mise à jour
							equipmentsToUpdate.RemoveAll(item => item.Id == equipmentId);
						}
					}
				}

				// Data rules are checked only while no violation was merged, so a parent failure
				// above skips renaming and reloading.
				if (businessResult.IsSuccess)
				{
					EquipmentCollection equipmentsToCheckDataRules = new EquipmentCollection();
					equipmentsToCheckDataRules.AddRange(equipmentsToInsert);
					equipmentsToCheckDataRules.AddRange(equipmentsToUpdate);

					// Additions and updates are checked together so a duplicate can be found
					// across both lists within the same farm group.
					foreach (Equipment equipment in equipmentsToCheckDataRules)
					{
						businessResultTemp = equipmentRuleService.CheckEquipment(equipment, false);
						if (!businessResultTemp.IsSuccess)
						{
							foreach (BusinessViolation violation in businessResultTemp.AllViolations())
							{
								if (violation.ErrorKind == BusinessErrorKindsPV.EntityRef.Unicity)
								{
									// Gestion des doublons en ajout ou update
									if (equipmentRuleService.SetEquipmentUnicity(equipment, new EquipmentCollection(equipmentsToCheckDataRules.FindAll(equip => equip.FarmGroupId == equipment.FarmGroupId))).IsSuccess)
									{
										updatedEquipments.Add(equipment);
										syncEquipmentRuleService.AddBusinessSyncMessage(equipment, new SyncEquipmentMessageParameters
										{
											MessageId = "Core.Equipment.Message.UnicityEquipmentSyncMessage",
											ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.RenamedExisting
										}, null, businessResult);
									}
								}
								else if ((violation.ErrorKind == BusinessErrorKindsPV.EntityRef.UsingError) && (!syncContext.FarmGroupMerged || ServiceContextPV.CurrentOrganismMobilityMode != OrganismMobilityMode.Transfer))
								{
									// Gestion des matériels utilisés en modification ou en ajout
									//On les re-récupère sur le master

									equipmentsToUpdate.Remove(equipment);
									equipmentFilter.SyncFilter.IdsToLoad.Add(equipment.Id);

									// The message kind follows the owner: farm group equipment
									// first, then company equipment; equipment with neither gets
									// no message.
									if (!GuidHelper.IsNullOrEmpty(equipment.FarmGroupId))
									{
										syncEquipmentRuleService.AddBusinessSyncMessage(equipment, new SyncEquipmentMessageParameters
										{
											MessageId = "Core.Equipment.Message.GenericEquipmentSyncMessage",
											ErrorKind = BusinessErrorKindsPV.Sync.EquipmentRef.UsedFarmGroupEquipment
										}, null, businessResult);
									}
									else if (!GuidHelper.IsNullOrEmpty(equipment.CompanyId))
									{
										syncEquipmentRuleService.AddBusinessSyncMessage(equipment, new SyncEquipmentMessageParameters
										{
											MessageId = "Core.Equipment.Message.GenericEquipmentSyncMessage",
											ErrorKind = BusinessErrorKindsPV.Sync.EquipmentRef.UsedCompanyEquipment
										}, null, businessResult);
									}
								}
							}
						}
					}

					//Récupération des matériels utilisés et ou en doublon
					if (equipmentFilter.SyncFilter.IdsToLoad != null && equipmentFilter.SyncFilter.IdsToLoad.Any())
					{
						//On met action de synchronisation à 0 car on veut récupérer tous les matériels modifiés ou non
						SyncAction previousSyncAction = syncContext.SyncAction;

						// With no action set, the load returns the listed equipment whether or not
						// it changed; the action is restored right after.
						syncContext.SyncAction = SyncAction.None;
						SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.UpdateData;

						BusinessResult<EquipmentCollection> equipmentsOutput = new EquipmentDalService().LoadEquipments(equipmentFilter, equipmentFilter.SyncFilter.EquipmentInfoLevels);

						SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.Default;
						syncContext.SyncAction = previousSyncAction;

						businessResult.Merge(equipmentsOutput);

						EquipmentCollection usedEquipments = equipmentsOutput.Value;
						if (businessResult.IsSuccess && usedEquipments != null && usedEquipments.Any())
						{
							updatedEquipments.AddRange(usedEquipments);
						}
					}
				}
			}

			//Ajout des nouveaux équipements
			if (businessResult.IsSuccess && equipmentsToInsert.Any())
			{
				//Sur dossier UserR1, on passe par la Dal pour gérer le mode d'ajout des matériels.
				BusinessResult businessResultEquipments = equipmentDalService.AddEquipments(equipmentFilter, new EquipmentCollection(equipmentsToInsert));
				// Insertion goes through the DAL service, not the input service used for updates.
				businessResult.Merge(businessResultEquipments);
			}

			//Modification des équipements existants
			if (businessResult.IsSuccess && equipmentsToUpdate.Any())
			{
				businessResult.Merge(InputEquipmentService.UpdateEquipments(equipmentFilter, equipmentsToUpdate, equipmentFilter.SyncFilter.EquipmentInfoLevels, false));
			}

			// Renamed and reloaded equipment goes back to the other side, as do invalid-parent ids
			// for deletion.
			updateDataResult.EntitiesToUpdate = updatedEquipments;
			updateDataResult.EntityIdsToDelete = equipmentsWithInvalidParents; // liste qui indique au Slave de supprimer des equipements car ils ont des erreurs sur leurs parents
			updateDataResult.SynchronizedElementsInfos = new SynchronizedElementsInfos();
			// Counts come from the lists after filtering, so skipped, moved and in-use items are
			// not counted.
			updateDataResult.SynchronizedElementsInfos.AddedEntitiesCount = equipmentsToInsert.Count;
			updateDataResult.SynchronizedElementsInfos.DeletedEntitiesCount = idsToDelete.Count;
			updateDataResult.SynchronizedElementsInfos.UpdatedEntitiesCount = equipmentsToUpdate.Count;

			return updateDataResult;
		}

		#endregion

		#region Static methods

		/// <summary>
		/// Ajoute une requête additionnelle CT_Table afin de rafraîchir ou supprimer les matériels impactés par l'ajout ou le retrait d'exploitations du périmètre de synchronisation
		/// </summary>
		/// <param name="syncContext">Contexte de synchronisation</param>
		/// <returns>Retourne le dictionnaire qui contient les requêtes additionnelles par version</returns>
		public static Dictionary<SyncVersion, string> AddFilterCTTable(SyncContext syncContext)
		{
			// Passes true for withDependencies so the queries also cover equipment tied to farm
			// groups entering or leaving the sync scope.
			return SyncHelper.GetFarmGroupFilterQueries(syncContext, "PV.Equipment", true /*withDependencies*/);
		}

		#endregion
	}
}
