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

        /// <summary>The partner owning a domain (GET {Urls:Consent:PartnerOwnerDomain}/{domainId}): Guid.Empty when the
        /// domain has none, or the error the API gave.</summary>
        public async Task<(Guid partnerId, string error)> GetPartnerOwnerDomain(int domainId)
        {
            var (partnerId, error) = await _apiClientHelper.GetAsync<Guid?>("Consent:PartnerOwnerDomain", domainId.ToString(System.Globalization.CultureInfo.InvariantCulture)).ConfigureAwait(false);
            return (partnerId ?? Guid.Empty, error);
        }

        /// <summary>A partner (GET {Urls:Consent:PartnersV2}/{partnerId}), or the error the API gave.</summary>
        public Task<(PartnerDTO value, string error)> GetPartnerById(Guid partnerId)
            => _apiClientHelper.GetAsync<PartnerDTO>("Consent:PartnersV2", partnerId.ToString());
    }
}
