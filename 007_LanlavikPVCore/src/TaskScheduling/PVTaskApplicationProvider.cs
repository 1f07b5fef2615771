/*
 * Decides whether a task may run against a database. The database-upgrade task is always allowed;
 * any other task is allowed only when the database version equals the application's maximum base
 * version.
 */
using System;
using Lanlavik.PV.Common;
using Lanlavik.Progiciel.Task;
using Lanlavik.ServiceModel.Configuration;

namespace Lanlavik.PV.Core.TaskScheduling
{
    public class PVTaskApplicationProvider : ITaskApplicationProvider
    {
        static Guid _upgradeDatabaseTaskId = new Guid("88F58932-ED3D-4DA0-A1DE-B06E91362DB5");

        public bool IsTaskCompatibleWithBase(int domainId, Guid taskId, string databaseVersionstring)
        {
            if (_upgradeDatabaseTaskId == taskId)
            {
                return true;
            }

            var databaseVersion = new Version(databaseVersionstring);
            var version = new Version(ConfigurationDeployment.ApplicationInformations.VersionBaseMax);
            return VersionUtils.IsEquals(databaseVersion, version);
        }
    }
}
