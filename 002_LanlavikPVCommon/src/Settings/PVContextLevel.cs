namespace Lanlavik.PV.Common.Settings
{
    /// <summary>The level settings are read and written at.</summary>
    public enum PVContextLevel
    {
        Undefined = 0,
        /// <summary>Settings of the whole application.</summary>
        Global = 1,
        /// <summary>Settings of the organism.</summary>
        Organism = 2,
        /// <summary>Settings of the administrator's master data.</summary>
        AdministratorMData = 3,
        /// <summary>Settings of the user.</summary>
        User = 4,
        Collection = 5,
        Dossier = 6,
        Lanlavik = 7,
        /// <summary>No level: no settings were found at any level.</summary>
        None = 8,
        /// <summary>Settings of the domain.</summary>
        Domain = 9,
        /// <summary>Settings of a client (a third).</summary>
        Client = 10
    }
}
