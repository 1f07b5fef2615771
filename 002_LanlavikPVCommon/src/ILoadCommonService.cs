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

        /// <summary>The users of the domain, each with the third linked to it.</summary>
        PVUserCollection LoadUsers(UserFilter filter, out BusinessResult businessResult);

        /// <summary>Does nothing: lets a deployment check that the service answers.</summary>
        void LoadServiceFramework();
    }
}
