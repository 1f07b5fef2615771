using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.IO;
using Lanlavik.PV.APISoapAdapter;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.KeyVault;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.UserDirectory;
using Lanlavik.PV.Common.Wanaka;
using Lanlavik.PV.Core.Initialization;
using Lanlavik.PV.Core.TaskScheduling;
using Lanlavik.PV.Core.Upgrade;
using Lanlavik.Progiciel.Data.Authentication;
using Lanlavik.Progiciel.Data.Domain;
using Lanlavik.Progiciel.Data.Licence;
using Lanlavik.Progiciel.Data.Licence.CheckVolumes;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.Progiciel.Task;

namespace Lanlavik.PV.Core
{
    public class PVServiceApplication : ServiceApplication
    {
        private IUserMaintenanceConfiguration _pvUserMaintenanceConfiguration;
        private string[] _userMaintenanceTeamsGroupIds;

        public override UserDirectoryBase CustomUserDirectory =>
            new PVUserDirectoryService();

        public override DataBaseCreationMode ApplicationDataBaseCreationMode => DataBaseCreationMode.StandardDataBase;

        public override DataBaseFiles GetApplicationDataBaseReferenceFiles(DataBaseCreationContext dbCreationContext)
        {
            // The standard database name depends on the licence's country and language, so both
            // file names below share that base name.
            var availableDatabaseName = PVDomainHelperService.GetAvailableStandardDatabaseName(dbCreationContext.Licence.Country, dbCreationContext.Licence.Language);
            return new DataBaseFiles
            {
                DataFileName = string.Format(CultureInfo.InvariantCulture, "{0}.mdf", availableDatabaseName),
                LogFileName = string.Format(CultureInfo.InvariantCulture, "{0}_log.ldf", availableDatabaseName)
            };
        }

        public override bool IsApplicationDomainInitialized(int domainId, out BusinessResult br)
        {
            br = new BusinessResult();
            // True only when the check itself succeeded and the domain exists; a failed check
            // returns false with its violations in br.
            return new InitializationService().CheckDomainExistence(out bool exist, out br) && exist;
        }

        /// <summary>
        /// Returns true when the domain is initialized and the user is in user consumption mode;
        /// otherwise requires the third-party user check to leave no violations.
        /// </summary>
        public override bool AfterAuthentication(User authenticatedUser, out BusinessResult br)
        {
            bool initialized = false;
            initialized = this.IsApplicationDomainInitialized(authenticatedUser.Domain.Id, out br);

            if (!br.HasViolations())
            {
                // An uninitialized domain skips the consumption checks and is accepted as long as
                // the initialization check raised no violations.
                if (initialized)
                {
                    var consumptionMode = AuthenticationRuleService.GetUserConsumptionMode(authenticatedUser, null, out br);
                    if (consumptionMode == DataConsumptionModes.UserConsumptionMode)
                    {
                        // User consumption mode returns before the third-party check, even if
                        // GetUserConsumptionMode reported violations in br.
                        return true;
                    }
                    AuthenticationRuleService.CheckThirdUserExist(authenticatedUser, null, out br);
                }

                if (!br.HasViolations())
                {
                    return true;
                }
            }

            return false;
        }

        public override string ExceptionLogInformation => (Lanlavik.ServiceModel.ServiceContextBase.Current != null && Lanlavik.ServiceModel.ServiceContextBase.Current.UserId != null) ? Lanlavik.ServiceModel.ServiceContextBase.Current.UserId : string.Empty;

        protected override void Start()
        {
            // The base start runs first so the provider registrations below replace the defaults
            // it sets up.
            base.Start();

            // Enregistrement du IServiceProvider spécifique pour la notion de TaskSheduling.
            TaskSchedulingApplicationProviderFactory.Instance.Register<PVTaskSchedulingApplicationProvider>();

            // Enregistrement du IServiceProvider spécifique pour la notion de tâche, override par rapport au RDP
            TaskApplicationProviderFactory.Instance.Register<PVTaskApplicationProvider>();

            // Enregistrement du IServiceProvider spécifique pour gerer les extended properties des bases de données
            DatabaseExtendedPropertiesProviderFactory.Instance.Register<DatabaseExtendedPropertiesService>();

            // Forcer le support SSL en TLS1.2
            System.Net.ServicePointManager.SecurityProtocol |= System.Net.SecurityProtocolType.Tls12;

            //Mise en place de la classe de vérification du volume des exploitations domaines (Incluant logique Licensing PV)
            CheckUsedVolumesBase.SetCheckUsedVolumeClass(typeof(CheckUsedVolumePV));
        }

        /// <summary>
        /// Retourne la liste du nom des librairies DLL à ignorer lors de la recherche du fichier de contrats.
        /// La recherche se base sur la présence des mots clefs suivant dans le nom des fichiers:
        ///  * Contract
        ///  * Service
        /// </summary>
        protected override System.Collections.ObjectModel.Collection<string> LibrariesWithoutContracts
        {
            get
            {
                var result = new System.Collections.ObjectModel.Collection<string>();

                // Scans the directory of the running assembly; any DLL whose name lacks "Contract"
                // or "Service" is excluded from the contract search. The match is case-sensitive.
                IEnumerable<string> files = Directory.GetFiles(PathUtils.GetCurrentAssemblyPath(), "*.dll").ToList();
                foreach (var file in files)
                {
                    string fileName = Path.GetFileName(file);
                    if (!(fileName.Contains("Contract") || fileName.Contains("Service")))
                    {
                        result.Add(fileName);
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Permet de récupérer la configuration de la maintenance
        /// </summary>
        /// <returns> Configuration de la maintenance </returns>
        public override IUserMaintenanceConfiguration GetUserMaintenanceConfiguration()
        {
            // Created lazily on first request and reused afterwards.
            return _pvUserMaintenanceConfiguration ??= new PVUserMaintenanceConfiguration();
        }

        /// <summary>
        /// Obtient l'identifiant de l'application Azure
        /// </summary>
        public override string ApplicationAzureClientId => Common.PVUserMaintenanceConfiguration.ApplicationAzureClientId;

        /// <summary>
        /// Obtient l'identifiant de l'application Azure pour les tests
        /// </summary>
        public override string ApplicationAzureClientIdForTest => Common.PVUserMaintenanceConfiguration.ApplicationAzureClientId;

        /// <summary>
        /// Read once from the key vault and cached; the secret is a semicolon-separated list, empty
        /// entries dropped and each id trimmed.
        /// </summary>
        public string[] UserMaintenanceTeamsGroupIds
        {
            get
            {
                if (_userMaintenanceTeamsGroupIds == null)
                {
                    var ids = KeyVaultProvider.Instance.GetSecret(KeyVaultConstants.MAINTENANCE_TEAM_IDS);
                    _userMaintenanceTeamsGroupIds = ids.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                }
                return _userMaintenanceTeamsGroupIds;
            }
        }

        /// <summary>
        /// Teste si l'identifiant de l'utilisateur est autorisé à se connecter à l'application pour gérer la maintenance
        /// </summary>
        public override BusinessResult<bool> IsUserAuthorizedForMaintenance(User user, string userLogin, IReadOnlyCollection<string> membersOf)
        {
            var res = new BusinessResult<bool>();

            // Authorized only with a non-empty login and at least one group in membersOf matching
            // a maintenance team id; otherwise Value stays at its default.
            if (!string.IsNullOrEmpty(userLogin) &&
                UserMaintenanceTeamsGroupIds.Any(id => membersOf.Contains(id)))
            {
                res.Value = true;
            }

            return res;
        }
    }
}
