/*
 * Synchronizes SecondaryObject entities with a mobile device through the PC format service, under
 * the FarmProductionLandSecondaryObject node. LoadData sends data to the device: it stores the
 * sync context in SyncSqlQueryService.CurrentSyncContext, then lets GetEntitiesFromPCFormat fill
 * the added, updated and deleted outputs. UpdateData takes what the device sent, sets the same
 * context and marks the caller as a device, writes deletions and then changes through
 * AddPCFormatFromEntities, and resets the caller kind to Default at the end. Both methods must set
 * CurrentSyncContext before calling the format service.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.Map.Secondary;
using Lanlavik.PV.Common.Mobility;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Mobility;
using Lanlavik.PV.Sync;
using Lanlavik.ServiceModel;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Map.Secondary
{
	public class SyncPCFormatSecondaryObjectService : SyncServiceBase, Lanlavik.PV.Common.Map.Secondary.ISyncPCFormatSecondaryObjectService
	{
		/// <summary>
		/// Chargement des données
		/// </summary>
		/// <param name="syncContext">Le contexte de synchronisation</param>
		/// <param name="addedEntities">Liste des entités ajoutées</param>
		/// <param name="updatedEntities">Liste des entités modifiées</param>
		/// <param name="deletedEntityIds">Liste des entités supprimées</param>
		/// <param name="businessResult">Toutes informations liées au résultat de l'opération</param>
		/// <returns>L'objet (SyncContext) contenant toutes les informations à échager avec le mobile</returns>
		public override SyncContext LoadData(SyncContext syncContext,
			out IEnumerable addedEntities,
			out IEnumerable updatedEntities,
			out IEnumerable deletedEntityIds,
			out BusinessResult businessResult)
		{
			Lanlavik.PV.Common.ParameterHelper.CheckNullParameter(syncContext, "syncContext");

			// The cast throws InvalidCastException when the context parameters are not a
			// DeviceSyncFilter.
			DeviceSyncFilter syncFilter = (DeviceSyncFilter)syncContext.Parameters;

			addedEntities = new List<SecondaryObject>();
			updatedEntities = new List<SecondaryObject>();
			// These starting values are replaced by the out arguments of GetEntitiesFromPCFormat
			// below.
			deletedEntityIds = null;

			SyncPCFormatService ss = new();
			businessResult = new BusinessResult();

			// Receives an out value from the format service that LoadData does not pass on.
			IEnumerable untrustedLandScenarios;

			SyncSqlQueryService.CurrentSyncContext = syncContext;

			// Each SecondaryObject is keyed by its Id, and the data goes ToDevice under the
			// general threshold concept; errors are merged into the result.
			businessResult.Merge(ss.GetEntitiesFromPCFormat<SecondaryObject, Guid>(EntityKind.SecondaryObject,
				syncFilter,
				PCFormatNode.FarmProductionLandSecondaryObject,
				Lanlavik.PV.Common.Threshold.ThresholdConcept.General,
				(SecondaryObject item) => item.Id,
				SyncMobilityDirection.ToDevice,
				PCFormatFreeGeometryProperty.GeneralProperty,
				out untrustedLandScenarios,
				out addedEntities,
				out updatedEntities,
				out deletedEntityIds,
				null));

			return syncContext;
		}

		/// <summary>
		/// Mise à jour des données reçues du mobile
		/// </summary>
		/// <param name="syncContext">Le contexte de synchronisation</param>
		/// <param name="addedEntities">Liste des entités ajoutées</param>
		/// <param name="updatedEntities">Liste des entités modifiées</param>
		/// <param name="deletedEntityIds">Liste des entités supprimées</param>
		/// <param name="switchedEntityIds">Correspondance des identifiants</param>
		/// <param name="businessResult">Toutes informations liées au résultat de l'opération</param>
		/// <returns>Le résultat de la mise à jour</returns>
		public override UpdateDataResult UpdateData(SyncContext syncContext,
			IEnumerable addedEntities,
			IEnumerable updatedEntities,
			IEnumerable deletedEntityIds,
			Dictionary<object, object> switchedEntityIds,
			out BusinessResult businessResult)
		{
			Lanlavik.PV.Common.ParameterHelper.CheckNullParameter(syncContext, "syncContext");
			Lanlavik.PV.Common.ParameterHelper.CheckNullParameter(addedEntities, "addedEntities");
			Lanlavik.PV.Common.ParameterHelper.CheckNullParameter(updatedEntities, "updatedEntities");
			Lanlavik.PV.Common.ParameterHelper.CheckNullParameter(deletedEntityIds, "deletedEntityIds");

			UpdateDataResult result = new UpdateDataResult();
			// Cast throws InvalidCastException if any element is not of the expected type.
			List<SecondaryObject> added = new List<SecondaryObject>(addedEntities.Cast<SecondaryObject>());
			List<SecondaryObject> updated = new List<SecondaryObject>(updatedEntities.Cast<SecondaryObject>());
			List<Guid> deletedIds = new List<Guid>(deletedEntityIds.Cast<Guid>());
			List<SecondaryObject> deleted = new List<SecondaryObject>();
			PCFormatFromEntityParameters parameters = new PCFormatFromEntityParameters();
			DeviceSyncFilter syncFilter = (DeviceSyncFilter)syncContext.Parameters;
			SyncPCFormatService ss = new();
			businessResult = new BusinessResult();

			SyncSqlQueryService.CurrentSyncContext = syncContext;
			// The Device caller kind applies to every write below; the reset to Default at the end
			// runs only when these steps return normally, as there is no try/finally.
			Lanlavik.PV.Common.ServiceContextPV.Current.CallerKind = Lanlavik.PV.Common.ServiceCallerKind.Device;

			parameters.DeviceSyncFilter = syncFilter;
			parameters.EntityKind = EntityKind.SecondaryObject;
			parameters.PCFormatNode = PCFormatNode.FarmProductionLandSecondaryObject;
			parameters.SyncDirection = SyncMobilityDirection.FromDevice;
			// One parameters object is reused for every call, with only SyncStatus changed before
			// each one.
			parameters.IsSyncStatusNeeded = true;

			// Deletions are sent first, as entities that carry only their Id, with the Deleted
			// status.
			if (deletedIds.Any())
			{
				foreach (Guid id in deletedIds)
				{
					deleted.Add(new SecondaryObject() { Id = id });
				}
				parameters.SyncStatus = SyncStatus.Deleted;
				businessResult.Merge(ss.AddPCFormatFromEntities(parameters, deleted, null));
			}

			if (added.Any())
			{
				// Added and updated entities both use the Modified status, so they differ only in
				// the reported counts.
				parameters.SyncStatus = SyncStatus.Modified;
				businessResult.Merge(ss.AddPCFormatFromEntities(parameters, added, null));
			}

			if (updated.Any())
			{
				parameters.SyncStatus = SyncStatus.Modified;
				businessResult.Merge(ss.AddPCFormatFromEntities(parameters, updated, null));
			}

			// The counts are the input sizes, not successful writes: with 2 ids deleted, 1 added
			// and 0 updated, the service is called twice and the counts read 1, 2 and 0, even if
			// businessResult holds errors.
			result.SynchronizedElementsInfos = new SynchronizedElementsInfos();
			result.SynchronizedElementsInfos.AddedEntitiesCount = added.Count;
			result.SynchronizedElementsInfos.DeletedEntitiesCount = deletedIds.Count;
			result.SynchronizedElementsInfos.UpdatedEntitiesCount = updated.Count;

			Lanlavik.PV.Common.ServiceContextPV.Current.CallerKind = Lanlavik.PV.Common.ServiceCallerKind.Default;

			return result;
		}

        public SyncPCFormatSecondaryObjectService()
        {
        }
    }
}
