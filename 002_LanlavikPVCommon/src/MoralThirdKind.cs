namespace Lanlavik.PV.Common
{
    /// <summary>The kind of a moral third (legal entity).</summary>
    public enum MoralThirdKind
    {
        Undefined = 0,
        Farm = 1,
        BackOffice = 2,
        Customer = 3,
        None = 4,
        Partner = 5,
        Distributer = 6,
        Company = 7,
        Labor = 8,
        Organism = 9,
        CompanyLabor = 10,
        FarmLabor = 11,
        PrivatePerson = 12,
        Person = 13,

        /// <summary>The farm loads' name of a user of a customer structure (a cooperative): its company's farms.</summary>
        Coop = Customer,
        /// <summary>A member or adherent of a CETA (a farmers' technical study group); number chosen.</summary>
        CetaAdherentOrMember = 14,
        // The farm and farm group lookups' names of the user's attachment: a company, a dealer (distributer), an
        // agricultural organisation.
        GeneralCompany = Company,
        Dealer = Distributer,
        AgriculturalOrganization = Organism
    }
}
