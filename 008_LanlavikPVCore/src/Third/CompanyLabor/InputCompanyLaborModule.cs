/*
 * Drives the input screen for company labor records on top of the generic third-party input
 * module: it loads and saves them through IInputCompanyLaborService, fills default values, and
 * manages each record's farm-group rights and attached user. The constructor hooks handlers onto
 * shared view properties and lookup events, and those handlers read the module's CurrentItems to
 * filter the lookups by the current record's company. LoadData and SaveExecutedInternal pick what
 * to load or update from CompanyLaborInfoLevels flags. The partner consent members call the
 * consent and ACL adapters synchronously and cache the partner id, partner and secret data in
 * instance fields. The current record's NeedRecomputePartnerSecretData flag forces the secret data
 * to be fetched again after a regeneration. RightType properties tagged with DependOn compute
 * whether fields are shown, editable or read-only.
 */
using Lanlavik.Data;
using Lanlavik.PV.APISoapAdapter;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Third.CompanyLabor;
using Lanlavik.PV.Common.Third.Company;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.Third.CompanyLabor.InputCompanyLabor;
using Lanlavik.PV.Core.Third.Company;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.Progiciel.Authentication;
using Lanlavik.Progiciel.Data.Domain;
using Lanlavik.Progiciel.Data.Startup;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.Progiciel.Windows;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Host;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Rights;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Windows;
using System.Windows.Input;
using ApiClientHelper = Lanlavik.PV.APISoapAdapter.ApiClientHelper;

namespace Lanlavik.PV.Core.Third.CompanyLabor
{
    using CompanyLabor = Lanlavik.PV.Common.Third.CompanyLabor.CompanyLabor;

    public class InputCompanyLaborModule : InputThirdModule<CompanyLabor, CompanyLaborView, CompanyLaborDeleteManager, Guid>
    {

        #region Constructors

        /// <summary>
        /// Subscribes this instance to events on shared view properties and lookup registries, so
        /// every handler below runs against this module's CurrentItems; it also makes the default
        /// filter show the organization.
        /// </summary>
        public InputCompanyLaborModule()
        {
            // Event register
            CompanyLaborView.CompanyLaborViewInstance.SetDefaultValues += CompanyLaborViewInstance_SetDefaultValues;

            CompanyLaborDescriptionView.CompanyIdProperty.Changing += CompanyIdProperty_Changing;
            CompanyLaborDescriptionView.CompanyIdProperty.Changed += CompanyIdProperty_Changed;

            LookupCompanyModule.LookupEvents[CompanyLaborDescriptionView.CompanyIdProperty].Initialize += LookupCompany_Initialize;

            ThirdView<CompanyLabor>.FarmGroupRightsProperty.LoadingValueOnVisible += FarmGroupRightsProperty_LoadingValueOnVisible;

            LookupFarmGroupModule.LookupEvents[ThirdFarmGroupRightView.IdProperty].Initialize += LookupFarmGroup_Initialize;

            Manager.NeedCommandBindings += Manager_NeedCommandBindings;

            DefaultFilterModule.ShowOrganization = true;
        }

        /// <summary>
        /// Supplies the binding that links the add-farm-group-rights command to its execute and
        /// can-execute handlers whenever the manager asks for command bindings.
        /// </summary>
        private void Manager_NeedCommandBindings(object sender, GetCommandBindingsEventArgs e)
        {
            e.CommandBindings.Add(new CommandBinding(UserView.AddThirdFarmGroupRightsCommand, AddThirdFarmGroupRightsCommandExecuted, AddThirdFarmGroupRightsCommandCanExecute));
        }

        /// <summary>
        /// Opens a modal multi-select farm-group lookup seeded with the current record's non-empty
        /// right ids, then rebuilds the rights list from the selection only if it differs.
        /// </summary>
        private void AddThirdFarmGroupRightsCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (CurrentItems.CurrentItem != null)
            {
                if (CurrentItems.CurrentItem.FarmGroupRights != null)
                {
                    List<Guid> initSelectedIds = new List<Guid>();
                    List<Guid> selectedIds = new List<Guid>();
                    foreach (ThirdFarmGroupRightView thirdFarmGroupRight in CurrentItems.CurrentItem.FarmGroupRights)
                    {
                        if (thirdFarmGroupRight.Id != Guid.Empty)
                        {
                            initSelectedIds.Add(thirdFarmGroupRight.Id);
                        }
                    }
                    // The helper is keyed into LookupFarmGroupModule.LookupEvents below, so
                    // InputCompanyLaborModule_Initialize sets this modal lookup's filter and not
                    // LookupFarmGroup_Initialize.
                    LookupHelper helper = LookupHelper.CreateHelper(this);
                    helper.KindId = "LookupFarmGroupModal";
                    helper.SelectedKeys = initSelectedIds;
                    helper.IsMultiSelection = true;

                    LookupFarmGroupModule.LookupEvents[helper].Initialize += InputCompanyLaborModule_Initialize;
                    helper.Show();

                    // SelectedKeys is read after Show returns, so it holds the user's final
                    // choice, which starts from initSelectedIds.
                    foreach (Guid selected in helper.SelectedKeys)
                    {
                        selectedIds.Add(selected);
                    }

                    // SequenceEqual is order-sensitive: ids [A, B] returned as [B, A] count as a
                    // change and the list is rebuilt with the same rights in the new order.
                    if (!selectedIds.SequenceEqual(initSelectedIds))
                    {
                        CurrentItems.CurrentItem.FarmGroupRights.BeginEdit();
                        // The old rows are all cleared and one row is added per selected id;
                        // clearing every row removes all rights when the selection is empty.
                        CurrentItems.CurrentItem.FarmGroupRights.Clear();
                        if (selectedIds.IsNotNullOrEmpty())
                        {
                            foreach (Guid selectedId in selectedIds)
                            {
                                CurrentItems.CurrentItem.FarmGroupRights.Add();
                                // Each new row is put into edit mode before its Id is assigned, so
                                // the assignment goes through the row's edit cycle.
                                CurrentItems.CurrentItem.FarmGroupRights.CurrentItem.BeginEdit();
                                CurrentItems.CurrentItem.FarmGroupRights.CurrentItem.Id = selectedId;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Sets the filter of the modal lookup opened by the add-rights command: description-level
        /// loading, only the current record's company, all farm groups, and read-only rights on the
        /// company.
        /// </summary>
        private void InputCompanyLaborModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupFarmGroupFilter> e)
        {
            if (CurrentItems.CurrentItem != null)
            {
                e.Params.LoadingLevel = LoadingLevel.Description;
                e.Params.CompanyIds = new List<Guid>()
                {
                    CurrentItems.CurrentItem.Description.CompanyId
                };

                e.Params.GetAllFarmGroups = true;
                e.Params.CompanyOverrideRightType = RightType.ReadOnly;
            }
        }

        #endregion

        #region Code

        #region ConsentApi

        /// <summary>
        /// Cache for the partner's client settings; it is refilled by the getter below when empty
        /// or when the current record asks for a recompute.
        /// </summary>
        private APISoapAdapter.Adapter.ACLAdapter.Entities.PartnerSecret _partnerSecretDatas;
        public APISoapAdapter.Adapter.ACLAdapter.Entities.PartnerSecret PartnerSecretDatas
        {
            get
            {
                // A refetch happens on first use, or when the current record's
                // NeedRecomputePartnerSecretData is true, as GenerateSecretCommand sets it after
                // regenerating the secret.
                if (_partnerSecretDatas is null || (CurrentItems.CurrentItem is not null && CurrentItems.CurrentItem.NeedRecomputePartnerSecretData))
                {
                    ACLAdapter aclAdapter = new ACLAdapter(new ApiClientHelper(new InternalClientSideHttpRequestHelper(), new System.Net.Http.HttpClient()));
                    // Task.Run runs the async call on a thread-pool thread and GetResult blocks
                    // until it ends, so the continuation does not have to come back to the calling
                    // thread; the other adapter calls in this module use the same pattern.
                    var result = System.Threading.Tasks.Task.Run(async () =>
                    {
                        return await aclAdapter.GetPartnerClientSettings(PartnerIdOwnerShipDomain);
                    }).GetAwaiter().GetResult();

                    // Only the settings part of the result tuple is kept; Item2 is not examined
                    // here, so a failed call stores whatever Item1 holds.
                    _partnerSecretDatas = result.Item1;

                    // The flag is cleared right after the refetch, so each request for a recompute
                    // triggers exactly one service call.
                    if (CurrentItems.CurrentItem is not null && CurrentItems.CurrentItem.NeedRecomputePartnerSecretData)
                        CurrentItems.CurrentItem.NeedRecomputePartnerSecretData = false;
                }

                return _partnerSecretDatas;
            }
            set
            {
                _partnerSecretDatas = value;
            }
        }

        /// <summary>
        /// DependOn re-evaluates this text when the recompute flag changes; reading it calls
        /// PartnerSecretDatas, which refetches and clears the flag.
        /// </summary>
        [DependOn("CurrentItems.CurrentItem.NeedRecomputePartnerSecretData")]
        public string SecretTextInformation
        {
            get
            {
                if (PartnerSecretDatas is not null)
                {
                    if (PartnerSecretDatas.LastGenerationDate.HasValue)
                    {
                        // The last generation date is marked as UTC and formatted as an ISO-like
                        // timestamp with two fractional-second digits and a literal Z before being
                        // put into the resource text.
                        return ApplicationResources.Instance.GetString("Core.Third.APITechnicalInformationsControl.SecretTextInformationWithGeneration", DateTime.SpecifyKind(PartnerSecretDatas.LastGenerationDate.Value, DateTimeKind.Utc).ToString("yyyy-MM-dd'T'HH:mm:ss.ff'Z'"));
                    }
                }

                // Null settings and settings without a generation date both fall back to the text
                // that has no date.
                return ApplicationResources.Instance.GetString("Core.Third.APITechnicalInformationsControl.SecretTextInformationWithoutGeneration");
            }
        }

        public ViewCommand SendPartnerEmailInformationsCommand => GetValue(SendPartnerEmailInformationsCommandProperty);
        public static readonly ViewCommandProperty<InputCompanyLaborModule> SendPartnerEmailInformationsCommandProperty = new ViewCommandProperty<InputCompanyLaborModule>(nameof(SendPartnerEmailInformationsCommand), SendPartnerEmailInformationsCommandProperty_Execute);
        /// <summary>
        /// Lists the partner's secret email addresses in a confirmation box and, if the user
        /// accepts, asks the consent service to send the technical information without regenerating
        /// the secret or the user.
        /// </summary>
        private static void SendPartnerEmailInformationsCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputCompanyLaborModule> e)
        {
            var module = e.EntityView.CurrentModule as InputCompanyLaborModule;

            var emails = module.Partner?.SecretEmailAddresses;
            // With no partner, or a partner without addresses, the user gets a message and no
            // service call is made.
            if (emails is null || emails.Count == 0)
            {
                DialogBox.ShowMessage(ApplicationResources.Instance.GetString("Core.Third.APITechnicalInformationsControl.UnexistingEmailAdressesForSendingInformations"), System.Windows.MessageBoxButton.OK);
                return;
            }

            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append(ApplicationResources.Instance.GetString("Core.Third.APITechnicalInformationsControl.SendingMailInformationNotification"));
            // With two addresses A and B the body reads: notification text, then " \r\n -A\r\n
            // -B", then a blank line and the validation text, so each address sits on its own dash
            // line.
            stringBuilder.Append(" \r\n -");
            stringBuilder.Append(string.Join("\r\n -", emails));
            stringBuilder.Append("\r\n \r\n");
            stringBuilder.Append(ApplicationResources.Instance.GetString("Core.Third.APITechnicalInformationsControl.SendingMailInformationSendingValidationText"));

            if (DialogBox.Confirm(stringBuilder.ToString(), DialogHostButton.OKCancel) == MessageBoxResult.OK)
            {
                Guid APIUserId = module.CurrentItems.Where(item => item.AttachedUser != null && item.AttachedUser.IsAPIUser).First().AttachedUser.Id;

                GeofoliaConsentAdapter geofoliaConsentAdapter = new GeofoliaConsentAdapter(new ApiClientHelper(new InternalClientSideHttpRequestHelper(), new System.Net.Http.HttpClient()));
                var result = System.Threading.Tasks.Task.Run(async () =>
                {
                    // The SendInformation flag alone is set, with the partner-owner consumption
                    // mode, so only the send step is requested.
                    RegenerateTechnicalInfoParameters parameters = new RegenerateTechnicalInfoParameters()
                    {
                        PartnerId = module.PartnerIdOwnerShipDomain,
                        RegenerateSecret = false,
                        RegenerateUser = false,
                        SendInformation = true,
                        DataConsumptionMode = DataConsumptionModes.PartnerOwner,
                        Body = null
                    };

                    return await geofoliaConsentAdapter.RegenerateTechnicalInformation(parameters);
                }).GetAwaiter().GetResult();

                // Item1 is the success flag and Item2 the message shown through CheckBusinessError
                // when the call fails.
                if (!result.Item1)
                    e.EntityView.CheckBusinessError(0, result.Item2);
            }
        }

        public ViewCommand GenerateSecretCommand => GetValue(GenerateSecretCommandProperty);
        public static readonly ViewCommandProperty<InputCompanyLaborModule> GenerateSecretCommandProperty = new ViewCommandProperty<InputCompanyLaborModule>(nameof(GenerateSecretCommand), GenerateSecretCommandProperty_Execute);
        /// <summary>
        /// Regenerates the partner's API secret through the consent service and then marks the
        /// current record so the secret data and its text are refreshed.
        /// </summary>
        private static void GenerateSecretCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputCompanyLaborModule> e)
        {
            var module = e.EntityView.CurrentModule as InputCompanyLaborModule;

            if (module.PartnerSecretDatas != null)
            {
                // A confirmation is asked only when a secret was already generated; a null
                // settings object or one without a date goes straight to generation.
                if (module.PartnerSecretDatas.LastGenerationDate != null && DialogBox.Confirm(ApplicationResources.Instance.GetString("Core.Third.APITechnicalInformationsControl.SecretReGenerationConfirmationMessage")) != MessageBoxResult.OK)
                {
                    return;
                }
            }

            Guid APIUserId = module.CurrentItems.Where(item => item.AttachedUser != null && item.AttachedUser.IsAPIUser).First().AttachedUser.Id;

            GeofoliaConsentAdapter geofoliaConsentAdapter = new GeofoliaConsentAdapter(new ApiClientHelper(new InternalClientSideHttpRequestHelper(), new System.Net.Http.HttpClient()));
            var result = System.Threading.Tasks.Task.Run(async () =>
            {
                // RegenerateSecret alone is set, and no information is sent, so this call replaces
                // the secret without touching the user or emailing anyone.
                RegenerateTechnicalInfoParameters parameters = new RegenerateTechnicalInfoParameters()
                {
                    PartnerId = module.PartnerIdOwnerShipDomain,
                    RegenerateSecret = true,
                    RegenerateUser = false,
                    SendInformation = false,
                    Body = null,
                    DataConsumptionMode = null
                };
                return await geofoliaConsentAdapter.RegenerateTechnicalInformation(parameters);
            }).GetAwaiter().GetResult();

            if (!result.Item1)
                e.EntityView.CheckBusinessError(0, result.Item2);

            // The flag is set even when the call failed, so the next read of PartnerSecretDatas
            // refetches in either case.
            module.CurrentItems.CurrentItem.NeedRecomputePartnerSecretData = true;
        }

        /// <summary>
        /// Re-evaluated when the current record changes or its user's API flag changes.
        /// </summary>
        [DependOn("CurrentItems.CurrentItem.AttachedUser.IsAPIUser")]
        [DependOn("CurrentItems.CurrentPosition")]
        public RightType PartnerOwnerDescriptionsRight
        {
            get
            {
                // Normal only when the static column right is Normal and the current record has an
                // attached API user; any missing link in that chain gives Hidden.
                return (IsPartnerOwnerUserColumnOverrideRightType == RightType.Normal && CurrentItems != null && CurrentItems.CurrentItem != null && CurrentItems.CurrentItem.AttachedUser != null && CurrentItems.CurrentItem.AttachedUser.IsAPIUser) ? RightType.Normal : RightType.Hidden;
            }
        }

        /// <summary>
        /// Computed on every read with no caching: individual solutions get Hidden, non-admins or a
        /// failed admin check get ReadOnly, and admins get Normal only if the owner-partner lookup
        /// succeeds.
        /// </summary>
        public static RightType IsPartnerOwnerUserColumnOverrideRightType
        {
            get
            {
                if (FunctionManagerClientHelper.IsIndividual())
                    return RightType.Hidden;

                //Si l'utilisateur n'est pas admin
                var isAdminResult = FunctionManagerClientHelper.IsUserAdmin(FunctionManager.Instance);
                if (!isAdminResult.IsSuccess || !isAdminResult.Value)
                {
                    return RightType.ReadOnly;
                }

                ConsentAdapter consentAdapter = new ConsentAdapter(new ApiClientHelper(new InternalClientSideHttpRequestHelper(), new System.Net.Http.HttpClient()));
                var result = System.Threading.Tasks.Task.Run(async () =>
                {
                    return await consentAdapter.GetPartnerOwnerDomain(ClientContext.Current.DomainId);
                }).GetAwaiter().GetResult();

                //En cas de problème de connexion
                if (!StringHelper.IsNullOrEmpty(result.Item2) || GuidHelper.IsNullOrEmpty(result.Item1))
                    return RightType.Hidden;

                return RightType.Normal;
            }
        }

        /// <summary>
        /// Fetched once per module and kept in _consentOwnerPartnerId; the error part of the result
        /// is not examined, so a failed call caches whatever id it returned.
        /// </summary>
        public Guid PartnerIdOwnerShipDomain
        {
            get
            {
                if (!_consentOwnerPartnerId.HasValue)
                {
                    ConsentAdapter consentAdapter = new ConsentAdapter(new ApiClientHelper(new InternalClientSideHttpRequestHelper(), new System.Net.Http.HttpClient()));
                    var task = System.Threading.Tasks.Task.Run(async () =>
                    {
                        return await consentAdapter.GetPartnerOwnerDomain(ClientContext.Current.DomainId);
                    }).GetAwaiter().GetResult();
                    _consentOwnerPartnerId = task.Item1;
                }
                return _consentOwnerPartnerId.Value;
            }
        }

        /// <summary>
        /// Null means the id has not been fetched yet; the Partner getter sets it to Guid.Empty
        /// when no partner is found, which also stops later refetches.
        /// </summary>
        public Guid? _consentOwnerPartnerId;

        /// <summary>
        /// Loaded on first read from the owner partner id; a service error is reported and leaves
        /// _partner null, so the next read calls the service again.
        /// </summary>
        public PartnerDTO Partner
        {
            get
            {
                if (_partner == null)
                {
                    ConsentAdapter consentAdapter = new ConsentAdapter(new ApiClientHelper(new InternalClientSideHttpRequestHelper(), new System.Net.Http.HttpClient()));
                    var task = System.Threading.Tasks.Task.Run(async () =>
                    {
                        return await consentAdapter.GetPartnerById(this.PartnerIdOwnerShipDomain);
                    }).GetAwaiter().GetResult();

                    if (!StringHelper.IsNullOrEmpty(task.Item2))
                    {
                        CheckBusinessError(0, task.Item2);
                    }
                    else if (task.Item1 is not null)
                    {
                        _partner = task.Item1;
                    }
                    else
                    {
                        // A successful call with no partner resets the cached owner id to empty,
                        // so PartnerIdOwnerShipDomain returns Guid.Empty from then on, LoadData
                        // skips the API-user lookup and CancelEditInternal skips its re-marking.
                        _consentOwnerPartnerId = Guid.Empty;
                    }
                }
                return _partner;
            }
        }

        private PartnerDTO _partner;

        #endregion

        protected override DirectoryKind ThirdUserDirectory
        {
            get
            {
                return DirectoryKind.CompanyLabor;
            }
        }

        public List<Guid> CompanyIds { get; set; }

        protected override string InputRightId
        {
            get
            {
                return "17";
            }
        }

        /// <summary>
        /// The INSEE city label is shown only when the solution country code is exactly "FR".
        /// </summary>
        public static RightType INSEECityLabelRightType
        {
            get
            {
                if (FunctionManagerClientHelper.GetSolutionCountryCode() == "FR")
                {
                    return RightType.Normal;
                }
                return RightType.Hidden;
            }
        }

        /// <summary>
        /// Import is available when the user has either creation or modification rights on function
        /// "10168"; read-only or no access hides it.
        /// </summary>
        public static RightType ImportCompanyLaborRightType
        {
            get
            {
                //En création ou en modification il faut la gestion d'import
                if (FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "10168") || FunctionManagerClientHelper.IsRightTypeModification(FunctionManager.Instance,  "10168"))
                {
                    return RightType.Normal;
                }
                return RightType.Hidden;
            }
        }

        /// <summary>
        /// Re-evaluated when the attached user's selection or password changes.
        /// </summary>
        [DependOn("CurrentItems.CurrentItem.AttachedUser.IsSelected")]
        [DependOn("CurrentItems.CurrentItem.AttachedUser.Password")]
        public RightType UserPasswordOverrideRightType
        {
            get
            {
                // While the attached user is canceling an edit the password stays read-only,
                // whatever the new-user state.
                if (CurrentItems.CurrentItem.AttachedUser.IsCancelingEdit)
                {
                    return RightType.ReadOnly;
                }

                // The password is editable only until it has been set on a new user;
                // SaveExecutedInternal sets IsPasswordSetOnNewUser to true after a successful
                // save, which makes it read-only again.
                if (!CurrentItems.CurrentItem.AttachedUser.IsPasswordSetOnNewUser)
                {
                    return RightType.Normal;
                }
                else
                {
                    return RightType.ReadOnly;
                }
            }
        }

        [DependOn(nameof(UserPasswordOverrideRightType))]
        public RightType UserConfirmationPasswordOverrideRightType
        {
            get
            {
                // The confirmation field is shown only when the password itself is editable.
                return this.UserPasswordOverrideRightType == RightType.Normal ? RightType.Normal : RightType.Hidden;
            }
        }

        [DependOn(nameof(UserPasswordOverrideRightType))]
        public RightType ChangedPasswordOverrideRightType
        {
            get
            {
                // With Windows authentication, passwords are not handled here, so the
                // change-password control is hidden.
                if (PVContextManager.AuthenticationMode == AuthenticationModes.WindowsUserAuthentication)
                {
                    return RightType.Hidden;
                }

                // The change-password control is the mirror of the password field: hidden while
                // the password can be typed directly, shown once it is read-only.
                return this.UserPasswordOverrideRightType == RightType.Normal ? RightType.Hidden : RightType.Normal;
            }
        }

        [DependOn("CurrentItems.CurrentPosition")]
        public override RightType CustomerIdOverrideRightType
        {
            get
            {
                // Reads function "139" from the function manager each time the current position
                // changes.
                return FunctionManager.Instance.GetFunction("139").RightType;
            }
        }

        public ViewCommand ChangePasswordCommand => GetValue(ChangePasswordCommandProperty);
        public static readonly ViewCommandProperty<InputCompanyLaborModule> ChangePasswordCommandProperty = new ViewCommandProperty<InputCompanyLaborModule>(nameof(ChangePasswordCommand), ChangePasswordCommandProperty_Execute);
        /// <summary>
        /// Opens the change-password form for the current record's attached user with the login
        /// locked; the form is disposed when the dialog closes and its result is not read here.
        /// </summary>
        private static void ChangePasswordCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputCompanyLaborModule> e)
        {
            ChangePasswordParams changePasswordParams = new ChangePasswordParams();
            changePasswordParams.CurrentUser = e.EntityView.CurrentItems.CurrentItem.AttachedUser.Entity;
            changePasswordParams.IsUserLoginEditable = false;

            using (ChangePasswordForm changePasswordForm = new ChangePasswordForm(changePasswordParams))
            {
                changePasswordForm.ShowDialog(DialogHostButton.OKCancel);
            }
        }

        /// <summary>
        /// Adding farm-group rights needs a current record with a description whose company is set,
        /// because the lookup filters farm groups by that company.
        /// </summary>
        private void AddThirdFarmGroupRightsCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (CurrentItems?.CurrentItem?.Description == null || (CurrentItems.CurrentItem.Description.CompanyId.IsNullOrEmpty()))
            {
                e.CanExecute = false;
            }
            else
            {
                e.CanExecute = true;
            }
        }
        /// <summary>
        /// Sets the filter of the inline farm-group lookup for the current rights row: filtered
        /// entity loading when criteria were typed, otherwise description level, limited to the
        /// record's company.
        /// </summary>
        private void LookupFarmGroup_Initialize(object sender, InitializeLookupModuleEventArgs<LookupFarmGroupFilter> e)
        {
            if (CurrentItems.CurrentItem != null && CurrentItems.CurrentItem.FarmGroupRights != null && CurrentItems.CurrentItem.FarmGroupRights.CurrentItem != null)
            {
                if (e.FilterParams != null)
                {
                    e.Params.LoadingLevel = LoadingLevel.Entities;
                    e.Params.FilterValue = e.FilterParams.Criteria.ToString();
                }
                else
                {
                    e.Params.LoadingLevel = LoadingLevel.Description;
                }

                e.Params.GetAllFarmGroups = true;
                e.Params.CompanyIds = new List<Guid>()
                {
                    CurrentItems.CurrentItem.Description.CompanyId
                };
                // The current row's id is preselected, and the ids of every other row are gathered
                // into AffectedFarmGroupIds; with a single row that list stays null.
                e.Params.SelectedKeys = new HashSet<Guid>()
                {
                    CurrentItems.CurrentItem.FarmGroupRights.CurrentItem.Id
                };

                foreach (ThirdFarmGroupRightView farmGroupRightView in CurrentItems.CurrentItem.FarmGroupRights)
                {
                    if (farmGroupRightView != CurrentItems.CurrentItem.FarmGroupRights.CurrentItem)
                    {
                        if (e.Params.AffectedFarmGroupIds == null)
                            e.Params.AffectedFarmGroupIds = new List<Guid>();
                        e.Params.AffectedFarmGroupIds.Add(farmGroupRightView.Id);
                    }

                }
            }
        }
        /// <summary>
        /// Loads the farm-group rights only the first time the property becomes visible, while it
        /// is still null.
        /// </summary>
        private void FarmGroupRightsProperty_LoadingValueOnVisible(object sender, LoadingOnVisibleEventArgs<ThirdView<CompanyLabor>> e)
        {
            if (e.ParentView.FarmGroupRights == null)
                LoadDataExecutedDefault(CompanyLaborInfoLevels.FarmGroupRights);
        }

        /// <summary>
        /// Asks for confirmation before changing the company of a record that has an attached user,
        /// since the farm or farm-group rights tied to the old company are affected.
        /// </summary>
        public void CompanyIdProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<CompanyLaborDescription, CompanyLaborDescriptionView, Guid> e)
        {
            // No prompt is shown when the value does not change or when the previous company was
            // empty, as on a new record's first company choice.
            if (CurrentItems.CurrentItem.UpdatingEntity.AttachedUser != null && e.ProposedValue != e.CurrentValue && e.CurrentValue != Guid.Empty)
            {
                // The first name and name fill the placeholders of the chosen message.
                string[] format =
                {
                    CurrentItems.CurrentItem.UpdatingEntity.ThirdDescription.FirstName,
                    CurrentItems.CurrentItem.UpdatingEntity.ThirdDescription.Name
                };

                FarmGroupDisplayInfo farmGroupDisplayInfo = FunctionManagerClientHelper.GetFarmGroupDisplayInfo(FunctionManager.Instance, "23");
                string message = string.Empty;

                // The display kind read from function "23" picks a farm-based or farm-group-based
                // message.
                switch (farmGroupDisplayInfo.FarmGroupResourceKind)
                {
                    case FarmGroupResourceKind.Farm:
                        message = ApplicationResources.Instance.GetString("Core.Third.CompanyLabor.Message.CompanyChangingDeleteFarmRights", format);
                        break;
                    case FarmGroupResourceKind.FarmGroup:
                        message = ApplicationResources.Instance.GetString("Core.Third.CompanyLabor.Message.CompanyChangingDeleteFarmGroupRights", format);
                        break;
                }

                if (DialogBox.Confirm(message) == MessageBoxResult.Cancel)
                {
                    // Cancelling the dialog rejects the proposed company and keeps the current
                    // one.
                    e.CancelValue = true;
                }
            }
        }
        /// <summary>
        /// After a company change on a record with a user, grants all farm-group rights again.
        /// </summary>
        public void CompanyIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<CompanyLaborDescription, CompanyLaborDescriptionView, Guid> e)
        {
            if (CurrentItems.CurrentItem.UpdatingEntity.AttachedUser != null)
            {
                CurrentItems.CurrentItem.ThirdDescription.BeginEdit();
                // When the value is already 1 it is first set to 0, so the final assignment to 1
                // always follows a different value.
                if (CurrentItems.CurrentItem.ThirdDescription.HasAllFarmGroupRights == 1)
                {
                    CurrentItems.CurrentItem.ThirdDescription.HasAllFarmGroupRights = 0;
                }
                CurrentItems.CurrentItem.ThirdDescription.HasAllFarmGroupRights = 1;
            }
        }

        protected override CompanyLaborDeleteManager CreateDeleteManager()
        {
            return new CompanyLaborDeleteManager(this);
        }

        /// <summary>
        /// Preselects the companies from the module filter in the company lookup; when the user
        /// typed criteria, entities are loaded and filtered by that text.
        /// </summary>
        private void LookupCompany_Initialize(object sender, InitializeLookupModuleEventArgs<LookupCompanyFilter> e)
        {
            e.Params.ShowOrganization = true;
            e.Params.SelectedKeys = new HashSet<Guid>(Filter.CompanyIds);
            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.Entities;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
        }

        /// <summary>
        /// Fills a new record's defaults through CompanyLaborRule, using the default company from
        /// the filter settings that SaveExecutedInternal stores when a record is added; rule errors
        /// are raised through ThrowBusinessResult.
        /// </summary>
        private void CompanyLaborViewInstance_SetDefaultValues(object sender, EntityInstancePropertySetDefaultValuesEventArgs<CompanyLabor, CompanyLaborView> e)
        {
            BusinessResult businessResult = new BusinessResult();
            CompanyLaborRule rule = new CompanyLaborRule();
            rule.InitializeDefaultValues(e.NewEntity, DefaultFilterSettingsHelper.GetDefaultCompanyId(this.Filter), businessResult);
            ThrowBusinessResult(businessResult);
        }

        /// <summary>
        /// After the base cancel, marks the API user again on the loaded items.
        /// </summary>
        protected override void CancelEditInternal()
        {
            base.CancelEditInternal();

            // Dans le cas d'une annulation de modification le contexte est revenue à l'etat initial, et il faut recuperer les attributes de l'user loiggé
            // je simule une action d'attribute de nouveau sur le user

            if (_consentOwnerPartnerId != Guid.Empty)
            {
                // The re-marking runs only when the current record's user is not the API user; the
                // first loaded item whose user is the API user is then chosen.
                if (CurrentItems != null && CurrentItems.CurrentItem != null && CurrentItems.CurrentItem.AttachedUser != null && !CurrentItems.CurrentItem.AttachedUser.IsAPIUser)
                {
                    var SelectedItem = CurrentItems.Where(item => item.AttachedUser != null).FirstOrDefault(item => item.AttachedUser.IsAPIUser);
                    if (SelectedItem != null)
                    {
                        // The user is put into edit mode only from NoEdit or Display, so the flag
                        // can be set without restarting an edit already in progress.
                        if (SelectedItem.AttachedUser.EditState == EditState.NoEdit || SelectedItem.AttachedUser.EditState == EditState.Display)
                        {
                            SelectedItem.AttachedUser.BeginEdit();
                        }

                        SelectedItem.AttachedUser.IsAPIUser = false;
                        SelectedItem.AttachedUser.IsAPIUser = true;
                    }
                }
            }
        }

        #endregion

        #region Implementation

        /// <summary>
        /// Loads data for the requested info-level flags: Third loads the whole filtered collection
        /// and flags the API user, FarmGroupRights fills the current record's rights.
        /// </summary>
        protected override List<CompanyLabor> LoadData(System.Enum infoLevels, out BusinessResult businessResult)
        {
            CompanyLaborInfoLevels effectiveInfoLevels = (CompanyLaborInfoLevels)infoLevels;
            businessResult = new BusinessResult();
            CompanyLaborCollection collection = null;
            // The HttpClient is disposed at the end of the load, so the ACL adapter built on it is
            // used only inside this block.
            using (System.Net.Http.HttpClient client = new System.Net.Http.HttpClient())
            {
                if (effectiveInfoLevels.HasFlag(CompanyLaborInfoLevels.Third))
                {
                    // When Third is not requested, collection stays null and null is what this
                    // method returns, as on the visibility-triggered rights load.
                    collection = ServiceProviderHelper<IInputCompanyLaborService>.Instance.LoadCompanyLabors(Filter, out businessResult);

                    ACLAdapter aclAdapter = new ACLAdapter(new ApiClientHelper(new InternalClientSideHttpRequestHelper(), client));
                    // The API-user lookup is skipped when the owner partner id is empty.
                    if (!GuidHelper.IsNullOrEmpty(PartnerIdOwnerShipDomain))
                    {
                        var userPartnerLink = System.Threading.Tasks.Task.Run(async () =>
                        {
                            return await aclAdapter.GetUserPartnerLinkFromPartnerId(PartnerIdOwnerShipDomain);
                        }).GetAwaiter().GetResult();

                        if (!StringHelper.IsNullOrEmpty(userPartnerLink.Item2))
                        {
                            // Item2 is used as a resource key and its text is added as an error,
                            // but processing goes on and Item1 is still examined.
                            businessResult.AddError(0, ApplicationResources.Instance.GetString(userPartnerLink.Item2));
                        }

                        if (userPartnerLink.Item1 != null)
                        {
                            // The record whose attached user matches the partner's linked user id
                            // gets IsAPIUser set; at most one record, the first match, is flagged.
                            CompanyLabor companyLaborOwnerDomain = (collection.FirstOrDefault(cl => cl.AttachedUser?.Id == userPartnerLink.Item1.UserId));
                            if (companyLaborOwnerDomain != null)
                            {
                                companyLaborOwnerDomain.AttachedUser.IsAPIUser = true;
                            }
                        }
                    }
                }

                // Rights are loaded only for the current record; a value of 0 for
                // HasAllFarmGroupRights means explicit rights must be fetched, any other value
                // gives an empty list.
                if (effectiveInfoLevels.HasFlag(CompanyLaborInfoLevels.FarmGroupRights) && CurrentItems.CurrentItem != null)
                {
                    if (CurrentItems.CurrentItem.ThirdDescription.HasAllFarmGroupRights == 0)
                    {
                        // This call replaces businessResult, so errors gathered during the Third
                        // part are dropped when both flags are requested.
                        CompanyLabor companyLaborComplemented = ServiceProviderHelper<IInputCompanyLaborService>.Instance.LoadCompanyLabor(CurrentItems.CurrentItem.Id, CompanyLaborInfoLevels.FarmGroupRights, out businessResult);
                        if (companyLaborComplemented != null)
                        {
                            CurrentItems.CurrentItem.Entity.FarmGroupRights = companyLaborComplemented.FarmGroupRights;

                            //Si un groupe n'est plus valide Load des groupes en singulier de keys
                            HashSet<Guid> farmGroupKeysToLoad = new HashSet<Guid>();
                            foreach (ThirdFarmGroupRight farmGroupRight in companyLaborComplemented.FarmGroupRights)
                            {
                                // Farm groups absent from the description-level lookup cache are
                                // collected so they can be loaded by id in one request.
                                if (InstanceFor<LookupFarmGroupDataProvider>(LookupFarmGroupDataProvider.Description).GetEntity(farmGroupRight.Id) == null)
                                {
                                    farmGroupKeysToLoad.Add(farmGroupRight.Id);
                                }
                            }
                            if (farmGroupKeysToLoad.Count > 0)
                            {
                                LookupFarmGroupDataProvider dataProvider = InstanceFor<LookupFarmGroupDataProvider>(LookupFarmGroupDataProvider.Description);
                                // Sheet level with GetAllFarmGroups loads the missing groups by
                                // their ids; the entities are not used here, the call only fills
                                // the provider.
                                LookupFarmGroupFilter loadFarmGroups = new LookupFarmGroupFilter() { IdsToLoad = farmGroupKeysToLoad, LoadingLevel = LoadingLevel.Sheet, GetAllFarmGroups = true };
                                dataProvider.GetEntities(loadFarmGroups, out businessResult);
                            }
                        }
                        else
                        {
                            CurrentItems.CurrentItem.Entity.FarmGroupRights = new ThirdFarmGroupRightCollection();
                        }
                    }
                    else
                    {
                        CurrentItems.CurrentItem.Entity.FarmGroupRights = new ThirdFarmGroupRightCollection();
                    }
                    // Raising the property tells the view the rights collection was replaced.
                    ThirdView<CompanyLabor>.FarmGroupRightsProperty.RaiseProperty(CurrentItems.CurrentItem);
                }
                return collection;
            }
        }

        /// <summary>
        /// Saves the current record after the base save: add or update through the service, then
        /// refreshes caches and the attached user's password state.
        /// </summary>
        protected override bool SaveExecutedInternal()
        {
            if (!base.SaveExecutedInternal())
            {
                return false;
            }

            // Nothing is left to do when no record is selected or a delete is in progress.
            if (CurrentItems.CurrentItem == null || IsDeleting)
            {
                return true;
            }

            BusinessResult businessResult = new BusinessResult();
            CompanyLabor companyLabor = GetUpdatedThird();
            // The description is copied from the current entity onto the updated third before it
            // is sent.
            companyLabor.Description = CurrentItems.CurrentItem.Entity.Description;
            if (CurrentItems.CurrentItem.IsAdded)
            {
                ServiceProviderHelper<IInputCompanyLaborService>.Instance.AddCompanyLabor(companyLabor, out businessResult);

                // Sauvegarde du setting
                DefaultFilterSettingsHelper.SetDefaultCompanyId(Filter, CurrentItems.CurrentItem.Description.CompanyId);
            }
            else if (CurrentItems.CurrentItem.IsModified)
            {
                // Only the changed parts are sent; when nothing maps to a flag the update call is
                // skipped and businessResult stays empty.
                CompanyLaborInfoLevels updatedInfoLevel = CalculateCompanyLaborInfoLevel();
                if (updatedInfoLevel != CompanyLaborInfoLevels.None)
                {
                    ServiceProviderHelper<IInputCompanyLaborService>.Instance.UpdateCompanyLabor(companyLabor, updatedInfoLevel, out businessResult);

                    // When the saved user is the logged-in user and the update succeeded, the
                    // context is given the saved user.
                    if (!businessResult.HasViolations() && companyLabor.AttachedUser is not null && companyLabor.AttachedUser.Id == PVContextManager.AuthenticatedUser.Id)
                        PVContextManager.AuthenticatedUser = companyLabor.AttachedUser;

                    if (updatedInfoLevel.HasFlag(CompanyLaborInfoLevels.FarmGroupRights))
                    {
                        // Changed farm-group rights clear the farm lookup cache so it is reloaded
                        // with the new rights.
                        InstanceFor<LookupFarmDataProvider>(LookupFarmDataProvider.Description).Clear();
                    }
                }
            }

            // On success, also when the record was neither added nor modified, the user cache is
            // invalidated and the password is masked and marked as set.
            if (!businessResult.HasViolations())
            {
                InvalidateUserCache(CurrentItems.CurrentItem);

                if (CurrentItems.CurrentItem.AttachedUser is not null)
                {
                    CurrentItems.CurrentItem.AttachedUser.BeginEdit();

                    CurrentItems.CurrentItem.AttachedUser.ReadablePassword = "******";
                    // Setting IsPasswordSetOnNewUser makes UserPasswordOverrideRightType return
                    // ReadOnly, hides the confirmation field and shows the change-password
                    // control.
                    CurrentItems.CurrentItem.AttachedUser.IsPasswordSetOnNewUser = true;
                    CurrentItems.CurrentItem.AttachedUser.EndEdit();

                    CurrentItems.CurrentItem.AttachedUser.Refresh();
                }
            }
            ThrowBusinessResult(businessResult);
            return !businessResult.HasViolations();
        }

        /// <summary>
        /// Maps the record's changes to CompanyLaborInfoLevels flags for UpdateCompanyLabor.
        /// </summary>
        private CompanyLaborInfoLevels CalculateCompanyLaborInfoLevel()
        {
            CompanyLaborInfoLevels infoLevels = CompanyLaborInfoLevels.None;
            if (CurrentItems.CurrentItem.Description.IsModified)
                infoLevels |= CompanyLaborInfoLevels.Description;

            ThirdInfoLevels thirdInfoLevels = this.GetUpdatedThirdInfoLevels();
            if ((thirdInfoLevels & ThirdInfoLevels.Third) == ThirdInfoLevels.Third)
                infoLevels |= CompanyLaborInfoLevels.Third;

            // A third-description change also sets the Description flag: a change seen only on the
            // third description gives ThirdDescription | Description.
            if ((thirdInfoLevels & ThirdInfoLevels.ThirdDescription) == ThirdInfoLevels.ThirdDescription)
                infoLevels |= CompanyLaborInfoLevels.ThirdDescription | CompanyLaborInfoLevels.Description;

            if ((thirdInfoLevels & ThirdInfoLevels.FarmGroupRights) == ThirdInfoLevels.FarmGroupRights)
                infoLevels |= CompanyLaborInfoLevels.FarmGroupRights;

            return infoLevels;
        }

        #endregion

    }
}
