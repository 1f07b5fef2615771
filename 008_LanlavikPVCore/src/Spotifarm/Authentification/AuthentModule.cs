/*
 * Checks an account's login and password against the remote client when its view is validated, and
 * exposes the outcome as bindable flags. The constructor subscribes to the Validating event of
 * AccountView.AccountViewInstance. Load must run first so that CurrentItem exists and is in edit
 * mode. Each validation then calls Client.Authenticate synchronously and updates IncorrectPassword
 * and LoginEnabled, which raise change notifications. The static properties derive a right and a
 * message from the current third user kind.
 */
using System;
using System.Threading.Tasks;

using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Spotifarm;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.Rights;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Spotifarm.Authentification
{
    public class AuthentModule : UIItemModule<Account, AccountView>
    {
        private bool _incorrectPassword;
        private bool _loginEnabled = true;

        public AuthentModule()
        {
            // Because the event belongs to a shared instance, the handler can be raised for views
            // that other code is editing.
            AccountView.AccountViewInstance.Validating += AccountViewInstance_Validating;
        }

        public static RightType SignupOverrideRightType 
        {
            get
            {
                // Enable only when the third user kind is FarmServiceContext, and Disable for any
                // other kind.
                return PVContextManager.GetThirdUserKind() == ThirdUserKind.FarmServiceContext ? RightType.Enable : RightType.Disable;
            }
        }

        public static RightType InverseSignupOverrideRightType
        {
            get
            {
                // Always the opposite of SignupOverrideRightType, so Enable there gives Disable
                // here.
                return SignupOverrideRightType == RightType.Disable ? RightType.Enable : RightType.Disable;
            }
        }

        public static string UseExistingAccountMessage
        {
            get
            {
                // Disable selects the UseExistingAccount text, and Enable selects the
                // UseExistingOrgaAccount text.
                return SignupOverrideRightType == RightType.Disable
                    ? ApplicationResources.Instance.GetString("Core.Spotifarm.Authentification.AuthentForm.UseExistingAccount")
                    : ApplicationResources.Instance.GetString("Core.Spotifarm.Authentification.AuthentForm.UseExistingOrgaAccount");
            }
        }

        public SpotifarmClient Client { get; set; }

        public void Load(string email)
        {
            // Each call replaces the previous entity, so any earlier login or password is dropped.
            // The new login is the given email and the password starts empty.
            this.CurrentEntity= new Account();
            this.CurrentItem.BeginEdit();

            this.CurrentItem.Login = email;
            this.CurrentItem.Password = string.Empty;
        }

        /// <summary>
        /// Gère la validation du compte Spotifarm.
        /// </summary>
        private void AccountViewInstance_Validating(object sender, EntityInstancePropertyValidatingEventArgs<Account, AccountView> e)
        {
            // Only the view edited by this module is validated here.
            if (!ReferenceEquals(e.EntityView, this.CurrentItem))
            {
                return;
            }
            // Checks stop at the first failure, so an empty login or password adds a single error
            // and never reaches the network call.
            if (StringHelper.IsNullOrEmpty(e.EntityView.Login))
            {
                e.BusinessResult.AddError(() => e.EntityView.Login, BusinessErrorKindsPV.FieldRef.InputFormat, "Core.Spotifarm.Creation.SpotifarmCreationForm.EmptyMail");
                return;
            }
            if (StringHelper.IsNullOrEmpty(e.EntityView.Password))
            {
                e.BusinessResult.AddError(() => e.EntityView.Password, BusinessErrorKindsPV.FieldRef.InputFormat, "Core.Spotifarm.Authentification.AuthentForm.IncorrectPassword");
                return;
            }

            var login = e.EntityView.Login;
            var pwd = e.EntityView.Password ?? string.Empty;

            // Nous utilisons Task.Run. En fonction du contexte applicatif, le run peut s'effectuer ou non en
            // dehors du thread UI.
            // Nous utilisons alors .Result pour attendre la fin du traitement.
            // Dans le cas d'un exécution en thread - UI., .result n'entraine pas de deadlock.
            Task<SpotifarmClient.AuthentResult> task = Task.Run(() => Client.Authenticate(login, pwd, 
                ClientContext.Current.DomainId,
                SpotifarmManager.GetFarmGroupId()));
            SpotifarmClient.AuthentResult result;
            try
            {
                // Result blocks until Authenticate finishes, and a failure inside it surfaces as
                // an AggregateException.
                result = task.Result;
            }
            catch (AggregateException)
            {
                // After a failed call, both flags go back to their defaults, so an earlier
                // wrong-password state stops disabling login. The error is attached to the whole
                // view rather than to one field.
                IncorrectPassword = false;
                LoginEnabled = true;
                e.BusinessResult.AddError(() => e.EntityView, BusinessErrorKindsPV.EntityRef.LoadingError, "Core.Spotifarm.Authentification.AuthentForm.NetworkError");
                return;
            } 

            switch (result)
            {
                case SpotifarmClient.AuthentResult.Success:
                    IncorrectPassword = false;
                    LoginEnabled = true;
                    break;
                case SpotifarmClient.AuthentResult.WrongLoginOrPassword:
                    // Wrong credentials mark the password as wrong and turn login off, with the
                    // error shown on the Password field.
                    IncorrectPassword = true;
                    LoginEnabled = false;
                    e.BusinessResult.AddError(() => e.EntityView.Password, BusinessErrorKindsPV.FieldRef.InputFormat, "Core.Spotifarm.Authentification.AuthentForm.IncorrectPassword");
                    break;
                case SpotifarmClient.AuthentResult.WrongUserCreationInfos:
                    // An unknown account turns login off but leaves IncorrectPassword false, with
                    // the error shown on the Login field.
                    IncorrectPassword = false;
                    LoginEnabled = false;
                    e.BusinessResult.AddError(() => e.EntityView.Login, BusinessErrorKindsPV.FieldRef.InputFormat, "Core.Spotifarm.Authentification.AuthentForm.UnknownAccount");
                    break;
                default:
                    // Any other AuthentResult value throws from inside the validation handler.
                    throw new NotImplementedException();
            }
        }

        public bool IncorrectPassword
        {
            get { return _incorrectPassword; }

            set
            {
                // Setting the current value raises nothing, so setting true twice in a row
                // notifies only once.
                if (value == _incorrectPassword) { return; }
                _incorrectPassword = value;
                RaisePropertyChanged("IncorrectPassword");
            }
        }

        public bool LoginEnabled
        {
            get { return _loginEnabled; }

            set
            {
                // As with IncorrectPassword, a notification is raised only when the value actually
                // changes.
                if (value == _loginEnabled) { return; }
                _loginEnabled = value;
                RaisePropertyChanged("LoginEnabled");
            }
        }
    }
}
