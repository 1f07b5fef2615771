namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>Crop-protection advice tools a plot can be opened in.</summary>
    public enum OADPhytoKind
    {
        Unknown = 0,
        Mileos = 1,
        Atlas = 2,
        Avisio = 3,
        Previlis = 4,
        Rimpro = 5,
        Birdfy = 6,
        TechnicalAI = 7,
        Crawler = 8,
        /// <summary>The fungus and pest (late blight) advice tool: Mileos, as its DAL selects its plots' validations.</summary>
        FungusPest = Mileos,
        Milleos = Mileos,
        /// <summary>The names the smartphone services give the Previlis OAD (its validation, and the plot settings' kind the
        /// Previlis right asks for).</summary>
        Prevision = Previlis,
        Mildiou = Previlis,
        /// <summary>The light and NDV versions of Mileos, which the smartphone plot merge keeps with it (numbers chosen).</summary>
        MileosLight = 9,
        MileosNDV = 10,
        /// <summary>The plot screens' names of the Mileos (of metropolitan France), Previlis and Rimpro tools.</summary>
        OADMileos = Mileos,
        MileosFranceMetro = Mileos,
        OADPrevilis = Previlis,
        OADRimPro = Rimpro,
        // The tools the plot and OAD validation screens tell apart besides (numbers chosen, past the others): the full and
        // light tools of the OADPhyto category, the organic farming, Meteus, MesPhyto, Cushion and OTGU tools, and the
        // count of phyto treatments the plot settings may offer.
        OADPhytoFull = 11,
        OADPhytoLight = 12,
        Bio = 13,
        Meteus = 14,
        MesPhyto = 15,
        Cushion = 16,
        OTGU = 17,
        PhytoTreatmentNumber = 18
    }
}
