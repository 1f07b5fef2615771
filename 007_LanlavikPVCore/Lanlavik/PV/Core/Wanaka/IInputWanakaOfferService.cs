/*
 * Declares the offer operations: add, update, delete by ids, filtered load, and an initialization
 * of the domain's offers that returns them. Every operation reports through a returned
 * BusinessResult.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.Wanaka;

namespace Lanlavik.PV.Core.Wanaka
{
    /// <summary>
    /// Contrat du service InputWanakaOfferService
    /// </summary>
    public interface IInputWanakaOfferService
    {
        BusinessResult AddOffer(WanakaOffer offer);

        BusinessResult DeleteOffers(List<Guid> offerIds);

        BusinessResult UpdateOffer(WanakaOffer offer);

        BusinessResult<List<WanakaOffer>> LoadOffers(WanakaOfferFilter filter);

        BusinessResult<List<WanakaOffer>> InitializeDomainOffers();
    }
}
