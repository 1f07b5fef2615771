/*
 * Talks to a remote specification web service over HTTP with JSON bodies, using relative paths
 * against the base URL in the settings. A caller first gets a bearer token through AskForToken, or
 * through the blocking GetToken. It then passes that token to the calls that list specifications,
 * fetch plots for a SIRET number and campaign, or post diagnosis data for evaluation. Every call
 * creates and disposes its own HttpClient, set up by SetHttpClientHeader, so calls share no
 * connection or header state. Failures are caught, traced as events and turned into BusinessResult
 * errors, except the diagnosis post, which returns null and can also log its request and response.
 */
using Lanlavik.Data;
using Lanlavik.Diagnostics;
using Lanlavik.Diagnostics.Tracing;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Engine.SpecificationDiagnosis;
using Lanlavik.PV.Engine.SpecificationDiagnosis.APIJsonEntities;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace Lanlavik.PV.Engine.Diagnosis.Specification
{
    /// <summary>
    /// APIClient des webservice de Specification 
    /// </summary>
    public class SpecificationDiagnosisAPIClient
    {
        /// <summary>
        /// Supplies the base URL, login, password and logging switch. Every call reads it when it
        /// runs, so replacing it affects later calls.
        /// </summary>
        public SpecificationDiagnosisSettings Settings { get; set; }

        public SpecificationDiagnosisAPIClient(SpecificationDiagnosisSettings settings)
        {
            Settings = settings;
        }

        /// <summary>
        /// Récupère le token d'authentification
        /// </summary>
        /// <returns></returns>
        public BusinessResult<string> GetToken()
        {
            // Blocks the caller until the asynchronous login finishes, and Task.Run keeps its
            // continuations off the caller's synchronization context. AskForToken catches its own
            // exceptions, so HTTP failures come back as errors in the result rather than being
            // thrown through Result.
            return Task.Run(() => AskForToken()).Result;
        }

        /// <summary>
        /// Appel webservice en async pour recuperer le token
        /// </summary>
        /// <returns></returns>
        public async Task<BusinessResult<string>> AskForToken()
        {
            BusinessResult<string> resultBr = new();
            const string url = "api/login";
            string result = string.Empty;

            // Credentials from Settings are sent as a JSON body, and no Authorization header is
            // set on this request.
            SpecificationAPILogin login = new() { UserName = Settings.Login, Password = Settings.Password };
            try
            {
                using (HttpClient httpClient = new HttpClient())
                {
                    SetHttpClientHeader(httpClient);

                    using (StringContent stringContent = StringToStringContent(JsonSerializer.Serialize(login)))
                    {
                        using (HttpResponseMessage response = await httpClient.PostAsync(url, stringContent))
                        {
                            response.EnsureSuccessStatusCode();
                            result = await response.Content.ReadAsStringAsync();
                            // Removes every double quote, so a body sent as a JSON string literal
                            // becomes the bare token text.
                            result = result.Replace("\"", string.Empty);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                TraceEventParameters parameters = new();
                parameters.SetProperty("Message", ex.Message);
                parameters.SetProperty("StackTrace", ex.StackTrace);
                Trace.TrackEvent("PV_GetToken_Error", parameters);
                // Setting the result to null sends every failure to the generic API error below,
                // including a non-success status rejected by EnsureSuccessStatusCode.
                result = null;
            }

            if (string.IsNullOrWhiteSpace(result))
            {
                // An empty or whitespace body is treated like a failed call and gets only the
                // generic API error.
                resultBr.AddError(BusinessErrorKindsPV.SpecificationDiagnosis.APIHasError, "Core.SpecificationDiagnosis.SpecificationDiagnosisResultUrlForm.APIHasProblem");
            }
            else if (string.Equals(result, "WrongLogin") || string.IsNullOrEmpty(result) || (!string.Equals(result, "WrongPassword") && result.Split('.').Length != 3))
            {
                // This branch takes the literal WrongLogin. It also takes any other body that is
                // not WrongPassword and does not split into exactly three dot-separated segments.
                // For example, ServerBusy lands here and is reported as a wrong login carrying
                // that text, while aaa.bbb.ccc is accepted as a token.
                resultBr.AddError(BusinessErrorKindsPV.SpecificationDiagnosis.APIHasError, "Core.SpecificationDiagnosis.SpecificationDiagnosisResultUrlForm.APIHasProblem");
                resultBr.AddError(BusinessErrorKindsPV.SpecificationDiagnosis.WrongLogin, result);
            }
            else if (string.Equals(result, "WrongPassword"))
            {
                // Only the literal WrongPassword gets here, because the previous test lets it
                // through.
                resultBr.AddError(BusinessErrorKindsPV.SpecificationDiagnosis.APIHasError, "Core.SpecificationDiagnosis.SpecificationDiagnosisResultUrlForm.APIHasProblem");
                resultBr.AddError(BusinessErrorKindsPV.SpecificationDiagnosis.WrongPassword, result);
            }
            else
            {
                // A body with three dot-separated segments that is neither marker string becomes
                // the token.
                resultBr.Value = result;
            }

            return resultBr;
        }

        /// <summary>
        /// Appel webservice aysnc pour recuperer les cahiers de specification
        /// </summary>
        /// <param name="token">Token pour authentifier l'appel au webservice</param>
        /// <returns></returns>
        public async Task<BusinessResult<List<SpecificationResult>>> GetSpecificationsAsync(string token)
        {
            const string url = "api/specifications";

            BusinessResult<List<SpecificationResult>> specificationsBr = new();

            try
            {
                using (HttpClient httpClient = new())
                {
                    // The token is sent as a Bearer Authorization header.
                    SetHttpClientHeader(httpClient, token);

                    using (HttpResponseMessage response = await httpClient.GetAsync(url))
                    {
                        response.EnsureSuccessStatusCode();

                        string jsonReceived = await response.Content.ReadAsStringAsync();

                        // A deserialization failure is caught below as an API error, while a JSON
                        // null body leaves Value null with no error.
                        specificationsBr.Value = JsonSerializer.Deserialize<List<SpecificationResult>>(jsonReceived);
                    }
                }
            }
            catch (Exception ex)
            {
                TraceEventParameters parameters = new();
                parameters.SetProperty("Message", ex.Message);
                parameters.SetProperty("StackTrace", ex.StackTrace);
                Trace.TrackEvent("PV_GetSpecificationsAsync_Error", parameters);
                specificationsBr.AddError(BusinessErrorKindsPV.SpecificationDiagnosis.APIHasError, "Core.SpecificationDiagnosis.SpecificationDiagnosisResultUrlForm.APIHasProblem");
            }

            return specificationsBr;
        }

        /// <summary>
        /// Appel webservice aysnc pour recuperer la liste d'ilots
        /// </summary>
        /// <param name="token">Token pour authentifier l'appel au webservice</param>
        /// <returns></returns>
        public async Task<BusinessResult<string>> GetPlotsAsync(string token, string siretNumber, string campagnCode)
        {
            BusinessResult<string> br = new();
            // Uses the same endpoint as GetSpecificationsAsync, with the SIRET number and campaign
            // code added as query parameters.
            string url = string.Format("api/specifications?SiretNumber={0}&CampagnCode={1}", siretNumber, campagnCode);

            try
            {
                using (HttpClient httpClient = new())
                {
                    SetHttpClientHeader(httpClient, token);

                    using (HttpResponseMessage response = await httpClient.GetAsync(url))
                    {
                        response.EnsureSuccessStatusCode();
                        // The body is returned unparsed, so the caller must interpret it.
                        br.Value = await response.Content.ReadAsStringAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                TraceEventParameters parameters = new();
                parameters.SetProperty("Message", ex.Message);
                parameters.SetProperty("StackTrace", ex.StackTrace);
                Trace.TrackEvent("PV_GetPlotsAsync_Error", parameters);
                br.AddError(BusinessErrorKindsPV.SpecificationDiagnosis.APIHasError, "Core.SpecificationDiagnosis.SpecificationDiagnosisResultUrlForm.APIHasProblem");
            }

            return br;
        }

        /// <summary>
        /// Appel webservice aysnc pour envoyer les données de type (controle, itk) vers le service web d'evaluation spécifié dans le fichier settings
        /// </summary>
        /// <param name="diagnosisData">Données à envoyer pour evaluation</param>
        /// <param name="token">Token pour authentifier l'appel au webservice</param>
        /// <returns></returns>
        public async Task<SpecificationDiagnosisResult> LaunchSpecificationDiagnosisAsync(SpecificationDiagnosisData diagnosisData, string token)
        {
            const string url = "api/insertresult";
            string exceptionStackTrace = string.Empty;
            string jsonReceived = string.Empty;
            // Serialized before the try block so the finally block can log the request even when
            // the call fails.
            string jsonSend = JsonSerializer.Serialize(diagnosisData);

            try
            {
                using (HttpClient httpClient = new())
                {
                    SetHttpClientHeader(httpClient, token);

                    using (StringContent stringContent = StringToStringContent(jsonSend))
                    {
                        using (HttpResponseMessage response = await httpClient.PostAsync(url, stringContent))
                        {
                            response.EnsureSuccessStatusCode();
                            jsonReceived = await response.Content.ReadAsStringAsync();

                            // Returning inside the using blocks still runs the finally block, so a
                            // successful call is logged with both request and response.
                            return JsonSerializer.Deserialize<SpecificationDiagnosisResult>(jsonReceived);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Kept for the log entry written in finally, and it stays empty on success.
                exceptionStackTrace = ex.Message + ex.StackTrace;
                TraceEventParameters parameters = new();
                parameters.SetProperty("Message", ex.Message);
                parameters.SetProperty("StackTrace", ex.StackTrace);
                Trace.TrackEvent("PV_LaunchSpecificationDiagnosisAsync_Error", parameters);
                // On any failure the caller gets null, with no error detail beyond the traced
                // event.
                return null;
            }
            finally
            {
                // Runs on success and on failure alike. jsonReceived is still empty when the
                // failure came before the body was read.
                if (Settings.IsLoggingActivated) SpecificationDiagnosisLogsDalService.AddSpecificationDiagnosisLog(jsonSend, jsonReceived, Settings, exceptionStackTrace);
            }
        }

        /// <summary>
        /// Helper de mise à jour du header des requetes Http
        /// </summary>
        /// <param name="httpClient">HttpClient sur lequel on applique les en-têtes</param>
        private void SetHttpClientHeader(HttpClient httpClient)
        {
            // Passing null leaves out the Authorization header, which is how the login request is
            // built.
            SetHttpClientHeader(httpClient, null);
        }

        /// <summary>
        /// Helper de mise à jour du header des requetes Http
        /// </summary>
        /// <param name="httpClient">HttpClient sur lequel on applique les en-têtes</param>
        /// <param name="tokenText">Token pour l'identification</param>
        private void SetHttpClientHeader(HttpClient httpClient, string tokenText)
        {
            // Relative paths such as api/login are resolved against this base. Settings.Url must
            // be an absolute URI, or the Uri constructor throws, which each caller catches as an
            // API error.
            httpClient.BaseAddress = new Uri(Settings.Url);
            httpClient.DefaultRequestHeaders.Accept.Clear();
            httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            // A null or empty token adds no header at all rather than an empty Bearer value.
            if (!string.IsNullOrEmpty(tokenText))
            {
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", tokenText);
            }
        }

        /// <summary>
        /// Helper pour créer un StringContent à partir d'une chaine
        /// </summary>
        /// <param name="stringToConvert">Chaine à convertir</param>
        /// <returns></returns>
        private static StringContent StringToStringContent(string stringToConvert)
        {
            // Labels the body as UTF-8 application/json.
            return new StringContent(stringToConvert, Encoding.UTF8, "application/json");
        }

        /// <summary>
        /// Serialise un object de type Dto.SpecificationDiagnosisData en chaine pour l'envoyer au service web d'evaluation
        /// </summary>
        /// <param name="data">Données à serialiser pour l'evaluation</param>
        /// <returns></returns>
        public static string ConvertDiagnosisDataToJson(SpecificationDiagnosisData data)
        {
            // Produces the same JSON as the request body in LaunchSpecificationDiagnosisAsync,
            // since both use default JsonSerializer options.
            return JsonSerializer.Serialize(data);
        }
    }
}
