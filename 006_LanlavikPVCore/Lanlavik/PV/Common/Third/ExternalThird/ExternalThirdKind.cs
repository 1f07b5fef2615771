namespace Lanlavik.PV.Common.Third.ExternalThird
{
    /// <summary>Owner of an external third: a company or a farm group.</summary>
    public enum ExternalThirdKind
    {
        CompanyThird = 1,
        FarmGroupThird = 2,
        Unit = 3,
        Company = 4,
        FarmGroup = 5
    }
}
