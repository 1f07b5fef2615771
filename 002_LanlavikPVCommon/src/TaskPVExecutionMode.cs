namespace Lanlavik.PV.Common
{
    /// <summary>When a PV task runs on the client: never automatically, at logon, at logoff, or both.</summary>
    public enum TaskPVExecutionMode
    {
        None = 0,
        OnLogon = 1,
        OnLogoff = 2,
        OnLogonAndLogoff = 3,
        /// <summary>No mode stored at the level read: the setting of the level above applies.</summary>
        NOT_AUTHORIZED = None,
        /// <summary>After the task it follows has succeeded (the document tasks); number chosen.</summary>
        AfterSuccess = 4,
        /// <summary>Once at the first synchronisation, then at each launch (the referential tasks a new domain is given); number chosen.</summary>
        SynchronizationOnceAndAfterEachNextLaunch = 5,
        /// <summary>The import task run by the user (Manual) or by itself on its schedule (Automatic); numbers chosen.</summary>
        Manual = 6,
        Automatic = 7,
        Complete = 8,
        Continuous = 9,
        Local = 10,
        /// <summary>Run by the task queue without the user (Asynchronous) or by the user, waiting for it (Synchronous); numbers chosen.</summary>
        Asynchronous = 11,
        Synchronous = 12,
        /// <summary>The names the synchronisation settings screen gives: no synchronisation at logon or logoff (Device),
        /// at logon (Console), at logoff (Both), at both (BothWithLogOnSync).</summary>
        Device = None,
        Console = OnLogon,
        Both = OnLogoff,
        BothWithLogOnSync = OnLogonAndLogoff
    }
}
