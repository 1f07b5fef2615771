namespace Lanlavik.PV.Common.Settings
{
    /// <summary>The level settings are read and written at.</summary>
    public enum PVContextLevel
    {
        Undefined = 0,
        /// <summary>No level: no settings were found at any level.</summary>
        None = Undefined,
        /// <summary>The levels the screen formats are saved at: the company's (the domain) and the agent's (the third).</summary>
        LevelForCompany = Domain,
        LevelForAgent = Third,
        /// <summary>Settings of the whole application.</summary>
        Global = 1,
        /// <summary>Settings of the organism.</summary>
        Organism = 2,
        /// <summary>Settings of the administrator's master data.</summary>
        AdministratorMData = 3,
        /// <summary>The administrator's session: the screens then save no filter as the user's.</summary>
        Administrator = AdministratorMData,
        /// <summary>Settings of the user.</summary>
        User = 4,
        Collection = 5,
        Dossier = 6,
        Lanlavik = 7,

        // The levels the printing settings are read and written at (010 Printing).
        /// <summary>Settings of the domain (the default row, no customer).</summary>
        Domain = 8,
        /// <summary>Settings of a customer (third): the row of its ThirdId. The settings base DAL reads and writes the
        /// current user's row at <see cref="User"/> with that user's third, and each settings DAL tests the level under
        /// one of these names: they are the user level.</summary>
        Client = User,
        Third = Client,
        THIRD = Client,
        ThirdLevel = Client,
        OnThird = Client,
        Cultivator = Client,
        /// <summary>Settings of the current user.</summary>
        Me = User,
        Current = User,
        /// <summary>Settings saved from a document's print model.</summary>
        PVModelContext = 10,
        /// <summary>Settings of the printing of a document.</summary>
        Printing = 11,
        Ecu = 12,
        Group = 13,
        ClientFolderLevel = 14,
        Adviser = 15,
        Dictionnary = 16,
        /// <summary>An individual's settings: the row of its third.</summary>
        Individual = Client,
        /// <summary>The settings an action's cost is computed with: the user's.</summary>
        Action = User,
        Site = 17,

        // Names the 007 settings DALs give the same levels.
        USER = User,
        DOMAIN = Domain,
        /// <summary>The settings of the database: the domain's.</summary>
        DataBase = Domain,
        GLOBAL = Global,
        NONE = None,
        Labor = User,
        Clients = User,
        Farm = User,
        ThirdUser = User,
        Exploitation = User,
        ThirdId = User,
        ClientLevel = User,
        /// <summary>"Job -> domaine Lanlavik": the publisher's level.</summary>
        Job = Lanlavik,
        LANLAVIK_DOMAIN = Lanlavik,
        // Levels asked by callers that want the settings in force for the caller: the user's, falling back to the
        // domain's and the publisher's.
        Session = User,
        Service = User,
        Region = User,
        NotContextual = User,
        PVCluster = Lanlavik,
        Account = User,
        Profile = User,
        Primary = Domain,
        backoffice = 18,
        globalRule = 19,
        computingRule = 20,
        // Names the device sync (007 Mobility) gives: the current third's default filter (Activity, Context) and the
        // map settings, read from the domain's row whatever the level (DeclarantFarm, FarmGroup).
        Activity = User,
        Context = User,
        DeclarantFarm = Domain,
        FarmGroup = Domain,
        // The levels the action services read the action domain settings at: the domain's.
        ConnectId = Domain,
        Unit = Domain,
        // Names the customer migration, the plot generation, the plot map load and the device sync trace give: the
        // current third's (ThirdParty, UserCompany) or the domain's row (CompanyDomain, BasicConceptSettings for the map
        // settings, GroupSetter for a debug parameter switched for the whole domain).
        ThirdParty = User,
        UserCompany = User,
        CompanyDomain = Domain,
        BasicConceptSettings = Domain,
        GroupSetter = Domain,
        /// <summary>The import's names: the user level, and the level of an import/export task's own settings (number chosen).</summary>
        user = User,
        IE = 21,
        /// <summary>The import's settings in force (the user's, falling back to the domain's and the publisher's).</summary>
        Full = User,
        /// <summary>The level of the raster import parameter's own settings, keyed by the parameter as an import task's are.</summary>
        Parameter = IE,
        /// <summary>The plot loader's name: the settings in force for the user.</summary>
        Production = User,
        /// <summary>The plot generation saves its settings for the user (the farm and year it generates on are in them).</summary>
        FarmYear = User,
        /// <summary>The plot synthesis settings of the current account ("compte général"): the third's row, else the shared one.</summary>
        General = User,
        // Names the printing screens and the settings screens give (008 Printing, Settings): the settings in force for the
        // user, which the printing settings DALs read from the user's row (the customer's), else the domain's.
        /// <summary>The level a printing form opens its read-only default filter at, and reads a document's print settings at.</summary>
        AgroAssociation = User,
        ByUser = User,
        Campaign = User,
        ClientFarm = User,
        Common = User,
        Company = User,
        DebugTesting = User,
        Document = User,
        Enterprise = User,
        Farms = User,
        Future = User,
        GlobalFilter = User,
        Input = User,
        MySelf = User,
        Personal = User,
        Plot = User,
        PrintingFilter = User,
        PVApplication = User,
        Register = User,
        Report = User,
        Sector = User,
        Station = User,
        Task = User,
        Tenant = User,
        /// <summary>The default filter module's own level when none is given: the user's.</summary>
        Local = User,
        /// <summary>The plot generation's name of the level it saves the default filter it switched to at: the module's own, the user's.</summary>
        Module = Local,
        /// <summary>An asynchronous group print reads its printing settings from the domain's row.</summary>
        Base = Domain,
        /// <summary>The settings mode of an administrator editing the default filter given to the users (number chosen).</summary>
        FromAdmin = 22,
        // Names the supply, fertilizing and economic screens use; numbers chosen past the others.
        OtherApplicationContext = 25,
        Technical = 23,
        UserProfil = 24,
        All = 26,
        // Names the List, Third, Analysis, Equipment, Right, Characteristic and Harvest screens give (aliases of the values
        // they mean, or numbers chosen past the others)
        Category = 27,
        /// <summary>The settings shared by the connected users (the plot screen's action filter: the number past the others).</summary>
        ConnectedShared = 28,
        /// <summary>The level of the debug parameters the synchronisation launcher reads (the number past the others).</summary>
        SyncLauncherUI = 29
    }
}
