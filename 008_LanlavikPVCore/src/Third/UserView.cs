/*
 * Editable view over PVUser that exposes the user's fields and roles, plus view-only values for
 * password entry and homonym mapping. A static constructor attaches initialization and validation
 * handlers to the instance property and sets field length limits. When the view is initialized by
 * anything other than copying from an entity, a user who already has a password is marked as such
 * and shown a masked readable password. Validation checks required fields. For unmarked users it
 * also checks the password confirmation and, when no violations remain, copies the readable
 * password into Password. The override right type depends on whether Password is empty.
 */
using System;

using System.Windows.Input;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Core.Right;
using Lanlavik.PV.Common.Right;
using Lanlavik.ServiceModel;
using Lanlavik.Data;
using Lanlavik.PV.Common.UserDirectory;
using Lanlavik.ServiceModel.Configuration;

namespace Lanlavik.PV.Core.Third
{
    /// <summary>
    /// PVUser View
    /// </summary>
    public class UserView : EntityViewBase<PVUser>
    {
        #region Commands

        /// <summary>
        /// NewUserCommand
        /// </summary>
        public static RoutedCommand NewUserCommand = new RoutedCommand("NewUserCommand", typeof(UserView));

        /// <summary>
        /// AssociateHomonymousCommand
        /// </summary>
        public static RoutedCommand AssociateHomonymousCommand = new RoutedCommand("AssociateHomonymousCommand", typeof(UserView));

        /// <summary>
        /// Add Third and Farm Group Rights Command
        /// </summary>
        public static RoutedCommand AddThirdFarmGroupRightsCommand = new RoutedCommand("AddThirdFarmGroupRightsCommand", typeof(UserView));

        #endregion Commands

        #region Properties

        /// <summary>
        /// HomonymUserIdProperty
        /// </summary>
        public static ViewValueProperty<PVUser, UserView, Guid?> HomonymUserIdProperty = new ViewValueProperty<PVUser, UserView, Guid?>("HomonymUserId", ViewPropertyOptions.Notify);

        /// <summary>
        /// Indicates whether the user already had a password when the view was initialized.
        /// </summary>
        public static readonly ViewValueProperty<UserView, bool> IsPasswordSetOnNewUserProperty = new ViewValueProperty<UserView, bool>("IsPasswordSetOnNewUser", ViewPropertyOptions.Notify);

        /// <summary>
        /// ReadablePassword
        /// </summary>
        public static readonly ViewValueProperty<UserView, string> ReadablePasswordProperty = new ViewValueProperty<UserView, string>("ReadablePassword", string.Empty, ViewPropertyOptions.Notify);

        /// <summary>
        /// ConfirmedPassword
        /// </summary>
        public static readonly ViewValueProperty<UserView, string> ReadablePasswordConfirmationProperty = new ViewValueProperty<UserView, string>("ReadablePasswordConfirmation", ViewPropertyOptions.Notify);

        /// <summary>
        /// Holds the UserView instance.
        /// </summary>
        public static readonly EntityInstanceProperty<PVUser, UserView> UserViewInstance = new EntityInstanceProperty<PVUser, UserView>();

        /// <summary>
        /// Id
        /// </summary>
        public static readonly EntityValueProperty<PVUser, UserView, System.Guid> IdProperty = new EntityValueProperty<PVUser, UserView, System.Guid>("Id");

        /// <summary>
        /// IsAPIUser
        /// </summary>
        public static readonly EntityValueProperty<PVUser, UserView, bool> IsAPIUserProperty = new EntityValueProperty<PVUser, UserView, bool>("IsAPIUser");

        /// <summary>
        /// FirstName
        /// </summary>
        public static readonly EntityValueProperty<PVUser, UserView, string> FirstNameProperty = new EntityValueProperty<PVUser, UserView, string>("FirstName");

        /// <summary>
        /// LastName
        /// </summary>
        public static readonly EntityValueProperty<PVUser, UserView, string> LastNameProperty = new EntityValueProperty<PVUser, UserView, string>("LastName");

        /// <summary>
        /// Login
        /// </summary>
        public static readonly EntityValueProperty<PVUser, UserView, string> LoginProperty = new EntityValueProperty<PVUser, UserView, string>("Login");

        /// <summary>
        /// Password
        /// </summary>
        public static readonly EntityValueProperty<PVUser, UserView, string> PasswordProperty = new EntityValueProperty<PVUser, UserView, string>("Password");

        /// <summary>
        /// Email
        /// </summary>
        public static readonly EntityValueProperty<PVUser, UserView, string> EmailProperty = new EntityValueProperty<PVUser, UserView, string>("Email");

        /// <summary>
        /// IsRoot
        /// </summary>
        public static readonly EntityValueProperty<PVUser, UserView, bool> IsRootProperty = new EntityValueProperty<PVUser, UserView, bool>("IsRoot");

        /// <summary>
        /// Roles
        /// </summary>
        public static readonly EntityListProperty<PVUser, UserView, UserRole, UserRoleView> RolesProperty = new EntityListProperty<PVUser, UserView, UserRole, UserRoleView>("Roles");

        #region Accessors

        /// <summary>
        /// The Id to map the user onto
        /// </summary>
        public Guid? HomonymUserId
        {
            // Stored through HomonymUserIdProperty, which is declared with change notification.
            get { return GetValue<Guid?>(HomonymUserIdProperty); }
            set { SetValue(HomonymUserIdProperty, value); }
        }

        /// <summary>
        /// For "New User", there's a difference between create a new user to be, and create a
        /// new user to be logged in. This value tells, which one it is.
        /// </summary>
        public bool IsPasswordSetOnNewUser
        {
            // Written only by the Initialized handler and read by the Validating handler, which
            // uses it to decide whether the confirmation check and the password copy run.
            get { return GetValue(IsPasswordSetOnNewUserProperty); }
            set{ SetValue(IsPasswordSetOnNewUserProperty, value); }
        }

        /// <summary>
        /// Readable Password
        /// </summary>
        public string ReadablePassword
        {
            // Starts as an empty string. It holds the "******" mask for users who already had a
            // password, or the text typed for a new password.
            get { return GetValue(ReadablePasswordProperty); }
            set { SetValue(ReadablePasswordProperty, value); }
        }

        /// <summary>
        /// Readable Password confirmation
        /// </summary>
        public string ReadablePasswordConfirmation
        {
            // Passed together with ReadablePassword to the confirmation check during validation.
            get { return GetValue(ReadablePasswordConfirmationProperty); }
            set { SetValue(ReadablePasswordConfirmationProperty, value); }
        }

        #endregion Accessors

        #region OverridenRestrictions

        /// <summary>
        /// Gives a possibility to flash users with no password. When this property becomes true,
        /// these users gets overriden
        /// </summary>
        [DependOn("Password")]
        public Lanlavik.Rights.RightType UserPasswordOverrideRightType
        {
            get
            {
                // For example, a null or empty Password yields ManageWithoutOverrideRestriction,
                // and any non-empty value yields Manage; the DependOn attribute ties this value to
                // Password.
                return string.IsNullOrEmpty(this.Password) ? Lanlavik.Rights.RightType.ManageWithoutOverrideRestriction : Lanlavik.Rights.RightType.Manage;
            }
        }

        #endregion OverridenRestrictions

        #endregion Properties


        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        static UserView()
        {
            // The handlers are attached once per type in the static constructor, so they apply to
            // every UserView instance.
            UserViewInstance.Validating += new EventHandler<EntityInstancePropertyValidatingEventArgs<PVUser, UserView>>(UserViewInstance_Validating);
            UserViewInstance.Initialized += new EventHandler<EntityInstancePropertyInitializedEventArgs<PVUser, UserView>>(UserViewInstance_Initialized);

            // Length limits are login 90, password 30 and first and last names 50 each. They are
            // set on the entity properties, not on the readable password fields.
            LoginProperty.MaxLength = 90;
            PasswordProperty.MaxLength = 30;
            FirstNameProperty.MaxLength = 50;
            LastNameProperty.MaxLength = 50;
        }

        static void UserViewInstance_Initialized(object sender, EntityInstancePropertyInitializedEventArgs<PVUser, UserView> e)
        {
            // Copying from an entity exits here, leaving the flag and the readable password as
            // they were.
            if (e.Trigger == EntityInstancePropertyInitializedTrigger.SetFromEntity)
                return;
            // The flag is reset first, so it reflects only whether Password is set at this
            // initialization.
            e.EntityView.IsPasswordSetOnNewUser = false;

            if (!string.IsNullOrEmpty(e.EntityView.Password))
            {
                e.EntityView.IsPasswordSetOnNewUser = true;
                // Only a mask is placed in the readable field. Because the flag is now true,
                // validation never copies this mask into Password.
                e.EntityView.ReadablePassword = "******";
            }
        }

        static void UserViewInstance_Validating(object sender, EntityInstancePropertyValidatingEventArgs<PVUser, UserView> e)
        {
            var userRule = new UserRule();
            // Required fields are checked against the entity being updated, along with whether the
            // configuration is online and the typed readable password.
            userRule.CheckRequiredFields(e.EntityView.UpdatingEntity, ServiceProvider.Instance.CurrentConfigurationType == ConfigurationType.Online, e.BusinessResult, e.EntityView.ReadablePassword);

            // Runs only for users who had no password when the view was initialized.
            if (!e.EntityView.IsPasswordSetOnNewUser)
            {
                PVUserDirectoryRule.CheckUserPasswordConfirmation(e.EntityView.UpdatingEntity, e.EntityView.ReadablePassword, e.EntityView.ReadablePasswordConfirmation, e.BusinessResult);

                // The copy requires both a successful result and no violations, so a failed
                // confirmation leaves Password unchanged.
                if (e.BusinessResult.IsSuccess && !e.BusinessResult.HasViolations())
                {
                    // The typed text becomes the entity password, which is subject to the
                    // 30-character limit on PasswordProperty.
                    e.EntityView.Password = e.EntityView.ReadablePassword;
                }
            }
        }

        #endregion Constructors

        #region Accessor

        /// <summary>
        /// IsAPIUser
        /// </summary>
        public bool IsAPIUser
        {
            get { return GetValue(IsAPIUserProperty); }
            set { SetValue(IsAPIUserProperty, value); }
        }

        /// <summary>
        /// Id
        /// </summary>
        public System.Guid Id
        {
            get { return GetValue(IdProperty); }
            set { SetValue(IdProperty, value); }
        }

        /// <summary>
        /// FirstName
        /// </summary>
        public string FirstName
        {
            get { return GetValue(FirstNameProperty); }
            set { SetValue(FirstNameProperty, value); }
        }

        /// <summary>
        /// LastName
        /// </summary>
        public string LastName
        {
            get { return GetValue(LastNameProperty); }
            set { SetValue(LastNameProperty, value); }
        }

        /// <summary>
        /// Login
        /// </summary>
        public string Login
        {
            get { return GetValue(LoginProperty); }
            set { SetValue(LoginProperty, value); }
        }

        /// <summary>
        /// Password
        /// </summary>
        public string Password
        {
            get { return GetValue(PasswordProperty); }
            set { SetValue(PasswordProperty, value); }
        }

        /// <summary>
        /// Email
        /// </summary>
        public string Email
        {
            get { return GetValue(EmailProperty); }
            set { SetValue(EmailProperty, value); }
        }

        /// <summary>
        /// IsRoot
        /// </summary>
        public bool IsRoot
        {
            get { return GetValue(IsRootProperty); }
            set { SetValue(IsRootProperty, value); }
        }

        /// <summary>
        /// Roles
        /// </summary>
        public ListView<UserRoleView> Roles
        {
            // Roles has no setter; role views are reached through the returned list view.
            get { return GetValue(RolesProperty); }
        }
        #endregion Accessor
    }
}
