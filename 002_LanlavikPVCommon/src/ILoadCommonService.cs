using Lanlavik.Data;

namespace Lanlavik.PV.Common
{
    /// <summary>
    /// Contract of the common loading service (LoadCommonService).
    /// </summary>
    public interface ILoadCommonService
    {
        /// <summary>The id of the Lanlavik domain.</summary>
        int LoadLanlavikDomainId(out BusinessResult businessResult);
    }
}
