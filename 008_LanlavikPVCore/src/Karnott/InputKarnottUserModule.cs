/*
 * Lists the Karnott accounts stored for the current user's farm groups, one user per group, and
 * lets the form connect, send or receive depending on KarnottUserFormMode. The constructor loads
 * the Karnott settings and the farm group ids, hooks the load, save, lookup and FarmGroupId
 * events, then runs the default load. Loading fills the list for FarmGroupIds and aligns
 * FarmGroupId with the current user, and changing FarmGroupId moves the current item to that
 * group's user. In Connection mode a save authenticates against the Karnott web service and stores
 * the returned token; in SendData and ReceiveData the groups are narrowed to connected ones and
 * the current item stays in edit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.Windows.Data;
using Lanlavik.PV.Common.Karnott;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.Rights;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Core.Third;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.Windows.Lookups;
using Lanlavik.PV.Core.Karnott.InputKarnottUser;

namespace Lanlavik.PV.Core.Karnott
{
    /// <summary>
    /// Module de liste des comptes Karnott Web
    /// </summary>
    public class InputKarnottUserModule : UIListModule<KarnottUser, KarnottUserView>
    {
        #region Propriétés statiques 

        /// <summary>
        /// Module-level selected farm group, named after KarnottUserView.FarmGroupId; its Changed
        /// event drives the current item and its lookup events are keyed on it.
        /// </summary>
        public static readonly ViewValueProperty<InputKarnottUserModule, Guid> FarmGroupIdProperty =
            new ViewValueProperty<InputKarnottUserModule, Guid>(nameof(KarnottUserView.FarmGroupId));

        #endregion

        #region Champs

        /// <summary>
        /// Backing field for KarnottUserFormMode; assigning the property rather than the field is
        /// what reloads the groups and the edit state.
        /// </summary>
        private KarnottUserFormMode _karnottUserFormMode;

        /// <summary>
        /// Backing field for IsRunning, which both data button rights read.
        /// </summary>
        private bool _isRunning;

        #endregion

        #region Propriétés

        /// <summary> Mode du formulaire </summary>
        public KarnottUserFormMode KarnottUserFormMode
        {
            get { return _karnottUserFormMode; }
            set
            {
                if (_karnottUserFormMode != value)
                {
                    // The field is written before GetFarmGroupIds runs, because that method
                    // filters on the new mode.
                    _karnottUserFormMode = value;
                    FarmGroupIds = GetFarmGroupIds();
                    // With no group left the previous FarmGroupId is kept; otherwise the first id
                    // of the list becomes the selection.
                    if (FarmGroupIds.Any())
                    {
                        FarmGroupId = FarmGroupIds[0];
                    }
                    // Send and receive modes keep the current user in edit; any other mode, or no
                    // current item, ends a pending edit and refreshes the list.
                    if (CurrentItems.CurrentItem != null && (value == KarnottUserFormMode.SendData || value == KarnottUserFormMode.ReceiveData))
                    {
                        CurrentItems.CurrentItem.BeginEdit();
                    }
                    else
                    {
                        if (this.IsEditing)
                        {
                            this.EndEdit();
                        }
                        Refresh();
                    }
                }
            }
        }

        /// <summary> Objet contenant la configuration karnott </summary>
        public KarnottSettings KarnottSettings { get; private set; }

        /// <summary> Liste des regroupements des exploitations </summary>
        public List<Guid> FarmGroupIds { get; private set; }

        /// <summary> Id du regroupement des exploitation sélectionné </summary>
        public Guid FarmGroupId
        {
            // Stored through FarmGroupIdProperty rather than a field; its Changed event is handled
            // by FarmGroupIdProperty_Changed.
            get { return GetValue(FarmGroupIdProperty); }
            set { SetValue(FarmGroupIdProperty, value); }
        }

        /// <summary> Label indiquant à l'utilisateur que l'identifiant sélectionné est celui connecté </summary>
        public string ConnectedLoginLabel
        {
            // Formats the resource text with the current user's login, so a current item must
            // exist when this is read.
            get { return ApplicationResources.Instance.GetString("Core.Karnott.InputKarnottUserForm.IsLoggedUser", CurrentItems.CurrentItem.Entity.Login); }
        }

        /// <summary> Type de droit pour le champ Id regroupement des exploitations </summary>
        public RightType FarmGroupRightType
        {
            get
            {
                // The group selector is offered only when there is a choice: with two or more
                // groups it is editable, with zero or one it gets RightType.None.
                if (FarmGroupIds.Count > 1)
                {
                    return RightType.ReadWrite;
                }
                return RightType.None;
            }
        }

        /// <summary> Type de droit pour le label indiquant à l'utilisateur que l'identifiant sélectionné est celui connecté </summary>
        public RightType IsLoggedUserRightType
        {
            get
            {
                // The connected label shows only when the current user's login is non-empty.
                if (!string.IsNullOrEmpty(CurrentItems.CurrentItem.Entity.Login))
                {
                    return RightType.ReadWrite;
                }
                return RightType.None;
            }
        }

        /// <summary> Type de droit pour le champ Login </summary>
        public RightType LoginRightType
        {
            get
            {
                // Login can be typed only in Connection mode; send and receive modes get
                // RightType.None.
                if (KarnottUserFormMode == KarnottUserFormMode.Connection)
                {
                    return RightType.ReadWrite;
                }
                return RightType.None;
            }
        }


        /// <summary> Indique si une exécution est en cours </summary>
        public bool IsRunning
        {
            get
            {
                return _isRunning;
            }
            set
            {
                // Notifies only on a real change; SendDataRightType and ReceiveDataRightType
                // declare a dependency on this property.
                if (value != _isRunning)
                {
                    _isRunning = value;
                    RaisePropertyChanged("IsRunning");
                }
            }
        }


        /// <summary> Type de droit pour le bouton d'envoi des données par Flash Code </summary>
        [DependOn("KarnottUserFormMode")]
        [DependOn("IsRunning")]
        public RightType SendDataRightType
        {
            get
            {
                // Requires both SendData mode and a running execution; for example SendData with
                // IsRunning false gives None.
                if (KarnottUserFormMode == KarnottUserFormMode.SendData && IsRunning)
                {
                    return RightType.ReadWrite;
                }
                return RightType.None;
            }
        }

        /// <summary> Type de droit pour le bouton de réception des données par Flash Code </summary>
        [DependOn("KarnottUserFormMode")]
        [DependOn("IsRunning")]
        public RightType ReceiveDataRightType
        {
            get
            {
                // Same rule as SendDataRightType, for ReceiveData mode.
                if (KarnottUserFormMode == KarnottUserFormMode.ReceiveData && IsRunning)
                {
                    return RightType.ReadWrite;
                }
                return RightType.None;
            }
        }

        #endregion

        #region Constructeur 

        public InputKarnottUserModule()
        {
            // Settings and groups are loaded first because the lookup handler and
            // Manager_LoadExecuted both read FarmGroupIds; the groups are computed for the mode
            // held at construction.
            KarnottSettings = GetKarnottSettings();
            FarmGroupIds = GetFarmGroupIds();

            LookupFarmGroupModule.LookupEvents[FarmGroupIdProperty].Initialize += InputKarnottUserModule_Initialize;
            Manager.LoadExecuted += Manager_LoadExecuted;
            Manager.SaveExecuted += Manager_SaveExecuted;
            FarmGroupIdProperty.Changed += FarmGroupIdProperty_Changed;
            // The default load runs last, after every handler is attached.
            Manager.LoadExecutedDefault(this);
        }

        #endregion

        #region Méthodes privées 

        /// <summary>
        /// Fetches the settings of the current third user and decrypts both stored passwords in
        /// place, so KarnottWebHelper.Authenticate receives clear values; returns null when the
        /// result check fails.
        /// </summary>
        private KarnottSettings GetKarnottSettings()
        {
            var settingsBr = ServiceProviderHelper<IKarnottDataExchangeService>.Instance.GetSettings(PVContextManager.GetCurrentThirdUserId());
            if (CheckBusinessResult(settingsBr))
            {
                var aesEncodingHelper = new AESEncodingHelper();
                settingsBr.Value.Description.AuthenticatePassword = aesEncodingHelper.DecryptString(settingsBr.Value.Description.AuthenticatePassword);
                settingsBr.Value.Description.FTPPassword = aesEncodingHelper.DecryptString(settingsBr.Value.Description.FTPPassword);
                return settingsBr.Value;
            }
            return null;
        }

        /// <summary>
        /// Starts from all farm groups of the current user; in SendData or ReceiveData it keeps
        /// only those GetConnectedFarmGroupIds returns, and keeps the full list if that second call
        /// fails. The narrowed list comes from a HashSet, so its order, and thus which id the mode
        /// setter picks first, follows the set's enumeration.
        /// </summary>
        private List<Guid> GetFarmGroupIds()
        {
            List<Guid> farmGroupIds = ServiceProviderHelper<ILoadThirdService>.Instance.LoadCurrentUserFarmGroupIds(out BusinessResult br);
            if (CheckBusinessResult(br) && (KarnottUserFormMode == KarnottUserFormMode.SendData || KarnottUserFormMode == KarnottUserFormMode.ReceiveData))
            {
                BusinessResult<HashSet<Guid>> connectedFarmGroupIdsBr = ServiceProviderHelper<IInputKarnottUserService>.Instance.GetConnectedFarmGroupIds(farmGroupIds);
                if (CheckBusinessResult(connectedFarmGroupIdsBr))
                {
                    farmGroupIds = connectedFarmGroupIdsBr.Value.ToList();
                }
            }
            return farmGroupIds;
        }

        #endregion

        #region Lookup project

        /// <summary>
        /// Filtered lookups use the typed criteria and unfiltered ones load by id list; both are
        /// restricted to FarmGroupIds, so only the module's groups can be picked.
        /// </summary>
        private void InputKarnottUserModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupFarmGroupFilter> e)
        {
            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.Filter;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else
            {
                e.Params.LoadingLevel = LoadingLevel.IdsList;
            }
            e.Params.IdsToLoad = new HashSet<Guid>(FarmGroupIds);
        }

        #endregion

        #region Méthodes

        /// <summary>
        /// Replaces the list with the users of FarmGroupIds, then aligns the selected group with
        /// the current user so the selector matches the shown record.
        /// </summary>
        private void Manager_LoadExecuted(object sender, ExecutedEventArgs e)
        {
            BusinessResult<List<KarnottUser>> karnottUsers = ServiceProviderHelper<IInputKarnottUserService>.Instance.LoadKarnottUsers(FarmGroupIds);
            if (CheckBusinessResult(karnottUsers))
            {
                CurrentEntities.LoadFrom(karnottUsers.Value);

                if (CurrentItems.CurrentItem != null)
                {
                    FarmGroupId = CurrentItems.CurrentItem.FarmGroupId;
                }
            }
        }

        /// <summary>
        /// A save in Connection mode with a current user is turned into a login; other modes add
        /// nothing here.
        /// </summary>
        private void Manager_SaveExecuted(object sender, ExecutedEventArgs e)
        {
            if (CurrentItems.CurrentItem != null && KarnottUserFormMode == KarnottUserFormMode.Connection)
            {
                ExecuteLogin(e);
            }
        }

        /// <summary>
        /// Clears earlier messages and drops unsaved changes of the user being left, then moves to
        /// the first user whose FarmGroupId matches the new value; send and receive modes reopen
        /// the edit on it.
        /// </summary>
        private void FarmGroupIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<ListOfEntities<KarnottUser>, InputKarnottUserModule, Guid> e)
        {
            ClearBusinessResult();
            e.EntityView.CurrentItems.CurrentItem.CancelEdit();
            CurrentItems.MoveCurrentTo(CurrentItems.First(item => item.FarmGroupId == e.CurrentValue));
            if (KarnottUserFormMode == KarnottUserFormMode.SendData || KarnottUserFormMode == KarnottUserFormMode.ReceiveData)
            {
                CurrentItems.CurrentItem.BeginEdit();
            }
        }

        /// <summary>
        /// Copies the identifying fields and credentials into a fresh KarnottUser, validates it
        /// with CheckKarnottUser, and only then authenticates. A KarnottDataExchangeException marks
        /// both Login and Password with the login error and fails the save. The token is saved only
        /// when everything succeeded and it is non-empty: if Authenticate returns an empty string,
        /// nothing is stored and e.Success stays as it was.
        /// </summary>
        private void ExecuteLogin(ExecutedEventArgs e)
        {
            // Empty by default, so the save step is skipped when authentication is not reached or
            // throws.
            string token = string.Empty;
            KarnottUser karnottUser = new KarnottUser()
            {
                Id = CurrentItems.CurrentItem.Entity.Id,
                FarmGroupId = CurrentItems.CurrentItem.Entity.FarmGroupId,
                Login = CurrentItems.CurrentItem.Entity.Login,
                Password = CurrentItems.CurrentItem.Entity.Password
            };

            BusinessResult businessResult = ServiceProviderHelper<IInputKarnottUserService>.Instance.CheckKarnottUser(karnottUser);
            if (businessResult.IsSuccess)
            {
                try
                {
                    token = KarnottWebHelper.Authenticate(CurrentItems.CurrentItem.Login, CurrentItems.CurrentItem.Password, KarnottSettings);
                }
                catch (KarnottDataExchangeException)
                {
                    businessResult.AddError(() => CurrentItems.CurrentItem.Login, BusinessErrorKindsPV.FieldRef.Required, "Core.Karnott.InputKarnottUserForm.LoginError");
                    businessResult.AddError(() => CurrentItems.CurrentItem.Password, BusinessErrorKindsPV.FieldRef.Required, "Core.Karnott.InputKarnottUserForm.LoginError");
                    CheckBusinessResult(businessResult);
                    e.Success = false;
                }
            }

            if (businessResult.IsSuccess && !token.IsNullOrEmpty())
            {
                karnottUser.Token = token;
                // The save result is merged so its errors reach the final check below.
                businessResult.Merge(ServiceProviderHelper<IInputKarnottUserService>.Instance.SaveKarnottUser(karnottUser));
            }

            if (!CheckBusinessResult(businessResult))
            {
                e.Success = false;
            }
        }

        #endregion
    }
}
