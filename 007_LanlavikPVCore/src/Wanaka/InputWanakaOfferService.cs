/*
 * Offer service whose add, delete, update and load calls go straight to WanakaOfferDalService and
 * return its result unchanged. InitializeDomainOffers seeds offers by copying each offer loaded as
 * DataKinds.National into a new offer linked back through NationalOfferId, then returns the offers
 * loaded as DataKinds.User.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.Wanaka;

namespace Lanlavik.PV.Core.Wanaka
{
    public class InputWanakaOfferService : Lanlavik.ServiceModel.ServiceBase, IInputWanakaOfferService
    {
        public BusinessResult AddOffer(WanakaOffer offer)
        {
            return WanakaOfferDalService.AddOffer(offer);
        }

        public BusinessResult DeleteOffers(List<Guid> offerIds)
        {
            return WanakaOfferDalService.DeleteOffers(offerIds);
        }

        public BusinessResult UpdateOffer(WanakaOffer offer)
        {
            return WanakaOfferDalService.UpdateOffer(offer);
        }

        public BusinessResult<List<WanakaOffer>> LoadOffers(WanakaOfferFilter filter)
        {
            return WanakaOfferDalService.LoadOffers(filter);
        }

        public BusinessResult<List<WanakaOffer>> InitializeDomainOffers()
        {
            BusinessResult<List<WanakaOffer>> businessResult = new BusinessResult<List<WanakaOffer>>();
            var businessResultNationalOffer = WanakaOfferDalService.LoadOffers(new WanakaOfferFilter()
            {
                DataKinds = Common.DataKinds.National
            });
            businessResult.Merge(businessResultNationalOffer);
            foreach (var nationalOffer in businessResultNationalOffer.Value)
            {
                // A fresh Id keeps the copy distinct from its national source, while
                // NationalOfferId records the link; only the properties listed here are copied.
                WanakaOffer newOffer = new WanakaOffer()
                {
                    Id = Guid.NewGuid(),
                    BotanicalSpeciesIds = nationalOffer.BotanicalSpeciesIds,
                    Code = nationalOffer.Code,
                    IsVisible = nationalOffer.IsVisible,
                    Name = nationalOffer.Name,
                    NationalOfferId = nationalOffer.Id,
                    NeedOrganicIntakeFertilizingInfo = nationalOffer.NeedOrganicIntakeFertilizingInfo,
                    NeedRiskOfLodgingInfo = nationalOffer.NeedRiskOfLodgingInfo,
                    NeedStageGrowthInfo = nationalOffer.NeedStageGrowthInfo,
                    NumberOfDeliveries = nationalOffer.NumberOfDeliveries,
                };
                // Each add's violations are merged and the loop goes on, so one failed copy does
                // not block the rest; nothing here checks for existing copies, so each call adds
                // one new offer per national offer.
                businessResult.Merge(WanakaOfferDalService.AddOffer(newOffer));
            }

            var businessResultUserOffers = WanakaOfferDalService.LoadOffers(new WanakaOfferFilter()
            {
                DataKinds = Common.DataKinds.User
            });
            businessResult.Merge(businessResultUserOffers);
            // The returned list is the full User-kind load taken after the copies, so it also
            // includes user offers that existed before the call.
            businessResult.Value = businessResultUserOffers.Value;
            return businessResult;
        }
    }
}
