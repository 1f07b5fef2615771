namespace Lanlavik.PV.Common.Third.ExternalThird
{
    /// <summary>
    /// Whose external thirds are handled: those of a company or those of a farm group. The import adds its thirds
    /// (Import) and loads a farm's thirds by id (OnlyFromApi) without restricting them to a company or a farm group.
    /// </summary>
    public enum ExternalThirdMode
    {
        CompanyExternalThird = 1,
        FarmGroupExternalThird = 2,
        ExternalThird = 3,
        ForCompany = 4,
        ForFarmGroup = 5,
        Import = 6,
        OnlyFromApi = 7,
        // Names the List, Third, Analysis, Equipment, Right, Characteristic and Harvest screens give (aliases of the values
        // they mean, or numbers chosen past the others)
        AddComp = ForCompany,
        Company = CompanyExternalThird,
        CompanyThird = CompanyExternalThird,
        Farm = FarmGroupExternalThird,
        FarmThird = FarmGroupExternalThird,
        LookupExternalThird = ExternalThird,
        None = 0,
        SearchByDefaultFilterSettings = 9,
        Undefined = None,
        // The third lookup's names of the new third it asks for: one of the company, one of a farm group.
        AddCompanyThird = ForCompany,
        AddFarmThird = ForFarmGroup
    }
}
