using System;
using System.Linq;
using System.Threading.Tasks;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Spotifarm;
using Lanlavik.Progiciel;
using Lanlavik.Progiciel.Data.Authentication;
using Lanlavik.PV.Core.Spotifarm.Authentification;
using ClientContext = Lanlavik.Progiciel.ServiceModel.ClientContext;
using Lanlavik.ServiceModel;
using IAuthenticationService = Lanlavik.Progiciel.Domain.IAuthenticationService;

namespace Lanlavik.PV.Core.Spotifarm
{
    /// <summary>
    /// Implémentation du gestionnaire de spotifarm (framework lanlavik.PV)
    /// </summary>
    public class SpotifarmManager
    {
        #region Fields
        /// <summary>
        /// Holds null when no Spotifarm account is stored. IsConfigured and RemoveConfiguration
        /// depend on that.
        /// </summary>
        private Account _account;
        #endregion

        #region Constructors

        public SpotifarmManager()
        {
            Client = new SpotifarmClient();
            // The stored account is loaded synchronously while the manager is being built.
            var taskLoad = ServiceProviderHelper<IInputSpotifarmService>.Instance.Load();
            _account = taskLoad.Value;
        }

        #endregion Constructors

        #region Properties
        public SpotifarmClient Client { get; private set; }

        /// <summary>
        /// This reads _account without a null check, so it needs an account to be configured.
        /// </summary>
        public Guid? FarmGroupId => _account.FarmGroupId;

        #endregion Properties

        public bool IsConfigured => _account != null;

        public bool IsConnected => IsConfigured && Client.IsAuthenticated;

        #region Authentication
        /// <summary>
        /// Connecte l'utilisateur à Spotifarm si cela est possible, avec les informations en base
        /// Si l'utilisateur ne dispose pas d'un compte et que SpotiFarm reconnait l'utilisateur, affiche la fenetre de saisie
        /// </summary>
        public bool Connect()
        {
            // Paths that end in a dialog set this to true as soon as the dialog succeeds, without
            // waiting for the authentication task.
            var authenticate = false;
            if (!IsConfigured)
            {
                // With no stored account, a successful dialog saves a new one. The user may change
                // the email only in this case.
                if (!ShowAuthentDialog(PVContextManager.AuthenticatedUser.Email, true)) /* !!show dialog!! */
                {
                    return false;
                }
                /* ON démarre la tache maintenant que le formulaire de login a été fermé avec suceès.
                Si on fait avant, le login pert les log à cause du forzen/unfrozen des threads avec ZeroCode/OldSystem */
                var authentTask = TaskAsyncHelper.RunAsync(() => Authenticate());
                authenticate = true;
            }
            else
            {
                if (Client.IsAuthenticated)
                {
                    return true;
                }
                /* On tente de s'authentifier après */
                try
                {
                    // A silent attempt with the stored credentials comes first. A failure on that
                    // task ends Connect with false, and no dialog is shown.
                    if (TaskAsyncHelper.RunAsync(() => Authenticate()) == SpotifarmClient.AuthentResult.Success)
                    {
                        authenticate = true;
                    }
                }
                catch (AggregateException)
                {
                    return false;
                }
                if (!authenticate)
                {
                    // The stored login was rejected, so the dialog reopens on that login with the
                    // email locked.
                    if (!ShowAuthentDialog(_account.Login, false)) /* !!show dialog!! */
                    {
                        return false;
                    }
                    var authentTask = TaskAsyncHelper.RunAsync(() => Authenticate());
                    authenticate = true;
                }
            }
            // Session data is shared on every successful path except an already authenticated
            // client, which returns before reaching here.
            ShareUserDatas();
            return authenticate;
        }

        private void ShareUserDatas()
        {
            int domainId = ClientContextHelper.ClientContext.DomainId;
            IAuthenticationService authService = ServiceProviderHelper<IAuthenticationService>.Instance;
            // The secret is read and, if needed, generated under this fixed operation id for the
            // current domain.
            int operationId = 6003;

            string sharePass = string.Empty;
            var getSecretResult = authService.GetSecret(domainId, operationId);
            if (getSecretResult.IsSuccess)
            {
                // An empty stored secret causes a new one to be generated. If both steps fail, the
                // shared secret stays empty.
                if (getSecretResult.Value.IsNotNullOrEmpty())
                {
                    sharePass = AuthenticationHelper.DecryptSecret(getSecretResult.Value, domainId, RadicalApplication.LanlavikPV);
                }
                else
                {
                    getSecretResult = authService.GenerateSecret(domainId, RadicalApplication.LanlavikPV, operationId);
                    if (getSecretResult.IsSuccess && getSecretResult.Value.IsNotNullOrEmpty())
                    {
                        sharePass = AuthenticationHelper.DecryptSecret(getSecretResult.Value, domainId, RadicalApplication.LanlavikPV);
                    }
                }
            }

            var userDatas = new DatasConnection
            {
                ClientId = ClientContextHelper.ClientContext.ClientId,
                DataSetLabel = ClientContextHelper.ClientContext.DataSetLabel,
                DomainId = ClientContextHelper.ClientContext.DomainId,
                FarmGroupId = FarmGroupId,
                UserLogin = ClientContextHelper.ClientContext.AuthenticatedUser.Login,
                PartnerSecret = sharePass
            };
            Client.ShareUserDatas(userDatas);
        }

        /// <summary>
        /// Détruit le compte de l'utilisateur en base, ainsi que la connexion à SpotiFarm
        /// </summary>
        public void RemoveConfiguration()
        {
            if (!IsConfigured) return;

            // Order matters: the client disconnects, then the stored account is deleted, and only
            // then is the in-memory copy cleared so IsConfigured turns false.
            Client.Disconnect();
            ServiceProviderHelper<IInputSpotifarmService>.Instance.DeleteUserAccount();
            _account = null;
        }

        /// <summary>
        /// Créé une tache pour authetifier le compte de la base sur Spotifarm.
        /// </summary>
        private Task<SpotifarmClient.AuthentResult> Authenticate()
        {
            var encoder = new AESEncodingHelper();
            // The account stores the password encrypted. It is decrypted only to pass it to the
            // client.
            var password = encoder.DecryptString(_account.Password);   // password stored Encrypted in the database
            return Client.Authenticate(_account.Login, password, ClientContext.Current.DomainId, _account.FarmGroupId);
        }

        /// <summary>
        /// Ouvre la fenetre de saisie d'un compte Spotifarm. Le compte créé est retourné via le module de AuthentForm
        /// </summary>
        private bool ShowAuthentDialog(string email, bool canChangeEmail)
        {
            using (var inputForm = new AuthentForm())
            {
                inputForm.Module.Client = Client;
                inputForm.Module.LoginEnabled = canChangeEmail;

                inputForm.Module.Load(email);
                inputForm.ShowDialog();

                // Success is judged by the client's authentication state, not by how the dialog
                // closed.
                if (!Client.IsAuthenticated)
                {
                    return false;
                }
                var farmGroupId = GetFarmGroupId();
                // The new account replaces any previous one before it is saved. The password is
                // encrypted before storage.
                _account = new Account
                {
                    Login = inputForm.Module.CurrentItem.Login,
                    Password = new AESEncodingHelper().EncryptToString(inputForm.Module.CurrentItem.Password),  // store in database using Encryption
                    FarmGroupId = farmGroupId
                };
                var bResult = ServiceProviderHelper<IInputSpotifarmService>.Instance.Save(_account);
                inputForm.Module.CheckBusinessResult(bResult);
                return true;
            }
        }

        #endregion Authentication

        #region Access To Spotifarm

        /// <summary>
        /// retourne la valeur de FarmGroupId : aucune pour les agriculteurs, sinon le premier groupe du filtre par défaut
        /// </summary>
        public static Guid? GetFarmGroupId()
        {
            // Farmers get no farm group. Other users get the first group of the default filter, or
            // null if that filter lists none.
            if (PVContextManager.GetThirdUserKind() == ThirdUserKind.Farmer)
                return null;

            var coopFilterSettings = PVContextManager.DefaultFilterSettings;
            return coopFilterSettings.FarmGroupIds.FirstOrDefault();
        }
        #endregion

    }
}
