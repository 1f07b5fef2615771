/*
 * Converts one mobile-to-PC sync batch of farm labor records into PC-format records. Deleted,
 * added and updated entries go to SyncPCFormatService.AddPCFormatFromEntities in that order,
 * through one shared parameters object whose SyncStatus is switched between calls. Added and
 * updated entries are not passed on as received. They are rebuilt as reduced copies holding the
 * id, a combined display name and four description fields, plus the attached user's login for
 * added entries only. Each later pass runs only while the merged business result is still a
 * success, and input sizes are reported as counts whatever the outcome.
 */
namespace Lanlavik.PV.Core.Third.FarmLabor;

using Lanlavik.PV.Core.Mobility;
using Lanlavik.PV.Common.Mobility;
using Lanlavik.PV.Sync;
using System;

using System.Collections;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Sync;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.ServiceModel;
using Lanlavik.Data;
using Lanlavik.PV.Common.Third.FarmLabor;
using Lanlavik.PV.Common.Third;


/// <summary>
/// Services de synchronisation de la main-d'oeuvre de l'exploitation
/// </summary>
[DeviceDeltaSync(typeof(FarmLaborCollection))]
public class SyncPCFormatFarmLaborService : SyncServiceBase, ISyncPCFormatFarmLaborService
{
    #region interfaces

    public override UpdateDataResult UpdateData(SyncContext syncContext, IEnumerable addedEntities,
        IEnumerable updatedEntities, IEnumerable deletedEntityIds, Dictionary<object, object> switchedEntityIds,
        out BusinessResult businessResult)
    {
        ParameterHelper.CheckNullParameter(syncContext, "syncContext");
        ParameterHelper.CheckNullParameter(addedEntities, "addedEntities");
        ParameterHelper.CheckNullParameter(updatedEntities, "updatedEntities");
        ParameterHelper.CheckNullParameter(deletedEntityIds, "deletedEntityIds");

        var updateDataResult = new UpdateDataResult();
        businessResult = new BusinessResult();
        var addedEntitiesCollection = new FarmLaborCollection(addedEntities.Cast<FarmLabor>().ToList());
        var updatedEntitiesCollection = new FarmLaborCollection(updatedEntities.Cast<FarmLabor>().ToList());
        var deletedEntitiesCollection = new FarmLaborCollection();
        // Deleted identifiers are Guids here, so each element of deletedEntityIds must be a boxed
        // Guid for the cast to succeed.
        var deletedEntityIdsList = deletedEntityIds.Cast<Guid>().ToList();
        var pcFormatFromEntityParameters = new PCFormatFromEntityParameters();
        var syncPCFormatService = new SyncPCFormatService();

        SyncSqlQueryService.CurrentSyncContext = syncContext;

        ServiceContextPV.Current.CallerKind = ServiceCallerKind.Sync;

        // This variable is reused across both conversion loops. Each iteration assigns a fresh
        // instance, so no two entries share an object.
        FarmLabor farmLabor;

        var deviceSyncFilter = (DeviceSyncFilter)syncContext.Parameters;

        //Pour effectuer le delete maitre sync avant l'update car il faut créer un objet pour delete qu'avec l'id
        #region DeletedEntities

        pcFormatFromEntityParameters.DeviceSyncFilter = deviceSyncFilter;
        pcFormatFromEntityParameters.EntityKind = EntityKind.Master;
        pcFormatFromEntityParameters.PCFormatNode = PCFormatNode.MasterSyncFarmLabor;
        pcFormatFromEntityParameters.SyncDirection = SyncMobilityDirection.MobileToPC;
        pcFormatFromEntityParameters.IsSyncStatusNeeded = true;

        if (deletedEntityIdsList.Any())
        {
            foreach (var deletedEntityId in deletedEntityIdsList)
            {
                // A stub holding just the Guid is enough for the deletion record.
                deletedEntitiesCollection.Add(new FarmLabor() { Id = deletedEntityId });
            }

            pcFormatFromEntityParameters.SyncStatus = SyncStatus.Deleted;

            businessResult.Merge(syncPCFormatService.AddPCFormatFromEntities(pcFormatFromEntityParameters,
                deletedEntitiesCollection.ToList()));
        }

        #endregion

        #region addedEntities

        // Because the deleted pass runs first, a failure there skips both conversion loops below.
        if (addedEntitiesCollection.Any() && businessResult.IsSuccess)
        {
            var farmLaborCollectionToInsert = new FarmLaborCollection();

            foreach (var farmLaborToConvert in addedEntitiesCollection)
            {
                // The copy keeps only the fields set below, and any other member of the incoming
                // FarmLabor is left out of the PC-format output.
                farmLabor = new FarmLabor();
                farmLabor.Id = farmLaborToConvert.Id;
                farmLabor.ThirdDescription = new ThirdDescription();
                farmLabor.ThirdDescription.Name = farmLaborToConvert.ThirdDescription.Name;
                // The incoming Description and ThirdDescription are read without null checks, so
                // every added entity must carry both.
                farmLabor.Description = new FarmLaborDescription()
                {
                    IsVisible = farmLaborToConvert.Description.IsVisible,
                    FarmLaborKind = farmLaborToConvert.Description.FarmLaborKind,
                    StartingDate = farmLaborToConvert.Description.StartingDate,
                    EndingDate = farmLaborToConvert.Description.EndingDate
                };

                if (farmLaborToConvert.AttachedUser != null)
                {
                    // Only the login of the attached user is carried over. When the incoming
                    // entity has no user, the copy's AttachedUser is left unset.
                    farmLabor.AttachedUser = new PVUser() { Login = farmLaborToConvert.AttachedUser.Login };
                }

                if (!string.IsNullOrEmpty(farmLaborToConvert.ThirdDescription.FirstName))
                {
                    // The first name is appended after a space to the name already copied, so Name
                    // "A" with FirstName "B" gives "A B". A null or empty first name leaves the
                    // name unchanged.
                    farmLabor.ThirdDescription.Name = farmLabor.ThirdDescription.Name + " " + farmLaborToConvert.ThirdDescription.FirstName;
                }

                farmLaborCollectionToInsert.Add(farmLabor);
            }

            pcFormatFromEntityParameters.SyncStatus = SyncStatus.Added;

            businessResult.Merge(syncPCFormatService.AddPCFormatFromEntities(pcFormatFromEntityParameters,
                farmLaborCollectionToInsert.ToList()));
        }

        #endregion

        #region updatedEntities

        if (updatedEntitiesCollection.Any() && businessResult.IsSuccess)
        {
            var farmLaborCollectionToInsert = new FarmLaborCollection();

            foreach (var farmLaborToConvert in updatedEntitiesCollection)
            {
                // This builds the same reduced copy as the added pass, except that AttachedUser is
                // never set for updated entries.
                farmLabor = new FarmLabor();
                farmLabor.Id = farmLaborToConvert.Id;
                farmLabor.ThirdDescription = new ThirdDescription();
                farmLabor.ThirdDescription.Name = farmLaborToConvert.ThirdDescription.Name;
                farmLabor.Description = new FarmLaborDescription()
                {
                    IsVisible = farmLaborToConvert.Description.IsVisible,
                    FarmLaborKind = farmLaborToConvert.Description.FarmLaborKind,
                    StartingDate = farmLaborToConvert.Description.StartingDate,
                    EndingDate = farmLaborToConvert.Description.EndingDate
                };

                if (!string.IsNullOrEmpty(farmLaborToConvert.ThirdDescription.FirstName))
                {
                    // The same concatenation as for added entries is used, so an updated record's
                    // name keeps the form it had when it was added.
                    farmLabor.ThirdDescription.Name = farmLabor.ThirdDescription.Name + " " +  farmLaborToConvert.ThirdDescription.FirstName;
                }

                farmLaborCollectionToInsert.Add(farmLabor);
            }

            pcFormatFromEntityParameters.SyncStatus = SyncStatus.Updated;

            businessResult.Merge(syncPCFormatService.AddPCFormatFromEntities(pcFormatFromEntityParameters,
                farmLaborCollectionToInsert.ToList()));
        }

        #endregion

        ServiceContextPV.Current.CallerKind = ServiceCallerKind.None;

        // The counts come from the input collections, so they are reported even when a pass was
        // skipped or failed, and businessResult carries the outcome.
        updateDataResult.SynchronizedElementsInfos = new SynchronizedElementsInfos();
        updateDataResult.SynchronizedElementsInfos.AddedEntitiesCount = addedEntitiesCollection.Count;
        updateDataResult.SynchronizedElementsInfos.UpdatedEntitiesCount = updatedEntitiesCollection.Count;
        updateDataResult.SynchronizedElementsInfos.DeletedEntitiesCount = deletedEntityIdsList.Count;

        return updateDataResult;
    }
    #endregion

}
