/*
 * Builds service URLs from the current configuration type and sends blocking HTTP requests with an
 * optional bearer token and JSON body, returning the raw body and status. The typed overloads then
 * unwrap a JSON business-result envelope. They throw BusinessResultException when its Errors list
 * is not empty, and HttpRequestException for a status outside 200–299. HttpUrlHelper picks host,
 * port and scheme, GetBaseUrl appends an application- and version-specific path, and CreateUri
 * adds escaped query parameters. The caller supplies the HttpClient and keeps ownership of it.
 */
namespace Lanlavik.PV.Common
{
    using Lanlavik.Data;
    using Lanlavik.ServiceModel;
    using Lanlavik.ServiceModel.Configuration;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using static System.FormattableString;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Text;
    using System.Web.Script.Serialization;

    /// <summary>
    /// Envelope of a business API answer; of its lists only Errors is checked by DeserializeApiBr,
    /// while Warnings and Metadata are read but dropped.
    /// </summary>
    public class ApiBusinessResult
    {
        public List<ApiBusinessViolation> Errors { get; set; }
        public List<ApiBusinessViolation> Warnings { get; set; }
        public Dictionary<string, object> Metadata { get; set; }
    }

    public class ApiBusinessResult<T> : ApiBusinessResult
    {
        public T Results { get; set; }
    }

    public class ApiBusinessViolation
    {
        public int Code { get; set; }
        public string Message { get; set; }
    }

    public static class HttpUrlHelper
    {
        public static Uri GetBaseUrl(string path)
        {
            var baseUrl = new UriBuilder();
            // HTTPS is used only for the Net configuration; Local and every other type use plain
            // HTTP.
            var isHttps = (ServiceProvider.Instance.CurrentConfigurationType == ConfigurationType.Net);

            if (ServiceProvider.Instance.CurrentConfigurationType == ConfigurationType.Local)
            {
                // In Local configuration the machine address must have the form "host:port": Split
                // throws if there is no colon and int.Parse throws if the part after it is not a
                // number.
                baseUrl.Port = int.Parse(PVContextManager.ServiceDefaultMachineAddress.Split(':')[1]);
            }

            // Net takes the whole address as host, so it must not carry a port; any type other
            // than Local or Net falls back to the machine's own local IP address.
            baseUrl.Host = ServiceProvider.Instance.CurrentConfigurationType switch
            {
                ConfigurationType.Local => PVContextManager.ServiceDefaultMachineAddress.Split(':')[0],
                ConfigurationType.Net => PVContextManager.ServiceDefaultMachineAddress,
                _ => PVContextManager.GetLocalIpAddress(true)
            };
            baseUrl.Path += path;
            baseUrl.Scheme = isHttps ? "https" : "http";

            return baseUrl.Uri;
        }

        /// <summary>
        /// Permet de récupérer l'URL du backoffice en fonction de l'URL du service mobilité en ligne.
        /// </summary>
        /// <param name="urlFront">URL du service mobilité en ligne</param>
        /// <returns></returns>
        public static string GetUrlAuth(Uri urlFront)
        {
            var urlAuth = new UriBuilder("https://services.backoffice.example/IS-PV");
            var urlFrontBuilder = new UriBuilder(urlFront);

            // The client code is the host up to its first hyphen; for example a host
            // "abc-mobility.host" gives "abc", and a host without a hyphen gives the whole host.
            string codeClient = urlFrontBuilder.Host.Split('-')[0];

            // Except for one reserved code, compared ignoring case, the client code is prefixed to
            // the fixed auth host as "abc-" plus that host; for the reserved code the fixed host
            // is kept.
            if (string.Compare(codeClient, "geofolia", StringComparison.OrdinalIgnoreCase) != 0)
            {
                urlAuth.Host = $"{codeClient}-{urlAuth.Host}";
            }

            return urlAuth.ToString();
        }
    }

    public static class ApiClientHelper
    {
        public static Uri GetBaseUrl()
        {
            // The trailing slash after "api" makes relative paths such as
            // "v1/Mobility/synchronize" resolve under it instead of replacing the last segment;
            // for example, application "App" version "2" gives "/App_2_WebCore/api/".
            return HttpUrlHelper.GetBaseUrl(Invariant($"/{ConfigurationDeployment.ApplicationInformations.ApplicationName}_{ConfigurationDeployment.ApplicationInformations.Version}_WebCore/api/"));
        }

        /// <summary>
        /// Désérialise la réponse d'un appel Api en ApiBusinessResult
        /// <para>Si le résultat de l'appel est en erreur, on lève une BusinessResultException</para>
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="content"></param>
        /// <returns></returns>
        /// <exception cref="BusinessResultException"></exception>
        public static T DeserializeApiBr<T>(string content)
        {
            var br = JsonConvert.DeserializeObject<ApiBusinessResult<T>>(content);

            // Every error is written as "Code: Message", and the errors are joined with newlines
            // into a single exception message.
            if (br.Errors != null && br.Errors.Count > 0)
            {
                throw new BusinessResultException(string.Join("\n", br.Errors.Select(item => Invariant($"{item.Code}: {item.Message}"))));
            }

            // Results is returned as is, so it is the default value when the envelope has none;
            // nullable callers that call .Value then throw.
            return br.Results;
        }

        public static (string content, HttpStatusCode code) Get(HttpClient client, Uri baseUrl, string accessToken, string relativePath, params ValueTuple<string, string>[] queryParams)
        {
            var uri = CreateUri(baseUrl, relativePath, queryParams);
            using var requestMessage = new HttpRequestMessage(HttpMethod.Get, uri);
            AddToken(accessToken, requestMessage);

            // The call blocks on SendAsync and ReadAsStringAsync through .Result, so failures
            // surface wrapped in an AggregateException.
            using var result = client.SendAsync(requestMessage).Result;
            // 404 and 503 are turned into an HttpRequestException by EnsureSuccessStatusCode,
            // while any other error status still returns its body for the caller to read.
            if (result.StatusCode == HttpStatusCode.NotFound /* Api Not Found */ ||
                result.StatusCode == HttpStatusCode.ServiceUnavailable /* Serveur not running. */)
            {
                result.EnsureSuccessStatusCode(); // generates an exception
                return (null, result.StatusCode);
            }

            return (result.Content.ReadAsStringAsync().Result, result.StatusCode);
        }

        public static T DeserializeApiBr<T>(string content, HttpStatusCode code)
        {
            // A non-success status fails; a JSON body carrying business errors still raises
            // BusinessResultException through DeserializeApiBr.
            if ((int)code < 200 || (int)code > 299)
            {
                if (!string.IsNullOrWhiteSpace(content) && content.TrimStart().StartsWith("{", StringComparison.Ordinal))
                    DeserializeApiBr<T>(content);
                // The message holds the numeric code, the enum name and the raw body, for example
                // "400 (BadRequest): {...}".
                throw new HttpRequestException(Invariant($"{(int)code} ({code}): {content}"));
            }
            return DeserializeApiBr<T>(content);
        }

        public static TRes Get<TRes>(HttpClient client, Uri baseUrl, string accessToken, string relativePath, params ValueTuple<string, string>[] queryParams)
        {
            var (content, code) = Get(client, baseUrl, accessToken, relativePath, queryParams);
            return DeserializeApiBr<TRes>(content, code);
        }

        public static (string content, HttpStatusCode code) Post(HttpClient client, Uri baseUrl, string accessToken, string relativePath, string jsonParam, params ValueTuple<string, string>[] queryParams)
        {
            var uri = CreateUri(baseUrl, relativePath, queryParams);  
            using var requestMessage = new HttpRequestMessage(HttpMethod.Post, uri);
            AddToken(accessToken, requestMessage);
            AddContent(jsonParam, requestMessage);

            // Unlike Get, every status, 404 and 503 included, comes back as body and code without
            // throwing.
            using var result = client.SendAsync(requestMessage).Result;
            return (result.Content.ReadAsStringAsync().Result, result.StatusCode);
        }

        public static TRes Post<TRes, TParam>(
            HttpClient client,
            Uri baseUrl,
            string accessToken,
            string relativePath,
            TParam param)
        {
            var jsonParser = new JavaScriptSerializer();
            // The parameter is serialized with JavaScriptSerializer, while the answer is read with
            // Json.NET through DeserializeApiBr.
            var (content, code) = Post(client, baseUrl, accessToken, relativePath, jsonParser.Serialize(param));

            return DeserializeApiBr<TRes>(content, code);
        }

        public static (string content, HttpStatusCode code) Put(HttpClient client, Uri baseUrl, string accessToken, string relativePath, string jsonParam)
        {
            // Put and Delete take no query parameters, and relativePath is resolved directly
            // against baseUrl, so a path starting with "/" would replace the whole base path.
            using var requestMessage = new HttpRequestMessage(HttpMethod.Put, new Uri(baseUrl, relativePath));
            AddToken(accessToken, requestMessage);
            AddContent(jsonParam, requestMessage);

            using var result = client.SendAsync(requestMessage).Result;
            return (result.Content.ReadAsStringAsync().Result, result.StatusCode);
        }

        public static (string content, HttpStatusCode code) Delete(HttpClient client, Uri baseUrl, string accessToken, string relativePath, string jsonParam)
        {
            using var requestMessage = new HttpRequestMessage(HttpMethod.Delete, new Uri(baseUrl, relativePath));
            AddToken(accessToken, requestMessage);
            AddContent(jsonParam, requestMessage);

            using var result = client.SendAsync(requestMessage).Result;
            return (result.Content.ReadAsStringAsync().Result, result.StatusCode);
        }

        private static void AddToken(string token, HttpRequestMessage requestMessage)
        {
            // With a null token, no Authorization header is set at all.
            if (token == null)
                return;
            requestMessage.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        }

        private static void AddContent(string jsonParam, HttpRequestMessage requestMessage)
        {
            // A null jsonParam sends the request without a body, as the Delete overloads do.
            if (jsonParam == null)
                return;
            requestMessage.Content = new StringContent(jsonParam, Encoding.UTF8, "application/json");
        }

        public static Uri CreateUri(Uri baseUrl, string relativePath, params ValueTuple<string, string>[] queryParams)
        {
            // With no parameters, any query already written in relativePath is kept unchanged.
            if (queryParams == null || queryParams.Length == 0)
                return new Uri(baseUrl, relativePath);

            var builder = new UriBuilder(new Uri(baseUrl, relativePath));
            // Setting Query replaces any query already in relativePath. Values are escaped with
            // EscapeDataString but names are not, so ("TaskPVInstanceId", "a b") gives
            // "TaskPVInstanceId=a%20b".
            builder.Query = string.Join("&", queryParams.Select(item => Invariant($"{item.Item1}={Uri.EscapeDataString(item.Item2)}")));
            return builder.Uri;
        }
    }
}
