/*
 * A dialog lets the user pick a partner and get an API secret for the current client domain. The
 * form adds a Close button and creates the module. The module holds the chosen partner, the
 * secret, and three visibility values that switch the view between a purpose section, an
 * existing-secret notice and the secret display. The check command asks the authentication service
 * whether the partner already has a secret. If it does, the notice is shown; otherwise a new
 * secret is generated, decrypted and stored. The copy command puts the export data on the
 * clipboard as JSON.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

using Lanlavik.Progiciel.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Host;


namespace Lanlavik.PV.Core.Right.APISecret
{
    /// <summary>
    /// Logique d'interaction pour APISecretGenerationForm.xaml
    /// </summary>
    public partial class APISecretGenerationForm : UIForm
    {
        #region Module instance associated with this form
        /// <summary>
        /// Gets the module instance associated with this form.
        /// </summary>
        public APISecretGenerationModule Module
        {
            get
            {
                // The form keeps its module in the base InternalModule slot; the private setter is
                // only used by the constructor.
                return (APISecretGenerationModule)InternalModule;
            }
            private set
            {
                InternalModule = value;
            }
        }

        #endregion

        #region Methods public (not property accessors, not event handler)
        public APISecretGenerationForm()
        {
            InitializeComponent();

            // Cancel is the default button, so the dialog does not confirm anything on a plain
            // default action.
            DefaultDialogHostButton = DialogHostButton.Cancel;
            // Adds a Close button whose label and icon come from application resources.
            SpecificButtonDescriptions.Add(new DialogButtonDescription
            {
                Button = DialogHostFlags.Close,
                Content = ApplicationResources.Instance.GetString("Core.Right.APISecret.APISecretGenerationForm.APISecretGenerationClose"),
                Icon = (System.Windows.Media.ImageSource)Lanlavik.Progiciel.Windows.Application.Current.FindResource("IconeAnnuler")
            });
            // The handler only maps Close, so the other dialog buttons keep their normal results.
            DialogButtonClick += APISecretGenerationForm_DialogButtonClick;

            Module = new APISecretGenerationModule();
        }

        private void APISecretGenerationForm_DialogButtonClick(System.Object sender, Lanlavik.Windows.Host.DialogHostButtonClickEventArgs e)
        {
            if(e.Action == DialogHostFlags.Close)
            {
                // Close ends the dialog with Abort rather than a positive result.
                e.DialogResult = Lanlavik.Windows.DialogResult.Abort;
            }
        }

        #endregion
    }

    public class APISecretGenerationModule : UICustomModule<DummyEntity>
    {
        #region Properties public value

        /// <summary>
        /// Partner starts from a fixed enum value; while it is PartnerKind.None the check command
        /// does nothing.
        /// </summary>
        public static readonly Windows.Data.Internal.ViewBase<DummyEntity>.ViewValueProperty<global::Lanlavik.PV.Core.Right.APISecret.APISecretGenerationModule, Lanlavik.PV.Common.Right.APISecret.PartnerKind> PartnerProperty = new Windows.Data.Internal.ViewBase<DummyEntity>.ViewValueProperty<global::Lanlavik.PV.Core.Right.APISecret.APISecretGenerationModule, PV.Common.Right.APISecret.PartnerKind>("Partner", (Lanlavik.PV.Common.Right.APISecret.PartnerKind)6001);

        public Lanlavik.PV.Common.Right.APISecret.PartnerKind Partner
        {
            get
            {
                return GetValue(PartnerProperty);
            }
            set
            {
                SetValue(PartnerProperty, value);
            }
        }


        public static readonly Windows.Data.Internal.ViewBase<DummyEntity>.ViewValueProperty<global::Lanlavik.PV.Core.Right.APISecret.APISecretGenerationModule, string> SecretProperty = new Windows.Data.Internal.ViewBase<DummyEntity>.ViewValueProperty<global::Lanlavik.PV.Core.Right.APISecret.APISecretGenerationModule, string>("Secret", string.Empty);

        public string Secret
        {
            get
            {
                return GetValue(SecretProperty);
            }
            set
            {
                // Key is written before the view value, so SecretData, which the copy command
                // serializes, always matches Secret.
                SecretData.Key = value;
                SetValue(SecretProperty, value);
            }
        }


        public static readonly Windows.Data.Internal.ViewBase<DummyEntity>.ViewCommandProperty<APISecretGenerationModule> CheckAndGenerateSecretCommandProperty = new Windows.Data.Internal.ViewBase<DummyEntity>.ViewCommandProperty<APISecretGenerationModule>("CheckAndGenerateSecretCommand", CheckAndGenerateSecretCommandProperty_Execute);

        public Lanlavik.Windows.Input.ViewCommand CheckAndGenerateSecretCommand
        {
            get
            {
                return GetValue(CheckAndGenerateSecretCommandProperty);
            }
        }

        private static void CheckAndGenerateSecretCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<APISecretGenerationModule> e)
        {
            // With no partner chosen, no service call is made and the view stays as it is.
            if (e.EntityView.Partner != Lanlavik.PV.Common.Right.APISecret.PartnerKind.None)
            {
                e.EntityView.CheckAndGenerateSecret();
            }
        }

        public static readonly Windows.Data.Internal.ViewBase<DummyEntity>.ViewCommandProperty<APISecretGenerationModule> GenerateSecretCommandProperty = new Windows.Data.Internal.ViewBase<DummyEntity>.ViewCommandProperty<APISecretGenerationModule>("GenerateSecretCommand", GenerateSecretCommandProperty_Execute);

        public Lanlavik.Windows.Input.ViewCommand GenerateSecretCommand
        {
            get
            {
                return GetValue(GenerateSecretCommandProperty);
            }
        }

        private static void GenerateSecretCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<APISecretGenerationModule> e)
        {
            // Unlike the check command, this path skips the existence check and always generates a
            // new secret.
            e.EntityView.DisplayAndSetSecret();
        }

        public static readonly Windows.Data.Internal.ViewBase<DummyEntity>.ViewCommandProperty<APISecretGenerationModule> CopySecretCommandProperty = new Windows.Data.Internal.ViewBase<DummyEntity>.ViewCommandProperty<APISecretGenerationModule>("CopySecretCommand", CopySecretCommandProperty_Execute);

        public Lanlavik.Windows.Input.ViewCommand CopySecretCommand
        {
            get
            {
                return GetValue(CopySecretCommandProperty);
            }
        }

        private static void CopySecretCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<APISecretGenerationModule> e)
        {
            // Nothing is copied while Key is empty, for example before any generation or after a
            // failed one, since GeneratePartnerSecret returns an empty string on failure.
            if(!string.IsNullOrEmpty(e.EntityView.SecretData.Key))
            {
                // Web defaults give camelCase property names. The whole export object is
                // serialized: the client id, domain id and user login from the constructor, plus
                // the key.
                System.Windows.Clipboard.SetText(System.Text.Json.JsonSerializer.Serialize(e.EntityView.SecretData, new System.Text.Json.JsonSerializerOptions(System.Text.Json.JsonSerializerDefaults.Web)));
            }
        }
        
        /// <summary>
        /// The initial state shows only the purpose section, because the two other visibilities
        /// default to Collapsed.
        /// </summary>
        public static readonly Windows.Data.Internal.ViewBase<DummyEntity>.ViewValueProperty<global::Lanlavik.PV.Core.Right.APISecret.APISecretGenerationModule, Visibility> PurposeVisibilityProperty = new Windows.Data.Internal.ViewBase<DummyEntity>.ViewValueProperty<global::Lanlavik.PV.Core.Right.APISecret.APISecretGenerationModule, Visibility>("PurposeVisibility", Visibility.Visible);

        public Visibility PurposeVisibility
        {
            get
            {
                return GetValue(PurposeVisibilityProperty);
            }
            set
            {
                SetValue(PurposeVisibilityProperty, value);
            }
        }


        public static readonly Windows.Data.Internal.ViewBase<DummyEntity>.ViewValueProperty<global::Lanlavik.PV.Core.Right.APISecret.APISecretGenerationModule, Visibility> ExistingSecretVisibilityProperty = new Windows.Data.Internal.ViewBase<DummyEntity>.ViewValueProperty<global::Lanlavik.PV.Core.Right.APISecret.APISecretGenerationModule, Visibility>("ExistingSecretVisibility", Visibility.Collapsed);

        public Visibility ExistingSecretVisibility
        {
            get
            {
                return GetValue(ExistingSecretVisibilityProperty);
            }
            set
            {
                SetValue(ExistingSecretVisibilityProperty, value);
            }
        }


        public static readonly Windows.Data.Internal.ViewBase<DummyEntity>.ViewValueProperty<global::Lanlavik.PV.Core.Right.APISecret.APISecretGenerationModule, Visibility> SecretVisibilityProperty = new Windows.Data.Internal.ViewBase<DummyEntity>.ViewValueProperty<global::Lanlavik.PV.Core.Right.APISecret.APISecretGenerationModule, Visibility>("SecretVisibility", Visibility.Collapsed);

        public Visibility SecretVisibility
        {
            get
            {
                return GetValue(SecretVisibilityProperty);
            }
            set
            {
                SetValue(SecretVisibilityProperty, value);
            }
        }

        #endregion

        #region Methods private

        private void DisplayExistingSecret()
        {
            // Each display method collapses the other two sections, so only one is ever visible.
            SecretVisibility = Visibility.Collapsed; 
            PurposeVisibility = Visibility.Collapsed;
            ExistingSecretVisibility = Visibility.Visible;
        }

        private void DisplaySecret()
        {
            ExistingSecretVisibility = Visibility.Collapsed;
            PurposeVisibility = Visibility.Collapsed;
            SecretVisibility = Visibility.Visible;
        }

        /// <summary>
        /// The existing-secret notice is shown instead of generating a new secret, which leaves the
        /// partner's current secret untouched.
        /// </summary>
        private void CheckAndGenerateSecret()
        {
            if (CheckPartnerSecretExists())
            {
                DisplayExistingSecret();
            }
            else
            {
                DisplayAndSetSecret();
            }
        }

        private bool CheckPartnerSecretExists()
        {
            // If the service result is not a business success, this returns false. The caller then
            // goes on to generate a secret, just as it does when the result succeeds with an empty
            // value.
            bool _ret = false;

            // The partner is sent as its enum's integer value, scoped to the domain from the
            // client context.
            var _getPartnerSecretResult = _authenticationService.GetSecret(SecretData.DomainId, (int)Partner);
            if (CheckBusinessResult(_getPartnerSecretResult))
            {
                _ret = !string.IsNullOrEmpty(_getPartnerSecretResult.Value);
            }

            return _ret;
        }

        private string GeneratePartnerSecret()
        {
            string _ret = string.Empty;

            // The service returns an encrypted value. It is decrypted with the same domain id and
            // CRM_CLOUD application that were used to request it.
            var _result = _authenticationService.GenerateSecret(SecretData.DomainId, Progiciel.RadicalApplication.CRM_CLOUD, (int)Partner);
            bool _isSuccess = CheckBusinessResult(_result);
            if (_isSuccess)
            {
                _ret = Lanlavik.Progiciel.Data.Authentication.AuthenticationHelper.DecryptSecret(_result.Value, SecretData.DomainId, Progiciel.RadicalApplication.CRM_CLOUD);
            }
            // The trace records only the success flag, never the secret, and it is sent whether or
            // not generation succeeded.
            var _parameters = new Diagnostics.Tracing.TraceEventParameters();
            _parameters.SetProperty("IsSuccess", _isSuccess.ToString());
            Diagnostics.Trace.TrackEvent("GenerateAPISecret", _parameters);

            return _ret;
        }

        private void DisplayAndSetSecret()
        {
            // The secret section is made visible before the service call, so on failure it stays
            // visible with an empty secret.
            DisplaySecret();
            // Going through the Secret setter also updates SecretData.Key for the copy command.
            Secret = GeneratePartnerSecret();
        }

        #endregion

        #region Private fields


        private readonly Progiciel.Domain.IAuthenticationService _authenticationService;


        #endregion

        #region Constructors

        public APISecretGenerationModule()
        {
            // The service is resolved once per module and reused for both the check and the
            // generation calls.
            _authenticationService = ServiceModel.ServiceProviderHelper<Progiciel.Domain.IAuthenticationService>.Instance;

            // The identity fields come from the client context at construction time. DomainId is
            // then used for every service call the module makes.
            SecretData = new PV.Common.Right.APISecret.APISecretExport
            {
                ClientId = Progiciel.ServiceModel.ClientContext.Current.ClientId,
                DomainId = Progiciel.ServiceModel.ClientContext.Current.DomainId,
                UserLogin = Progiciel.ServiceModel.ClientContext.Current.AuthenticatedUser.Login
            };
        }

        #endregion

        public PV.Common.Right.APISecret.APISecretExport SecretData { get; }
    }

    /// <summary>
    /// Provides the PartnerKind values for a lookup that takes no parameters.
    /// </summary>
    public class LookupPartnersModule : Lanlavik.Windows.Lookups.EnumLookupModule
                                    <LookupPartnersModule,
                                    global::Lanlavik.PV.Common.Right.APISecret.PartnerKind,
                                    Windows.Lookups.Internal.LookupParamsEmpty>
        
    {
        #region Constructors
        public LookupPartnersModule()
        {
        }
        #endregion
    }
}
