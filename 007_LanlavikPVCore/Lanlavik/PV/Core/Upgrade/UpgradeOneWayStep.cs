namespace Lanlavik.PV.Core.Upgrade
{
    /// <summary>
    /// Étapes de la mise à jour de la base lancées en appel sans retour (one way), dont le client attend la fin.
    /// </summary>
    public enum UpgradeOneWayStep
    {
        Backup,
        Upgrade,
        FertiUpgrade
    }
}
