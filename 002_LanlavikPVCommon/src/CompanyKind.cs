namespace Lanlavik.PV.Common
{
    /// <summary>The kind of a company (CompanyKindId, read by its code).</summary>
    public enum CompanyKind
    {
        None = 0,
        /// <summary>The company that created the domain (a partner).</summary>
        Creator = 1,
        /// <summary>A structure (a customer).</summary>
        Structure = 2,
        Owner = 3,
        Unit = 4,
        CTA = 5,
        CUMA = 6,
        Organization = 7,
        Farm = 8,
        MyCompany = 9,
        COOPERATIVE = 10,
        /// <summary>The main company of a domain (the organism's own company; the T-SQL joins the organisation's company on
        /// CompanyKindId 2).</summary>
        MainCompany = Structure,
        /// <summary>Another company of the domain, as the initialisation creates one beside the main company.</summary>
        Company = Creator,
        // Names the List, Third, Analysis, Equipment, Right, Characteristic and Harvest screens give (aliases of the values
        // they mean, or numbers chosen past the others)
        AllCompany = 11,
        CarrierCompany = 12,
        SimpleCompany = 13,
        Society = Creator,
        // The farm screen's kinds of a company whose technicians are offered to every farm (public) or to its own
        // (private); numbers past the last.
        Public = 14,
        Private = 15
    }
}
