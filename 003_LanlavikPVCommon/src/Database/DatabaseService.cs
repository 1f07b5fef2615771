/*
 * Manages the domain's database: deleting it or checking it exists by name through SqlHelper, with
 * "PV_<DomainId>" as the default name, and making sync backups. CreateSyncBackup reads the server
 * and database names from an admin connection, finds or creates the backup directory and runs the
 * backup. On success it starts a background task that zips the first backup file and, if asked,
 * prunes older zips, so the method returns before the zip exists. The backup file name pattern and
 * the pruning search pattern must stay in step, since pruning finds the zips by
 * "<database>_<suffix>_*.zip".
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.IO.Ionic.Zip;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.Progiciel.Data;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.ServiceModel;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Common.Database
{
    public class DatabaseService : ServiceBase, IDatabaseService
    {
        public void DeleteDB(string dbName)
        {
            SqlHelper sqlHelper = new SqlHelper();
            sqlHelper.DeleteBase(dbName);
        }

        public void DeleteDefaultDB()
        {
            string dbName = GetDefaultDBName();
            DeleteDB(dbName);
        }

        public bool DBExists(string dbName)
        {
            SqlHelper sqlHelper = new SqlHelper();
            return sqlHelper.ExistBase(dbName);
        }
        public bool DefaultDBExists()
        {
            string dbName = GetDefaultDBName();
            return DBExists(dbName);
        }

        private static string GetDefaultDBName()
        {
            // E.g. a DomainId of 12 gives "PV_12".
            return string.Format(CultureInfo.InvariantCulture, "PV_{0}", ServiceContext.Current.DomainId);
        }

        public BusinessResult CreateSyncBackup(string backupFileNameSuffix, bool deleteOldSyncBackups)
        {
            BusinessResult br = new BusinessResult();
            string[] backupFiles = null;
            string databaseName = null;
            string databaseBackupPath = null;

            try
            {
                string databaseDataSource = null;
                // The admin connection is used only to read the server and database names and is
                // disposed before the backup runs.
                using (ConnectBase connect = DalHelper.CreateConnectBaseWithAdminRight())
                {
                    databaseDataSource = connect.CurrentConnection.DataSource;
                    databaseName = connect.CurrentConnection.Database;
                }
                if (string.IsNullOrEmpty(databaseDataSource) || string.IsNullOrEmpty(databaseName))
                {
                    br.Violations.Add(BusinessErrorKindsPV.Sync.Backup, BusinessViolationLevel.Error, "Sync.Message.BackupError");
                    return br;
                }

                //Sql
                SqlHelper sqlHelper = new SqlHelper(databaseDataSource);
                // The server's BackupDirectory setting is preferred; SqlHelper's own backup path,
                // made absolute, is used only when that setting is empty.
                databaseBackupPath = sqlHelper.GetParameter("BackupDirectory");
                if (databaseBackupPath.IsNullOrEmpty())
                {
                    databaseBackupPath = Path.GetFullPath(sqlHelper.DatabaseDirectoryBackupPath);
                }

                if (!sqlHelper.ExistDirectory(databaseBackupPath))
                {
                    sqlHelper.CreateDirectory(databaseBackupPath);
                    System.Threading.Thread.Sleep(1000);
                }

                // Gives names such as "<database>_<suffix>_<timestamp>.<extension>", which
                // DeleteOldSyncBackupZips later matches once they are zipped.
                backupFiles = sqlHelper.BackupDatabase(databaseName, databaseBackupPath, "{DatabaseName}_" + backupFileNameSuffix + "_{Year}{Month}{Day}{Hour}{Minute}{Second}.{FileExtension}");


                if ((backupFiles == null) || (backupFiles.Length == 0))
                {
                    br.Violations.Add(BusinessErrorKindsPV.Sync.Backup, BusinessViolationLevel.Error, "Sync.Message.BackupError");
                }
            }
            catch (SqlException)
            {
                br.Violations.Add(BusinessErrorKindsPV.Sync.Backup, BusinessViolationLevel.Error, "Sync.Message.BackupError");
                // A leftover backup file is deleted only when exactly one file was reported and it
                // exists on disk.
                if ((backupFiles != null) && ((backupFiles.Length == 1) && (File.Exists(backupFiles[0]))))
                {
                    File.Delete(backupFiles[0]);
                }
            }
            catch (SqlHelperException)
            {
                br.Violations.Add(BusinessErrorKindsPV.Sync.Backup, BusinessViolationLevel.Error, "Sync.Message.BackupError");
                if ((backupFiles != null) && ((backupFiles.Length == 1) && (File.Exists(backupFiles[0]))))
                {
                    File.Delete(backupFiles[0]);
                }
            }

            if (br.IsSuccess)
            {
                // The task is not awaited and only backupFiles[0] is zipped, so any later file in
                // the array stays as it is.
                System.Threading.Tasks.Task.Run(() =>
                {
                    CreateSyncBackupZip(backupFiles[0]); // Génère le zip dans un thread secondaire
                    if (deleteOldSyncBackups) {
                        DeleteOldSyncBackupZips(databaseBackupPath, databaseName, backupFileNameSuffix); // Supprime les anciens zips dans le thread secondaire 
                    }
                });
            }

            return br;
        }

        /// <summary>
        /// Number of newest sync zips kept per database and suffix by DeleteOldSyncBackupZips.
        /// </summary>
        private const int _backupCountMax = 4;
        private static void CreateSyncBackupZip(string backupFile)
        {
            // Every ".bak" in the path is replaced, e.g. "D_S_t.bak" gives "D_S_t.zip".
            string backupFileZip = backupFile.Replace(".bak", ".zip");
            bool zipSaved = false;
            try
            {
                if (File.Exists(backupFile))
                {
                    using (ZipFile zipFile = new ZipFile(backupFileZip))
                    {
                        // Zip64 is forced so archives of large backups can still be saved.
                        zipFile.UseZip64WhenSaving = Zip64Option.Always;
                        // An empty directory path puts the backup at the root of the archive.
                        zipFile.AddFile(backupFile, string.Empty);
                        zipFile.Save();
                        zipSaved = true;
                        File.Delete(backupFile);
                    }
                }
            }
            catch (BadStateException) // Erreur lors du zip de sauvegarde
            {
                // On failure any partial zip is removed and the raw backup is renamed to the zip
                // name, so the file still matches the pruning pattern even though it is not a zip
                // archive.
                if (File.Exists(backupFileZip))
                {
                    File.Delete(backupFileZip);
                }
                if (File.Exists(backupFile))
                {
                    File.Move(backupFile, backupFileZip);
                }
            }
            catch (OverflowException) // Gros fichier, on zip pas (si on zip, on a une erreur taille dans le futur) 
            {
                if (File.Exists(backupFileZip))
                {
                    File.Delete(backupFileZip);
                }
                if (File.Exists(backupFile))
                {
                    File.Move(backupFile, backupFileZip);
                }
            }
            catch (IOException) // Erreur système IO ou fichiers dans le thread secondaire
            {
                if (File.Exists(backupFileZip))
                {
                    File.Delete(backupFileZip);
                }
                if (File.Exists(backupFile))
                {
                    File.Move(backupFile, backupFileZip);
                }
            }
            finally
            {
                // A leftover .bak is removed only once the zip was saved, so it is never the only
                // copy.
                if (zipSaved && File.Exists(backupFile))
                {
                    File.Delete(backupFile);
                }
            }
        }

        private static void DeleteOldSyncBackupZips(string databaseBackupPath, string databaseName, string backupFileNameSuffix)
        {
            // Only files of this database and suffix in the top folder are counted.
            string[] backupFiles = Directory.GetFiles(databaseBackupPath, string.Format(CultureInfo.InvariantCulture, "{0}_{1}_*.zip", databaseName, backupFileNameSuffix), SearchOption.TopDirectoryOnly);
            if (backupFiles != null && backupFiles.Length > _backupCountMax)
            {
                // Sorting by creation time, oldest first, and taking the surplus keeps the newest
                // four, e.g. six zips lead to the two oldest being deleted.
                IEnumerable<string> backupFilesToDelete = backupFiles.OrderBy(item => new FileInfo(item).CreationTime).Take(backupFiles.Length - _backupCountMax);
                foreach (string backupFileToDelete in backupFilesToDelete)
                {
                    File.Delete(backupFileToDelete);
                }
            }
        }
    }
}
