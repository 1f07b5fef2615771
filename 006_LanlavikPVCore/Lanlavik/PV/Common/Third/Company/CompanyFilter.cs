namespace Lanlavik.PV.Common.Third.Company
{
    /// <summary>Filter of the companies: the kind asked, the parts loaded, and whether their aspects are loaded.</summary>
    public class CompanyFilter : Lanlavik.PV.Common.BusinessFilter.FilterBase
    {
        public CompanyInfoLevels CompanyInfoLevel { get; set; }

        public CompanyKind CompanyKind { get; set; }

        public bool LoadAspect { get; set; }
    }
}
