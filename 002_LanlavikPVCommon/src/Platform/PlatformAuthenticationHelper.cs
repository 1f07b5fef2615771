using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Lanlavik;
using Lanlavik.Diagnostics;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Lanlavik.PV.Common.Platform
{
    /// <summary>
    /// Holds one process-wide token and expiry, shared by every caller, so all settings passed to
    /// AddAuthorization share the same cached token.
    /// </summary>
    public static class PlatformAuthenticationHelper
    {
        /// <summary>
        /// Token and expiry each have their own lock, and both are always taken in the same order
        /// (token first, then expiry) and released in reverse. Keeping that order is what stops
        /// readers and writers from deadlocking on each other.
        /// </summary>
        private static ReaderWriterLockSlim _cachePlatformTokenLock = new ReaderWriterLockSlim();
        private static string _platformTokenCache;
        private static ReaderWriterLockSlim _cacheDateExpirationLock = new ReaderWriterLockSlim();
        private static DateTime _dateExpirationCache;

        /// <summary>
        /// Méthode pour ajouter un Autorization Header sur le client HTTP passé en paramètre.
        /// </summary>
        public static async System.Threading.Tasks.Task AddAuthorization(HttpClient httpClient, OAuth2Settings oAuth2Settings)
        {
            // Without a client secret no header is set at all, and the client keeps whatever
            // Authorization value it already had.
            if (!string.IsNullOrEmpty(oAuth2Settings.ClientSecret))
            {
                string accessToken = PlatformAuthenticationHelper.GetPlatformToken();

                // An empty string means no token is cached or the cached one has passed its
                // expiry. Only then is the token endpoint called.
                if (string.IsNullOrEmpty(accessToken))
                {
                    // Demander un Token
                    KeyValuePair<string, string>? result = await GetClientCredentialAccessToken(oAuth2Settings);

                    // On a null result nothing is cached, so the next call asks the endpoint
                    // again.
                    if (result != null)
                    {
                        PlatformAuthenticationHelper.SetPlatformToken(result.Value);
                        accessToken = result.Value.Key;
                    }
                }

                // Récupération du token et Ajout itenjection au Header de la requête
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            }
        }

        /// <summary>
        /// Méthode de Récupération du token de la platforme
        /// </summary>
        public static async Task<KeyValuePair<string, string>?> GetClientCredentialAccessToken(OAuth2Settings oAuth2Settings)
        {
            // Posts a form-encoded client-credentials request. The pair returned is (access_token,
            // expires_in), with expires_in kept as text.
            using (HttpClient httpClient = new HttpClient())
            {
                // Création Formulaire d'authentification OAuth 2
                var formContent = new FormUrlEncodedContent(new[]
                {
                        new KeyValuePair<string, string>("client_id", oAuth2Settings.ClientId),
                        new KeyValuePair<string, string>("client_secret", oAuth2Settings.ClientSecret),
                        new KeyValuePair<string, string>("scope", oAuth2Settings.Scope),
                        new KeyValuePair<string, string>("grant_type", "client_credentials")
                    });

                using (var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, oAuth2Settings.AccessTokenUrl))
                {
                    httpRequestMessage.Content = formContent;
                    try
                    {
                        using (HttpResponseMessage resultMessage = await httpClient.SendAsync(httpRequestMessage))
                        {
                            string content = await resultMessage.Content.ReadAsStringAsync();
                            // The body is parsed before the status check. On an error status only
                            // the raw text is traced.
                            JObject jObject = JsonConvert.DeserializeObject(content) as JObject;
                            if (resultMessage.IsSuccessStatusCode)
                            {
                                var accessToken = jObject.Value<string>("access_token");
                                var expires_in = jObject.Value<string>("expires_in");
                                KeyValuePair<string, string> result = new KeyValuePair<string, string>(accessToken, expires_in);
                                return result;
                            }
                            else
                            {
                                Trace.WriteLine("PlatformAuthenticationHelper.GetClientCredentialAccessToken : " + content, TraceLevel.Error);
                                return null;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception, from the network or from parsing, is traced and turned
                        // into null, so callers see the same outcome as an error status.
                        Trace.Write(ex, TraceLevel.Error);
                        return null;
                    }
                }
            }
        }
        #region Token Caching

        /// <summary>Retourne le token en cache si il est toujours valide sinon retourne EmptyString.
        /// </summary>
        public static string GetPlatformToken()
        {
            // The empty string is the "no valid token" signal that AddAuthorization relies on.
            string retour = "";
            try
            {
                _cachePlatformTokenLock.EnterReadLock();
                _cacheDateExpirationLock.EnterReadLock();
                // The token is returned only while now is before the stored expiry, as compared by
                // DateHelper with IncludingDate.
                if (!string.IsNullOrEmpty(_platformTokenCache)
                    && DateHelper.IsLessThan(DateTime.Now, _dateExpirationCache, DateComparisonType.IncludingDate))
                {
                    retour = _platformTokenCache;
                }
            }
            finally
            {
                _cacheDateExpirationLock.ExitReadLock();
                _cachePlatformTokenLock.ExitReadLock();
            }
            return retour;
        }

        public static void SetPlatformToken(KeyValuePair<string, string> tokenInfos)
        {
            try
            {
                _cachePlatformTokenLock.EnterWriteLock();
                _cacheDateExpirationLock.EnterWriteLock();
                _platformTokenCache = tokenInfos.Key;
                // Expiry is set at 90% of the announced lifetime so the token is renewed before
                // the server rejects it. For example, expires_in "3600" gives 3240 seconds.
                // Double.Parse uses the current culture.
                _dateExpirationCache = DateTime.Now.AddSeconds(Double.Parse(tokenInfos.Value) * 0.9);
            }
            finally
            {
                _cacheDateExpirationLock.ExitWriteLock();
                _cachePlatformTokenLock.ExitWriteLock();
            }
        }

        #endregion Token Caching
    }
}
