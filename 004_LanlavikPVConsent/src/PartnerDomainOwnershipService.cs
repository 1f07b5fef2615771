/*
 * Answers whether a partner owns a given domain by asking the ownership repository for the record
 * matching that partner and domain. The repository is required at construction, and the answer
 * depends only on whether the lookup returns a record.
 */
using Lanlavik.PV.Consent;

using System;
using System.Threading.Tasks;

namespace Lanlavik.PV.Consent;

public class PartnerDomainOwnershipService : IPartnerDomainOwnershipService
{
    private readonly IPartnerDomainOwnershipRepository _partnerDomainOwnershipRepository;

    /// <summary>
    /// Ce service vérifie si un partenaire appartient à un domaine précisé.
    /// </summary>
    public PartnerDomainOwnershipService(IPartnerDomainOwnershipRepository partnerDomainOwnershipRepository)
    {
        _partnerDomainOwnershipRepository = partnerDomainOwnershipRepository ?? throw new ArgumentNullException(nameof(partnerDomainOwnershipRepository));
    }

    public async Task<bool> IsOwnedAsync(int domainId, Guid partnerId, CancellationToken cancellationToken)
    {
        var partnerDomain = await _partnerDomainOwnershipRepository.GetPartnerDomain(partnerId, domainId, cancellationToken);

        // Any returned record means ownership; its contents are not inspected.
        if (partnerDomain is null)
        {
            return false;
        }

        return true;
    }
}
