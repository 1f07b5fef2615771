using System;
using System.Threading.Tasks;

namespace Lanlavik.PV.APISoapAdapter
{
    /// <summary>Calls of the consent API the legacy services make.</summary>
    public class ConsentAdapter
    {
        private readonly ApiClientHelper _apiClientHelper;

        public ConsentAdapter(ApiClientHelper apiClientHelper)
        {
            _apiClientHelper = apiClientHelper ?? throw new ArgumentNullException(nameof(apiClientHelper));
        }

        /// <summary>The partner owning a domain (GET {Urls:Consent:PartnerOwnerDomain}/{domainId}/ownership-partner, the
        /// consent API's domain route): Guid.Empty when the domain has none (the API answers 404), or the error the API gave.</summary>
        public async Task<(Guid partnerId, string error)> GetPartnerOwnerDomain(int domainId)
        {
            var (ownership, error) = await _apiClientHelper.GetAsync<DomainOwnership>("Consent:PartnerOwnerDomain", domainId.ToString(System.Globalization.CultureInfo.InvariantCulture) + "/ownership-partner", notFoundAsNone: true).ConfigureAwait(false);
            return (ownership?.OwnershipPartnerId ?? Guid.Empty, error);
        }

        /// <summary>The consent API's answer for a domain's owner.</summary>
        private sealed class DomainOwnership
        {
            public Guid OwnershipPartnerId { get; set; }
        }

        /// <summary>A partner (GET {Urls:Consent:PartnersV2}/{partnerId}), or the error the API gave.</summary>
        public Task<(PartnerDTO value, string error)> GetPartnerById(Guid partnerId)
            => _apiClientHelper.GetAsync<PartnerDTO>("Consent:PartnersV2", partnerId.ToString());
    }
}
