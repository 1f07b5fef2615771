using Lanlavik.PV.Common.Third.Company;

namespace Lanlavik.PV.Common.Initialization
{
    /// <summary>
    /// What a new domain's companies are initialised from: the given companies, or the default ones when none.
    /// </summary>
    public class CompanyInitializationInfo
    {
        public CompanyCollection Companies { get; set; }
    }
}
