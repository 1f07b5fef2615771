/*
 * Declares database upgrade queries: the version and the state as strings, the upgrade parameters,
 * an int answer for a given application Version, restore and one-way step status, and deletion of
 * the upgrade property.
 */
using System;

namespace Lanlavik.PV.Core.Upgrade
{
    /// <summary>
    /// Contrat du service UpgradeDatabaseService
    /// </summary>
    public interface IUpgradeDatabaseService
    {
        string GetDatabaseVersion();

        UpgradeParams GetUpgradeParams();

        string GetDatabaseState();

        int CanUpgradeDatabase(Version applicationVersion);

        bool IsRestoreDatabaseFinished();

        bool NeedFertiUpgrade(string dataSource, string databaseName);

        bool IsOneWayStepRunning(UpgradeOneWayStep step, out bool isOneWayStepOk);

        void DeleteIsUpgradeProperty();
    }
}
