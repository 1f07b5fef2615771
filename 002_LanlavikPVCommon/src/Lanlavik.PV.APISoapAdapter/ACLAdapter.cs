using System;
using System.Net.Http;
using System.Threading.Tasks;
using Lanlavik.PV.APISoapAdapter.Adapter.ACLAdapter.Entities;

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

        /// <summary>The user linked to a partner (GET {Urls:ACL:PartnerUsers}/{partnerId}), or the error the API gave.</summary>
        public Task<(UserPartnerLinkDTO value, string error)> GetUserPartnerLinkFromPartnerId(Guid partnerId)
            => _apiClientHelper.GetAsync<UserPartnerLinkDTO>("ACL:PartnerUsers", partnerId.ToString());

        /// <summary>The API secret of a partner (GET {Urls:ACL:Partners}/{partnerId}/client-settings), or the error the API
        /// gave (also when no secret was ever made).</summary>
        public Task<(PartnerSecret value, string error)> GetPartnerClientSettings(Guid partnerId)
            => _apiClientHelper.GetAsync<PartnerSecret>("ACL:Partners", $"{partnerId}/client-settings");

        /// <summary>Links a user to a partner (POST {Urls:ACL:PartnerUsers}/{partnerId} with the user's id).</summary>
        public Task<(bool success, string error)> PostUserPartnerLinkAsync(Guid partnerId, Guid userId)
            => _apiClientHelper.SendAsync(HttpMethod.Post, "ACL:PartnerUsers", partnerId.ToString(), new UserPartnerLinkDTO { PartnerId = partnerId, UserId = userId });

        /// <summary>Removes the link of a user to a partner (DELETE {Urls:ACL:PartnerUsers}/{partnerId}/{userId}).</summary>
        public Task<(bool success, string error)> DeleteUserPartnerLinkAsync(Guid partnerId, Guid userId)
            => _apiClientHelper.SendAsync(HttpMethod.Delete, "ACL:PartnerUsers", $"{partnerId}/{userId}");
    }
}
