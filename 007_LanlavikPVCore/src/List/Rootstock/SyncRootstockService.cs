/*
 * Adapts the rootstock data service to SyncPCServiceBase for table PV.Rootstock keyed by Id. Each
 * override passes through to a static RootstockDalService method and returns a fresh
 * BusinessResult that holds that call's errors.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.List.Rootstock;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.List.Rootstock
{
    public class SyncRootstockService : SyncPCServiceBase<Common.List.Rootstock.Rootstock, RootstockCollection, Common.List.Rootstock.RootstockFilter>, ISyncRootstockService
    { 
        protected override string TableName => "PV.Rootstock";
        protected override string TableKey => "Id";

        protected override BusinessResult<RootstockCollection> LoadEntities(Common.List.Rootstock.RootstockFilter filter)
        {
            BusinessResult<RootstockCollection> br = new BusinessResult<RootstockCollection>();

            BusinessResult localBr = new BusinessResult();
            // Load writes its errors into localBr, which is merged into br so the caller sees them
            // alongside the loaded collection.
            br.Value = RootstockDalService.LoadRootstocks(filter, null, localBr);
            br.Merge(localBr);
            return br;
        }

        protected override BusinessResult AddEntities(RootstockCollection addedEntities, Common.List.Rootstock.RootstockFilter filter)
        {
            BusinessResult br = new BusinessResult();
            // The add, update and delete calls write their errors straight into the br that is
            // returned.
            RootstockDalService.AddRootstocks(filter, addedEntities, null, br);
            return br;
        }

        protected override BusinessResult UpdateEntities(RootstockCollection updatedEntities, Common.List.Rootstock.RootstockFilter filter)
        {
            BusinessResult br = new BusinessResult();
            RootstockDalService.UpdateRootstocks(filter, updatedEntities, br);
            return br;
        }

        protected override BusinessResult DeleteEntities(List<Guid> deletedEntityIds, Common.List.Rootstock.RootstockFilter filter)
        {
            BusinessResult br = new BusinessResult();
            RootstockDalService.DeleteRootstocks(filter, deletedEntityIds, br);
            return br;
        }
    }
}
