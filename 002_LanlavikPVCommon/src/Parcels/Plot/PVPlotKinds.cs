using System;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>
    /// Kinds of plot, as flags (PV.Plot.PVPlotKindId is tested with a bit mask). The first values are those of the
    /// ParcelActivity API; the kinds of a crop cycle, generic and seeding plots take the next bits.
    /// ZTHA is the legacy name of the trace kind; Customer, External and PPF are the legacy kinds the rules of 006 test.
    /// </summary>
    [Flags]
    public enum PVPlotKinds
    {
        Undefined = 0,
        Main = 1,
        Secondary = 2,
        PreviousUndersown = 4,
        NextUndersown = 8,
        Trace = 16,
        ZTHA = Trace,
        CIP = 32,
        TCC = 64,
        PTG = 128,
        AA = 256,
        TP = 512,
        Generic = 1024,
        Seeding = 2048,
        Customer = 4096,
        External = 8192,
        PPF = 16384,

        // The kinds and states the prints select plots by (010 Printing): None is no kind asked for; Plot, Tract,
        // SetAside and Declaratif are stored kinds (PV.Plot.PVPlotKindId); Active, Terminated, Inactive, suspended
        // and nonSuspended are states of the plots a document takes.
        None = Undefined,
        Plot = 32768,
        Tract = 65536,
        SetAside = 131072,
        Declaratif = 262144,
        Active = 524288,
        Terminated = 1048576,
        Inactive = 2097152,
        suspended = 4194304,
        nonSuspended = 8388608,

        /// <summary>Every kind but the traces.</summary>
        ActivePlot = Main | Secondary | PreviousUndersown | NextUndersown | CIP | TCC | PTG | AA | TP | Generic | Seeding,

        All = ActivePlot | Trace,
        AnyDefinedNotDeleted = 16777216,
        MainPlot = Main,
        SecondaryPlot = Secondary,
        PreviousPlot = 33554432,

        // The names the TFI and harvest prints of 010 give: an estate is a main plot, whose parcels are its secondary
        // plots; an ordinary parcel is a main plot, and a time-slot utilization a plot of its own stored kind.
        Estate = Main,
        /// <summary>The production plots (the main ones), as the Wanaka order filter names them.</summary>
        Prod = Main,
        Parcel = Secondary,
        Nothing = Undefined,
        UsualParcel = Main,
        TimeSlotUtilization = 67108864,
        /// <summary>The plots other credits and costs are shared over by surface: the main and the secondary plots.</summary>
        PLOT = Main,
        SUB_PLOT = Secondary,
        /// <summary>The secondary plots growing during the winter (intermediate crops).</summary>
        GrowingDuringWintering = CIP,
        /// <summary>The undersown plot sown before the main crop and attached to it (MainPlotId); stored as 4.</summary>
        Undersown = PreviousUndersown,
        /// <summary>The crop associated with a main plot (MainPlotId), whose specifications count with the main plot's; the
        /// engine's associated plot kind (PlotKind.Associated), stored as 8.</summary>
        AssociatedCultivation = NextUndersown,
        /// <summary>The plot lookup filter's kinds: main, secondary and undersown (previous or next) crops.</summary>
        MainCrop = Main,
        SecondaryCrop = Secondary,
        UndersownCrop = PreviousUndersown | NextUndersown,
        /// <summary>The trace left by an abandoned plot.</summary>
        AbandonedTrace = Trace,

        // The kinds of plot the plot labels are drawn for (PlotQueryBuilder.Kinds), the active plot kinds; which name
        // stands for which kind is chosen.
        Registered = Main,
        Macro = Secondary,
        Micro = PreviousUndersown,
        Hexagon = NextUndersown,
        BlockingPaperwork = CIP,
        /// <summary>The plots the Karnott and WelmeTo exchanges send: the land (main) plots and their daughter
        /// (secondary) plots, which WelmeTo names its commercial plots and islets.</summary>
        LandPlot = Main,
        DaughterPlot = Secondary,
        Commercial = Main,
        Ilot = Secondary,
        /// <summary>The farm's own (PV) plots the PER norm crops count in the cropped area: the main plots.</summary>
        Pv = Main,

        // The names the plot-kind label converter of the client gives (008 PVPlotKindIdToNameConverter): no kind, the
        // main and secondary fields, and the two undersown kinds, which it labels alike (which stands for which is chosen).
        NoPlotKind = Undefined,
        MainField = Main,
        SecondaryField = Secondary,
        UndersownPrecedent = PreviousUndersown,
        NonUndersownPrecedent = NextUndersown,

        /// <summary>The plots whose surface is the farm's utilised agricultural area (the effluent stocks' farm surface): the main plots.</summary>
        UtilizedAgriculturalArea = Main,

        // The names 007's plot services give the stored kinds (numbers as the plot DAL's own code counts them: 1 main,
        // 2 secondary, 4 and 8 the undersown plots, 16 the trace it leaves out). Where the code tells no number, which
        // kind a name stands for is chosen, kept distinct where the code tells the names apart (switches, pairs).
        Normal = Main,
        MainMaster = Secondary,
        FieldPreparation = PreviousUndersown,
        MainOfPreparation = NextUndersown,
        LongGrazing = Trace,
        /// <summary>The boards (traces) the sync leaves out unless it loads the traces; every other kind.</summary>
        ProductionBoard = Trace,
        AllExceptProductionBoard = ActivePlot,
        // The plot history: the cycle rows that give the previous crops, the lines it leaves out.
        CultureCycle = Main,
        HistoricCycle = Secondary,
        Line = Trace,
        Previous = PreviousUndersown,
        Next = NextUndersown,
        PreviousUndersownField = PreviousUndersown,
        NextUndersownField = NextUndersown,
        PreviousUndersownPlot = PreviousUndersown,
        /// <summary>The plots recorded on a main plot (the secondary and undersown ones).</summary>
        RecordedOnPrincipal = Secondary | PreviousUndersown | NextUndersown,
        Lot = Secondary,
        P = Main,
        PC = Secondary,
        Ordinary = Main,
        SubPlot_Ungrass = Secondary,
        SubPlot_Undersown = PreviousUndersown,
        SubPlot_UndersownAreaSubstitution = NextUndersown,
        // The parcels generation (one year to the next): a main plot, its intercrop (next undersown, main the year
        // after) and its assistant (previous undersown, main the year before); no plot is a copy left out.
        PlotMain = Main,
        PlotIntercrop = NextUndersown,
        PlotAssistant = PreviousUndersown,
        NoPlot = Undefined,
        CropYear = Main,
        // Plots copied to another farm or year: cultivated or wild, fallow or cleared, linked to a main plot, or a
        // trace without crop; Other is the trace the plot loads leave out ("$" in its EDI code), Fallow the "#" one.
        Cultivated = Main,
        Wild = Generic,
        Fallow = SetAside,
        Cleared = Tract,
        LinkedCulture = Secondary,
        LinkedFallow = PreviousUndersown,
        LinkedDefinitiveFallow = NextUndersown,
        WithoutCrop = Trace,
        Other = Trace,
        Intercrop = CIP,
        Field = Plot,
        Within = Fallow,
        PlantAssociationSecondary = Secondary,
        // The plot codes: main, sown and dirty plots are numbered; direct-seeded and undersown plots take their main
        // plot's code.
        Sown = Secondary,
        Dirty = Trace,
        Directseed = NextUndersown,
        UndersownPlot = PreviousUndersown,
        AquaCropPlot = CIP,
        ReplacementPlot = Secondary,
        IPErrorLinked = Trace,
        CadastralPlot = Tract,
        Dpouille = Trace,
        GroupTract = Tract,
        Clot = Tract,
        Nursery = Seeding,
        // The map object kinds of plots.
        Group = Tract,
        Family = Generic,
        Intermediate = CIP,
        Crop = Main,
        // The sync concepts of plots: main, combined and the farmer's virtual plots.
        Combined = Secondary,
        Auto = Generic,
        /// <summary>The plots the ferti plot loader loads: the main plots and the farmer's virtual plots.</summary>
        Classic = Main,
        Virtual = Generic,
        // The crop dates: annual, perennial and vine plots have them, ligneous and tree-farm plots not.
        Annual = Main,
        Perennial = PTG,
        Vine = AA,
        Ligneous = TP,
        TreeFarm = Seeding,
        /// <summary>The perennial plots the plot input adds first.</summary>
        Groundwork = PTG,
        // The kinds a specification is valid for.
        Reversed = Main,
        SeedCulture = Seeding,
        // The islet and cadastral-plot copies: a standard plot, or a trace when the copy generates traces; the
        // parcel loads' labourless plots.
        Standard = Main,
        WithoutAgronomists = Trace,
        BMP = Trace,
        Labourless = PreviousUndersown,
        // The plot import's names: the main crop, the linked crop (the secondary plot of its cycle, which follows the
        // main plot's changes) and the cover crop (the intermediate crop), which both get a copy of the main plot's
        // shape; the residue yield defaults go to the main and secondary crops (SET_PARTY and SET_SLIP, which stands
        // for which is chosen).
        MAIN_CROP = Main,
        LINKED_CROP = Secondary,
        COVER_CROP = CIP,
        SET_PARTY = Main,
        SET_SLIP = Secondary,
        // The plot input's names (008 Parcels): the main plot (Principale, the physical unit its intra plots hang on),
        // the undersown plot sown before the crop (UndersownCropPlot, Precedent: the "previous" icon) and the next one
        // (NextCrop: the "next" icon), the trace whose surface is checked as a trace surface; the grouped plot input's
        // PER (OFAG, biodiversity) and OAD phyto kind is the customer plot, the one OADPhytoRule shows the OAD for.
        Principale = Main,
        PhysicalUnit = Main,
        UndersownCropPlot = PreviousUndersown,
        Precedent = PreviousUndersown,
        NextCrop = NextUndersown,
        WITH_TREE_SURFACE = Trace,
        PEROrAGRI = Customer,
        /// <summary>An environment area: a plot drawn behind the other shapes of the map, whose kind changes pass
        /// without the main plot's checks (number chosen: the next free bit).</summary>
        EnvironmentArea = 134217728,
        /// <summary>A non-speculative crop plot: it keeps its own surface when values are copied onto several plots
        /// (number chosen: the next free bit).</summary>
        NonSpeculativeCrop = 268435456,
        /// <summary>A plot of a PAC specification, associated with the plot of its islet it specifies (number chosen:
        /// the next free bit).</summary>
        Specification = 536870912,
        // The names the plot screens of the client give (008 src/Parcels), as the kinds they test (which kind stands for
        // which name is chosen where the code does not tell): the undersown plots sown before (begin) or after (end,
        // post) the crop, the main (open-air, mono, classical, physical) and secondary (close-to, additional, logical,
        // intra) plots, an islet's plot, the intermediate and catch crops, vine (support, planting) and perennial
        // (meadow, pasture) plots, woods and nurseries, set-aside, the traces (uncultivated, destroyed), the farmer's own
        // plots (agro-industrial, dose and diagnostic zones), an outside islet, the previous crop, a contract plot.
        UndersownBegin = PreviousUndersown,
        UndersownEnd = NextUndersown,
        Unique_Previous_Undersow = PreviousUndersown,
        Unique_Next_Undersow = NextUndersown,
        UnderSown = PreviousUndersown,
        Undersowing = PreviousUndersown,
        PreviousUnderSown = PreviousUndersown,
        Underplanting = PreviousUndersown,
        NextUndersownPlot = NextUndersown,
        UndersownNextCrop = NextUndersown,
        INTERCROP_UNDERSOW = NextUndersown,
        Post = NextUndersown,
        CurrentOpenAir = Main,
        CurrentCloseTo = Secondary,
        MonoPlot = Main,
        MAIN = Main,
        ClassicalCrop = Main,
        CULTURE = Main,
        Cultivation = Main,
        AgriPlot = Main,
        PhysicalPlot = Main,
        OutdoorCrop = Main,
        Sowed = Main,
        FARMLAND = Main,
        FARMLAND_RIGHT = Main,
        PlotWithCounting = Main,
        Secondaire = Secondary,
        Second = Secondary,
        SubPlot = Secondary,
        Additional = Secondary,
        LogicalPlot = Secondary,
        IntraPlot = Secondary,
        Islet = Ilot,
        IntermediateCrop = CIP,
        INTERCROP = CIP,
        Interculture = CIP,
        IntermediaryRestorationCrop = CIP,
        CatchCropBefore = CIP,
        CatchCropAfter = CIP,
        LANDCATCH = CIP,
        ForageIntercrop = CIP,
        VigneSupport = AA,
        Support = AA,
        Planting = AA,
        Vineyard = AA,
        MixedVine = AA,
        V = AA,
        Prairie = PTG,
        PermanentMeadow = PTG,
        Pasture = PTG,
        Forage = PTG,
        /// <summary>The grass plots the grass growth graphs are shown for, with the forage ones.</summary>
        Grass = PTG,
        ParcourOFA = PTG,
        Forest = TP,
        Spinney = TP,
        Pepiniere = Seeding,
        FallowLand = SetAside,
        Uncultivated = Trace,
        Destructed = Trace,
        D = Trace,
        Traceability = Trace,
        DOCTraceability = Trace,
        MessOut = Trace,
        Agroindustrial = Generic,
        Dose = Generic,
        DiagnosticZone = Generic,
        Site = Generic,
        Gold = Generic,
        NotDefined = Undefined,
        ForeignIsland = External,
        CropPrevious = PreviousPlot,
        Contract = Customer,
        // The ferti screens' names: the plot entered and the farm's plots (its utilised agricultural area, SAU) are main
        // plots, MAIN/PRINCIPAL, SECONDARY, PREVIOUS and NEXT the kinds above, a stubble mowing (FauchageChaumes) a
        // secondary plot; a meadow and an organic crop take the last two bits.
        EnterPlot = Main,
        FarmPlot = Main,
        FauchageChaumes = Secondary,
        Meadow = 1073741824,
        NEXT = NextUndersown,
        Organic = unchecked((int)0x80000000),
        PREVIOUS = PreviousUndersown,
        Principal = Main,
        SAU = Main,
        SECONDARY = Secondary,
        /// <summary>The ZNT tool's name of the crop plots.</summary>
        Culture = Main,
        /// <summary>The ZNT tool's other kind of plot: a zone plot (as the diagnostic zones, a farmer's own plot; chosen).</summary>
        Zd = Generic,
        // The spreading (SPE) tool's kinds: row crops (main plots) and orchards (the ligneous plots; chosen).
        Rowcrop = Main,
        Orchard = TP,
        /// <summary>The current plots the assistance links to their plots of the year before: every kind but the traces.</summary>
        Current = ActivePlot,
        /// <summary>The EDI export test's name of the production plots: the main ones (as Prod).</summary>
        Production = Main,
        // The group printing test's kinds of plot printed: the base (main) plots, the organic mixes, the pastoral plots
        // (the meadows), beside the parcels.
        BaseParcel = Main,
        OrganicMixParcel = Organic,
        PastoralPlotParcel = Meadow
    }
}
