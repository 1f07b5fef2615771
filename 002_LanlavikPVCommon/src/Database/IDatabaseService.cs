using Lanlavik.Data;

namespace Lanlavik.PV.Common.Database
{
    /// <summary>Contract of the database service: existence checks, deletion and zipped sync backups of the databases.</summary>
    public interface IDatabaseService
    {
        void DeleteDB(string dbName);

        void DeleteDefaultDB();

        bool DBExists(string dbName);

        bool DefaultDBExists();

        BusinessResult CreateSyncBackup(string backupFileNameSuffix, bool deleteOldSyncBackups);
    }
}
