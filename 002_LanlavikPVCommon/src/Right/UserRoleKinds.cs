namespace Lanlavik.PV.Common.Right
{
    /// <summary>Roles of a user, as flags.</summary>
    [System.Flags]
    public enum UserRoleKinds
    {
        None = 0,
        Undefined = 1,
        Super = 2,
        ChefExploitation = 4,
        Collaborateur = 8,
        ThirdFarm = 16,
        ExternalUser = 32,
        InternalUser = 64,
        Farm = 128,
        Company = 256,
        FarmGroup = 512,
        /// <summary>A role the initialisation gives to users (the administrator, the driver...); numbers chosen.</summary>
        Assigned = 1024,
        /// <summary>A role the initialisation creates with no user.</summary>
        NotAssigned = 2048,
        Exploitation = 4096,
        // Names the List, Third, Analysis, Equipment, Right, Characteristic and Harvest screens give (aliases of the values
        // they mean, or numbers chosen past the others)
        Admin = Super,
        Administrator = Super,
        AllRoleKinds = 16384,
        Extender = 8192,
        Owner = ChefExploitation,
        /// <summary>The third user lookup's role kind of a producer (the company override it allows in Producer and Provider
        /// solutions); the next free bit.</summary>
        Producer = 32768
    }
}
