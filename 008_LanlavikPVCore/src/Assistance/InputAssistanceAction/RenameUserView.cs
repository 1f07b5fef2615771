using System.CodeDom.Compiler;
using System.Windows;
using Lanlavik.Data;
using Lanlavik.ComponentModel;
using Lanlavik.PV.Core.Assistance;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Resources;
using Lanlavik.PV.Common.Assistance;

namespace Lanlavik.PV.Core.Assistance.InputAssistanceAction
{
    /// <summary>
    /// Vue de saisie de l'assistance renommage d'utilisateur
    /// </summary>
    public class RenameUserView : EntityViewBase<RenameUser>
    {
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<RenameUser, RenameUserView> RenameUserViewInstance = new EntityInstanceProperty<RenameUser, RenameUserView>();

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<RenameUser, RenameUserView, string> CurrentLoginProperty = new EntityValueProperty<RenameUser, RenameUserView, string>("CurrentLogin");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<RenameUser, RenameUserView, string> CurrentUserLastNameProperty = new EntityValueProperty<RenameUser, RenameUserView, string>("CurrentUserLastName");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<RenameUser, RenameUserView, string> CurrentUserFirstNameProperty = new EntityValueProperty<RenameUser, RenameUserView, string>("CurrentUserFirstName");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<RenameUser, RenameUserView, string> NewLoginProperty = new EntityValueProperty<RenameUser, RenameUserView, string>("NewLogin");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<RenameUser, RenameUserView, string> NewUserLastNameProperty = new EntityValueProperty<RenameUser, RenameUserView, string>("NewUserLastName");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<RenameUser, RenameUserView, string> NewUserFirstNameProperty = new EntityValueProperty<RenameUser, RenameUserView, string>("NewUserFirstName");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string CurrentLogin
        {
            get { return GetValue<string>(CurrentLoginProperty); }
            set { SetValue<string>(CurrentLoginProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string CurrentUserLastName
        {
            get { return GetValue<string>(CurrentUserLastNameProperty); }
            set { SetValue<string>(CurrentUserLastNameProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string CurrentUserFirstName
        {
            get { return GetValue<string>(CurrentUserFirstNameProperty); }
            set { SetValue<string>(CurrentUserFirstNameProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string NewLogin
        {
            get { return GetValue<string>(NewLoginProperty); }
            set { SetValue<string>(NewLoginProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string NewUserLastName
        {
            get { return GetValue<string>(NewUserLastNameProperty); }
            set { SetValue<string>(NewUserLastNameProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string NewUserFirstName
        {
            get { return GetValue<string>(NewUserFirstNameProperty); }
            set { SetValue<string>(NewUserFirstNameProperty, value); }
        }

        /// <summary>
        /// exécuter
        /// </summary>
        /// <returns>résultat de l'opération</returns>
        public bool Execute()
        {
            if (!CheckBusinessResult(AssistanceActionRule.CheckUserData(UpdatingEntity)))
            {
                return false;
            }

            IInputAssistanceActionService inputAssistanceActionService = Module.InstanceOf<IInputAssistanceActionService>();

            // Confirmation message
            if (DialogBox.Confirm(ApplicationResources.Instance.GetString("Core.Assistance.Message.ConfirmUpdateUser", CurrentUserFirstName, CurrentUserLastName, CurrentLogin, NewUserFirstName, NewUserLastName, NewLogin)) != MessageBoxResult.OK)
            {
                return false;
            }
            // Le business est-il vérifié ?
            if (!CheckBusinessResult(inputAssistanceActionService.UpdateUser(UpdatingEntity)))
            {
                return false;
            }

            // Success message
            DialogBox.ShowInformation(ApplicationResources.Instance.GetString("Core.Assistance.Message.SuccessMessage"));

            return true;
        }

        /// <summary>
        /// Initialisation
        /// </summary>
        public void ResetData()
        {
            BeginEdit();
            NewLogin = null;
            NewUserFirstName = null;
            NewUserLastName = null;
        }
    }
}
