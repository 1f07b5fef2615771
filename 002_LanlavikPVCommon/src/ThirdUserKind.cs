namespace Lanlavik.PV.Common
{
    /// <summary>The kind of third the user is attached to.</summary>
    public enum ThirdUserKind
    {
        Undefined = 0,
        EndUser = 1,
        CoopStructure = 2,
        Company = 3,
        Farm = 4,
        None = 5,
        Customer = 6,
        StandardTtc = 7,
        Administrator = 8,
        Specific = 9,
        NotSpecific = 10,
        Unknown = 11,
        Siret = 12,
        User = 13,
        CompanyUser = 14,
        MANAGER = 15,
        USER = 16,
        FarmServiceContext = 17,
        Farmer = 18,
        MAIN = 19,
        Provider = 20,
        // Names the List, Third, Analysis, Equipment, Right, Characteristic and Harvest screens give (aliases of the values
        // they mean, or numbers chosen past the others)
        Advisor = 21,
        Realizer = 22,
        SolutionCustomerAdminUser = 23,
        /// <summary>The secondary object module's name of the farmers (the producers of a slurry transfer solution).</summary>
        FarmProducer = Farmer,
        /// <summary>The Spotifarm sender's name of a user attached to a company labor (who works for the farmers of several
        /// domains and farm groups), as the rights service gives it.</summary>
        LoggedByCompany = Company
    }
}
