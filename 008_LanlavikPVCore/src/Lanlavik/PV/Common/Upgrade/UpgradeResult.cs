namespace Lanlavik.PV.Common.Upgrade
{
    /// <summary>
    /// The outcome of the upgrade of the user's database and of each of its steps (backup, upgrade, ferti upgrade, restore),
    /// as the upgrade form reports it.
    /// </summary>
    public enum UpgradeResult
    {
        Succeded = 0,
        /// <summary>The user is an administrator: the upgrade is left to him.</summary>
        Admin = 1,
        NoNeedToUpgrade = 2,
        /// <summary>The user chose not to upgrade.</summary>
        UsedDecisionNoUpgrade = 3,
        CanNotUpgradeDatabase = 4,
        CannotContinue = 5,
        DatabaseStillUsed = 6,
        BackupFailed = 7,
        UpgradeFailed = 8,
        FertiUpgradeFailed = 9,
        RestoreFailed = 10,
        BackupDatabaseSucceeded = 11,
        BackupDatabaseFailed = 12,
        UpgradeDatabaseSucceeded = 13,
        UpgradeDatabaseFailed = 14,
        RestoreDatabaseSucceeded = 15,
        RestoreDatabaseFailed = 16
    }
}
