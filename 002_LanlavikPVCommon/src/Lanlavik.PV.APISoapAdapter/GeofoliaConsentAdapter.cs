using System;
using System.Globalization;
using System.Net.Http;
using System.Threading.Tasks;
using Lanlavik.Data;

namespace Lanlavik.PV.APISoapAdapter
{
    /// <summary>Calls of the GeofoliaConsent API.</summary>
    public class GeofoliaConsentAdapter
    {
        private readonly ApiClientHelper _apiClientHelper;

        public GeofoliaConsentAdapter(ApiClientHelper apiClientHelper)
        {
            _apiClientHelper = apiClientHelper ?? throw new ArgumentNullException(nameof(apiClientHelper));
        }

        /// <summary>Regenerates a partner's secret or user and sends its technical information (POST
        /// {Urls:GeofoliaConsent:Partners}/{partnerId}/technical-information/regenerate with the flags and the mode's code in
        /// the query): whether the API did it, or the error it gave.</summary>
        public Task<(bool success, string error)> RegenerateTechnicalInformation(RegenerateTechnicalInfoParameters parameters)
        {
            string query = string.Format(CultureInfo.InvariantCulture, "{0}/technical-information/regenerate?RegenerateSecret={1}&RegenerateUser={2}&SendInformation={3}",
                parameters.PartnerId, parameters.RegenerateSecret, parameters.RegenerateUser, parameters.SendInformation);
            if (parameters.DataConsumptionMode.HasValue)
                query += "&DataConsumptionModeCode=" + Uri.EscapeDataString(parameters.DataConsumptionMode.Value.GetDataValue() ?? string.Empty);

            return _apiClientHelper.SendAsync(HttpMethod.Post, "GeofoliaConsent:Partners", query, parameters.Body);
        }
    }
}
