/*
 * Fetches weather readings from a remote HTTP API and converts them into ActionWeather entries.
 * GetWeatherData splits the request objects into batches of five, runs GetWeatherDataOneBlock for
 * each batch in turn and folds the per-batch results together with Merge. Each batch call first
 * resolves an API key and an email address, both cached lazily in fields. It then posts the batch
 * as JSON and maps each returned record through ConvertToActionWeather. Exceptions inside a batch
 * call are caught and reported as errors on its BusinessResult.
 */
using Lanlavik.Data;
using Lanlavik.Diagnostics;
using Lanlavik.IC.Common.Linq;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core;
using Lanlavik.PV.Core.Rules;
using Lanlavik.PV.Core.Settings;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Script.Serialization;

namespace Lanlavik.PV.Core.Action
{
    public class SencropWebClient : IMeteoWebClient
    {
        /// <summary>
        /// Payload pour construire la requête des données météo
        /// </summary>
        /// <typeparam name="T"></typeparam>
        private class WeatherPayload<T>
        {
            /// <summary>
            /// System.Text.Json writes the list under the name "requests", so a batch is sent as
            /// one object with a single array property.
            /// </summary>
            [JsonPropertyName("requests")]
            public List<T> Requests { get; set; }
        }

        /// <summary>
        /// One HttpClient serves every batch call; the parameterless constructor creates it and the
        /// other constructor takes it from the caller.
        /// </summary>
        private HttpClient _client;
        /// <summary>
        /// Set only by the parameterless constructor; while it is empty, GetSencropApikey returns
        /// an empty key without calling the service.
        /// </summary>
        private string _accessToken;
        private Uri _baseAddress;
        private Uri _baseApiAddress;
        private string _radicalApplication;
        private string _apiKey;
        private string _email;

        /// <summary>
        /// Fetched on first read and then cached. An empty value is not cached, so each read
        /// retries the fetch until a non-empty key comes back. The text is expected to be a JSON
        /// object whose "result" entry holds the real key, since GetWeatherDataOneBlock parses it
        /// that way.
        /// </summary>
        public string ApiKey
        {
            get
            {
                if (string.IsNullOrEmpty(_apiKey))
                {
                    _apiKey = GetSencropApikey();
                }
                return _apiKey;
            }
        }

        /// <summary>
        /// Read from settings on first use and cached once non-empty; a missing setting gives null
        /// and is looked up again on the next read.
        /// </summary>
        public string Email
        {
            get
            {
                if (string.IsNullOrEmpty(_email))
                {
                    _email = GetEmail();
                }
                return _email;
            }
        }

        public SencropWebClient()
        {
            _baseAddress = new Uri("https://api.data.sencrop.com/");
            _baseApiAddress = ApiClientHelper.GetBaseUrl();
            _client = new HttpClient();
            // A request that takes longer than 10 seconds throws, and GetWeatherDataOneBlock turns
            // that into an error for its batch.
            _client.Timeout = TimeSpan.FromSeconds(10);
            _accessToken = PVContextManager.ReadAccessToken();
            _radicalApplication = PVContextManager.RadicalApplication;
        }


        /// <summary>
        /// Construction permettant de passer un Email et une APiKey.
        /// </summary>
        /// <param name="client"></param>
        /// <param name="email"></param>
        /// <param name="apiKey"></param>
        public SencropWebClient(HttpClient client, string email, string apiKey)
        {
            // No access token or base API address is set here. The apiKey given must therefore
            // already be the JSON text that GetWeatherDataOneBlock parses, and an empty one makes
            // every batch fail with the key error.
            _client = client;
            _baseAddress = new Uri("https://api.data.sencrop.com/");
            _email = email;
            _apiKey = apiKey;
            _radicalApplication = "PV";
        }

        public BusinessResult<List<ActionWeather>> GetWeatherData(List<object> wSWeatherParameters)
        {
            var tasks = new List<BusinessResult<List<ActionWeather>>>();
            // Counts only full batches: 12 requests give nbloc = 2 but three batches, so progress
            // advances at most twice.
            int nbloc = wSWeatherParameters.Count / 5;
            foreach (var bloc in wSWeatherParameters.Batch(5))
            {
                // Blocking on Result makes each batch finish before the next is sent. A cancelled
                // task is replaced by a fresh result with no value set.
                tasks.Add(Task.Run(() => GetWeatherDataOneBlock(bloc.ToList())
                                            .ContinueWith(t => t.IsCanceled ? new BusinessResult<List<ActionWeather>>() : t.Result)).Result);
                if (DefaultWaitService.Active && DefaultWaitService.Position < nbloc)
                {
                    DefaultWaitService.ProgressOne();
                }
            }
            return Merge(tasks);
        }

        /// <summary>
        /// Merge les result de chaque appel de l'API
        /// </summary>
        /// <param name="brs"></param>
        /// <returns>result de la météo</returns>
        private static BusinessResult<List<ActionWeather>> Merge(IList<BusinessResult<List<ActionWeather>>> brs)
        {
            // Errors and status from every batch are merged first. A merged result that is not a
            // success is returned as is, without building the value list.
            var result = new BusinessResult<List<ActionWeather>>();
            foreach (var br in brs)
            {
                result.Merge(br);
            }
            if (!result.IsSuccess)
            {
                return result;
            }
            // Value stays unset when no batch produced a list, for example when every task was
            // cancelled.
            if (brs.All(item => item.Value == null))
            {
                return result;
            }
            // Batch lists are concatenated in batch order; a batch with a null value adds nothing.
            result.Value = new List<ActionWeather>();
            foreach (var br in brs)
            {
                if (br.Value != null)
                {
                    result.Value.AddRange(br.Value);
                }
            }
            return result;
        }

        private string GetSencropApikey()
        {
            string serviceName = "external-services/v2/authentification-sencrop";
            if (string.IsNullOrEmpty(_accessToken))
            {
                return string.Empty;
            }
            // Only the first element of the tuple returned by the helper is kept, as the key text.
            var result = ApiClientHelper.Get(_client, _baseApiAddress, _accessToken, serviceName);
            return result.Item1;
        }

        private static string GetEmail()
        {
            var settings = SettingsManager.GetSettings<ActionSettings>();
            // Returns null when the user settings are absent.
            var email = settings.ActionUserSettings?.MeteusSettings.Email;
            return email;
        }

        private async Task<BusinessResult<List<ActionWeather>>> GetWeatherDataOneBlock(List<object> requests)
        {
            // Value starts as an empty list, so a batch that returns early without an error still
            // hands Merge an empty list.
            BusinessResult<List<ActionWeather>> result = new BusinessResult<List<ActionWeather>>() { Value = new List<ActionWeather>() };
            try
            {
                var apikeyResult = ApiKey;
                if (string.IsNullOrEmpty(apikeyResult))
                {
                    result.AddError(BusinessErrorKinds.Message.SendMessageWSError, "Core.Action.Message.GetApiKeyError");
                    return result;
                }
                // The cached key text is parsed as a JSON object of strings. Text that is not such
                // an object throws and ends in the general catch below.
                var res = JsonSerializer.Deserialize<Dictionary<string, string>>(apikeyResult);
                if (!res.TryGetValue("result", out var apiKey) || string.IsNullOrEmpty(apiKey))
                {
                    result.AddError(BusinessErrorKinds.Message.SendMessageWSError, "Core.Action.Message.GetApiKeyError");
                    return result;
                }

                var parameters = new WeatherPayload<object> { Requests = requests };
                string json = JsonSerializer.Serialize(parameters);

                string path = $"geofolia/weather";
                UriBuilder builder = new UriBuilder(new Uri(_baseAddress, path));
                // The email is URL-encoded into the query string, while the key travels in a
                // header and the application name in the User-Agent.
                builder.Query = $@"email={HttpUtility.UrlEncode(Email)}";
                using (var request = new HttpRequestMessage(HttpMethod.Post, builder.Uri))
                {
                    request.Headers.Add("apiKey", apiKey);
                    request.Headers.UserAgent.ParseAdd(_radicalApplication);
                    request.Content = new StringContent(json, Encoding.UTF8, "application/json");
                    using (var response = await _client.SendAsync(request))
                    {
                        // The body is read before the status is checked because both the error
                        // path and the success path parse it.
                        string content = await response.Content.ReadAsStringAsync();
                        if (!response.IsSuccessStatusCode)
                        {
                            ApiWeatherError apiError = null;
                            try
                            {
                                apiError = JsonSerializer.Deserialize<ApiWeatherError>(content);
                            }
                            catch
                            {
                                // An error body that is not valid JSON is reported with the raw
                                // response text.
                                result.AddError(BusinessErrorKinds.Message.SendMessageWSError, "Core.Action.Message.GetWeatherDataErrorWithDetails", content);
                                return result;
                            }
                            // A request for a future datetime is not treated as an error: the
                            // batch returns its empty list and the other batches keep their data.
                            if ((apiError?.Errors?.Any(e => e.Code == "INVALID_DATETIME_FUTURE")) == true)
                            {
                                return result;
                            }
                            // The message falls back from the first listed error to the top-level
                            // message, then to a fixed text.
                            string message = apiError?.Errors?.FirstOrDefault()?.Message ?? apiError?.Message ?? "Unknown error";
                            result.AddError(BusinessErrorKinds.Message.SendMessageWSError, "Core.Action.Message.GetWeatherDataErrorWithDetails", message);
                            return result;
                        }

                        JavaScriptSerializer serializer = new JavaScriptSerializer();
                        // Success bodies are parsed with JavaScriptSerializer into
                        // WSMeteusWeatherJson records, giving one ActionWeather per record in the
                        // same order.
                        foreach (var responseWeather in serializer.Deserialize<List<WSMeteusWeatherJson>>(content))
                        {
                            result.Value.Add(ConvertToActionWeather(responseWeather));
                        }
                    }
                }
            }
            catch (WebException wex)
            {
                // Any exception, including a timeout or a failed record conversion, is logged and
                // becomes an error on this batch's result.
                Trace.Write(wex);
                result.AddError(BusinessErrorKinds.Message.SendMessageWSError, "Core.Action.Message.GetWeatherDataErrorWithDetails", wex.Message);
                return result;
            }
            catch (Exception ex)
            {
                Trace.Write(ex);
                result.AddError(BusinessErrorKinds.Message.SendMessageWSError, "Core.Action.Message.GetWeatherDataErrorWithDetails", ex.Message);
                return result;
            }
            return result;
        }

        public static ActionWeather ConvertToActionWeather(WSMeteusWeatherJson responseWeather)
        {
            // Guid.Parse throws when the Id is null or not a GUID, so one bad record fails its
            // whole batch.
            var actionWeather = new ActionWeather()
            {
                Id= Guid.Parse(responseWeather.Id)
            };
            
            // Each measurement is optional: a missing block or unparseable text gives null rather
            // than zero.
            actionWeather.Hygrometry = StringToDecimal(responseWeather.U?.Value);
            actionWeather.Temperature = StringToDecimal(responseWeather.T?.Value);
            actionWeather.ThreeDaysPrecipitation = StringToDecimal(responseWeather.R?.Sum?.Value);
            actionWeather.WindDirection = StringToDecimal(responseWeather.GIX?.Value);
            actionWeather.WindSpeed = StringToDecimal(responseWeather.VT?.Value);
            return actionWeather;
        }

        private static decimal? StringToDecimal(string stringToParse)
        {
            // Parsing uses the invariant culture, so "12.5" gives 12.5 whatever the machine
            // locale. NumberStyles.Any also accepts signs, exponents and thousands separators.
            if (decimal.TryParse(stringToParse, NumberStyles.Any, CultureInfo.InvariantCulture, out decimal result))
            {
                return result;
            }
            // Null, empty or non-numeric text ends here as null.
            return null;
        }
    }
}
