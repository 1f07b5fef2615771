/*
 * Adapts offers to the SyncPCServiceBase synchronisation: the base class drives these four
 * overrides, each delegating to WanakaOfferDalService. Adds and updates call the DAL once per
 * entity and merge every result, so one entity's failure does not stop the others; deletes go as
 * one batch.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Contracts;
using Lanlavik.PV.Common.Wanaka;
using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.Wanaka
{
    [Lanlavik.ServiceModel.NeedsInitialization()]
    public class SyncWanakaOfferService : SyncPCServiceBase<WanakaOffer, List<WanakaOffer>, WanakaOfferFilter>, ISyncWanakaOfferService
    {
        protected override BusinessResult<List<WanakaOffer>> LoadEntities(WanakaOfferFilter filter)
        {
            // Forces the load to user offers whatever kind the caller asked for, so national
            // offers are never loaded for synchronisation; the caller's filter object itself is
            // changed.
            filter.DataKinds = Common.DataKinds.User;
            return WanakaOfferDalService.LoadOffers(filter);
        }


        protected override BusinessResult UpdateEntities(List<WanakaOffer> updatedEntities, WanakaOfferFilter filter)
        {
            BusinessResult businessResult = new();
            foreach (var entity in updatedEntities)
            {
                businessResult.Merge(WanakaOfferDalService.UpdateOffer(entity));

            }
            return businessResult;
        }

        protected override BusinessResult AddEntities(List<WanakaOffer> addedEntities, WanakaOfferFilter filter)
        {
            BusinessResult businessResult = new();
            foreach (var entity in addedEntities)
            {
                businessResult.Merge(WanakaOfferDalService.AddOffer(entity));
            }
            return businessResult;
        }

        protected override BusinessResult DeleteEntities(List<Guid> deletedEntityIds, WanakaOfferFilter filter)
        {
            return WanakaOfferDalService.DeleteOffers(deletedEntityIds);
        }

    }
}
