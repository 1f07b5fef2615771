// Stand-in for the maker's framework sign-in (IAuthentication): asks the token issuer named in the client settings
// (SetupParameters.Default.Client.TokenIssuerAddress, POST /token with the claims) for an access token and keeps it in
// the tokens context under the application's tenant.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using Lanlavik.ComponentModel;
using Lanlavik.Configuration;
using Lanlavik.Progiciel.Data.Domain;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.ServiceModel.Configuration;

namespace Lanlavik.Progiciel.Authentication
{
    public class TokenAuthentication : IAuthentication
    {
        public void Authenticate(ClientAuthenticationInfo authenticationInfo)
        {
            var claims = new Dictionary<string, string>
            {
                ["DomainId"] = authenticationInfo.DomainId.ToString(System.Globalization.CultureInfo.InvariantCulture),
                ["ClientId"] = authenticationInfo.ClientId ?? string.Empty
            };
            User user = ClientContext.Current?.AuthenticatedUser;
            if (user != null)
                claims["Id"] = user.Id.ToString();

            using var client = new HttpClient();
            var address = new Uri(new Uri(SetupParameters.Default.Client.TokenIssuerAddress), "token");
            using HttpResponseMessage response = client.PostAsJsonAsync(address, claims).Result;
            response.EnsureSuccessStatusCode();
            using JsonDocument answer = JsonDocument.Parse(response.Content.ReadAsStringAsync().Result);
            string token = answer.RootElement.GetProperty("access_token").GetString();

            string tenant = new AuthenticationInfoProvider().GetTenantScheme(ConfigurationDeployment.ApplicationInformations.ApplicationName, ClientContext.Current);
            ((ClientTokensContext)new Owner().InstanceFor(IProvidersHelper.IClientTokensContextDescription)).WriteAccessToken(tenant, token);
        }

        private sealed class Owner : DescriptableObjectContextOwnerBase
        {
        }
    }
}
