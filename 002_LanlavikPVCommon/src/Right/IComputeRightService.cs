using Lanlavik.Data;

namespace Lanlavik.PV.Common.Right
{
    /// <summary>
    /// Contract of the rights computing service (ComputeRightService).
    /// </summary>
    public interface IComputeRightService
    {
        /// <summary>The commercial modules authorised by the licence (the main licence's, or the one in use).</summary>
        AuthorizedCommercialModulesFunction LoadAuthorizedModuleFunction(bool mainLicence, out BusinessResult businessResult);

        /// <summary>Whether the licence (the main one, or the one in use) authorises the commercial module.</summary>
        bool VerifyAuthorizedModule(CommercialModuleKinds commercialModule, bool mainLicence, out BusinessResult businessResult);
    }
}
