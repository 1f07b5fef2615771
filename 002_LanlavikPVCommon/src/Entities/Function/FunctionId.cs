namespace Lanlavik.PV.Common.Entities.Function
{
    /// <summary>
    /// Ids of the functions (rights) a server method is secured by, as the function manager names them ("42"...): the
    /// fertilizer functions of the supply module. The ids are those the client asks the function manager for.
    /// </summary>
    public enum FunctionId
    {
        /// <summary>National fertilizers (store supplies).</summary>
        SUPPLY_42 = 42,
        SUPPLY_43 = 43,
        SUPPLY_44 = 44,
        SUPPLY_45 = 45,

        // The functions a cadastral plot copy checks (the islet copy asks the same numbers): creating cities or adding them
        // from the referential, the SIEX specific area, the PAC data and the PER data of the plots it makes.
        Cities = 31,
        ParcelleSIEX = 183,
        PARGene = 138,
        SPE = 275
    }
}
