/*
 * Looks up the partner that owns a domain through the injected ownership repository, and returns
 * failure results rather than throwing when the match is not exactly one.
 */
using Lanlavik.PV.Shared.ErrorHandler;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Lanlavik.PV.Consent
{
    public class DomainService : IDomainService
    {
        private IPartnerDomainOwnershipRepository PartnerDomainOwnershipRepository { get; set; }

        public DomainService(IPartnerDomainOwnershipRepository partnerDomainOwnershipRepository)
        {
            PartnerDomainOwnershipRepository = partnerDomainOwnershipRepository;
        }

        public async Task<Result<DomainPartner>> GetDomainPartnerAsync(int domainId, CancellationToken cancellationToken)
        {
            var partners = await PartnerDomainOwnershipRepository.GetPartnerByDomainAsync(domainId, cancellationToken);
            // If no partner owns the domain, the method returns a NotFound failure.
            if (partners.Count == 0)
                return Result.Failure<DomainPartner>(Error.NotFound("Error.Not_Found", "A 'Not Found' has occured."));
            // Two or more owners also give a general failure, so a caller is never handed one of
            // them at random.
            if (partners.Count > 1)
                return Result.Failure<DomainPartner>(Error.Failure("Error.Failure", "A failure has occured."));

            DomainPartner domainPartner = new DomainPartner
            {
                DomainId = domainId,
                PartnerId = partners.FirstOrDefault()
            };

            return Result.Success(domainPartner);
        }
    }
}
