/*
 * Runs the input screen for farm labor records. It works out per-field rights that the bound view
 * reads, runs a change-password command and a command that emails account credentials to the
 * selected labors, fills in default values for new labors, and loads and saves labors through the
 * farm labor service. A new labor usually starts in NewFarmLabor. That method stores the farm
 * group and the lock flags before CurrentItems.Add raises the default-value handler, which uses
 * creatingFarmGroupId and then clears it. Saving chooses add or update from the current item's
 * state, works out which info levels changed, notifies listeners and then masks the password. The
 * print command is refreshed after collection changes, loads and saves.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Data.Messaging;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Contracts;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Mail;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Common.Third.FarmLabor;
using Lanlavik.PV.Common.UserDirectory;
using Lanlavik.ServiceModel;
using Lanlavik.Progiciel.Data.Authentication;
using Lanlavik.Progiciel.Authentication;
using Lanlavik.Progiciel.Data.Domain;
using Lanlavik.Progiciel.Data.Licence;
using Lanlavik.Progiciel.Data.Startup;
using Lanlavik.Progiciel.Licence;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.Resources;
using Lanlavik.Rights;
using Lanlavik.Windows;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Host;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Rights;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.PV.Core.Third.FarmLabor.InputFarmLabor;
using Lanlavik.PV.Core.Printing.Third.FarmLaborSelection;
#endregion

namespace Lanlavik.PV.Core.Third.FarmLabor
{
	/// <summary>
	/// Represents the user input module for FarmLabors.
	/// </summary>
	public class InputFarmLaborModule : InputThirdModule<Lanlavik.PV.Common.Third.FarmLabor.FarmLabor,
		FarmLaborView, FarmLaborDeleteManager, Guid>
    {
        #region Private fields

        /// <summary>
        /// Set by NewFarmLabor. While true, FarmOverrideRightType lowers the farm group field to
        /// Read.
        /// </summary>
        private bool lockFarmGroup = false;
        /// <summary>
        /// Set by NewFarmLabor. While true, FarmLaborKindOverrideRightType returns Read instead of
        /// Write.
        /// </summary>
        private bool lockFarmLaborKind = false;
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of InputFarmLaborModule class.
        /// </summary>
        public InputFarmLaborModule()
		{
			// Each newly added labor is filled in by FarmLaborViewInstance_SetDefaultValues
			// through this subscription.
			FarmLaborView.FarmLaborViewInstance.SetDefaultValues +=
				FarmLaborViewInstance_SetDefaultValues;
			// The farm group lookup calls InputFarmLaborModule_Initialize to build its load
			// parameters before it opens.
			LookupEvents[FarmLaborDescriptionView.FarmGroupIdProperty].Initialize +=
				InputFarmLaborModule_Initialize;
			// Any change to CurrentItems (add, remove, reset) refreshes the print command so that
			// its availability follows the list.
			CurrentItems.CollectionChanged += CurrentItems_CollectionChanged;
        }
        void CurrentItems_CollectionChanged(object sender,
			NotifyCollectionChangedEventArgs e)
		{
			FarmLaborPrintingCommand.PrintingCommand.Refresh();
		}
        #endregion

        #region Rights

        /// <summary>
        /// Gets the user directory of the thirds according to the solution customer kind.
        /// </summary>
        protected override DirectoryKind ThirdUserDirectory
        {
            get
            {
                // Both organism customer kinds, including mobile-only, map to the Organism
                // directory. Farm maps to Farm, and any other kind falls back to the base class
                // choice.
                switch (FunctionManagerClientHelper.GetSolutionCustomerKind())
                {
                    case CustomerKind.Farm:
                        return DirectoryKind.Farm;
                    case CustomerKind.Organism:
                        return DirectoryKind.Organism;
                    case CustomerKind.OrganismMobileOnly:
                        return DirectoryKind.Organism;
                    default:
                        return base.ThirdUserDirectory;
                }
            }
        }

        public RightType FarmLaborKindOverrideRightType
        {
            get
            {
                // Only the lock flag matters here: a locked kind is shown read-only, otherwise it
                // can be edited.
                if (lockFarmLaborKind)
                {
                    return RightType.Read;
                }
                return RightType.Write;
            }
        }

        /// <summary>
        /// The DependOn attributes make the view re-read this right whenever the attached user's
        /// selection or password flag changes.
        /// </summary>
        [DependOn("CurrentItems.CurrentItem.AttachedUser.IsSelected")]
        [DependOn("CurrentItems.CurrentItem.AttachedUser.IsPasswordSetOnNewUser")]
        public RightType UserPasswordOverrideRightType
        {
            get
            {
                // Cancelling an edit makes the password read-only. Otherwise the password can be
                // typed until IsPasswordSetOnNewUser becomes true, and after that it is read-only.
                if (CurrentItems.CurrentItem.AttachedUser.IsCancelingEdit)
                {
                    return RightType.Read;
                }
                if (!CurrentItems.CurrentItem.AttachedUser.IsPasswordSetOnNewUser)
                {
                    return RightType.Write;
                }
                return RightType.Read;
            }
        }

        [DependOn("UserPasswordOverrideRightType")]
        public RightType UserConfirmationPasswordOverrideRightType
        {
            get
            {
                // The confirmation field exists only while the password field is writable. In
                // every other case it is hidden (None), not read-only.
                if (UserPasswordOverrideRightType == RightType.Write)
                {
                    return RightType.Write;
                }
                return RightType.None;
            }
        }

        [DependOn("UserPasswordOverrideRightType")]
        public RightType ChangedPasswordOverrideRightType
        {
            get
            {
                // Change-password is hidden under SSO and while a first password is still being
                // typed. It becomes writable once the password field turns read-only, for example
                // after a save sets IsPasswordSetOnNewUser.
                if (PVContextManager.AuthenticationMode == AuthenticationModes.Sso)
                {
                    return RightType.None;
                }
                if (UserPasswordOverrideRightType == RightType.Write)
                {
                    return RightType.None;
                }
                return RightType.Write;
            }
        }

        public RightType FarmOverrideRightType
        {
            get
            {
                // Mobile-only organism solutions hide the farm group. Otherwise the right comes
                // from the farm group display info. A lock lowers any right at or above Read to
                // Read, and a lower right passes through unchanged.
                if (FunctionManagerClientHelper.GetSolutionCustomerKind() == CustomerKind.OrganismMobileOnly)
                {
                    return RightType.None;
                }
                RightType farmGroupRightType = FunctionManagerClientHelper.GetFarmGroupDisplayInfo(FunctionManager.Instance, "21").FarmGroupRightType;
                if (lockFarmGroup && farmGroupRightType >= RightType.Read)
                {
                    return RightType.Read;
                }
                return farmGroupRightType;
            }
        }

        public RightType IsUserOverrideRightType
        {
            get
            {
                // In organism solutions the user flag follows the right of function "139". In
                // every other customer kind it stays writable.
                if (FunctionManagerClientHelper.GetSolutionCustomerKind() == CustomerKind.Organism)
                {
                    return FunctionManager.Instance.GetFunction("139").RightType;
                }
                return RightType.Write;
            }
        }

        [DependOn("CurrentItems.CurrentItem.IsUser")]
        [DependOn("CurrentItems.CurrentPosition")]
        public override RightType UserDescriptionRight
        {
            get
            {
                // The user description keeps the base right only when IsUserOverrideRightType is
                // Write. Any lower right hides it completely.
                if (IsUserOverrideRightType == RightType.Write)
                {
                    return base.UserDescriptionRight;
                }
                return RightType.None;
            }
        }

        [DependOn("CurrentItems.CurrentPosition")]
        public override RightType CustomerIdOverrideRightType
        {
            get
            {
                // Mirrors the right of function "139" and is re-read when the current position
                // moves.
                return FunctionManager.Instance.GetFunction("139").RightType;
            }
        }

        [DependOn("CurrentItems.CurrentPosition")]
        public override RightType CustomerIdTextBoxOverrideRightType
        {
            get
            {
                // The text box is never writable here. Any right at all on function "139" gives
                // Read, and no right hides it.
                if (FunctionManager.Instance.GetFunction("139").RightType != RightType.None)
                {
                    return RightType.Read;
                }
                return RightType.None;
            }
        }

        public static RightType SendCustomerIdsRight
        {
            get
            {
                // The null checks come before each RightType read, so short-circuit evaluation
                // prevents a null dereference. The command is blocked if either function is
                // missing or has no right, or if authentication is SSO.
                if (FunctionManager.Instance.GetFunction("1") == null
                    || FunctionManager.Instance.GetFunction("1").RightType == RightType.None
                    || FunctionManager.Instance.GetFunction("139") == null
                    || FunctionManager.Instance.GetFunction("139").RightType == RightType.None
                    || PVContextManager.AuthenticationMode == AuthenticationModes.Sso)
                {
                    return RightType.None;
                }
                return RightType.Write;
            }
        }

        public static RightType INSEECityLabelRightType
        {
            get
            {
                // The INSEE city label is shown and editable only when the solution country code
                // is exactly "FR".
                if (FunctionManagerClientHelper.GetSolutionCountryCode() == "FR")
                {
                    return RightType.Write;
                }
                return RightType.None;
            }
        }

        public string FarmGroupLabel
        {
            get
            {
                // Uses the same farm group display info that FarmOverrideRightType reads, so the
                // label and the right stay consistent.
                return FunctionManagerClientHelper.GetFarmGroupDisplayInfo(FunctionManager.Instance, "21").FarmGroupHeaderLabel;
            }
        }
        #endregion

        #region Commands

        /// <summary>
        /// Registered with an execute handler only, so nothing here makes this command unavailable.
        /// </summary>
        public static readonly ViewCommandProperty<InputFarmLaborModule> ChangePasswordCommandProperty =
            new ViewCommandProperty<InputFarmLaborModule>("ChangePasswordCommand", ChangePasswordCommandProperty_Execute);

        public ViewCommand ChangePasswordCommand
        {
            get { return GetValue<ViewCommand>(ChangePasswordCommandProperty); }
        }

        private static void ChangePasswordCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputFarmLaborModule> e)
        {
            // The dialog targets the current item's attached user with the login locked. It is
            // shown modally and disposed when it closes.
            var changePasswordParams = new ChangePasswordParams
            {
                CurrentUser = e.EntityView.CurrentItems.CurrentItem.AttachedUser.Entity,
                IsUserLoginEditable = false
            };
            using (var changePasswordForm = new ChangePasswordForm(changePasswordParams))
            {
                changePasswordForm.ShowDialog(DialogHostButton.OkCancel);
            }
        }

        /// <summary>
        /// Registered with a CanExecute handler, which is re-evaluated whenever one of the DependOn
        /// paths on the SendCustomerIdsCommand property changes.
        /// </summary>
        public static readonly ViewCommandProperty<InputFarmLaborModule> SendCustomerIdsCommandProperty =
            new ViewCommandProperty<InputFarmLaborModule>("SendCustomerIdsCommand", SendCustomerIdsCommandProperty_Execute,
                SendCustomerIdsCommandProperty_CanExecute);

        [DependOn("CurrentItems.IsEmpty")]
        [DependOn("CurrentItems.CurrentPosition")]
        [DependOn("CurrentItems.CurrentItem.IsEditing")]
        [DependOn("CurrentItems.CurrentItem.IsModified")]
        [DependOn("CurrentItems.CurrentItem.IsAdded")]
        [DependOn("CurrentItems[AnyItems].IsSelected")]
        [DependOn("CurrentItems.CurrentItem.IsUser")]
        public ViewCommand SendCustomerIdsCommand
        {
            get { return GetValue<ViewCommand>(SendCustomerIdsCommandProperty); }
        }

        private static void SendCustomerIdsCommandProperty_CanExecute(object sender, ViewCommandCanExecuteEventArgs<InputFarmLaborModule> e)
        {
            // Starts as false. It becomes true only when there is a current item, at least one
            // item is selected and every selected item is a user. For example, three selected
            // items with one non-user give false.
            e.CanExecute = false;
            if (e.EntityView.CurrentItems.CurrentItem != null
                && e.EntityView.CurrentItems.SelectedItems != null
                && e.EntityView.CurrentItems.SelectedItems.Count > 0)
            {
                e.CanExecute = e.EntityView.CurrentItems.SelectedItems.All(item => item.IsUser);
            }
        }

        private static void SendCustomerIdsCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputFarmLaborModule> e)
        {
            if (e.EntityView.CurrentItems == null)
            {
                return;
            }
            // Pending edits are saved through the module manager first. If that save fails, the
            // command stops before any mail is prepared.
            if (!((Lanlavik.Windows.Data.UIModuleManager)e.EntityView.Manager).SaveExecutedDefault(sender))
            {
                return;
            }

            bool isFarmLaborMailBase = false;
            bool isOrganismClientMailBase = false;
            // One labor missing a customer id or an email stops the whole command before the
            // confirmation prompt. The loop also compares each customer id with the two
            // mobile-only ids to decide which templates to load; a mixed selection sets both
            // flags.
            foreach (FarmLaborView selectedFarmLabor in e.EntityView.CurrentItems.SelectedItems)
            {
                if (string.IsNullOrEmpty(selectedFarmLabor.CustomerId) || string.IsNullOrEmpty(selectedFarmLabor.ThirdDescription.Email))
                {
                    DialogBoxService.Warning(ApplicationResources.Instance.GetString("Core.Third.FarmLabor.Message.SendCustomerIdRequiredFieldsError"));
                    return;
                }

                bool isMobileOnly = selectedFarmLabor.CustomerId == PVContextManager.DefaultFilterSettings.MobileOnlyOADCustomerId
                    || selectedFarmLabor.CustomerId == PVContextManager.DefaultFilterSettings.MobileOnlyCustomerId;
                if (isMobileOnly)
                {
                    isOrganismClientMailBase = true;
                }
                else
                {
                    isFarmLaborMailBase = true;
                }
            }

            // Picks the singular or plural confirmation text and passes the count formatted with
            // the invariant culture. Any answer other than OK cancels.
            string confirmationKey = e.EntityView.CurrentItems.SelectedItems.Count == 1
                ? "Core.Third.FarmLabor.Message.SendCustomerIdConfirmation"
                : "Core.Third.FarmLabor.Message.SendCustomerIdsConfirmation";
            string selectedCount = e.EntityView.CurrentItems.SelectedItems.Count.ToString(CultureInfo.InvariantCulture);
            if (DialogBox.Confirm(ApplicationResources.Instance.GetString(confirmationKey, selectedCount)) != System.Windows.MessageBoxResult.OK)
            {
                return;
            }

            // Connectivity is checked before any template is loaded or password changed.
            if (!InternetConnection.CheckInternetConnection())
            {
                DialogBoxService.Warning(ApplicationResources.Instance.GetString("Core.Third.FarmLabor.Message.FarmLaborMailInternetConnectionFailed"));
                return;
            }

            // Each result starts empty, so a template that is not needed counts as having no
            // violations in the check below.
            var farmLaborMailResult = new BusinessResult<MailBase>();
            var organismClientMailResult = new BusinessResult<MailBase>();
            if (isFarmLaborMailBase)
            {
                farmLaborMailResult = ServiceProviderHelper<IMailService>.Instance.LoadMailInformations(MailLevel.FarmLabor);
                e.EntityView.CheckBusinessResult(farmLaborMailResult);
            }
            if (isOrganismClientMailBase)
            {
                organismClientMailResult = ServiceProviderHelper<IMailService>.Instance.LoadMailInformations(MailLevel.OrganismClient);
                e.EntityView.CheckBusinessResult(organismClientMailResult);
            }

            // A violation in either loaded result shows the template-not-found warning, and no
            // mail is sent.
            if (!farmLaborMailResult.HasViolations() && !organismClientMailResult.HasViolations())
            {
                CreateAndSendMails(isFarmLaborMailBase, isOrganismClientMailBase, farmLaborMailResult.Value,
                    organismClientMailResult.Value, e);
            }
            else
            {
                DialogBoxService.Warning(ApplicationResources.Instance.GetString("Core.Third.FarmLabor.Message.FarmLaborMailTemplateNotFound"));
            }
        }
        #endregion

        #region Event handlers

        private void InputFarmLaborModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupFarmGroupFilter> e)
        {
            // When filter parameters are supplied, the lookup loads ids only and uses their
            // criteria as the filter value. When it is opened to show an entity, it loads at
            // partial level.
            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.Id;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else if (e.CurrentTrigger == Lanlavik.Windows.Controls.InitializeTrigger.ShowEditEntity)
            {
                e.Params.LoadingLevel = LoadingLevel.Partial;
            }

            // Restricts the lookup to the farm groups of the module's current filter, when there
            // are any.
            if (Filter != null && Filter.FarmGroupIds != null)
            {
                e.Params.FarmGroupIds = Filter.FarmGroupIds;
            }

            // Preselects the current labor's farm group, but only when one is already set.
            if (CurrentItems != null && CurrentItems.CurrentItem != null && CurrentItems.CurrentItem.Description != null
                 && !GuidHelper.IsNullOrEmpty(CurrentItems.CurrentItem.Description.FarmGroupId))
            {
                e.Params.SelectedKeys = new HashSet<Guid>(new[] { CurrentItems.CurrentItem.Description.FarmGroupId });
               
            }
        }

        private static void CreateAndSendMails(bool isFarmLaborMailBase, bool isOrganismClientMailBase, MailBase farmLaborMailBase, MailBase orgnanismClientMailBase, ViewCommandExecutedEventArgs<InputFarmLaborModule> e)
        {
            // Continues only if at least one template that was needed actually loaded.
            if ((isFarmLaborMailBase && farmLaborMailBase != null) || (isOrganismClientMailBase && orgnanismClientMailBase != null))
            {
                int nbMailSent = 0;
                string applicationName = InformationHelper.GetApplicationName();
                // One sender is shared by every mail; its address and names are derived from the
                // application name.
                Sender sender = new Sender
                {
                    EMail = string.Format(CultureInfo.InvariantCulture, "NoReply@{0}.example", applicationName),
                    FirstName = "Lanlavik",
                    LastName = applicationName,
                    Label = applicationName
                };

                string mailTemplate = string.Empty;
                string hyperLinkSetupFAH = string.Empty;

                // The installer link is built once and reused for every mail in the loop.
                if (e.EntityView.CurrentItems.SelectedItems != null && e.EntityView.CurrentItems.SelectedItems.Count > 0)
                {
                    CreateHyperLinkSetupFAH(isFarmLaborMailBase, ref hyperLinkSetupFAH);
                }

                // Labors with a mobile-only customer id get the organism template and title. All
                // others get the farm labor template, whose title includes the application name.
                foreach (FarmLaborView selectedFarmLabor in e.EntityView.CurrentItems.SelectedItems)
                {
                    MessageExtended mailToSend = new MessageExtended(sender);

                    //Customise Mail if FarmLabor is Mobile Only Organism
                    if (isOrganismClientMailBase && (selectedFarmLabor.CustomerId == PVContextManager.DefaultFilterSettings.MobileOnlyOADCustomerId ||
                        selectedFarmLabor.CustomerId == PVContextManager.DefaultFilterSettings.MobileOnlyCustomerId))
                    {
                        mailToSend.Title = ApplicationResources.Instance.GetString("Core.Third.FarmLabor.Message.OrganismClientMailObject");
                        mailTemplate = orgnanismClientMailBase.Template;
                    }
                    else if (farmLaborMailBase != null)
                    {
                        mailToSend.Title = ApplicationResources.Instance.GetString("Core.Third.FarmLabor.Message.FarmLaborMailObject", applicationName);
                        mailTemplate = farmLaborMailBase.Template;
                    }
                    // A null result means the password reset failed. That labor gets no mail and
                    // is not counted, and the loop goes on to the next one.
                    if (CustomizeFarmLaborMail(mailToSend, selectedFarmLabor, mailTemplate, applicationName, hyperLinkSetupFAH) == null)
                    {
                        continue;
                    }
                    ServiceProviderHelper<IMailService>.Instance.Send(mailToSend, mailToSend.To);
                    nbMailSent++;
                }

                // Only after at least one send does the user see the sent count and the partner
                // licences update with the installed licence's client id, application name and
                // domain.
                if (nbMailSent > 0)
                {
                    DialogBoxService.ShowInformation(ApplicationResources.Instance.GetString("Core.Third.FarmLabor.Message.FarmLaborMailSent", nbMailSent));

                    BusinessResult businessResultSendMail;
                    PartnersLicencesHelper.Update(ClientContext.Current.InstalledLicence.ClientId,
                        ClientContext.Current.InstalledLicence.ApplicationName, ClientContext.Current.DomainId,
                        out businessResultSendMail);
                }
            }
        }

        private static void CreateHyperLinkSetupFAH(bool isFarmLaborMailBase, ref string hyperLinkSetupFAH)
        {
            string majorVersion = string.Empty;
            // The link is formatted with the deployment's maximum base version only when the farm
            // labor template is in use. Otherwise it stays empty.
            if (isFarmLaborMailBase)
            {
                majorVersion = ServiceModel.Configuration.ConfigurationDeployment.ApplicationInformations.VersionBaseMax;
                hyperLinkSetupFAH = string.Format(CultureInfo.InvariantCulture, "https://downloads.example/Geofolia/Setup_Geofolia_ASP_{0}.exe",
                    majorVersion);
            }
        }

        private static Message CustomizeFarmLaborMail(Message mail, FarmLaborView farmLabor, string mailTemplate, string applicationName, string hyperLinkSetupFAH)
        {
            // Names, customer id, login and password are HTML-encoded before they are placed in
            // the HTML body. Each placeholder is replaced wherever it occurs.
            mailTemplate = mailTemplate.Replace("[FirstName]", System.Net.WebUtility.HtmlEncode(farmLabor.ThirdDescription.FirstName));
            mailTemplate = mailTemplate.Replace("[LastName]", System.Net.WebUtility.HtmlEncode(farmLabor.ThirdDescription.Name));
            mailTemplate = mailTemplate.Replace("[SoftwareName]", applicationName);
            mailTemplate = mailTemplate.Replace("[LanlavikClientId]", System.Net.WebUtility.HtmlEncode(farmLabor.CustomerId));
            mailTemplate = mailTemplate.Replace("[Login]", System.Net.WebUtility.HtmlEncode(farmLabor.AttachedUser.Login));
            // A new password is generated for each labor. It is sent to the server as the user's
            // password and also written into the mail, so the mailed value is the one stored.
            var newPassword = UserDirectoryHelper.GenerateUserPassword(10);
            mailTemplate = mailTemplate.Replace("[Password]", System.Net.WebUtility.HtmlEncode(newPassword));
            BusinessResult businessResult;
            // The server-side reset runs before the mail body is finished. If it has violations
            // the method returns null, and the caller skips sending.
            ServiceProviderHelper<IInputPVUserDirectoryService>.Instance.ResetPassword(
                new User
                {
                    Id = farmLabor.Entity.AttachedUser.Id,
                    Domain = farmLabor.Entity.AttachedUser.Domain,
                    Login = farmLabor.Entity.AttachedUser.Login,
                    Password = newPassword
                },
                out businessResult);
            if (businessResult.HasViolations())
            {
                return null;
            }
            // The installer link placeholder is filled in only for labors outside the two
            // mobile-only customer ids.
            if (farmLabor.CustomerId != PVContextManager.DefaultFilterSettings.MobileOnlyOADCustomerId && farmLabor.CustomerId != PVContextManager.DefaultFilterSettings.MobileOnlyCustomerId)
            {
                mailTemplate = mailTemplate.Replace("[HyperLinkSetupFAH]", hyperLinkSetupFAH);
            }
            mail.ContentHtml = mailTemplate;
            // The single recipient is built from the labor's own email and names, which were
            // checked earlier in the command.
            Receiver receiver = new Receiver
            {
                EMail = farmLabor.ThirdDescription.Email,
                FirstName = farmLabor.ThirdDescription.FirstName,
                LastName = farmLabor.ThirdDescription.Name
            };
            mail.To.Add(receiver);
            return mail;
        }
        #endregion

        #region Protected override methods

        #region Delete Manager

        /// <summary>
        /// Creates the delete manager for this input module.
        /// </summary>
        /// <returns>The delete manager for this input module.</returns>
        protected override FarmLaborDeleteManager CreateDeleteManager()
        {
            // The delete manager is bound to this module instance.
            return new FarmLaborDeleteManager(this);
        }
        #endregion

        #region List

        /// <summary>
        /// Holds the farm group for the labor being created. NewFarmLabor sets it, and
        /// SetDefaultValues uses it and then clears it, so an add without NewFarmLabor falls back
        /// to the filter's default farm group.
        /// </summary>
        private Guid creatingFarmGroupId = Guid.Empty;

        private void FarmLaborViewInstance_SetDefaultValues(
			object sender, EntityInstancePropertySetDefaultValuesEventArgs<Lanlavik.PV.Common.Third.FarmLabor.FarmLabor,
			Lanlavik.PV.Core.Third.FarmLabor.InputFarmLabor.FarmLaborView> e)
		{

            BusinessResult businessResult;
			var farmLaborKind = FarmLaborKinds.None;
            
            // With no farm group requested, the default farm group from the filter settings is
            // used.
            if (GuidHelper.IsNullOrEmpty(creatingFarmGroupId))
            {
                creatingFarmGroupId = DefaultFilterSettingsHelper.GetDefaultFarmGroupId(Filter);
            }
            var codePays = string.Empty;
            codePays = FunctionManagerClientHelper.GetSolutionCountryCode();
            // The new entity starts with the chosen farm group, kind None and the solution country
            // code.
            FarmLaborRule.InitializeDefaultValues(e.NewEntity, creatingFarmGroupId, farmLaborKind, codePays);

            LookupFarmLaborKindDataProvider lookupFarmLaborKindDataProvider = InstanceFor
			    <LookupFarmLaborKindDataProvider>(
			        LookupFarmLaborKindDataProvider.ContextDescription);
			var filter = new
			    LookupFarmLaborKindFilter
			        {
                        LoadingLevel = LoadingLevel.Partial
			    };
                // The kind lookup is loaded at partial level. On success, the image id is taken
                // from the kind entry whose integer id equals the string value of the new entity's
                // kind.
                lookupFarmLaborKindDataProvider.GetEntities(filter, out businessResult);

			if (!businessResult.HasViolations())
			{
				e.NewEntity.ThirdDescription.ImageId = InstanceFor
				   <LookupFarmLaborKindDataProvider>
				   (LookupFarmLaborKindDataProvider.ContextDescription)
				   .GetEntity(Convert.ToInt32(EnumHelperPV.StringValueOf(e.NewEntity.Description.FarmLaborKind), CultureInfo.InvariantCulture)).ImageId;
			}

            BusinessResult businessResultFarmGroup;
            var loadFarmGroupDataProvider = InstanceFor
                                     <LookupFarmGroupDataProvider>
                                     (LookupFarmGroupDataProvider.Description);
            var lookupFarmGroupFilter = new LookupFarmGroupFilter
			{
                IdsToLoad =
                	new HashSet<Guid>
                		{
							creatingFarmGroupId
						},
                LoadingLevel = LoadingLevel.Code
			};

			// The farm group is loaded at code level. Its result is merged with the kind lookup
			// result and thrown together, so a failure in either one stops initialization.
			loadFarmGroupDataProvider.GetEntities(lookupFarmGroupFilter, out businessResultFarmGroup);

            businessResult.Merge(businessResultFarmGroup);
            ThrowBusinessResult(businessResult);
            
            // Cleared so that the next new labor does not reuse this farm group by accident.
            creatingFarmGroupId = Guid.Empty;
        }

		/// <summary>
		/// Loads the FarmLabors according to the given information levels.
		/// </summary>
		/// <param name="infoLevels">Information level to load.</param>
		/// <param name="businessResult">The business results objects.</param>
		/// <returns>List of entities loaded according to the given information levels.</returns>
		protected override List<Lanlavik.PV.Common.Third.FarmLabor.FarmLabor> LoadData(Enum infoLevels,
			out BusinessResult businessResult)
		{
			businessResult = new BusinessResult();
			// infoLevels must be a boxed FarmLaborInfoLevels value. A different enum type makes
			// this unboxing cast throw.
			var fLIL = (Common.Third.FarmLabor.FarmLaborInfoLevels)infoLevels;
			Common.Third.FarmLabor.FarmLaborCollection farmLabors = null;

            // With the Header flag set, the whole filtered list is loaded with description, header
            // and user-right levels at partial level, ignoring the threshold.
            if ((fLIL & Common.Third.FarmLabor.FarmLaborInfoLevels.Header) == Common.Third.FarmLabor.FarmLaborInfoLevels.Header)
			{
				
				var farmLaborFilter = new Common.Third.FarmLabor.FarmLaborFilter
				{
					FarmLaborInfoLevels = Common.Third.FarmLabor.FarmLaborInfoLevels.Description | Common.Third.FarmLabor.FarmLaborInfoLevels.Header | Common.Third.FarmLabor.FarmLaborInfoLevels.UserRight,
					LoadingLevel = LoadingLevel.Partial,
                    DefaultFilterSettings = Filter,
                    RespectThreshold = false
				};

                var farmLaborCollection = ServiceProviderHelper<IInputFarmLaborService>.Instance.LoadFarmLabors(farmLaborFilter);
                businessResult.Merge(farmLaborCollection);
                farmLabors = farmLaborCollection.Value;
            }

            // With the FarmGroups flag set, only the current item's farm group rights are reloaded
            // and copied onto its entity, so a current item must exist.
            if ((fLIL & Common.Third.FarmLabor.FarmLaborInfoLevels.FarmGroups) == Common.Third.FarmLabor.FarmLaborInfoLevels.FarmGroups)
            {
                var thirdWithFarmGroups = ServiceProviderHelper<IInputFarmLaborService>.Instance.LoadFarmLabor(CurrentItems.CurrentItem.Id,
                    Common.Third.FarmLabor.FarmLaborInfoLevels.FarmGroups, out businessResult);
                CurrentItems.CurrentItem.Entity.FarmGroupRights = thirdWithFarmGroups.FarmGroupRights;
            }
            ThrowBusinessResult(businessResult);
            FarmLaborPrintingCommand.PrintingCommand.Refresh();
            // Returns null when Header was not requested, because only the Header branch sets
            // farmLabors.
            return farmLabors;
		}

		/// <summary>
		/// Save FarmLabors after user request.
		/// </summary>
		protected override bool SaveExecutedInternal()
		{
			// The base save runs first, and its failure ends the save with false.
			if (!base.SaveExecutedInternal())
				return false;
			var businessResult = new BusinessResult();
            var dataChangedNotifierEventArgs = new DataChangedNotifierEventArgs();
			// Without a current item, or while deleting, no service call is made and the notifier
			// below fires with default arguments.
			if (CurrentItems.CurrentItem != null && !IsDeleting)
			{
				// Call WCF service to save the farmLabor
				var updatedThird = GetUpdatedThird();
				// The service receives the entity's own description alongside the third data
				// gathered by the base class.
				updatedThird.Description = CurrentItems.CurrentItem.Entity.Description;
				if (CurrentItems.CurrentItem.IsAdded)
				{
					ServiceProviderHelper<IInputFarmLaborService>.Instance.AddFarmLabor(updatedThird, out businessResult);
                    // The farm group of a newly added labor becomes the default for the next
                    // creation.
                    DefaultFilterSettingsHelper.SetDefaultFarmGroupId(Filter, CurrentItems.CurrentItem.Description.FarmGroupId);
					dataChangedNotifierEventArgs.Action = StateContextInfoLevel.Add;
					dataChangedNotifierEventArgs.Ids = new List<Guid>();
					dataChangedNotifierEventArgs.Ids.Add(CurrentItems.CurrentItem.Id);
				}
				else if (CurrentItems.CurrentItem.IsModified)
				{
					// When the description level is included, the third description is replaced by
					// the version without the custom cities reference, and the attached user is
					// sent as well.
					var farmLaborInfoLevels = CalculateFarmLaborInfoLevel();
					if ((farmLaborInfoLevels & Common.Third.FarmLabor.FarmLaborInfoLevels.Description) == Common.Third.FarmLabor.FarmLaborInfoLevels.Description)
					{
						// So it has been modified, but does not contain modifications on other 
						// object relative to the third (or not properly)
						updatedThird.ThirdDescription =
							GetThirdWithoutCustomCitiesReference().ThirdDescription;
						if (CurrentItems.CurrentItem.AttachedUser != null)
						{
							updatedThird.AttachedUser = CurrentItems.CurrentItem.Entity.AttachedUser;
						}
					}
                    businessResult.Merge(
						ServiceProviderHelper<IInputFarmLaborService>.Instance.UpdateFarmLabor(updatedThird, farmLaborInfoLevels)
                        );
					// When the saved user is the logged-in user, the session's authenticated user
					// is replaced with the updated one.
					if (!businessResult.HasViolations() && updatedThird.AttachedUser != null && updatedThird.AttachedUser.Id == PVContextManager.AuthenticatedUser.Id)
					{
						PVContextManager.AuthenticatedUser = updatedThird.AttachedUser;
					}
					dataChangedNotifierEventArgs.Action = StateContextInfoLevel.Update;
					dataChangedNotifierEventArgs.Ids = new List<Guid>();
					dataChangedNotifierEventArgs.Ids.Add(updatedThird.Id);
				}
				// The user cache is invalidated only after a successful add or update of the
				// current item.
				if (!businessResult.HasViolations()) InvalidateUserCache(CurrentItems.CurrentItem);

			}
			if (!businessResult.HasViolations())
			{
                // Notifiers are dispatched in this module in order to notify the 
                // outside world
				InstanceFor<UINotifier<DataChangedNotifierEventArgs>>(
                    ThirdDataChangedNotifierDescriptions.FarmLaborDataNotifierChangedDescription).Notify(
						dataChangedNotifierEventArgs);

                // After a successful save, the password shows as masked and is flagged as set.
                // This makes UserPasswordOverrideRightType return Read and enables change-password
                // outside SSO.
                FarmLaborPrintingCommand.PrintingCommand.Refresh();
                // In this case it is necessary to reinitialize the password on the entity since we do not have a good one
                if (CurrentItems.CurrentItem != null && CurrentItems.CurrentItem.AttachedUser != null)
                {
                    CurrentItems.CurrentItem.AttachedUser.BeginEdit();
                    CurrentItems.CurrentItem.AttachedUser.ReadablePassword = "******";
                    CurrentItems.CurrentItem.AttachedUser.IsPasswordSetOnNewUser = true;
                    CurrentItems.CurrentItem.AttachedUser.EndEdit();
                    CurrentItems.CurrentItem.AttachedUser.Refresh();
                }
			}
			else
			{
                // Violations are thrown here, and the method's false return reflects the same
                // result.
                ThrowBusinessResult(businessResult);
			}

			return !businessResult.HasViolations();
		}

		/// <summary>
		/// Builds the update flags from what changed. For example, a modified description with an
		/// attached user plus only a farm groups change gives Description, UserRight and
		/// FarmGroups. Any user change forces UserRight, Description and Header together.
		/// </summary>
		private Common.Third.FarmLabor.FarmLaborInfoLevels CalculateFarmLaborInfoLevel()
		{
			var infoLevelToUpdate = Common.Third.FarmLabor.FarmLaborInfoLevels.None;
			if (CurrentItems.CurrentItem.Description != null &&
				 CurrentItems.CurrentItem.Description.IsModified)
			{
				infoLevelToUpdate |= Common.Third.FarmLabor.FarmLaborInfoLevels.Description;
				if (CurrentItems.CurrentItem.AttachedUser != null)
				{
					infoLevelToUpdate |= Common.Third.FarmLabor.FarmLaborInfoLevels.UserRight;
				}
			}
			var thirdToUpdate = GetUpdatedThirdInfoLevels();
			if ((thirdToUpdate & Common.Third.ThirdInfoLevels.ThirdDescription) ==
				 Common.Third.ThirdInfoLevels.ThirdDescription)
			{
				infoLevelToUpdate |= Common.Third.FarmLabor.FarmLaborInfoLevels.Header;
			}
			if ((thirdToUpdate & Common.Third.ThirdInfoLevels.User) == Common.Third.ThirdInfoLevels.User)
			{
				infoLevelToUpdate = infoLevelToUpdate | Common.Third.FarmLabor.FarmLaborInfoLevels.UserRight
					 | Common.Third.FarmLabor.FarmLaborInfoLevels.Description | Common.Third.FarmLabor.FarmLaborInfoLevels.Header;
			}
			if ((thirdToUpdate & Common.Third.ThirdInfoLevels.FarmGroups) ==
				 Common.Third.ThirdInfoLevels.FarmGroups)
			{
				infoLevelToUpdate |= Common.Third.FarmLabor.FarmLaborInfoLevels.FarmGroups;
			}

			return infoLevelToUpdate;
		}

        /// <summary>
        /// Prepares creation from footer event arguments. The farm group is stored for the
        /// default-value handler and the lock flags are set before Add, so the rights reflect them
        /// as soon as the new row appears.
        /// </summary>
        public void NewFarmLabor(FarmLaborFooterNotifierEventArgs eventArgs)
        {          
            if(!GuidHelper.IsNullOrEmpty(eventArgs.FarmGroupId))
            {
                creatingFarmGroupId = eventArgs.FarmGroupId;
                BusinessResult businessResultFarmGroup;
                var loadFarmGroupDataProvider = InstanceFor
                                         <LookupFarmGroupDataProvider>
                                         (LookupFarmGroupDataProvider.Description);

                var params1 = new HashSet<Guid>();
                params1.Add(creatingFarmGroupId);
                var lookupFarmGroupFilter = new LookupFarmGroupFilter
                {
                    IdsToLoad = params1,
                    LoadingLevel = LoadingLevel.Code
                };
                loadFarmGroupDataProvider.GetEntities(lookupFarmGroupFilter, out businessResultFarmGroup);

          
            }


            // Set before CurrentItems.Add so that the farm group right is already Read when the
            // new item is shown.
            lockFarmGroup = eventArgs.LockFarmGroup;

            lockFarmLaborKind = eventArgs.LockFarmLaborKinds;
            
            // Add raises SetDefaultValues, which uses creatingFarmGroupId and then clears it.
            CurrentItems.Add();

            // A requested kind replaces the default None after the add. The description is left in
            // edit mode with this change pending.
            if (eventArgs.FarmLaborKind != FarmLaborKinds.None)
			{
				CurrentItems.CurrentItem.Description.BeginEdit();
				CurrentItems.CurrentItem.Description.FarmLaborKind = eventArgs.FarmLaborKind;
			}
        }

        /// <summary>
        /// Returns the ids of the selected items in selection order, or an empty list when nothing
        /// is selected; it never returns null.
        /// </summary>
        public List<Guid> PrintingSelectedIds()
        {
            var currentIds = new List<Guid>();

            if (!CurrentItems.SelectedItems.IsNullOrEmpty())
            {
                foreach (var item in CurrentItems.SelectedItems)
                {
                    currentIds.Add(item.Id);
                }
            }
            return currentIds;
        }

        #endregion

        #endregion
    }
}
