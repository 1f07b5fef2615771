/*
 * Maps partners between the stored entity and the model, handing the email and domain collections
 * to their own projections.
 */
using Lanlavik.PV.Shared.Entities;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Repositories;

namespace Lanlavik.PV.Consent;

public static class PartnerProjections
{
    public static Partner ToPartner(this PartnerEntity partnerEntity)
    {
        // A null entity collection stays null in the model, whereas ToPartnerEntity turns a null
        // model list into an empty collection.
        var partnerModel = new Partner
        {
            Id = partnerEntity.Id,
            Code = partnerEntity.Code,
            Name = partnerEntity.Name,
            EmailAddresses = partnerEntity.Mailadresses?.Select(item => item.ToMail()).ToList(),
            DomainOwnerships = partnerEntity.DomainOwnership?.Select(item => item.ToDomainId()).ToList()
        };

        return partnerModel;
    }

    public static PartnerEntity ToPartnerEntity(this Partner partner)
    {
        // DomainId and Contracts are not assigned here, so DomainId stays 0 and Contracts stays
        // null.
        var partnerEntityLocal = new PartnerEntity
        {
            Id = partner.Id,
            Code = partner.Code,
            Name = partner.Name,
            Mailadresses = partner.ToMailEntity(),
            DomainOwnership = partner.ToDomainOwnerShipEntity()
        };
        return partnerEntityLocal;
    }
}
