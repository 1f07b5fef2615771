/*
 * Wraps a remote JSON HTTP API with two synchronous calls: one posts login details to get a token,
 * the other posts treatment data for a plot using that token. Each public call first rebuilds the
 * shared HttpClient from the given base URL, then blocks on a private async method that does the
 * POST. Failures become results rather than exceptions: HTTP status codes map to error numbers
 * with built messages, and any exception inside the request maps to a generic "other" error. For
 * send-data calls, only an UnprocessableEntity response has its body read, as a set of business
 * errors.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.Prophyl;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace Lanlavik.PV.Core.Prophyl
{
    public class ProphylAPIClient : IProphylAPIClient, IDisposable
    {
        /// <summary>
        /// Replaced on every GetToken or SendData call, so its base address and bearer header
        /// always belong to the most recent call.
        /// </summary>
        private HttpClient _httpClient;

        /// <summary>
        /// True only when the token is non-empty and the current UTC time is strictly before the
        /// expiry, so the expiry must be a UTC value for the comparison to mean anything.
        /// </summary>
        public bool CheckToken(string token, DateTime tokenExpirationTime)
        {
            return !string.IsNullOrEmpty(token) && DateTime.UtcNow < tokenExpirationTime;
        }

        public BusinessResult<ProphylLoginResult> GetToken(ProphylApiInfos prophylApiInfos)
        {
            SetHttpClient(prophylApiInfos.BaseUrl);
            // SetHttpClient runs outside any try, so an invalid or relative BaseUrl throws from
            // the Uri constructor straight to the caller.
            return Task.Run(() => InternalGetToken(prophylApiInfos)).Result;
        }

        private async Task<BusinessResult<ProphylLoginResult>> InternalGetToken(ProphylApiInfos prophylApiInfos)
        {
            BusinessResult<ProphylLoginResult> resultBr = new BusinessResult<ProphylLoginResult>();
            try
            {
                // The whole ProphylApiInfos object is serialized as the login body, nulls
                // included, unlike the send-data body.
                using (var content = new StringContent(JsonConvert.SerializeObject(prophylApiInfos), Encoding.UTF8, "application/json"))
                using (var response = await _httpClient.PostAsync(prophylApiInfos.EndpointGetToken, content))
                {
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        string apiResponse = await response.Content.ReadAsStringAsync();
                        resultBr.Value = JsonConvert.DeserializeObject<ProphylLoginResult>(apiResponse);
                        // A 200 with an empty token falls through to FixLoginApiError, which maps
                        // OK to LoginApiOtherError. A null deserialized value throws here and also
                        // ends in the generic error.
                        if (resultBr.Value.Token.IsNotNullOrEmpty()) return resultBr;
                    }
                    resultBr.Value = FixLoginApiError(response.StatusCode);
                }
            }
            catch
            {
                // Catches every exception, including network failures and malformed JSON.
                resultBr.Value = new ProphylLoginResult() { Error = ProphylAPI.LoginApiOtherError, Message = ProphylHelper.BuildApiMessage(ProphylAPI.LoginApiOtherError) };
            }
            return resultBr;
        }

        private static ProphylLoginResult FixLoginApiError(HttpStatusCode code)
        {
            int? apiError = code switch
            {
                HttpStatusCode.BadRequest => ProphylAPI.LoginApiBadRequestError,
                HttpStatusCode.Unauthorized => ProphylAPI.LoginApiUnauthorizedError,
                HttpStatusCode.NotFound => ProphylAPI.LoginApiNotFoundError,
                HttpStatusCode.InternalServerError => ProphylAPI.LoginApiInternalError,
                _ => ProphylAPI.LoginApiOtherError
            };
            return new ProphylLoginResult() { Error = apiError, Message = ProphylHelper.BuildApiMessage(apiError) };
        }

        public BusinessResult<List<ProphylResult>> SendData(ProphylOutputTreatmentData prophylData, ProphylApiInfos prophylApiInfos)
        {
            // The token goes out as a Bearer Authorization header; an empty token sends no header.
            SetHttpClient(prophylApiInfos.BaseUrl, prophylApiInfos.Token);
            return Task.Run(() => InternalSendData(prophylData, prophylApiInfos.EndpointSendData)).Result;
        }

        private async Task<BusinessResult<List<ProphylResult>>> InternalSendData(ProphylOutputTreatmentData prophylData, string endpoint)
        {
            BusinessResult<List<ProphylResult>> resultBr = new BusinessResult<List<ProphylResult>>();
            try
            {
                // Null properties are left out of the JSON body.
                using (var content = new StringContent(JsonConvert.SerializeObject(prophylData, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }), Encoding.UTF8, "application/json"))
                using (var response = await _httpClient.PostAsync(endpoint, content))
                {
                    // On 200 this yields one result whose Error is null.
                    resultBr.Value = await FixSendDataApiError(response, prophylData.PlotId);
                }
            }
            catch
            {
                resultBr.Value = new List<ProphylResult>() { new ProphylResult() { Error = ProphylAPI.SendDataApiOtherError, PlotId = prophylData.PlotId, Message = ProphylHelper.BuildApiMessage(ProphylAPI.SendDataApiOtherError) } };
            }
            return resultBr;
        }

        private void SetHttpClient(string url, string token = null)
        {
            // Disposing the old client means calls on one instance must not overlap, or a request
            // in flight loses its client.
            _httpClient?.Dispose();
            _httpClient = new HttpClient() { BaseAddress = new Uri(url) };
            _httpClient.DefaultRequestHeaders.Accept.Clear();
            _httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            if (!string.IsNullOrEmpty(token)) _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        }

        private static async Task<List<ProphylResult>> FixSendDataApiError(HttpResponseMessage response, Guid plotId)
        {
            int? apiError = response.StatusCode switch
            {
                HttpStatusCode.OK => null,
                HttpStatusCode.BadRequest => ProphylAPI.SendDataApiBadRequestError,
                HttpStatusCode.Unauthorized => ProphylAPI.SendDataApiUnauthorizedError,
                HttpStatusCode.UnprocessableEntity => ProphylAPI.SendDataApiBusinessError,
                HttpStatusCode.InternalServerError => ProphylAPI.SendDataApiInternalError,
                _ => ProphylAPI.SendDataApiOtherError
            };

            // Every status except 422, including 200, yields exactly one result for the plot.
            if (apiError != ProphylAPI.SendDataApiBusinessError)
                return new List<ProphylResult>() { new ProphylResult() { Error = apiError, PlotId = plotId, Message = ProphylHelper.BuildApiMessage(apiError) } };

            return await DeserializeApiBusinessResponse(response, plotId);
        }

        private static async Task<List<ProphylResult>> DeserializeApiBusinessResponse(HttpResponseMessage response, Guid plotId)
        {
            List<ProphylResult> result = new List<ProphylResult>();
            int apiError = ProphylAPI.SendDataApiBusinessError;
            try
            {
                // The body must be a JSON object whose values are lists of errors. Keys are
                // dropped and lists are flattened in order, so {"a":[e1,e2],"b":[e3]} gives three
                // results. A literal null body makes SelectMany throw, which the catch handles.
                var resultGetBusinessErrors = JsonConvert.DeserializeObject<Dictionary<string, List<ProphylBusinessError>>>(await response.Content.ReadAsStringAsync());
                result = resultGetBusinessErrors.SelectMany(error => error.Value).Select(error => new ProphylResult() { Error = apiError, PlotId = plotId, Code = error.Code, Message = error.Message }).ToList();
            }
            catch
            {
                // Any read or parse failure yields one result, with the message built in its
                // format-error form.
                result.Add(new ProphylResult() { Error = apiError, PlotId = plotId, Message = ProphylHelper.BuildApiMessage(apiError, formatError: true) });
            }
            return result;
        }

        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The disposing flag is not checked, so the finalizer also disposes the client.
            _httpClient?.Dispose();
        }

        ~ProphylAPIClient()
        {
            Dispose(false);
        }
        
        #endregion IDisposable
    }
}
