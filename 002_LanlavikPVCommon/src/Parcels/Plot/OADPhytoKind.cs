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
        /// <summary>The tools whose validations feed the scheduled regulatory exports (the farm OAD, the list OAD and the
        /// untreated zones; numbers chosen).</summary>
        FOADPhyto = 11,
        LOADPhyto = 12,
        ZNT = 13,
        /// <summary>The plot screens' names of the Mileos (of metropolitan France), Previlis and Rimpro tools.</summary>
        OADMileos = Mileos,
        MileosFranceMetro = Mileos,
        OADPrevilis = Previlis,
        OADRimPro = Rimpro,
        // The tools the plot and OAD validation screens tell apart besides (numbers chosen, past the others): the full and
        // light tools of the OADPhyto category, the organic farming, Meteus, MesPhyto, Cushion and OTGU tools, and the
        // count of phyto treatments the plot settings may offer.
        OADPhytoFull = 14,
        OADPhytoLight = 15,
        Bio = 16,
        Meteus = 17,
        MesPhyto = 18,
        Cushion = 19,
        OTGU = 20,
        PhytoTreatmentNumber = 21,
        /// <summary>The plot description's names (KindOADPhyto): the OAD the OADPhyto right governs (Mileos) and its sibling
        /// under the same right (chosen: the NDV version), and the Previlis phyto tool.</summary>
        Oad = Mileos,
        OadNag = MileosNDV,
        PrevilisPhyto = Previlis,
        /// <summary>The tools an external organisation's plots may be opened in (the grouped plot screen's list): spot
        /// treatments, the PSE Esco phyto tool, and the PSE Mileos tool when the Mileos right is held (numbers chosen).</summary>
        SpotTreatments = 22,
        PSEscoPhyto = 23,
        PSEMileos = 24
    }
}
