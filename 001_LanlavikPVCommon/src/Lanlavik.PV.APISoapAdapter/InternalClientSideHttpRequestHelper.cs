using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using Lanlavik.Configuration;
using Lanlavik.PV.Common;

namespace Lanlavik.PV.APISoapAdapter
{
    /// <summary>Calls of the internal APIs made by the client: the addresses come from the client's settings (the keys under
    /// "Urls" of the client settings file), the bearer token is the signed-in user's.</summary>
    public class InternalClientSideHttpRequestHelper : IHttpRequestHelper
    {
        public Uri GetApiUrl(string apiUrlKey)
        {
            // "ACL:Partners" is read at Urls → ACL → Partners.
            JsonElement setting = SetupParameters.ReadSettings(SetupParameters.SettingsFile);
            foreach (string part in ("Urls:" + apiUrlKey).Split(':'))
            {
                if (setting.ValueKind != JsonValueKind.Object || !setting.TryGetProperty(part, out setting))
                    throw new InvalidOperationException($"The setting Urls:{apiUrlKey} is not set.");
            }

            string url = setting.ValueKind == JsonValueKind.String ? setting.GetString() : null;
            if (string.IsNullOrWhiteSpace(url))
                throw new InvalidOperationException($"The setting Urls:{apiUrlKey} is not set.");
            return new Uri(url.EndsWith("/", StringComparison.Ordinal) ? url : url + "/");
        }

        public void Authorize(HttpRequestMessage request)
        {
            string accessToken = PVContextManager.ReadAccessToken();
            if (!string.IsNullOrEmpty(accessToken))
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
        }
    }
}
