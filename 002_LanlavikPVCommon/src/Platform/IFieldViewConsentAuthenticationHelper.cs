using System.Net.Http;
using System.Threading.Tasks;
using Lanlavik.Data;

namespace Lanlavik.PV.Common.Platform
{
    /// <summary>
    /// Unlike the static PlatformAuthenticationHelper, this is an instance contract that returns a
    /// BusinessResult, and its token cache can be cleared.
    /// </summary>
    public interface IFieldViewConsentAuthenticationHelper
    {
        Task<BusinessResult> AddAuthorization(HttpClient httpClient, FieldViewConsentAPIParameters fieldViewConsentAPIParameters);
        void ClearTokenCache();
    }
}
