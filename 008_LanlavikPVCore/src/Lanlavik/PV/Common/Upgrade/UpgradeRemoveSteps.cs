using System;

namespace Lanlavik.PV.Common.Upgrade
{
    /// <summary>The steps of the database upgrade left out (the command line's /UpgradeRemoveSteps=backup,ferti).</summary>
    [Flags]
    public enum UpgradeRemoveSteps
    {
        None = 0,
        /// <summary>No backup of the database before it is upgraded.</summary>
        Backup = 1,
        /// <summary>No upgrade of the fertilizing data after the database's.</summary>
        Ferti = 2
    }
}
