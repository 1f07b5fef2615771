namespace Lanlavik.PV.Common
{
    /// <summary>The customer organisation ("urbanisation client") the installation serves.</summary>
    public enum CustomerKind
    {
        Undefined = 0,
        None = Undefined,
        /// <summary>A farm or a group of farms.</summary>
        FarmOrGroup = 1,
        /// <summary>An organism serving farms.</summary>
        Organism = 2,
        /// <summary>A client of an organism.</summary>
        Client = 3,
        /// <summary>A dairy manufacturer.</summary>
        DairyManufacturer = 4,
        /// <summary>A co-piloting customer.</summary>
        CoPilote = 5,
        /// <summary>A French national customer.</summary>
        France = 6,
        Company = 7,
        Cooperative = 8,
        Farmer = 9,
        Gecoop = 10,
        InforesPrevent = 11,
        InforesPreventPRO = 12,
        InvitedOrg = 13,
        Lanlavik = 14,
        Leader = 15,
        RetailSoftware = 16,
        Single = 17,
        Specialized = 18,
        DriverSocietyAdministrator = 19,
        Mater = 20,
        /// <summary>A back office of a partner platform.</summary>
        BO = 29,
        /// <summary>The vendor's own platform.</summary>
        MyLanlavik = 30,
        /// <summary>An installation serving no client.</summary>
        WithoutClient = 31,

        // Names the client side (001) gives to kinds above: a licence without provider, one with a provider.
        Individual = FarmOrGroup,
        /// <summary>The import's name of the organism customers.</summary>
        Organization = Organism,
        /// <summary>A client's own installation (a Customer solution, as the default filter settings name it).</summary>
        Customer = Client,
        Organisme = Organism,
        Supplier = 21,
        /// <summary>A licence with a provider (the initialisation names its default companies and roles for it).</summary>
        Provider = Supplier,
        MonoPlant = 22,
        MultiSite = 23,
        OA = 24,
        Pv = 25,
        Lxp = 26,
        MonoUser = 27,
        MultiUser = 28,
        Unkwown = Undefined,
        InternalProduct = 32,
        Vine = 33,
        /// <summary>The organisms (the map services name them Orga).</summary>
        Orga = Organism,
        FarmAndFarmGroup = FarmOrGroup,
        Multi = 34,
        WineOrchards = 35,
        Polyvalence = 36,
        PrestaCover = 37,
        Coop = 38,
        Industry = 39,
        Ccpta = 40,
        Ip = 41,
        Production = 42,
        COOP = 43,
        /// <summary>A farm (the collaborative platform's name of a farm customer).</summary>
        Exploitation = FarmOrGroup,
        /// <summary>A group of farms (the farm delete manager's name of the farm-or-group customer: its manager deletes
        /// the group's farms).</summary>
        Group = FarmOrGroup,
        /// <summary>A soil science (pedology) customer; number chosen.</summary>
        Pedology = 44,

        /// <summary>An advice (consultant) solution: advices created there by consultants are published; number chosen.</summary>
        CustomerAdvice = 45,

        /// <summary>A solution for agri-environmental measures (MAE): its farm loads read every farm group of the domain; number chosen.</summary>
        MAE = 61,

        /// <summary>Solutions whose farm rules restrict a farm's company (TBP, for a user of a company; CDI always); numbers chosen.</summary>
        TBP = 62,
        CDI = 63,
        /// <summary>A grain exporter, whose users may manage specifications as farmers do; number chosen.</summary>
        GrainExporter = 47,
        /// <summary>The AMP organism the collaborative platform's specifications are shared with; number chosen.</summary>
        AMP = 48,
        // The import's customer kinds (the exports and the thresholds it applies to them); numbers chosen.
        AMO = 49,
        AMA = 50,
        API = 51,
        SI = 52,
        CompagnieAssurance = 53,
        // The names the Parcels screens of the client give (008 src/Parcels): numbers past the last.
        CENTER = 54,
        Edu = 55,
        Portugal = 56,
        REVHO = 57,
        RURAL = 58,
        Referential = 59,
        Vinfolio = 60,
        // Names the supply, fertilizing and economic screens use; numbers chosen past the others.
        Admin = 64,
        Analyse = 65,
        EndUserOnline = 66,
        External = 67,
        NordeDor = 68,
        StandardHosting = 69,
        Technical = 70,
        Farming = 71,
        InformaticProvider = 72,
        Poultry = 73,
        // Names the List, Third, Analysis, Equipment, Right, Characteristic and Harvest screens give (aliases of the values
        // they mean, or numbers chosen past the others)
        Cirrus = 74,
        Concern = 75,
        CustomerMode = 76,
        Demo = 77,
        DoubleRight = 78,
        Dummy = 79,
        Farm = FarmOrGroup,
        Laboratory = 80,
        MO = 81,
        MONOSITE = 82,
        Matiere = 83,
        Mixed = 84,
        OrganismMobileOnly = 85,
        Producer = Farmer,
        RunHost = 86,
        Solution = 87,
        SynchroAndOffline = 88,
        ZdpInstallation = 89,
        // The spreading unit module's names: the solutions whose cities are not checked against the referential
        // (numbers chosen past the others).
        MitaVik = 90,
        International = 91,
        // The map screens' names: the kinds of solution whose sheet kinds are hidden (CSR) or shown for the referential
        // and system sheets (CSF), and the slurry transfer and recovery solutions whose farm groups share secondary
        // objects (numbers chosen past the others).
        CSR = 92,
        CSF = 93,
        TransferSlurryRecovery = 94,
        ASP = 97,
        ExportDevice = 98,
        NotRedistributed = 99,
        PepiniereVignes = 100,
        Pro = 101,
        Professional = 95,
        Standard = 96,
        // The settings screens' name of a single-customer solution (a number chosen past the others).
        Unique = 103,
        // The farm and farm group lookups' names: the dairy solution (the dairy manufacturers'), the rule monitoring,
        // general public, V8Want and Branolor solutions (numbers past the last).
        Dairy = DairyManufacturer,
        RuleMonitoring = 104,
        GeneralPublic = 105,
        V8Want = 106,
        Branolor = 107,
        // The farm screen's names: the solution whose technicians are the company's labourers (ST), and the SAF V2
        // solution, which has no farm characteristics (numbers past the last).
        ST = 108,
        SAFV2 = 109,
        // The load tests' names: the customers of the test data sets, a CAP (PAC) test customer and a CA customer
        // (numbers past the last).
        TestPaC = 110,
        CA = 111
    }
}
