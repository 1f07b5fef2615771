using System;
using System.IO;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.Diagnostics;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Upgrade
{
    /// <summary>
    /// Étapes de la mise à jour de la base lancées sans retour. Chacune écrit son état dans la propriété étendue IsUpgraded
    /// de la base, que le client suit par UpgradeDatabaseService : "BU" pendant la sauvegarde, "0" pendant la mise à jour,
    /// "-1" (sauvegarde) ou "1" (mise à jour) après un échec ; la propriété effacée quand l'étape a réussi.
    /// </summary>
    public class UpgradeDatabaseOneWayService : ServiceBase, IUpgradeDatabaseOneWayService
    {
        /// <summary>
        /// Restaure la base courante depuis la sauvegarde prise à sa version avant sa mise à jour, puis efface son état (la
        /// base restaurée porte "BU", écrit avant sa sauvegarde). Un échec est tracé ; l'état reste.
        /// </summary>
        public void RestoreDatabase()
        {
            string dataSource;
            string databaseName;
            using (ConnectBase connect = DalHelper.CreateConnectBaseWithAdminRight())
            {
                dataSource = connect.CurrentConnection.DataSource;
                databaseName = connect.CurrentConnection.Database;
            }

            try
            {
                Trace.WriteLine("Début de la restauration de la base " + databaseName, TraceLevel.Info);
                SqlHelper sqlHelper = new SqlHelper(dataSource);
                string backupFileName = UpgradeDatabaseLongService.GetBackupFileName(databaseName, UpgradeDatabaseDalService.GetDatabaseVersion().Value);
                sqlHelper.RestoreDatabase(databaseName, Path.Combine(UpgradeDatabaseLongService.GetBackupPath(sqlHelper), backupFileName));
                UpgradeDatabaseDalService.UpdateIsUpgradedProperty(dataSource, databaseName, null);
                Trace.WriteLine("Restauration de la base " + databaseName + " réussie", TraceLevel.Info);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Echec de la restauration de la base " + databaseName + " : " + ex.Message, TraceLevel.Info);
            }
        }

        /// <summary>
        /// Sauvegarde la base avant sa mise à jour : "BU" pendant la sauvegarde (la sauvegarde le porte), la propriété effacée
        /// quand elle a réussi, "-1" sinon.
        /// </summary>
        public void BackupDatabase(string dataSource, string databaseName, string databaseVersion)
        {
            BusinessResult businessResult = new BusinessResult();
            try
            {
                businessResult.Merge(UpgradeDatabaseDalService.UpdateIsUpgradedProperty(dataSource, databaseName, "BU"));
                if (businessResult.IsSuccess)
                {
                    UpgradeDatabaseLongService.Backup(dataSource, databaseName, databaseVersion);
                }
            }
            catch (Exception ex)
            {
                businessResult.AddError(0, ex.Message);
            }

            if (!businessResult.IsSuccess)
            {
                Trace.WriteLine("Echec de la sauvegarde de la base " + databaseName + " : " + businessResult.GetAllViolationMessages(), TraceLevel.Info);
            }

            UpgradeDatabaseDalService.UpdateIsUpgradedProperty(dataSource, databaseName, businessResult.IsSuccess ? null : "-1");
        }

        /// <summary>
        /// Met la base à la version de l'application : "0" pendant la mise à jour, "1" après un échec (la base est à
        /// restaurer). La conversion d'une version de la base à l'autre passe par les scripts de mise à jour de chaque
        /// version, que les sources ne contiennent pas : la mise à jour s'arrête en échec, la base gardant sa version.
        /// </summary>
        public void UpgradeDatabase(string dataSource, string databaseName, Version applicationVersion, OrganismMobilityMode organismMobilityMode)
        {
            Trace.WriteLine("Début de la mise à jour de la base " + databaseName + " vers la version " + applicationVersion, TraceLevel.Info);
            UpgradeDatabaseDalService.UpdateIsUpgradedProperty(dataSource, databaseName, "0");
            Trace.WriteLine("Echec de la mise à jour de la base " + databaseName + " : aucun script de conversion vers la version " + applicationVersion, TraceLevel.Info);
            UpgradeDatabaseDalService.UpdateIsUpgradedProperty(dataSource, databaseName, "1");
        }
    }
}
