/*
 * Converts between a partner's list of domain ids and its ownership entities, building one entity
 * per id, each carrying the partner's Id.
 */
using System.Collections.ObjectModel;

namespace Lanlavik.PV.Consent;

public static class DomainOwnerShipProjections
{
    public static int ToDomainId(this PartnerDomainOwnershipEntity domain)
    {
        return domain.DomainId;
    }

    public static ICollection<PartnerDomainOwnershipEntity> ToDomainOwnerShipEntity(this Partner partner)
    {
        Collection<PartnerDomainOwnershipEntity> domainOwnershipList = new Collection<PartnerDomainOwnershipEntity>();
        // A null id list yields an empty collection, never null.
        partner.DomainOwnerships?.ForEach(item =>
        {
            domainOwnershipList.Add(new PartnerDomainOwnershipEntity() { PartnerId = partner.Id, DomainId = item });
        });

        return domainOwnershipList;
    }
}
