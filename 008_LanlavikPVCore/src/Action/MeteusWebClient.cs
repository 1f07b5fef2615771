/*
 * Fetches weather readings for a list of parameter objects from a remote JSON web service and
 * turns them into ActionWeather results. GetWeatherData splits the input into blocks of five and
 * sends each block through GetWeatherDataOneBlock, one after another. It then merges the block
 * results. Each block reads AuthorizationToken, which lazily gets a token by password grant or
 * renews it by refresh grant once it expires. The access token, refresh token and expiry time are
 * shared fields written by GetAuthorizationToken. The constructors also start a background token
 * request that writes the same access-token field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Lanlavik.Data;
using System.Web.Script.Serialization;
using Lanlavik.IC.Common.Linq;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Settings;
using Lanlavik.Diagnostics;
using System.Threading;
using Lanlavik.Progiciel.Windows;
using System.Globalization;

namespace Lanlavik.PV.Core.Action
{
    public class MeteusWebClient : IMeteoWebClient
    {
        /// <summary>
        /// Cached access token, read through AuthorizationToken, which fills or renews it on
        /// demand.
        /// </summary>
        private string _authorizationToken;
        private string _refreshToken;
        /// <summary>
        /// Local time from which IsTokenExpired turns true, set from the expires_in seconds of the
        /// token response.
        /// </summary>
        private DateTime _dateBeforeTokenIsExpired;
        private string _baseAddress;
        private string _radicalApplication;

        /// <summary>
        /// The first read with no token asks for one with the stored credentials, and a read after
        /// expiry goes through the refresh grant. Either path yields an empty string when the
        /// request fails.
        /// </summary>
        internal string AuthorizationToken
        {
            get
            {
                if (string.IsNullOrEmpty(_authorizationToken))
                {
                    _authorizationToken = GetAuthorizationToken();
                }
                else if (IsTokenExpired)
                {
                    _authorizationToken = RefreshAuthorizationToken();
                }

                return _authorizationToken;
            }
        }

        /// <summary>
        /// Get if the token is expired
        /// </summary>
        private bool IsTokenExpired
        {
            get
            {
                // True only when a token exists and now is equal to or later than the expiry: with
                // expiry 10:00:00 and now 10:00:00, Compare returns 0, so the token counts as
                // expired.
                return !string.IsNullOrEmpty(_authorizationToken) && !(DateTime.Compare(DateTime.Now, _dateBeforeTokenIsExpired) == -1);
            }
        }

        /// <summary>
        /// Initializes a new instance of the class <see cref="MeteusWebClient" />.
        /// </summary>
        public MeteusWebClient(string radicalApplication)
        {
            InitDatas(radicalApplication);
        }

        public MeteusWebClient()
        {
            // Falls back to the running application's radical, which also becomes the User-Agent
            // value.
            InitDatas(Lanlavik.Progiciel.Windows.Application.Current.RadicalApplication.ToString());
        }

        /// <summary>
        /// Initialize needed datas for use web service.
        /// </summary>
        private void InitDatas(string radicalApplication)
        {
            _baseAddress = "https://api.meteus.fr/";
            _radicalApplication = radicalApplication;
            // Fire-and-forget: the token is stored when the request ends, and a property read
            // before then may issue its own request.
            Task.Run(() => _authorizationToken = GetAuthorizationToken());
        }

        public BusinessResult<List<ActionWeather>> GetWeatherData(List<object> wSMeteoWeatherParameters)
        {
            var blocResults = new List<BusinessResult<List<ActionWeather>>>();
            // Integer division, so 12 items give 2 here while Batch yields three blocks (5, 5, 2),
            // and ProgressOne is called only while Position is below 2.
            var numberOfBatch = wSMeteoWeatherParameters.Count / 5;
            foreach (var bloc in wSMeteoWeatherParameters.Batch(5))
            {
                // Blocking on Result makes each block finish before the next one starts. A
                // cancelled block task becomes an empty BusinessResult instead of throwing.
                blocResults.Add(Task.Run(() => GetWeatherDataOneBlock(bloc.ToList()).ContinueWith(t => !t.IsCanceled ? t.Result : new BusinessResult<List<ActionWeather>>())).Result);
                if (DefaultWaitService.Active && DefaultWaitService.Position < numberOfBatch)
                    DefaultWaitService.ProgressOne();
            }

            return Merge(blocResults);
        }

        /// <summary>
        /// Collects the errors of every block. If any block failed, or no block produced a list, it
        /// returns without a value. Otherwise it concatenates the non-null lists in block order.
        /// </summary>
        private static BusinessResult<List<ActionWeather>> Merge(IList<BusinessResult<List<ActionWeather>>> brs)
        {
            var returnBr = new BusinessResult<List<ActionWeather>>();
            foreach (var br in brs)
                returnBr.Merge(br);
            if (!returnBr.IsSuccess)
                return returnBr;
            if (brs.All(item => item.Value == null))
                return returnBr;

            // Initialisation de la liste de retour.
            returnBr.Value = new List<ActionWeather>();
            foreach (var br in brs)
            {
                if (br.Value != null)
                    returnBr.Value.AddRange(br.Value);
            }
            return returnBr;
        }


        /// <summary>
        /// Posts one block as a JSON array and maps each returned entry to an ActionWeather.
        /// </summary>
        private async Task<BusinessResult<List<ActionWeather>>> GetWeatherDataOneBlock(List<object> wSMeteusWeatherParameters)
        {
            var extension = "api/geofolia/MeteoParcelle";
            var brResponseListActionWeather = new BusinessResult<List<ActionWeather>>();
            brResponseListActionWeather.Value = new List<ActionWeather>();
            // Reading the property may run a blocking token request here.
            var authorizationToken = AuthorizationToken;
            if (string.IsNullOrEmpty(authorizationToken))
            {
                brResponseListActionWeather.AddError(BusinessErrorKinds.Message.SendMessageWSError, "Core.Action.Message.GetAuthorizationTokenError");
            }

            var jsonSerializer = new JavaScriptSerializer();
            var serializedWSMeteusWeatherParameters = jsonSerializer.Serialize(wSMeteusWeatherParameters);

            using (var httpClient = new HttpClient())
            {
                // Spécifier le type de réponse.
                httpClient.Timeout = TimeSpan.FromSeconds(10);
                FillHttpHeader(httpClient.DefaultRequestHeaders);
                using (var httpRequest = new HttpRequestMessage(HttpMethod.Post, new System.Uri(_baseAddress + extension)))
                {
                    httpRequest.Headers.Authorization = new AuthenticationHeaderValue("Bearer", authorizationToken);
                    // construire le contenu de requête : format JSON
                    httpRequest.Content = new StringContent(serializedWSMeteusWeatherParameters, Encoding.UTF8, "application/json");
                    try
                    {
                        // envoyer la requête : demande POST
                        var response = await httpClient.SendAsync(httpRequest);
                        // Check si le statut code est OK
                        if (!response.IsSuccessStatusCode)
                        {
                            // A non-success status is recorded with its status name as the detail,
                            // and the list stays empty.
                            brResponseListActionWeather.AddError(BusinessErrorKinds.Message.SendMessageWSError, "Core.Action.Message.GetWeatherDataErrorWithDetails", response.StatusCode.ToString());
                            return brResponseListActionWeather;
                        }
                        var contentString = await response.Content.ReadAsStringAsync();

                        // Récupère les données
                        var meteusWeather = jsonSerializer.Deserialize<List<WSMeteusWeatherJson>>(contentString);

                        // Parcours des datas.
                        foreach (var currentMeteusWeather in meteusWeather)
                        {
                            var actionWeather = new ActionWeather();
                            // The Id is parsed only when the entry carries one; otherwise the
                            // ActionWeather keeps its default Id.
                            if (!string.IsNullOrEmpty(currentMeteusWeather.Id))
                                actionWeather.Id = Guid.Parse(currentMeteusWeather.Id);
                            // Each reading takes the Value string of a nested object through
                            // StringToDecimal, and precipitation reads R.Sum. A missing object or
                            // an unparsable string leaves the property null.
                            actionWeather.Hygrometry = currentMeteusWeather.U != null ? StringToDecimal(currentMeteusWeather.U.Value) : null;
                            actionWeather.Temperature = currentMeteusWeather.T != null ? StringToDecimal(currentMeteusWeather.T.Value) : null;
                            actionWeather.ThreeDaysPrecipitation = currentMeteusWeather.R?.Sum != null ? StringToDecimal(currentMeteusWeather.R.Sum.Value) : null;
                            actionWeather.WindDirection = currentMeteusWeather.GIX != null ? StringToDecimal(currentMeteusWeather.GIX.Value) : null;
                            actionWeather.WindSpeed = currentMeteusWeather.VT != null ? StringToDecimal(currentMeteusWeather.VT.Value) : null;
                            brResponseListActionWeather.Value.Add(actionWeather);
                        }
                        return brResponseListActionWeather;
                    }
                    catch (HttpRequestException httpEx)
                    {
                        Trace.Write(httpEx);
                        // The exception message becomes the error detail shown to the caller.
                        brResponseListActionWeather.AddError(BusinessErrorKinds.Message.SendMessageWSError, "Core.Action.Message.GetWeatherDataErrorWithDetails", httpEx.Message);
                        return brResponseListActionWeather;
                    }
                    catch (WebException)
                    {
                        // Returns the current result without adding an error.
                        return brResponseListActionWeather;
                    }
                    catch (ArgumentException argEx)
                    {
                        // Traced only; control falls through and returns the result with whatever
                        // entries were added.
                        Trace.Write(argEx);
                    }
                }
            }

            return brResponseListActionWeather;
        }

        /// <summary>
        /// Refresh authorization token from web service.
        /// </summary>
        /// <returns>
        /// The authorization token.
        /// </returns>
        private string RefreshAuthorizationToken()
        {
            // GetAuthorizationToken still checks IsTokenExpired itself, so the refresh grant is
            // used only while the token is expired.
            return GetAuthorizationToken(true);
        }

        /// <summary>
        /// Gets authorization token from web service.
        /// </summary>
        /// <param name="refreshToken">Flag pour savoir si on utilise le token de rafraichissement.</param>
        /// <returns>The authorization token.</returns>
        private string GetAuthorizationToken(bool refreshToken = false)
        {
            // Token endpoint, relative to the base address.
            var extension = "Token";

            var parameters = new Dictionary<string, string>();
            // The refresh grant needs both the flag and an expired token; otherwise the
            // credentials from the user settings are sent.
            if (refreshToken && IsTokenExpired)
            {
                parameters.Add("grant_type", "refresh_token");
                parameters.Add("refresh_token", _refreshToken);
            }
            else
            {
                // Récupère l'identifiant et le mot de passe Meteus.
                var meteusSettings = SettingsManager.GetSettings<ActionSettings>().ActionUserSettings?.MeteusSettings;
                // Without complete credentials no request is sent, and the empty result makes
                // GetWeatherDataOneBlock record a token error.
                if (meteusSettings == null || meteusSettings.Email.IsNullOrEmpty() || meteusSettings.Password.IsNullOrEmpty())
                {
                    return string.Empty;
                }

                parameters.Add("username", meteusSettings.Email);
                parameters.Add("password", meteusSettings.Password);
                parameters.Add("grant_type", "password");
            }           


            using (var httpClient = new HttpClient())
            {
                // Spécifier le type de réponse.
                FillHttpHeader(httpClient.DefaultRequestHeaders);
                using (var httpRequest = new HttpRequestMessage(HttpMethod.Post, new System.Uri(_baseAddress + extension)))
                {
                    // construire le contenu de requête : format formulaire encodé
                    httpRequest.Content = new FormUrlEncodedContent(parameters);
                    // Sets the form content type explicitly on the request content.
                    httpRequest.Content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");

                    // récupérer le contenu de la réponse au format Json.
                    try
                    {
                        // Blocks on the asynchronous send, so failures from the send arrive
                        // wrapped in AggregateException.
                        var contentString = httpClient.SendAsync(httpRequest).Result.Content.ReadAsStringAsync().Result;
                        // Désérialiser le JSON pour récupérer le token.
                        var dic = new JavaScriptSerializer().Deserialize<Dictionary<string, string>>(contentString);
                        if (dic.ContainsKey("access_token"))
                        {
                            // expires_in is parsed with the current culture: "3600" puts the
                            // expiry one hour from now. The refresh token is replaced at the same
                            // time.
                            _dateBeforeTokenIsExpired = DateTime.Now.AddSeconds(double.Parse(dic["expires_in"], CultureInfo.CurrentCulture));
                            _refreshToken = dic["refresh_token"];
                            return dic["access_token"];
                        }
                    }
                    catch (AggregateException aggEx)
                    {
                        Trace.Write(aggEx);
                        return string.Empty;
                    }
                    catch (ArgumentException argEx)
                    {
                        Trace.Write(argEx);
                        // retourner une chaîne vide si une erreur est renvoyée
                        return string.Empty;
                    }                        
                }                    
            }

            // Reached when the response has no access_token key, for example on an error payload.
            return string.Empty;
        }

        private static decimal? StringToDecimal(string stringToParse)
        {
            try
            {
                // Invariant culture, so "12.5" gives 12.5 whatever the machine culture is, while a
                // non-numeric string such as "abc" throws FormatException and yields null.
                return decimal.Parse(stringToParse, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (FormatException fEx)
            {
                Trace.Write(fEx);
            }

            return null;
        }

        private void FillHttpHeader(HttpRequestHeaders httpRequestHeader)
        {
            // Headers go on the client's default headers, so they apply to every request of that
            // client. Each caller creates a new client, so the values are not added twice.
            httpRequestHeader.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            httpRequestHeader.UserAgent.ParseAdd(_radicalApplication);
            // Sends an empty Origin header.
            httpRequestHeader.Add("Origin", string.Empty);
            // Disables the Expect: 100-continue handshake, so the body goes with the first
            // request.
            httpRequestHeader.ExpectContinue = false;
            httpRequestHeader.Date = DateTimeOffset.Now;
        }
    }
}
