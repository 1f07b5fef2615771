using System;
using Lanlavik.PV.Common;

namespace Lanlavik.PV.Core.Upgrade
{
    /// <summary>
    /// Contrat des étapes de la mise à jour de la base lancées sans retour (one way) : le client en suit la fin
    /// par IUpgradeDatabaseService (IsOneWayStepRunning, IsRestoreDatabaseFinished). Implémenté par
    /// UpgradeDatabaseOneWayService.
    /// </summary>
    public interface IUpgradeDatabaseOneWayService
    {
        /// <summary>Restaure la base depuis sa dernière sauvegarde.</summary>
        void RestoreDatabase();

        /// <summary>Sauvegarde la base avant sa mise à jour.</summary>
        void BackupDatabase(string dataSource, string databaseName, string databaseVersion);

        /// <summary>Met la base à la version de l'application.</summary>
        void UpgradeDatabase(string dataSource, string databaseName, Version applicationVersion, OrganismMobilityMode organismMobilityMode);
    }
}
