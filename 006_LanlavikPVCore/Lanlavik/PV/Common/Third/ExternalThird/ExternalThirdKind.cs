namespace Lanlavik.PV.Common.Third.ExternalThird
{
    /// <summary>Owner of an external third: a company or a farm group.</summary>
    public enum ExternalThirdKind
    {
        CompanyThird = 1,
        FarmGroupThird = 2,
        Unit = 3,
        Company = 4,
        FarmGroup = 5,
        // Names the List, Third, Analysis, Equipment, Right, Characteristic and Harvest screens give (aliases of the values
        // they mean, or numbers chosen past the others)
        SilotageSite = 6,
        UnitType = 7
    }
}
