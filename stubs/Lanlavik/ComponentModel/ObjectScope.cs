// Stand-in for the maker's framework enum Lanlavik.ComponentModel.ObjectScope: how long an object described by an
// ObjectDescription lives.
namespace Lanlavik.ComponentModel
{
    public enum ObjectScope
    {
        /// <summary>One object per context owner.</summary>
        Context = 0,
        /// <summary>One object per startup manager (a context owner of the start).</summary>
        StartupManager = 1,
        /// <summary>One object for the whole application.</summary>
        Application = 2,
        /// <summary>One object for the user's session (the application, on a client).</summary>
        Session = 3,
        /// <summary>One object for the whole application, shared by all its owners.</summary>
        Global = 4,
        /// <summary>One object per view (per context owner).</summary>
        View = 5,
        /// <summary>One object per context owner.</summary>
        Local = 6,
        /// <summary>One object per context owner.</summary>
        Instance = 7,
        /// <summary>One object per module (per context owner).</summary>
        Module = 8,
        /// <summary>One object per view (per context owner).</summary>
        PerViewScope = 9,
        /// <summary>One object for the workstation (the application).</summary>
        Workstation = 10,

        // The other names the code gives these scopes: one object for the whole application,
        Client = Application,
        Singleton = Application,
        Process = Application,
        Static = Application,
        GlobalInstance = Application,
        SessionSingleton = Application,
        ApplicationScope = Application,
        ApplicationContext = Application,
        Perpetual = Application,
        LocalApplication = Application,
        Main = Application,
        Shared = Application,
        Public = Application,
        Domain = Application,
        AllDataBase = Application,
        singleton = Application,
        Unique = Application,
        UIApplication = Application,
        Type = Application,
        StatelessClient = Application,
        SolutionExecution = Application,
        SingleInstance = Application,
        Shell = Application,
        RootSessionOrAppDomain = Application,
        PerApp = Application,
        Program = Application,
        Kernel = Application,
        LifeTime = Application,
        GlobalSingleton = Application,
        Database = Application,
        AppInstance = Application,
        ApplicationParameter = Application,
        Locale = Application,
        EngineClient = Application,
        Service = Application,
        Project = Application,
        // and one object per context owner.
        Transient = Context,
        MultiInstanceBySessionAndUIContext = Context,
        PerContextScope = Context,
        ElementSession = Context,
        ObjectProvider = Context,
        Execution = Context,
        Entity = Context,
        Dynamic = Context,
        Current = Context,
        Business = Context,
        Task = Context,
        Request = Context,
        PublicIndividual = Context,
        Private = Context,
        PerCascade = Context,
        MultiContext = Context,
        Master = Context,
        Map = Context,
        LocalObject = Context,
        Isolated = Context,
        Isolate = Context,
        InstanceUIModule = Context,
        DataSource = Context,
        DataProvider = Context,
        ConvertedOnly = Context,
        ContextControlled = Context,
        Children = Context,
        Caching = Context,
        BusinessObjectBusinessLayer = Context,
        UI = Context
    }
}
