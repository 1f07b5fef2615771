namespace Lanlavik.PV.Common.Third.ExternalThird
{
    /// <summary>Whose external thirds are handled: those of a company or those of a farm group.</summary>
    public enum ExternalThirdMode
    {
        CompanyExternalThird = 1,
        FarmGroupExternalThird = 2,
        ExternalThird = 3,
        ForCompany = 4,
        ForFarmGroup = 5
    }
}
