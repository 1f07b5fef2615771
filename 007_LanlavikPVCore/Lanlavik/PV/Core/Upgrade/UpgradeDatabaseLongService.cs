using System;
using System.IO;
using Lanlavik.Data.SqlClient;
using Lanlavik.Diagnostics;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Upgrade
{
    /// <summary>
    /// Étapes longues de la mise à jour de la base : la sauvegarde d'une base avant sa mise à jour (le client y sauvegarde
    /// la base géographique compagne ; UpgradeDatabaseOneWayService y passe pour la base elle-même). La sauvegarde est le
    /// fichier {base}_{version}.bak du dossier de sauvegarde du serveur, d'où la base se restaure.
    /// </summary>
    public class UpgradeDatabaseLongService : ServiceBase, IUpgradeDatabaseLongService
    {
        /// <summary>
        /// Sauvegarde la base ; le client ne lit aucun retour : un échec est tracé.
        /// </summary>
        public void BackupDatabase(string dataSource, string databaseName, string databaseVersion)
        {
            try
            {
                Backup(dataSource, databaseName, databaseVersion);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Echec de la sauvegarde de la base " + databaseName + " : " + ex.Message, TraceLevel.Info);
            }
        }

        /// <summary>
        /// Sauvegarde la base dans son fichier de sauvegarde (le dossier créé au besoin).
        /// </summary>
        public static void Backup(string dataSource, string databaseName, string databaseVersion)
        {
            SqlHelper sqlHelper = new SqlHelper(dataSource);
            string backupPath = GetBackupPath(sqlHelper);
            if (!sqlHelper.ExistDirectory(backupPath))
            {
                sqlHelper.CreateDirectory(backupPath);
            }

            sqlHelper.BackupDatabase(databaseName, backupPath, GetBackupFileName(databaseName, databaseVersion));
        }

        /// <summary>
        /// Le dossier de sauvegarde du serveur (son paramètre BackupDirectory), sinon celui de SqlHelper.
        /// </summary>
        public static string GetBackupPath(SqlHelper sqlHelper)
        {
            string backupPath = sqlHelper.GetParameter("BackupDirectory");
            return string.IsNullOrEmpty(backupPath) ? Path.GetFullPath(sqlHelper.DatabaseDirectoryBackupPath) : backupPath;
        }

        /// <summary>
        /// Le fichier de la sauvegarde d'une base prise à une version : {base}_{version}.bak.
        /// </summary>
        public static string GetBackupFileName(string databaseName, string databaseVersion)
        {
            return databaseName + "_" + databaseVersion + ".bak";
        }
    }
}
