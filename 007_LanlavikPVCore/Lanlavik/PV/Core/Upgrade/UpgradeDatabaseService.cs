using System;
using Lanlavik.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Upgrade
{
    /// <summary>
    /// Service de mise à jour de la base : version et état de la base, ce que le client peut lancer.
    /// L'état de la mise à jour est la propriété étendue IsUpgraded de la base ; les étapes l'écrivent :
    /// "BU" pendant la sauvegarde, "0" pendant la mise à jour, "2" pendant la mise à jour fumure (puis "3" réussie),
    /// "1" ou "-1" après un échec (la base est à restaurer) ; sans propriété, aucune mise à jour n'est en cours.
    /// </summary>
    public class UpgradeDatabaseService : ServiceBase, IUpgradeDatabaseService
    {
        private const string BackupRunningState = "BU";
        private const string UpgradeRunningState = "0";
        private const string FertiUpgradeRunningState = "2";
        private const string UpgradeFailedState = "1";
        private const string StepFailedState = "-1";

        /// <summary>
        /// Version de la base (propriété étendue Version du schéma PV) ; null quand elle ne se lit pas.
        /// </summary>
        public string GetDatabaseVersion()
        {
            return UpgradeDatabaseDalService.GetDatabaseVersion().Value;
        }

        /// <summary>
        /// Serveur, base, version de la base, domaine et droit administrateur de l'utilisateur courant.
        /// </summary>
        public UpgradeParams GetUpgradeParams()
        {
            return new UpgradeDatabaseDalService().GetUpgradeParams().Value;
        }

        /// <summary>
        /// État de la mise à jour (propriété IsUpgraded) ; null quand aucune n'est en cours ni n'a échoué.
        /// </summary>
        public string GetDatabaseState()
        {
            return UpgradeDatabaseDalService.GetIsUpgradedPropertyValue();
        }

        /// <summary>
        /// 0 : la base est à la version de l'application (ou plus récente), rien à faire ;
        /// 2 : une autre base est en cours de mise à jour sur le serveur, la mise à jour attend ;
        /// 1 : la base est à mettre à jour.
        /// </summary>
        public int CanUpgradeDatabase(Version applicationVersion)
        {
            string databaseVersion = GetDatabaseVersion();
            if (!string.IsNullOrEmpty(databaseVersion) && VersionUtils.Compare(new Version(databaseVersion), applicationVersion) >= 0)
            {
                return 0;
            }

            using (ConnectBase connect = DalHelper.CreateConnectBaseWithAdminRight())
            {
                BusinessResult<bool> otherUpgrading = UpgradeDatabaseDalService.IsThereAnyOtherDatabaseUpgrading(connect);
                return otherUpgrading.IsSuccess && otherUpgrading.Value ? 2 : 1;
            }
        }

        /// <summary>
        /// La restauration est finie quand la base ne porte plus l'état d'une mise à jour (ou seulement celui de la sauvegarde).
        /// </summary>
        public bool IsRestoreDatabaseFinished()
        {
            string state = GetDatabaseState();
            return state == null || state == BackupRunningState;
        }

        public bool NeedFertiUpgrade(string dataSource, string databaseName)
        {
            return UpgradeDatabaseDalService.NeedFertiUpgrade(dataSource, databaseName);
        }

        /// <summary>
        /// Vrai tant que la base porte l'état « en cours » de l'étape ; à la fin, isOneWayStepOk dit si l'étape a réussi
        /// (la base ne porte pas l'état d'un échec).
        /// </summary>
        public bool IsOneWayStepRunning(UpgradeOneWayStep step, out bool isOneWayStepOk)
        {
            string state = GetDatabaseState();
            string runningState = step == UpgradeOneWayStep.Backup ? BackupRunningState
                : step == UpgradeOneWayStep.Upgrade ? UpgradeRunningState
                : FertiUpgradeRunningState;
            bool isRunning = state == runningState;
            isOneWayStepOk = !isRunning && state != UpgradeFailedState && state != StepFailedState;
            return isRunning;
        }

        /// <summary>
        /// Efface l'état de la mise à jour (propriété IsUpgraded).
        /// </summary>
        public void DeleteIsUpgradeProperty()
        {
            UpgradeDatabaseDalService.DeleteIsUpgradedProperty();
        }
    }
}
