namespace Lanlavik.PV.Common
{
    /// <summary>How the farm's data are reached: online on the central data, offline on a local copy.</summary>
    public enum OrganismMobilityMode
    {
        Undefined = 0,
        None = Undefined,
        /// <summary>Working on the central data.</summary>
        Online = 1,
        /// <summary>Working on the local data, synchronised.</summary>
        Offline = 2,
        /// <summary>Offline without the read-only central access.</summary>
        WithoutReadOnly = 3,
        /// <summary>Working at the client's, on the client's data.</summary>
        inClient = 4,
        Fix = 5,
        Multi = 6,
        Customer = 7,
        /// <summary>Working on a mobile device.</summary>
        Mobile = 8,
        Farm = 11,
        ClientServer = 12,
        Transfer = 13,
        ByFarmerRight = 14,
        /// <summary>No mobility.</summary>
        Disabled = Undefined,
        Multisite = Multi,
        FarmGroupChange = 15,
        Min = 16,

        /// <summary>The farm loads' name of the mobile mode, whose farms are filtered by the synchronisation baskets.</summary>
        Syncable = Mobile,
        /// <summary>The sync tests' name of the mobile mode: the client on its local copy, synchronised with the organism's server.</summary>
        Mobility = Mobile,

        /// <summary>Working in the field, where the Mileos cloud is not reached (number chosen).</summary>
        Terrain = 17,
        /// <summary>The mode in which the map's splitting tool is withheld (the map tool bar does not offer it).</summary>
        CuttingLine = 18,
        /// <summary>The client not in any mobility (idle): the one mode where the farm's organism kind may be written.</summary>
        Idle = Undefined,
        /// <summary>The mobile application of an advisor, of a farmer: the farm's organism kind is shown read only (numbers chosen).</summary>
        ApplicationAdvisor = 19,
        ApplicationFarmer = 20,
        /// <summary>The default filter's name of the mobile mode: its farm groups are those of the synchronisation basket.</summary>
        Organic = Mobile,
        // The names the Parcels screens of the client give (008 src/Parcels): numbers past the last.
        Direct = 21,
        ExternalMobility = 22,
        PrescriptionCreationAtHome = 23,
        READONLY = ReadOnly,
        ReadOnly = 24,
        TransitionOff = 25,
        TransitionOn = 26,
        // Names the supply, fertilizing and economic screens use; numbers chosen past the others.
        Client = 27,
        EndConsumerToESN = 28,
        ExportFarm = 29,
        InResynchronization = 30,
        Local = 31,
        Manager = 32,
        MobilityTempVol = 33,
        // Names the List, Third, Analysis, Equipment, Right, Characteristic and Harvest screens give (aliases of the values
        // they mean, or numbers chosen past the others)
        ArchiveFromSite = 34,
        /// <summary>The client running on the farm's own PC (the settings screens' name; number chosen).</summary>
        OnExploitationPC = 35,
        /// <summary>The farm screen's multi-site mobile modes: the sites synchronised with an external server or the
        /// organism's own (numbers past the last).</summary>
        ExternalMultisitesMobile = 36,
        InternalMultisitesMobile = 37
    }
}
