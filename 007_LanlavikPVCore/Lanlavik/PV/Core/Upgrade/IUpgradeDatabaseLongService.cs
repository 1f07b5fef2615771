namespace Lanlavik.PV.Core.Upgrade
{
    /// <summary>
    /// Contrat des étapes longues de la mise à jour de la base (la sauvegarde de la base géographique
    /// compagne). Implémenté par UpgradeDatabaseLongService.
    /// </summary>
    public interface IUpgradeDatabaseLongService
    {
        /// <summary>Sauvegarde la base avant sa mise à jour.</summary>
        void BackupDatabase(string dataSource, string databaseName, string databaseVersion);
    }
}
