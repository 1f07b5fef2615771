using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.RSH;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Lanlavik.PV.Core.RSH
{
    /// <summary>
    /// Client for the quality service: GetToken logs in, then GetCorrectedRemains posts the plots
    /// with that token. Both block the caller until the HTTP call finishes. HTTP and parsing
    /// failures come back as errors in the BusinessResult, not as exceptions.
    /// </summary>
    public class CynebexQualityRshApiClient : ICynebexQualityRshApiClient, IDisposable
    {
        #region Private fields
        /// <summary>
        /// Replaced on every GetToken and GetCorrectedRemains call, so an instance serves one
        /// request sequence at a time.
        /// </summary>
        private HttpClient _httpClient;
        #endregion Private fields

        #region GetToken
        /// <summary>
        /// Récupère un token via l'API
        /// </summary>
        /// <param name="authenticate">Les informations nécessaires à l'authentification</param>
        /// <returns>Un <see cref="BusinessResult"/> avec la valeur du token, ou des erreurs.</returns>
        public BusinessResult<string> GetToken(CynebexQualityRshApiAuthenticate authenticate)
        {
            // Built without a token, so the login request carries no Authorization header. A null
            // or malformed Url throws here, before the try block of InternalGetToken.
            SetHttpClient(authenticate.Url);
            // The async call runs on a thread pool thread, so its awaits do not resume on the
            // caller's synchronization context while Result blocks on it.
            Task<BusinessResult<string>> task = Task.Run<BusinessResult<string>>(() =>
            {
                return InternalGetToken(authenticate);
            });
            return task.Result;
        }

        /// <summary>
        /// Méthode interne d'authentification à l'API
        /// </summary>
        /// <param name="authenticate">Les informations nécessaires à l'authentification</param>
        /// <returns>Un <see cref="BusinessResult"/> avec la valeur du token, ou des erreurs.</returns>
        private async Task<BusinessResult<string>> InternalGetToken(CynebexQualityRshApiAuthenticate authenticate)
        {
            BusinessResult<string> resultBr = new BusinessResult<string>();
            CynebexQualityLoginInput login = new CynebexQualityLoginInput() { UserName = authenticate.Login, Password = authenticate.Password };
            try
            {
                using (StringContent content = new StringContent(JsonConvert.SerializeObject(login), Encoding.UTF8, "application/json"))
                {
                    using (HttpResponseMessage response = await _httpClient.PostAsync("api/login", content))
                    {
                        // Only 200 counts as success. Any other status, including other 2xx codes,
                        // becomes an error built by FixApiError.
                        if (response.StatusCode == HttpStatusCode.OK)
                        {
                            
                            string responseData = await response.Content.ReadAsStringAsync();
                            // The body is a JSON string, so its surrounding quotes are dropped:
                            // "abc" becomes abc. Quotes inside the value are removed too.
                            responseData = responseData.Replace("\"", string.Empty);
                            resultBr.Value = responseData;

                        }
                        else
                        {
                            var errorInformation = RshHelper.FixApiError(response.StatusCode);
                            resultBr.AddError(errorInformation.Item1, errorInformation.Item2, (int)response.StatusCode);
                        }
                    }
                }
            }
            catch
            {
                // Any exception, such as a network failure or a timeout, is reported as a 500
                // error.
                var errorInformation = RshHelper.FixApiError(HttpStatusCode.InternalServerError);
                resultBr.AddError(errorInformation.Item1, errorInformation.Item2, (int)HttpStatusCode.InternalServerError);
            }
            return resultBr;
        }
        #endregion GetToken

        #region GetCorrectedRemains

        /// <summary>
        /// Récupère les retenues sur une liste de parcelles
        /// </summary>
        /// <param name="url">Url de l'API</param>
        /// <param name="token">Le token permettant l'accès à l'API</param>
        /// <param name="plots">La liste des parcelles à interroger</param>
        /// <returns>Un <see cref="BusinessResult"/> avec la valeur un tuple composé de la liste des <see cref="RshPlotResult"/> et des messages d'erreurs, ou de l'erreur rencontrée</returns>
        public BusinessResult<(IEnumerable<RshPlotResult>, string[])> GetCorrectedRemains(string url, string token, List<CynebexQualityRshInputPlot> plots)
        {
            // Replaces the client with one that sends the token as a Bearer header.
            this.SetHttpClient(url, token);

            // AppVersion is the four-part version of this assembly, e.g. 1.4.0.0.
            CynebexQualityRshInput rshInput = new CynebexQualityRshInput
            {
                Global = new CynebexQualityRshInputGlobal
                {
                    AppVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(4),
                    DiagOrigin = "10"
                },
                Plots = plots
            };

            // Run on the thread pool for the same reason as in GetToken.
            Task<BusinessResult<(IEnumerable<RshPlotResult> Result, string[] Messages)>> task = Task.Run(() =>
            {
                return this.InternalGetCorrectedRemains(rshInput);
            });
            return task.Result;
        }

        /// <summary>
        /// Méthode interne d'appel de l'API
        /// </summary>
        /// <param name="plots">Les parcelles à interroger</param>
        /// <returns>Un <see cref="BusinessResult"/> avec la valeur de la liste des parcelles avec les retenues et les messages correspondant aux erreurs, ou l'erreur rencontrée</returns>
        private async Task<BusinessResult<(IEnumerable<RshPlotResult> Result, string[] Messages)>> InternalGetCorrectedRemains(CynebexQualityRshInput plots)
        {
            BusinessResult<(IEnumerable<RshPlotResult> Result, string[] Messages)> resultBr = new BusinessResult<(IEnumerable<RshPlotResult> Result, string[] Messages)>();
            try
            {
                using (StringContent content = new StringContent(JsonConvert.SerializeObject(plots), Encoding.UTF8, "application/json"))
                {
                    using (HttpResponseMessage response = await _httpClient.PostAsync("api/plots/getrsh", content))
                    {
                        if (response.StatusCode == HttpStatusCode.OK)
                        {
                            string data = await response.Content.ReadAsStringAsync();
                            // A 200 response still carries its own Code. It is checked first, so a
                            // bad code returns before the plot data is read. The same body is then
                            // parsed a second time as the full output.
                            BusinessResult codeBr = DeserializeCode(data);
                            resultBr.Merge(codeBr);
                            if (!resultBr.IsSuccess)
                            {
                                return resultBr;
                            }
                            BusinessResult<CynebexQualityRshOutput> dataBr = DeserializeData(data);
                            resultBr.Merge(dataBr);
                            if (!resultBr.IsSuccess)
                            {
                                return resultBr;
                            }

                            // Names are keyed by PlotId. A duplicate PlotId in the input makes
                            // ToDictionary throw, and the catch below reports it as a 500 error.
                            ComputeRshResult(resultBr, dataBr.Value, plots.Plots.ToDictionary(item => item.PlotId, item => item.PlotName));
                        }
                        else
                        {
                            var errorInformation = RshHelper.FixApiError(response.StatusCode);
                            resultBr.AddError(errorInformation.Item1, errorInformation.Item2, (int)response.StatusCode);
                        }
                    }
                }
            }
            catch
            {
                var errorInformation = RshHelper.FixApiError(HttpStatusCode.InternalServerError);
                resultBr.AddError(errorInformation.Item1, errorInformation.Item2, (int)HttpStatusCode.InternalServerError);
            }
            return resultBr;
        }

        /// <summary>
        /// Méthode de désérialisation du code d'erreur remontant de l'API
        /// </summary>
        /// <param name="responseData">Retour de l'API</param>
        /// <returns>Un <see cref="BusinessResult"/> avec les éventuelles erreurs rencontrées</returns>
        private static BusinessResult DeserializeCode(string responseData)
        {
            BusinessResult codeBr = new BusinessResult();
            try
            {
                CynebexQualityRshOutputCode result = JSONHelper.Deserialize<CynebexQualityRshOutputCode>(responseData);
                // The service signals success with 201 in the body. Any other or missing value is
                // reported as a 500 error.
                if (result.Code != (int)HttpStatusCode.Created)
                {
                    var errorInformation = RshHelper.FixApiError(HttpStatusCode.InternalServerError);
                    codeBr.AddError(errorInformation.Item1, errorInformation.Item2, (int)HttpStatusCode.InternalServerError);
                }
            }
            catch (Exception ex)
            {
                // Unreadable JSON becomes an error flagged by the second FixApiError argument and
                // carries the exception message.
                var errorInformation = RshHelper.FixApiError(HttpStatusCode.OK, true);
                codeBr.AddError(errorInformation.Item1, errorInformation.Item2, ex.Message);
            }
            return codeBr;
        }

        /// <summary>
        /// Méthode de désérialisation des retenues remontant de l'API
        /// </summary>
        /// <param name="responseData">Retour de l'API</param>
        /// <returns>Un <see cref="BusinessResult"/> avec les retenues désérialisées, ou l'erreur rencontrée</returns>
        private static BusinessResult<CynebexQualityRshOutput> DeserializeData(string responseData)
        {
            BusinessResult<CynebexQualityRshOutput> dataBr = new BusinessResult<CynebexQualityRshOutput>();
            try
            {
                dataBr.Value = JSONHelper.Deserialize<CynebexQualityRshOutput>(responseData);
            }
            catch (Exception ex)
            {
                var errorInformation = RshHelper.FixApiError(HttpStatusCode.OK, true);
                dataBr.AddError(errorInformation.Item1, errorInformation.Item2, ex.Message);
            }
            return dataBr;
        }

        /// <summary>
        /// Méthode de retour des retenues sur les parcelles et des messages d'erreurs
        /// </summary>
        /// <param name="br">Le résultat à renseigner</param>
        /// <param name="data">Le résultat de l'API</param>
        /// <param name="plotNames">Les noms des parcelles</param>
        private static void ComputeRshResult(BusinessResult<(IEnumerable<RshPlotResult> Result, string[] Messages)> br, CynebexQualityRshOutput data, Dictionary<Guid, string> plotNames)
        {
            // Plots with a value go to the results, and plots without one feed the messages. The
            // results are a deferred query, evaluated when the caller enumerates them; the
            // messages are built now.
            br.Value = (data.Data.Where(item => item.Rsh.HasValue)
                .Select(item => new RshPlotResult(item.PlotId.ToString(), item.Rsh.Value.ToString())),
                ComputeMessages(data.Data.Where(item => !item.Rsh.HasValue), plotNames));
        }

        /// <summary>
        /// Méthode de génération des messages d'erreurs
        /// </summary>
        /// <param name="rshErrors">Les parcelles sans retenue</param>
        /// <param name="plotNames">Les noms des parcelles</param>
        /// <returns>Les messages d'erreurs</returns>
        private static string[] ComputeMessages(IEnumerable<CynebexQualityRshOutputPlot> rshErrors, Dictionary<Guid, string> plotNames)
        {
            // Groups plot ids by message text. A plot with several messages counts under each one,
            // and the HashSet keeps a message repeated on one plot from counting that plot twice.
            Dictionary<string, HashSet<Guid>> errors = new Dictionary<string, HashSet<Guid>>();
            // Plots with no details, and details with an empty message, produce no message.
            foreach (CynebexQualityRshOutputPlot errorPlot in rshErrors.Where(item => item.Details.IsNotNullOrEmpty()))
            {
                foreach (CynebexQualityRshOutputPlotDetails detail in errorPlot.Details.Where(item => item.Message.IsNotNullOrEmpty()))
                {
                    if (!errors.ContainsKey(detail.Message))
                    {
                        errors.Add(detail.Message, new HashSet<Guid>());
                    }
                    errors[detail.Message].Add(errorPlot.PlotId);
                }
            }
            List<string> messages = new List<string>();
            foreach (KeyValuePair<string, System.Collections.Generic.HashSet<System.Guid>> item in errors.Where(item => item.Value.Count > 0))
            {
                // A message shared by several plots gives a count, e.g. three plots: "<message> (3
                // parcelles)".
                if (item.Value.Count > 1)
                {
                    messages.Add(item.Key + $" ({item.Value.Count} parcelles)");
                    continue;
                }
                // A message on a single plot names it, e.g. "<message> (parcelle Nord)". If that
                // id is not among the requested plots, the message is dropped.
                if (plotNames.ContainsKey(item.Value.First()))
                {
                    messages.Add(item.Key + " (" + ("parcelle " + plotNames[item.Value.First()]) + ")");
                }
            }
            return messages.ToArray();
        }
        #endregion GetCorrectedRemains

        #region Dispose


        /// <summary>
        /// Méthode HttpClient
        /// </summary>
        /// <param name="url">L'url de l'API</param>
        /// <param name="token">Le token</param>
        private void SetHttpClient(string url, string token = null)
        {
            //Nettoyage .
            _httpClient?.Dispose();
            //affectation
            _httpClient = new HttpClient() { BaseAddress = new Uri(url) };
            // The client is new on each call, so no headers carry over from an earlier call. Only
            // JSON responses are requested.
            _httpClient.DefaultRequestHeaders.Accept.Clear();
            _httpClient.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
            // A null or empty token, as in the login call, leaves Authorization unset.
            if (!string.IsNullOrEmpty(token))
            {
                _httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
            }
        }

        /// <summary>
        /// Méthode Dispose, pour indiquer la fin d'utilisation de la classe
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Méthode Dispose. Paramétrage de l'héritage
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // Does nothing when no request was ever made, since the client is only created by the
            // calls.
            this._httpClient?.Dispose();
        }

        /// <summary>
        /// Dispose
        /// </summary>
        ~CynebexQualityRshApiClient()
        {
            Dispose(false);
        }

        #endregion Dispose
    }
}
