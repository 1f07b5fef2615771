/*
 * Tests web API credentials by requesting a token with the given settings, and returns whether one
 * was issued as a boolean business result.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Engine.Diagnosis.Specification;

namespace Lanlavik.PV.Engine.SpecificationDiagnosis
{
    /// <summary>
    /// Service for specification diagnosis
    /// </summary>
    public class SpecificationDiagnosisService : ISpecificationDiagnosisService
    {
        /// <summary>
        /// Method used to test credentials with WEB API server
        /// </summary>
        public BusinessResult<bool> TestCredentials(SpecificationDiagnosisSettings settings)
        {
            BusinessResult<bool> result = new BusinessResult<bool>();

            // A null settings object or an empty URL, login or password returns false at once,
            // before any client is built or request is sent.
            if (settings == null || string.IsNullOrEmpty(settings.Url) || string.IsNullOrEmpty(settings.Login) || string.IsNullOrEmpty(settings.Password))
            {
                result.Value = false;
                return result;
            }
            SpecificationDiagnosisAPIClient client = new SpecificationDiagnosisAPIClient(settings);
            BusinessResult<string> getTokenResult = client.GetToken();
            // The token call's messages are merged in, so callers see why a test failed; the
            // credentials count as valid only when that call succeeded and returned a non-empty
            // token.
            result.Merge(getTokenResult);
            result.Value = getTokenResult.IsSuccess && !string.IsNullOrEmpty(getTokenResult.Value);
            return result;
        }
    }
}
