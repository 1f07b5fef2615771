namespace Lanlavik.PV.Common.Right
{
    /// <summary>Level at which the right of a function is linked to the right of another function (stored as RightsLinkLevelId).</summary>
    /// <remarks>Numbers: domain and farm group are 1 and 2, the sheet levels 007's label query keeps ("RightsLinkLevelId IN (1, 2)").
    /// Company and Ctk are the names 001's farm-group display rules give where 003's same rules name Farm and FarmAndThird.</remarks>
    public enum RightLinkLevel
    {
        None = 0,
        Domain = 1,
        FarmGroup = 2,
        Farm = 3,
        FarmAndThird = 4,
        MultiFarm = 5,
        SuperAdmin = 6,
        Sheet = 7,
        Company = Farm,
        Ctk = FarmAndThird,

        // The names the map services give the same levels: the domain's (no farm group), the farm group's, the farm's.
        CurrentDomain = Domain,
        Global = Domain,
        Group = Domain,
        User = Domain,
        Unknown = Domain,
        FarmPrsFarmGrp = Domain,
        GroupOfFarms = FarmGroup,
        BreedingStructureGroup = FarmGroup,
        /// <summary>The level the synchronisation edits secondary objects at: they come with their farm group.</summary>
        EditElement = FarmGroup,
        /// <summary>The farm rights of a sheet ("droits d'exploit").</summary>
        Right = Farm,

        // The map-object tables a label or aspect query reads, and the sheets whose objects belong to their owner; the
        // numbers are chosen.
        Plot = 8,
        Islet = 9,
        AlrarixIslet = 10,
        Tour = 11,
        ByOwner = 12,

        /// <summary>The secondary objects a farm deletion removes: those of the farm groups the filter names.</summary>
        ManagerRight = FarmGroup,

        // The export's names of where a sheet's secondary objects stand: with the farm group's map objects (PV.MapObject)
        // or with the domain's (PV.MapObjectSecondaryDomain).
        ParcelRelation = FarmGroup,
        DomainRelation = Domain,
        /// <summary>The import's level of the exclusion causes: the module's, over every farm group (neither the
        /// multi-farm nor the super-administrator check); number chosen.</summary>
        ModuleAll = 13,

        /// <summary>The plot copy's name of the administrator's level: the domain's, with no farm group.</summary>
        Admin = Domain,

        // The map screens' names of the sheets their objects' rights link to: the islets' (Island), the linear objects'
        // and the cadastral plots' (numbers chosen), and the team's (the farm group's, where the transverse objects stand).
        Island = Islet,
        Linear = 14,
        CadastralPlot = 15,
        Team = FarmGroup,
        /// <summary>The spreading unit module's name of the sheets of the company's farms (the farm group's), whose
        /// objects right 170 lets import, where right 171 does it for the farm's own sheets.</summary>
        CompanyFarm = FarmGroup,
        /// <summary>The secondary objects' sheets shared by the farm groups of a slurry transfer and recovery solution.</summary>
        FarmGroupTSR = FarmGroup,
        /// <summary>The exclusion causes' sheets of the current farm.</summary>
        RelatedToCurrentFarm = Farm,
        /// <summary>The sheet input's levels it offers a new sheet: the plot's for a single-kind sheet (Parcelle), the
        /// farm's (the organisation unit's property) for the others.</summary>
        Parcelle = Plot,
        OUProperty = Farm,
        /// <summary>The copy's name of the organism's level (the domain's, where no farm group is carried over).</summary>
        Organism = Domain
    }
}
