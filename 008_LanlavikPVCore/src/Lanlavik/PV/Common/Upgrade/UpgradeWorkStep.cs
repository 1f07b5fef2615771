namespace Lanlavik.PV.Common.Upgrade
{
    /// <summary>The step of the database upgrade the upgrade worker runs in the background.</summary>
    public enum UpgradeWorkStep
    {
        BackupDatabase = 0,
        LaunchUpgradeDatabase = 1,
        LaunchFertiUpgrade = 2,
        RestoreDatabase = 3
    }
}
