using System.Collections;
using System.Collections.Generic;

using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Sync;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Equipment;

namespace Lanlavik.PV.Core.Equipment
{
	/// <summary>
	/// Classe chargée de fournir les informations de synchronisation des types de matériels
	/// </summary>
	public class SyncEquipmentKindService : SyncServiceBase, ISyncEquipmentKindService
	{
		#region LoadData methods

		/// <summary>
		/// Méthode exposée du service permettant le chargement de filtres de synchronisation des types de matériels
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

			addedEntities = null;
			updatedEntities = null;
			deletedEntityIds = null;
			businessResult = new BusinessResult();

			var equipmentKindFilter = new EquipmentKindFilter
			{
				SyncFilter = syncContext.Parameters,
				FilterInfoLevels = FilterInfoLevels.Log
			};

			EquipmentKindDalService equipmentKindDalService = new EquipmentKindDalService();

			// L'action de synchronisation doit être renseignée afin de récupérer l'id de la dernière entité récupérée
			SyncSqlQueryService.CurrentSyncContext = syncContext;
			// Only inserted kinds are loaded; updates and deletions are never sent for equipment
			// kinds.
			SyncSqlQueryService.CurrentSyncContext.SyncAction = SyncAction.InsertedEntities;
			BusinessResult<EquipmentKindCollection> equipmentOutput = equipmentKindDalService.LoadEquipmentKinds(equipmentKindFilter, null /* testMode */);
			// Kinds are returned even when the load reports violations, since the result is only
			// merged afterwards.
			addedEntities = equipmentOutput.Value;
			businessResult.Merge(equipmentOutput);

			// The last ids are cleared instead of stored, so every run loads all kinds again
			// rather than continuing from a previous position.
			syncContext.LastAddedEntityId = null;
			syncContext.LastUpdatedEntityId = null;
			syncContext.LastDeletedEntityId = null;

			return syncContext;
		}

		#endregion
	}
}
