namespace Lanlavik.PV.Common.Fertilizing
{
    /// <summary>
    /// Every value a fertilizer's component data set gives (its contents, the Spanish notebook's nitrogen forms and heavy
    /// metals), as the fertilizer synthesis report collects them; the second names are the fertilizer screen's.
    /// </summary>
    public enum AllFertiElements
    {
        None = 0,
        N = 1,
        P2o5 = 2,
        K2o = 3,
        Cao = 4,
        Mgo = 5,
        So3 = 6,
        Na2o = 7,
        Nh4 = 8,
        B = 9,
        Cu = 10,
        Zn = 11,
        Mn = 12,
        Fe = 13,
        Mo = 14,
        Co = 15,
        OrganicMatter = 16,
        DryMatter = 17,
        C_N = 18,
        OrganicN = 19,
        NitricN = 20,
        UreaN = 21,
        SolubleP2o5 = 22,
        Cot = 23,
        Cd = 24,
        Pb = 25,
        Ni = 26,
        Cr = 27,
        Hg = 28,

        P2O5 = P2o5,
        K2O = K2o,
        CaO = Cao,
        MgO = Mgo,
        SO3 = So3,
        Na2O = Na2o,
        NH4 = Nh4,
        COT = Cot,
        PSoluble = SolubleP2o5,
        NUree = UreaN,
        NNitrique = NitricN,
        NOrganique = OrganicN,
        /// <summary>The name the fertilizer screen reports the dry matter under.</summary>
        MO = DryMatter
    }
}
