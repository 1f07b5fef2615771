using System;
using System.Threading.Tasks;

namespace Lanlavik.PV.APISoapAdapter
{
    /// <summary>Calls of the ACL API (partners and their users).</summary>
    public class ACLAdapter
    {
        private readonly ApiClientHelper _apiClientHelper;

        public ACLAdapter(ApiClientHelper apiClientHelper)
        {
            _apiClientHelper = apiClientHelper ?? throw new ArgumentNullException(nameof(apiClientHelper));
        }

        /// <summary>The partner link of the authenticated user (GET {Urls:ACL:AuthenticatedUser}/partner); throws when the API
        /// gives none.</summary>
        public async Task<UserPartnerLinkDTO> GetPartnerFromAutenticatedUserAsync()
        {
            var (partner, error) = await _apiClientHelper.GetAsync<UserPartnerLinkDTO>("ACL:AuthenticatedUser", "partner").ConfigureAwait(false);
            if (error != null)
                throw new InvalidOperationException(error);
            return partner;
        }
    }
}
