/*
 * Provides the shared editing logic for list modules whose items are thirds, meaning TThird
 * entities wrapped by TThirdView views. The constructor subscribes handlers to static property
 * descriptors for the postal address, user and description views, to the city and postal-code
 * lookups, and to the manager's command and save events. Those handlers validate or undo edits,
 * make local copies of referential cities and rewrite the city ids. Loading runs through
 * LoadDataExecutedDefault, then the abstract LoadData, then InitLookups and InitCaches, and only
 * then fills CurrentEntities. Saving runs through SaveExecutedInternal and the derived delete
 * manager. GetUpdatedThird and GetUpdatedThirdInfoLevels build the partial entity and the flags
 * that describe what changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.IO;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.City;
using Lanlavik.PV.Common.Location;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Third.Company;
using Lanlavik.PV.Common.Third.ExternalThird;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Common.Third.FarmLabor;
using Lanlavik.PV.Core.Location;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Core.UIManager;
using Lanlavik.Rights;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Rights;
using Lanlavik.Progiciel.Data.PostalAddress;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.Progiciel.Windows;
using LocationFilter = Lanlavik.Progiciel.Data.PostalAddress.LocationFilter;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.List.City;

namespace Lanlavik.PV.Core.Third
{
    /// <summary>
    /// TThird must have a parameterless constructor because GetThirdWithoutCustomCitiesReference
    /// and GetUpdatedThird build fresh instances with new TThird(). TThirdKey appears only in the
    /// delete manager constraint. Derived classes supply the data through LoadData and the deletion
    /// through CreateDeleteManager.
    /// </summary>
    public abstract class InputThirdModule<TThird, TThirdView, TThirdDeleteManager, TThirdKey> : PVModule<TThird, TThirdView> where TThird : Common.Third.Third, new()
                                                                                                                             where TThirdView : ThirdView<TThird>
                                                                                                                             where TThirdDeleteManager : EntityDeleteManager<TThird, TThirdView, TThirdKey>
    {
        #region "Fields & Properties"

        /// <summary>
        /// The same field backs both Filter and DefaultFilter, so a value set through either
        /// property is the value the other one returns.
        /// </summary>
        private DefaultFilterSettings _filter = new DefaultFilterSettings();
        /// <summary>
        /// Holds the last value computed by the UserDescriptionRight getter. The getter overwrites
        /// it on every read, so it never answers a read on its own.
        /// </summary>
        private RightType _userDescriptionRight;
        /// <summary>
        /// Holds the last value computed by FarmGroupRightsRight, which recomputes it on every read
        /// in the same way.
        /// </summary>
        private RightType _farmGroupRightsRight;
        /// <summary>
        /// The constructor of this class does not assign this readonly field, so it keeps the
        /// enum's default value. Derived modules choose another directory by overriding
        /// ThirdUserDirectory rather than through this field.
        /// </summary>
        private readonly DirectoryKind _thirdUserDirectory;
        
          #region Filter

          /// <summary>
          /// Public alias of DefaultFilter. Both read and write _filter.
          /// </summary>
          public DefaultFilterSettings Filter
          {
              get { return _filter; }
              set { _filter = value; }
          }

          /// <summary>
          /// Overrides the base module's default filter so that it also reads and writes _filter.
          /// </summary>
          public override DefaultFilterSettings DefaultFilter
          {
              get { return this._filter; }
              set { this._filter = value; }
          }

          #endregion

        /// <summary>
        /// Gives Edition unless the navigator should be read-only. With two or more selected items,
        /// or with a consultation-only right on InputRightId, it gives None.
        /// </summary>
        [DependOn("CurrentItems.CurrentItem.ThirdDescription.HasAllFarmGroupRights")]
        [DependOn("CurrentItems.CurrentPosition")]
        public RightType NavigatorRightType
        {
            get
            {
                // Either condition is enough. For example, three selected rows give None even when
                // the user has full rights on the function.
                if (base.CurrentItems.SelectedItems.Count > 1 || 
                    FunctionManagerClientHelper.IsRightTypeConsultation(FunctionManager.Instance, InputRightId))
                {
                    return RightType.None;
                }
                return RightType.Edition;
            }
        }

        #region IInputRightId

        /// <summary>
        /// Empty by default. Derived modules override it to name the function whose right
        /// NavigatorRightType checks for consultation-only access.
        /// </summary>
        protected virtual string InputRightId { get { return ""; } }

        #endregion

        #region ICurrentThirdUserAttachable

        /// <summary>
        /// This nested delegate hides System.EventHandler inside the class, so
        /// CurrentThirdUserAttached uses this type, which has the same signature.
        /// </summary>
        public delegate void EventHandler(object sender, EventArgs e);

        /// <summary>
        /// Déclenché lors de la liaison d'un utilisateur avec un partenaire selectionné
        /// </summary>
        public event EventHandler CurrentThirdUserAttached;

        #endregion

        #region IUserDescriptionRightsFunction

        /// <summary>
        /// Equals the RightType of function "1" only when there is a current item that is a user. A
        /// missing item, a missing function, a function with no right or a non-user item all give
        /// None.
        /// </summary>
        [DependOn("CurrentItems.CurrentItem.IsUser")]
        [DependOn("CurrentItems.CurrentPosition")]
        public virtual RightType UserDescriptionRight
        {
            get
            {
                // The null checks run before RightType is read, so a missing function "1" gives
                // None instead of failing. The function is looked up again on each access.
                if (CurrentItems.CurrentItem == null || FunctionManager.Instance.GetFunction("1") == null || FunctionManager.Instance.GetFunction("1").RightType == RightType.None)
                {
                    _userDescriptionRight = RightType.None;
                }
                else
                {
                    // Example: function "1" has Edition and the current third has IsUser true, so
                    // the result is Edition. If IsUser were false, the result would be None.
                    _userDescriptionRight = CurrentItems.CurrentItem.IsUser ? FunctionManager.Instance.GetFunction("1").RightType : RightType.None;
                }

                return _userDescriptionRight;
            }
        }

        #endregion

        #region IFarmGroupRightsFunction

        /// <summary>
        /// Virtual hook that is None by default. Derived modules may return a right that overrides
        /// the customer id field.
        /// </summary>
        [DependOn("CurrentItems.CurrentPosition")]
        public virtual RightType CustomerIdOverrideRightType
        {
            get { return RightType.None; }
        }

        /// <summary>
        /// Virtual hook for the customer id text box, None by default, in the same way as
        /// CustomerIdOverrideRightType.
        /// </summary>
        [DependOn("CurrentItems.CurrentPosition")]
        public virtual RightType CustomerIdTextBoxOverrideRightType
        {
            get { return RightType.None; }
        }

        /// <summary>
        /// Needs both function "1" and function "127" to be present with a right other than None.
        /// It then takes UserDescriptionRight, so a current item that is not a user still gives
        /// None.
        /// </summary>
        [DependOn("CurrentItems.CurrentItem.IsUser")]
        [DependOn("CurrentItems.CurrentPosition")]
        public virtual RightType FarmGroupRightsRight
        {
            get
            {
                // Example: "1" has Edition but "127" is missing, so the result is None. If both
                // are present and the current third is a user, the result is the right of "1".
                if (FunctionManager.Instance.GetFunction("1") == null || FunctionManager.Instance.GetFunction("1").RightType == RightType.None ||
                    FunctionManager.Instance.GetFunction("127") == null || FunctionManager.Instance.GetFunction("127").RightType == RightType.None)
                {
                    _farmGroupRightsRight = RightType.None;
                }
                else
                {
                    _farmGroupRightsRight = UserDescriptionRight;
                }

                return _farmGroupRightsRight;
            }
        }

        /// <summary>
        /// Picks between two resource strings according to function "19". When that function is
        /// missing or has no right, the farm wording is used; otherwise the farm-group wording is
        /// used.
        /// </summary>
        public string FarmGroupRightsHeader
        {
            get
            {
                if (FunctionManager.Instance.GetFunction("19") == null ||
                    FunctionManager.Instance.GetFunction("19").RightType == RightType.None)
                {
                    return ApplicationResources.Instance.GetString("Core.Third.FarmGroupRightsControl.FarmRightsHeader");
                }

                return ApplicationResources.Instance.GetString("Core.Third.FarmGroupRightsControl.FarmGroupRightsHeader");
            }
        }

        /// <summary>
        /// Same rule as FarmGroupRightsHeader, applied to the label of the all-rights check box.
        /// </summary>
        public string HasAllFarmGroupRightsLabel
        {
            get
            {
                if (FunctionManager.Instance.GetFunction("19") == null ||
                    FunctionManager.Instance.GetFunction("19").RightType == RightType.None)
                {
                    return ApplicationResources.Instance.GetString(
                        "Core.Third.FarmGroupRightsControl.HasAllFarmRightsLabel");
                }

                return ApplicationResources.Instance.GetString(
                    "Core.Third.FarmGroupRightsControl.HasAllFarmGroupRightsLabel");
            }
        }

        /// <summary>
        /// Same rule again, for the tooltip of the selection control.
        /// </summary>
        public string SelectFarmGroupsToolTip
        {
            get
            {
                if (FunctionManager.Instance.GetFunction("19") == null ||
                    FunctionManager.Instance.GetFunction("19").RightType == RightType.None)
                {
                    return ApplicationResources.Instance.GetString(
                        "Core.Third.FarmGroupRightsControl.SelectFarmsToolTip");
                }
                return ApplicationResources.Instance.GetString("Core.Third.FarmGroupRightsControl.SelectFarmGroupsToolTip");
            }
        }
        #endregion
        /// <summary>
        /// Directory given to new third views in ThirdViewInstance_Initialized. InitCaches also
        /// reads it and queues user roles for this directory unless it is DirectoryKind.None.
        /// </summary>
        protected virtual DirectoryKind ThirdUserDirectory
        {
            get { return this._thirdUserDirectory; }
        }

        #endregion

        #region "Delegate & Events"

        #endregion

        #region "Methods"

        #region PropertiesValidations
        /// <summary>
        /// Every handler here is attached to a static descriptor or registry that is shared by all
        /// views of that type. The handlers therefore work on this module's
        /// CurrentItems.CurrentItem rather than on the sender, and nothing shown removes them.
        /// </summary>
        public InputThirdModule() : base(UIListModuleOptions.ItemSaveMode, UIModuleBaseOptions.ValidationScopeStable)
        {
            // One Changing handler serves all four city-id properties, so a referential city
            // picked in any of them first gets a local copy made.
            PostalAddressView.PostOfficeCityIdProperty.Changing += CityIdProperty_Changing;
            PostalAddressView.PostOfficeCityIdProperty.Changed += PostOfficeCityIdProperty_Changed;
            // Each city-id property also has its own Changed handler, which replaces the
            // referential id with the id of the local copy.
            PostalAddressView.PostOfficePostalCodeCityIdProperty.Changing += CityIdProperty_Changing;
            PostalAddressView.PostOfficePostalCodeCityIdProperty.Changed += PostOfficePostalCodeCityIdProperty_Changed;
            PostalAddressView.CityIdProperty.Changed += CityIdProperty_Changed;
            PostalAddressView.CityIdProperty.Changing += CityIdProperty_Changing;
            PostalAddressView.PostalCodeCityIdProperty.Changed += PostalCodeCityIdProperty_Changed;
            PostalAddressView.PostalCodeCityIdProperty.Changing += CityIdProperty_Changing;
            // A change of country is passed to LocationHelper, which receives every address
            // property of the current item.
            PostalAddressView.CountryCodeISOProperty.Changed += CountryCodeISOProperty_Changed;
            // Raises CurrentThirdUserAttached when a third becomes a user. New views get their
            // directory once they are initialized.
            ThirdView<TThird>.IsUserProperty.Changed += IsUserProperty_Changed;
            ThirdView<TThird>.ThirdViewInstance.Initialized += ThirdViewInstance_Initialized;
            // Handlers on the user and description views keep a single API user, block login
            // changes on API users and validate email input.
            UserView.IsAPIUserProperty.Changed += IsAPIUserProperty_Changed;
            UserView.LoginProperty.Changing += LoginPropertyProperty_Changing;
            ThirdDescriptionView.EmailProperty.Changing += EmailProperty_Changing;
            // The lookup events configure the filters of the city and postal-code pickers just
            // before those pickers open.
            LookupCityModule.LookupEvents[PostalAddressView.CityIdProperty].Initialize +=
                CityLookupColumn_Initialize;
            LookupPostalCodeModule.LookupEvents[PostalAddressView.PostalCodeCityIdProperty].Initialize +=
                PostalCodeLookupColumn_Initialize;
            // The manager asks for the user command bindings and passes save execution to
            // SaveExecutedInternal.
            this.Manager.NeedCommandBindings += Manager_NeedCommandBindings;
            this.Manager.SaveExecuted += Manager_SaveExecuted;

            // The delete confirmation text comes from the delete manager, so it can depend on
            // whether any selected item is read-only.
            CurrentItemsProperty.DeleteRequestMessage += CurrentItemsProperty_DeleteRequestMessage;
        }

        /// <summary>
        /// Refuses any login change while the current third's attached user is an API user. It sets
        /// CancelValue and shows a message, so the login keeps its old value.
        /// </summary>
        private void LoginPropertyProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<PVUser, UserView, string> e)
        {
            // This reads CurrentItem.AttachedUser, not e.EntityView, so the check applies to the
            // third currently shown.
            if (CurrentItems.CurrentItem.AttachedUser.IsAPIUser)
            {
                e.CancelValue = true;
                Lanlavik.Windows.DialogBox.ShowMessage(ApplicationResources.Instance.GetString("Core.Third.CompanyLabor.InputCompanyLaborForm.ChangeUserLoginOnUserAttachedWithOwnerPartnerError"), MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Keeps at most one API user among the loaded thirds. It acts only when the flag was just
        /// turned on for the current third's user. It then asks whether to clear the flag on the
        /// others or to undo it on the current one.
        /// </summary>
        private void IsAPIUserProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<PVUser, UserView, bool> e)
        {
            TThirdView currentThird = this.CurrentItems.CurrentItem;
            if (!currentThird.AttachedUser.IsAPIUser)
            {
                return;
            }

            // The current view is removed with Except, which uses the views' default equality. The
            // remaining views are then filtered to those that have an attached API user.
            IEnumerable<TThirdView> otherThirds = this.CurrentItems.Except(new List<TThirdView> { 
                                                                           currentThird });
            IEnumerable<TThirdView> otherAPIUserCompanyLabors = otherThirds.Where(item => (item.AttachedUser != null) && item.AttachedUser.IsAPIUser);

            // Example: A is already an API user and the user ticks B. Answering Yes clears A, so
            // only B stays. Any other answer clears B, so only A stays.
            if (otherAPIUserCompanyLabors.Any())
            {
                if (DialogBox.ShowMessage(ApplicationResources.Instance.GetString("Core.Third.CompanyLabor.InputCompanyLaborForm.PartnerUserLinkChangingWarning"),
                    MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                {
                    // BeginEdit runs before the flag is set back, as in the loop below, so the
                    // reset goes through the user view's edit cycle like an edit made by the user.
                    currentThird.AttachedUser.BeginEdit();
                    currentThird.AttachedUser.IsAPIUser = false;
                }
                else
                {
                    foreach (TThirdView thirdView in otherAPIUserCompanyLabors)
                    {
                        thirdView.AttachedUser.BeginEdit();
                        thirdView.AttachedUser.IsAPIUser = false;
                    }
                }
            }
        }

        /// <summary>
        /// Runs the shared email check on the proposed value with error level. Its result is merged
        /// into the change's result, and a failing check marks the change as handled.
        /// </summary>
        private void EmailProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<ThirdDescription, ThirdDescriptionView, string> e)
        {
            BusinessResult emailResult;
            BusinessHelper.CheckEmail(e.ProposedValue, out emailResult, BusinessViolationLevel.Error, false);
            e.BusinessResult.Merge(emailResult);
            if (!emailResult.IsSuccess)
                e.Handled = true;
        }

        /// <summary>
        /// Raises CurrentThirdUserAttached only when the sender is a TThirdView whose IsUser is now
        /// true and someone has subscribed. Clearing IsUser raises nothing.
        /// </summary>
        private void IsUserProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<TThird, ThirdView<TThird>, bool> e)
        {
            TThirdView entity = sender as TThirdView;
            if (entity != null && entity.IsUser && CurrentThirdUserAttached != null)
            {
                CurrentThirdUserAttached(sender, new EventArgs());
            }
        }

        /// <summary>
        /// Each InputPropertyData pairs a PostalAddressView property with the current item's postal
        /// address. LocationHelper can then read and reset the whole address, including the
        /// post-office fields, when the country changes.
        /// </summary>
        private void CountryCodeISOProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<PostalAddress, PostalAddressView, string> e)
        {
            LocationHelper.CountryCodeIsoChanged(new CountryCodeISOChangedArgs { PostalCodePropertyData = new InputPropertyData<string>(PostalAddressView.PostalCodeProperty, CurrentItems.CurrentItem.ThirdDescription.PostalAddress),
                                                                    PostalCodeCityIdPropertyData =
                                                                        new InputPropertyData<string>(
                                                                            PostalAddressView.PostalCodeCityIdProperty,
                                                                            CurrentItems.CurrentItem.ThirdDescription.PostalAddress),
                                                                    CityCodePropertyData =
                                                                        new InputPropertyData<string>(PostalAddressView.CityCodeProperty,
                                                                                                      CurrentItems.
                                                                                                          CurrentItem.
                                                                                                          ThirdDescription.PostalAddress),
                                                                    CityIdPropertyData =
                                                                        new InputPropertyData<string>(PostalAddressView.CityIdProperty,
                                                                                                      CurrentItems.
                                                                                                          CurrentItem.
                                                                                                          ThirdDescription.PostalAddress),
                                                                    CityPropertyData =
                                                                        new InputPropertyData<string>(PostalAddressView.CityProperty,
                                                                                                      CurrentItems.
                                                                                                          CurrentItem.
                                                                                                          ThirdDescription.PostalAddress),
                                                                    RegionLevel2CodePropertyData =
                                                                        new InputPropertyData<string>(
                                                                            PostalAddressView.RegionCodeProperty,
                                                                            CurrentItems.CurrentItem.ThirdDescription.
                                                                                PostalAddress),
                                                                    RegionLevel2PropertyData =
                                                                        new InputPropertyData<string>(
                                                                            PostalAddressView.RegionProperty,
                                                                            CurrentItems.CurrentItem.ThirdDescription.
                                                                                PostalAddress),
                                                                    PostOfficeCedexPropertyData = new InputPropertyData<string>(PostalAddressView.PostOfficeCedexProperty, CurrentItems.CurrentItem.ThirdDescription.PostalAddress),
                                                                    PostOfficeCityIdPropertyData = new InputPropertyData<string>(PostalAddressView.PostOfficeCityIdProperty, CurrentItems.CurrentItem.ThirdDescription.PostalAddress),
                                                                    PostOfficeCityPropertyData = new InputPropertyData<string>(PostalAddressView.PostOfficeCityProperty, CurrentItems.CurrentItem.ThirdDescription.PostalAddress),
                                                                    PostOfficeNumberPropertyData = new InputPropertyData<string>(PostalAddressView.PostOfficeNumberProperty, CurrentItems.CurrentItem.ThirdDescription.PostalAddress),
                                                                    PostOfficePostalCodePropertyData = new InputPropertyData<string>(PostalAddressView.PostOfficePostalCodeProperty, CurrentItems.CurrentItem.ThirdDescription.PostalAddress),
                                                                    PostOfficePostalCodeCityIdPropertyData = new InputPropertyData<string>(PostalAddressView.PostOfficePostalCodeCityIdProperty, CurrentItems.CurrentItem.ThirdDescription.PostalAddress)});
        }

        /// <summary>
        /// Runs before any city-id property changes. Four conditions must hold: the user has
        /// creation or add-from-referential right on function "31", the solution is not a demo, the
        /// proposed id is a referential city, and no local copy of that city exists yet. The
        /// handler then reads the referential city and creates a local user-data city from it.
        /// </summary>
        private void CityIdProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<PostalAddress, PostalAddressView, string> e)
        {
            if ((FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "31")) || (FunctionManagerClientHelper.IsRightTypeAddFromReferential(FunctionManager.Instance, "31")))
            {
                // On n'ajoute plus le ville en tant que donnée utilisateur dans le cas d'une ferme démo car elle sera supprimée à la fermeture de PV
                if ((FunctionManagerClientHelper.GetSolutionCustomerKind() != Lanlavik.PV.Common.CustomerKind.Demo) && (this.InstanceFor<LocationDataProvider>(LocationDataProvider.AppDescription).IsReferentialCity(e.ProposedValue)))
                {
                    // A local copy found here means that city was already copied, so nothing is
                    // created and the Changed handler only swaps the id.
                    if (this.InstanceFor<LocationDataProvider>(LocationDataProvider.AppDescription).GetCityFromReferentialCityId(e.ProposedValue) == null)
                    {
                        LocationDataProvider cityDataProvider = this.InstanceFor<LocationDataProvider>(LocationDataProvider.AppDescription);
                        // The filter limits the search to referential data, so the proposed id
                        // resolves to the referential city record that will be copied.
                        City cityToAddLocally = cityDataProvider.GetCity(new LocationFilter
                                                                             {
                                                                                 CityId = e.ProposedValue,
                                                                                 CustomFilter = new LocationPVFilter { DataKinds = PV.Common.DataKinds.Referential }
                                                                             }, out BusinessResult getCityResult);
                        // Any violation from the read is merged into the change's result and the
                        // change is cancelled, so the address keeps its previous city.
                        if (getCityResult.HasViolations())
                        {
                            e.BusinessResult.Merge(getCityResult);
                            e.CancelValue = true;
                        }
                        else
                        {
                            // The copy gets a new Guid and is marked not referential (0) and
                            // visible (1). It takes both Code and NationalCityCode from the
                            // referential code, and NationalCityId keeps the referential id. Its
                            // country comes from the current address, not from the referential
                            // city.
                            CityPV cityToCreate = new CityPV();
                            cityToCreate.Id = Guid.NewGuid();
                            cityToCreate.Code = cityToAddLocally.Code;
                            cityToCreate.NationalCityCode = cityToAddLocally.Code;
                            cityToCreate.IsReferential = (short)0;
                            cityToCreate.CountryCode = CurrentItems.CurrentItem.ThirdDescription.PostalAddress.CountryCodeISO;
                            cityToCreate.IsVisible = (short)1;
                            cityToCreate.Name = cityToAddLocally.Name;
                            cityToCreate.NationalCityId = cityToAddLocally.Id;
                            cityToCreate.PostalCode = cityToAddLocally.PostalCode;
                            cityToCreate.RegionLevel2LocationCode = cityToAddLocally.RegionLevel2Code;
                            cityToCreate.RegionLevel2LocationName = cityToAddLocally.RegionLevel2Name;
                            // If the local create fails, its violations are merged and the change
                            // is cancelled, as for the read.
                            this.InstanceFor<LocationDataProvider>(LocationDataProvider.AppDescription).CreateUserDataCity(cityToCreate, out BusinessResult createCityResult);
                            if (createCityResult.HasViolations())
                            {
                                e.BusinessResult.Merge(createCityResult);
                                e.CancelValue = true;
                            }
                            else
                            {
                                // After a successful create, city listeners get a Creation
                                // notification that carries the new city's id, so city lists can
                                // include it.
                                CityDataChangedNotifierEventArgs cityDataChangedEventArg =
                                    new CityDataChangedNotifierEventArgs { Action = StateContextInfoLevel.Creation, Ids = new List<Guid>() };
                                cityDataChangedEventArg.Ids.Add(cityToCreate.Id);
                                this.InstanceFor<UINotifier<CityDataChangedNotifierEventArgs>>(ListDataChangedNotifierDescriptions.CityDataNotifierChangedDescription).Notify(cityDataChangedEventArg);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// After the change, a referential id found here is replaced with the id of its local copy,
        /// which the Changing handler made beforehand. Example: picking referential R, whose copy L
        /// was created from R, ends with PostOfficePostalCodeCityId equal to L's id.
        /// </summary>
        private void PostOfficePostalCodeCityIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<PostalAddress, PostalAddressView, string> e)
        {
            // The same right, demo and referential conditions as in CityIdProperty_Changing must
            // hold. Otherwise the picked id is kept as it is.
            if ((FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "31")) || (FunctionManagerClientHelper.IsRightTypeAddFromReferential(FunctionManager.Instance, "31")))
            {
                if ((FunctionManagerClientHelper.GetSolutionCustomerKind() != Lanlavik.PV.Common.CustomerKind.Demo) && (this.InstanceFor<LocationDataProvider>(LocationDataProvider.AppDescription).IsReferentialCity(e.CurrentValue)))
                {
                    CurrentItems.CurrentItem.ThirdDescription.PostalAddress.PostOfficePostalCodeCityId = this.InstanceFor<LocationDataProvider>(LocationDataProvider.AppDescription).GetCityFromReferentialCityId(e.CurrentValue).Id;
                }
            }
        }

        /// <summary>
        /// Same id swap as the other Changed handlers, applied to PostOfficeCityId of the current
        /// item's address.
        /// </summary>
        private void PostOfficeCityIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<PostalAddress, PostalAddressView, string> e)
        {
            if ((FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "31")) || (FunctionManagerClientHelper.IsRightTypeAddFromReferential(FunctionManager.Instance, "31")))
            {
                if ((FunctionManagerClientHelper.GetSolutionCustomerKind() != Lanlavik.PV.Common.CustomerKind.Demo) && (this.InstanceFor<LocationDataProvider>(LocationDataProvider.AppDescription).IsReferentialCity(e.CurrentValue)))
                {
                    CurrentItems.CurrentItem.ThirdDescription.PostalAddress.PostOfficeCityId = this.InstanceFor<LocationDataProvider>(LocationDataProvider.AppDescription).GetCityFromReferentialCityId(e.CurrentValue).Id;
                }
            }
        }

        /// <summary>
        /// First swaps a referential id for its local copy under the usual conditions. It then
        /// always lets LocationHelper update the city, postal code, city code and region fields
        /// from the new city id.
        /// </summary>
        private void CityIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<PostalAddress, PostalAddressView, string> e)
        {
            if ((FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "31")) || (FunctionManagerClientHelper.IsRightTypeAddFromReferential(FunctionManager.Instance, "31")))
            {
                if ((FunctionManagerClientHelper.GetSolutionCustomerKind() != Lanlavik.PV.Common.CustomerKind.Demo) && (this.InstanceFor<LocationDataProvider>(LocationDataProvider.AppDescription).IsReferentialCity(e.CurrentValue)))
                {
                    CurrentItems.CurrentItem.ThirdDescription.PostalAddress.CityId = this.InstanceFor<LocationDataProvider>(LocationDataProvider.AppDescription).GetCityFromReferentialCityId(e.CurrentValue).Id;
                }
            }
            // Every property handle is bound to the current item's postal address, so
            // LocationHelper writes its derived values there.
            CityIdChangedArgs eventArgs = new CityIdChangedArgs
                                              {CityPropertyData =
                                                   new InputPropertyData<string>(PostalAddressView.CityProperty,
                                                                                 CurrentItems.CurrentItem.ThirdDescription.
                                                                                     PostalAddress),
                                               PostalCodePropertyData =
                                                   new InputPropertyData<string>(PostalAddressView.PostalCodeProperty,
                                                                                 CurrentItems.CurrentItem.ThirdDescription.
                                                                                     PostalAddress),
                                               PostalCodeCityIdPropertyData =
                                                   new InputPropertyData<string>(
                                                       PostalAddressView.PostalCodeCityIdProperty,
                                                       CurrentItems.CurrentItem.ThirdDescription.PostalAddress),
                                               CityCodePropertyData =
                                                   new InputPropertyData<string>(PostalAddressView.CityCodeProperty,
                                                                                 CurrentItems.CurrentItem.ThirdDescription.
                                                                                     PostalAddress),
                                               RegionLevel2CodePropertyData =
                                                   new InputPropertyData<string>(PostalAddressView.RegionCodeProperty,
                                                                                 CurrentItems.CurrentItem.ThirdDescription.
                                                                                     PostalAddress),
                                               RegionLevel2PropertyData =
                                                   new InputPropertyData<string>(PostalAddressView.RegionProperty,
                                                                                 CurrentItems.CurrentItem.ThirdDescription.
                                                                                     PostalAddress),
                                              };
            // Starts as null because it is passed by ref. ThrowBusinessResult then reports
            // whatever LocationHelper left in it.
            BusinessResult cityIdResult = null;
            // The city id is read back from the current item after the possible swap, so
            // LocationHelper sees the local copy's id rather than the referential one.
            LocationHelper.CityIdChanged(this, CurrentItems.CurrentItem.ThirdDescription.PostalAddress.CityId, e.EntityView.PostalCode, e.EntityView.CityCode, eventArgs, ref cityIdResult);
            ThrowBusinessResult(cityIdResult);
        }

        /// <summary>
        /// Same flow as CityIdProperty_Changed, for the postal-code city. LocationHelper also
        /// receives the country and the current city name and code so it can keep them consistent.
        /// </summary>
        private void PostalCodeCityIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<PostalAddress, PostalAddressView, string> e)
        {
            if ((FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "31")) || (FunctionManagerClientHelper.IsRightTypeAddFromReferential(FunctionManager.Instance, "31")))
            {
                if ((FunctionManagerClientHelper.GetSolutionCustomerKind() != Lanlavik.PV.Common.CustomerKind.Demo) && (this.InstanceFor<LocationDataProvider>(LocationDataProvider.AppDescription).IsReferentialCity(e.CurrentValue)))
                {
                    CurrentItems.CurrentItem.ThirdDescription.PostalAddress.PostalCodeCityId = this.InstanceFor<LocationDataProvider>(LocationDataProvider.AppDescription).GetCityFromReferentialCityId(e.CurrentValue).Id;
                }
            }
            PostalCodeCityIdChangedArgs eventArgs = new PostalCodeCityIdChangedArgs
                                              {PostalCodePropertyData =
                                                   new InputPropertyData<string>(PostalAddressView.PostalCodeProperty,
                                                                                 CurrentItems.CurrentItem.ThirdDescription.
                                                                                     PostalAddress),
                                               PostalCodeCityIdPropertyData =
                                                   new InputPropertyData<string>(
                                                       PostalAddressView.PostalCodeCityIdProperty,
                                                       CurrentItems.CurrentItem.ThirdDescription.PostalAddress),
                                               CityPropertyData =
                                                   new InputPropertyData<string>(PostalAddressView.CityProperty,
                                                                                 CurrentItems.CurrentItem.ThirdDescription.
                                                                                     PostalAddress),
                                               CityCodePropertyData =
                                                   new InputPropertyData<string>(PostalAddressView.CityCodeProperty,
                                                                                 CurrentItems.CurrentItem.ThirdDescription.
                                                                                     PostalAddress),
                                               CityIdPropertyData =
                                                   new InputPropertyData<string>(PostalAddressView.CityIdProperty,
                                                                                 CurrentItems.CurrentItem.ThirdDescription.
                                                                                     PostalAddress),
                                               RegionLevel2CodePropertyData =
                                                   new InputPropertyData<string>(PostalAddressView.RegionCodeProperty,
                                                                                 CurrentItems.CurrentItem.ThirdDescription.
                                                                                     PostalAddress),
                                               RegionLevel2PropertyData =
                                                   new InputPropertyData<string>(PostalAddressView.RegionProperty,
                                                                                 CurrentItems.CurrentItem.ThirdDescription.
                                                                                     PostalAddress),
                                              };
            // Passed as an out argument, so LocationHelper always assigns it before
            // ThrowBusinessResult reads it.
            BusinessResult postalCodeCityIdResult;
            // As in CityIdProperty_Changed, the id is read back after the swap so that the helper
            // works on the local copy.
            LocationHelper.PostalCodeCityIdChanged(this, CurrentItems.CurrentItem.ThirdDescription.PostalAddress.PostalCodeCityId, e.EntityView.CountryCodeISO, e.EntityView.City, e.EntityView.CityCode, eventArgs, out postalCodeCityIdResult);
            ThrowBusinessResult(postalCodeCityIdResult);
        }
        #endregion
        #region ThirdViewInstance Event
        /// <summary>
        /// Gives new third views the module's user directory. Views initialized while loading are
        /// skipped, so the directory stored on loaded data is never overwritten.
        /// </summary>
        private void ThirdViewInstance_Initialized(object sender, EntityInstancePropertyInitializedEventArgs<TThird, ThirdView<TThird>> e)
        {
            if (e.Trigger == EntityInstancePropertyInitializedTrigger.Loading)
            {
                return;
            }

            e.EntityView.Directory = ThirdUserDirectory;
        }
        #endregion
        #region UILookupModule

        /// <summary>
        /// Builds the postal-code picker's filter. Creation data is always included. With creation
        /// or add-from-referential right on function "31", referential data is added and the picker
        /// may make user data from it.
        /// </summary>
        private void PostalCodeLookupColumn_Initialize(object sender, InitializeLookupModuleEventArgs<LocationFilter> e)
        {
            // Example: with no right on "31" the result is Creation only and
            // CanCreateUserDataFromReferential is false. With either right the result is Creation
            // plus Referential and the flag is true.
            DataKinds dataKinds = PV.Common.DataKinds.Creation;
            bool canCreateUserDataFromReferential = false;
            if ((FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "31")) || (FunctionManagerClientHelper.IsRightTypeAddFromReferential(FunctionManager.Instance, "31")))
            {
                dataKinds |= PV.Common.DataKinds.Referential;
                canCreateUserDataFromReferential = true;
            }
            e.Params.CustomFilter = new LocationPVFilter { DataKinds = dataKinds,
                                                           CanCreateUserDataFromReferential = canCreateUserDataFromReferential };
            // The chain of null checks lets the lookup open with the plain filter when no current
            // item or address exists yet.
            if ((this.CurrentItems != null) && (this.CurrentItems.CurrentItem != null) && (this.CurrentItems.CurrentItem.ThirdDescription != null) && (this.CurrentItems.CurrentItem.ThirdDescription.PostalAddress != null))
            {
                // LocationHelper narrows the lookup by the current country and postal code.
                LocationHelper.LookupPostalCodeInitialize(this.CurrentItems.CurrentItem.ThirdDescription.PostalAddress.CountryCodeISO, this.CurrentItems.CurrentItem.ThirdDescription.PostalAddress.PostalCode, e.Params);
                // When a postal-code city is already set, its id is preselected. The stored string
                // must parse as a Guid, because the Guid constructor throws on any other format.
                if (!string.IsNullOrEmpty(this.CurrentItems.CurrentItem.ThirdDescription.PostalAddress.PostalCodeCityId))
                {
                    (e.Params.CustomFilter as PV.Common.Location.LocationPVFilter).SelectedKeys = new HashSet<Guid>
                                                                                                  { new Guid(this.CurrentItems.CurrentItem.ThirdDescription.PostalAddress.PostalCodeCityId)};                        
                }
            }
        }

        /// <summary>
        /// Same filter rules as PostalCodeLookupColumn_Initialize. The city lookup is narrowed by
        /// country, city name and postal code, and the current CityId is preselected.
        /// </summary>
        private void CityLookupColumn_Initialize(object sender, InitializeLookupModuleEventArgs<LocationFilter> e)
        {
            DataKinds dataKinds = PV.Common.DataKinds.Creation;
            bool canCreateUserDataFromReferential = false;
            if ((FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "31")) || (FunctionManagerClientHelper.IsRightTypeAddFromReferential(FunctionManager.Instance, "31")))
            {
                dataKinds |= PV.Common.DataKinds.Referential;
                canCreateUserDataFromReferential = true;
            }
            e.Params.CustomFilter = new LocationPVFilter { DataKinds = dataKinds,
                                                           CanCreateUserDataFromReferential = canCreateUserDataFromReferential };
            if ((this.CurrentItems != null) && (this.CurrentItems.CurrentItem != null) && (this.CurrentItems.CurrentItem.ThirdDescription != null) && (this.CurrentItems.CurrentItem.ThirdDescription.PostalAddress != null))
            {
                LocationHelper.LookupCityInitialize(this, this.CurrentItems.CurrentItem.ThirdDescription.PostalAddress.CountryCodeISO, this.CurrentItems.CurrentItem.ThirdDescription.PostalAddress.City, this.CurrentItems.CurrentItem.ThirdDescription.PostalAddress.PostalCode, e.Params);
                // The preselected key comes from CityId, which has to be a Guid string in the same
                // way.
                if (!string.IsNullOrEmpty(this.CurrentItems.CurrentItem.ThirdDescription.PostalAddress.CityId))
                {
                    (e.Params.CustomFilter as PV.Common.Location.LocationPVFilter).SelectedKeys = new HashSet<Guid>
                                                                                                  { new Guid(this.CurrentItems.CurrentItem.ThirdDescription.PostalAddress.CityId)};                        
                }
            }
        }
        #endregion

        #region User Command

        /// <summary>
        /// Registers the new-user and associate-homonymous commands each time the manager asks for
        /// command bindings.
        /// </summary>
        private void Manager_NeedCommandBindings(object sender, GetCommandBindingsEventArgs e)
        {
            e.CommandBindings.Add(new CommandBinding(UserView.NewUserCommand, NewUserCommandExecuted, NewUserCommandCanExecute));
            e.CommandBindings.Add(new CommandBinding(UserView.AssociateHomonymousCommand, AssociateHomonymousCommandExecuted, AssociateHomonymousCommandCanExecute));
        }

        /// <summary>
        /// Passing null asks CreateUser to create a new user for the current third, where the
        /// associate command passes an existing one.
        /// </summary>
        private void NewUserCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ThirdView<TThird>.CreateUser(CurrentItems.CurrentItem, null);
        }

        /// <summary>
        /// Disabled only when the current third's attached user is the logged-in user. The check
        /// compares ClientContext's user id string with Id.ToString(). Example: the session user
        /// owns the attached user, so CanExecute is false; a third with no attached user gives
        /// true.
        /// </summary>
        private void NewUserCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (this.CurrentItems.CurrentItem != null && this.CurrentItems.CurrentItem.AttachedUser != null &&
                ClientContext.Current.UserId == this.CurrentItems.CurrentItem.AttachedUser.Id.ToString())
            {
                    e.CanExecute = false;
            }
            else
            {
                e.CanExecute = true;
            }
        }

        /// <summary>
        /// Finds users whose first and last name match the current third, leaving out users of this
        /// third, and lets the user pick one to link. A bool parameter may turn off searchAll. When
        /// it is false, the dialog opens only if at least one match exists.
        /// </summary>
        private void AssociateHomonymousCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            bool searchAll = true;
            // A missing parameter keeps searchAll true, so the dialog opens even with an empty
            // result.
            if (e.Parameter != null)
            {
                searchAll = (bool)e.Parameter;
            }
            TThirdView currentThird = this.CurrentItems.CurrentItem;
            BusinessResult businessResult;
            IEnumerable<PVUser> homonymousUsers = null;
            // The wait cursor is stopped in finally so that it ends even if the query throws.
            // businessResult is only read after the query returns.
            Hourglass.StartWait();
            try
            {
                UserFilter filter = new UserFilter
                {
                    LoadingLevel = LoadingLevel.Full,
                    FirstName = currentThird.ThirdDescription.FirstName,
                    LastName = currentThird.ThirdDescription.Name,
                    ExcludeThirdId = currentThird.Id,
                };
                // When the third is already linked to a user, that user id is passed as a selected
                // key in the filter.
                if (!currentThird.ThirdDescription.UserId.IsNullOrEmpty())
                {
                    filter.SelectedKeys = new HashSet<Guid> { currentThird.ThirdDescription.UserId.Value } ;
                }
                homonymousUsers = this.InstanceFor<UserDataProvider>(UserDataProvider.ContextDescription).GetEntities(filter, out businessResult);
            }
            finally
            {
                Hourglass.StopWait();
            }
            if (!businessResult.HasViolations())
            {
                // Example: a parameter of false with no match leads to the else branch below. No
                // dialog is shown and the result, which has no violations, is passed to
                // ThrowBusinessResult.
                if (searchAll || homonymousUsers.IsNotNullOrEmpty())
                {
                    HomonymUsersControl homonymUsersControl = new HomonymUsersControl
                    {
                        DataContext = homonymousUsers
                    };
                    using (UIForm formControl = new UIForm
                    {
                        Content = homonymUsersControl,
                        Title = ApplicationResources.Instance.GetString("Core.Third.UserDescriptionControl.AssociateHomonymousTitle"),
                    })
                    {
                        // If the already linked user is among the results, the list opens on that
                        // user; otherwise it opens on the first user.
                        if (!this.CurrentItems.CurrentItem.ThirdDescription.UserId.IsNullOrEmpty() && homonymousUsers.Any(
                            (user) => user.Id ==
                                      this.CurrentItems.CurrentItem.ThirdDescription.UserId))
                        {
                            homonymUsersControl.xHomonymUsers.Items.MoveCurrentTo(homonymousUsers.First(
                                (user) => user.Id ==
                                          this.CurrentItems.CurrentItem.ThirdDescription.UserId));
                        }
                        else
                        {
                            homonymUsersControl.xHomonymUsers.Items.MoveCurrentToFirst();
                        }
                        // Any outcome other than Cancel links the selected user. An empty
                        // selection links nothing.
                        if (formControl.ShowDialog(false) != DialogResult.Cancel)
                        {
                            PVUser selectedUser = homonymUsersControl.xHomonymUsers.Items.CurrentItem as PVUser;
                            if (selectedUser != null)
                            {
                                ThirdView<TThird>.CreateUser(currentThird, selectedUser);
                            }
                        }
                    }
                }
                else
                {
                    e.Handled = true;
                    ThrowBusinessResult(businessResult);
                }
            }
            else
            {
                e.Handled = true;
                ThrowBusinessResult(businessResult);
            }
        }

        /// <summary>
        /// Enabled when there is a current item whose attached user is missing or is not the
        /// logged-in user, which is the same rule as NewUserCommandCanExecute plus a check that a
        /// current item exists.
        /// </summary>
        private void AssociateHomonymousCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (CurrentItems != null && CurrentItems.CurrentItem != null && (CurrentItems.CurrentItem.AttachedUser == null ||
                ClientContext.Current.UserId != CurrentItems.CurrentItem.AttachedUser.Id.ToString()))
            {
                e.CanExecute = true;
            }
            else
            {
                e.CanExecute = false;
            }
        }
        #endregion

        #region UILink

        /// <summary>
        /// Tells user-data listeners that user data changed, but only when the third has an
        /// attached user that was modified. An unmodified or missing user sends nothing.
        /// </summary>
        protected void InvalidateUserCache(TThirdView third)
        {
            if (third.AttachedUser != null && third.AttachedUser.IsModified)
            {
                this.InstanceFor<UINotifier<Lanlavik.PV.Common.DataChangedNotifierEventArgs>>(ThirdDataChangedNotifierDescriptions.UserDataNotifierChangedDescription).Notify(new Lanlavik.PV.Common.DataChangedNotifierEventArgs());
            }
        }

        #endregion

        #region LoadDataExecutedDefault
        /// <summary>
        /// Loads the thirds, warms the lookups and caches, then fills CurrentEntities. It returns
        /// false only when the load reported too many items. Any violation, including one from the
        /// lookups, keeps the list from being filled.
        /// </summary>
        public bool LoadDataExecutedDefault(Enum infoLevel)
        {
            BusinessResult businessResult;
            bool tooManyItemsInLoad = false;
            // LoadData is the derived module's query. Its result is merged with the lookup result,
            // so a lookup failure also keeps the loaded thirds from being used.
            List<TThird> thirds = this.LoadData(infoLevel, out businessResult);
            businessResult.Merge(this.InitLookups());
            if (!businessResult.HasViolations())
            {
                // A null list with no violations leaves CurrentEntities as it is.
                if (thirds != null)
                {
                    this.InitCaches(thirds);
                    this.CurrentEntities.LoadFrom(thirds);
                }
            }
            else
            {
                // The too-many-items violation is taken out before reporting, so the caller sees
                // only the false return for it. Example: too-many-items plus a rule error shows
                // the rule error and returns false.
                if (businessResult.HasViolations(BusinessErrorKindsPV.Rule.HasTooManyItems))
                {
                    tooManyItemsInLoad = true;
                    businessResult.Clear(BusinessErrorKindsPV.Rule.HasTooManyItems);
                }
                this.ThrowBusinessResult(businessResult);
            }
            return !tooManyItemsInLoad;
        }

        /// <summary>
        /// Derived modules query their own third type at the requested info levels and report
        /// problems through businessResult.
        /// </summary>
        protected abstract List<TThird> LoadData(Enum infoLevels, out BusinessResult businessResult);

        /// <summary>
        /// Requests all juridical statuses at Full loading level. Only the business result is
        /// returned; the returned entities are not used here.
        /// </summary>
        private BusinessResult InitLookups()
        {
            BusinessResult businessResultJuridicalStatus;
            LookupJuridicalStatusFilter setJuridicalStatusFilter = new LookupJuridicalStatusFilter();
            setJuridicalStatusFilter.LoadingLevel = LoadingLevel.Full;
            this.InstanceFor<LookupJuridicalStatusDataProvider>(LookupJuridicalStatusDataProvider.Description).GetEntities(setJuridicalStatusFilter, out businessResultJuridicalStatus);
            return businessResultJuridicalStatus;
        }
        #endregion

        #region DeleteRequestMessage

        /// <summary>
        /// Builds a new delete manager and asks it for the confirmation text. It passes whether any
        /// selected view is read-only.
        /// </summary>
        private void CurrentItemsProperty_DeleteRequestMessage(object sender, DeleteRequestMessageEventArgs<TThirdView> e)
        {
            TThirdDeleteManager deleteManager = this.CreateDeleteManager();
            e.Message = deleteManager.GetDeleteRequestMessage(this.CurrentItems.SelectedItems.Any(item => item.IsReadOnly));
        }
        #endregion

        #region Save

        /// <summary>
        /// The manager reads Success to decide whether the save went through.
        /// </summary>
        private void Manager_SaveExecuted(object sender, ExecutedEventArgs e)
        {
            e.Success = this.SaveExecutedInternal();            
        }

        /// <summary>
        /// Runs the delete manager only when entities are queued for deletion. With none queued it
        /// returns true with an empty result. IsDeleting is cleared at the start and set only for
        /// the duration of a deletion save.
        /// </summary>
        protected virtual bool SaveExecutedInternal()
        {
            BusinessResult deleteResult = new BusinessResult();
            bool operationCanceled = false;
            this.IsDeleting = false;
            if (this.DeletedEntities.Count > 0)
            {
                this.IsDeleting = true;
                // TryDeleteEntities returns true when the user cancelled. A cancel or any
                // violation skips the notification and makes the method return false.
                operationCanceled = this.CreateDeleteManager().TryDeleteEntities(out deleteResult);
                if (!deleteResult.HasViolations() && !operationCanceled)
                {
                    List<Guid> ids = new List<Guid>();
                    // The ids in the Suppression notification are those of the currently selected
                    // views.
                    foreach (TThirdView view in this.CurrentItems.SelectedItems)
                    {
                        ids.Add(view.Id);
                    }
                    DataChangedNotifierEventArgs e =
                        new DataChangedNotifierEventArgs { Action = StateContextInfoLevel.Suppression, Ids = ids };
                    // The notifier is chosen by exact type equality on TThird. A type derived from
                    // one of these four would match none of them and send nothing.
                    if (typeof(TThird) == typeof(Lanlavik.PV.Common.Third.FarmLabor.FarmLabor))
                    {
                        this.InstanceFor<UINotifier<DataChangedNotifierEventArgs>>(ThirdDataChangedNotifierDescriptions.FarmLaborDataNotifierChangedDescription).Notify(e);
                    }

                    if (typeof(TThird) == typeof(Lanlavik.PV.Common.Third.Company.Company))
                    {
                        this.InstanceFor<UINotifier<DataChangedNotifierEventArgs>>(ThirdDataChangedNotifierDescriptions.CompanyDataNotifierChangedDescription).Notify(e);
                    }

                    if (typeof(TThird) == typeof(Common.Third.Farm.Farm))
                    {
                        this.InstanceFor<UINotifier<DataChangedNotifierEventArgs>>(ThirdDataChangedNotifierDescriptions.FarmDataNotifierChangedDescription).Notify(e);
                    }

                    if (typeof(TThird) == typeof(Lanlavik.PV.Common.Third.ExternalThird.ExternalThird))
                    {
                        this.InstanceFor<UINotifier<DataChangedNotifierEventArgs>>(ThirdDataChangedNotifierDescriptions.ExternalThirdDataNotifierChangedDescription).Notify(e);
                    }
                }
            }
            // The delete result is always passed to ThrowBusinessResult, including the empty one
            // when nothing was deleted.
            this.ThrowBusinessResult(deleteResult);
            return !deleteResult.HasViolations() && !operationCanceled;
        }

        /// <summary>
        /// Builds a detached TThird that copies the current item's description, address and aspect.
        /// The description fields come from ThirdDescription.Entity, while the address fields are
        /// read from the view's PostalAddress. Any of the four city ids that points to a custom
        /// city is cleared at the end.
        /// </summary>
        protected TThird GetThirdWithoutCustomCitiesReference()
        {
            TThird thirdToSend = new TThird();
            thirdToSend.Id = this.CurrentItems.CurrentItem.Id;
            thirdToSend.ThirdDescription = new ThirdDescription();
            thirdToSend.ThirdDescription.Comment = this.CurrentItems.CurrentItem.ThirdDescription.Entity.Comment;
            thirdToSend.ThirdDescription.Email = this.CurrentItems.CurrentItem.ThirdDescription.Entity.Email;
            thirdToSend.ThirdDescription.Fax = this.CurrentItems.CurrentItem.ThirdDescription.Entity.Fax;
            thirdToSend.ThirdDescription.FirstName = this.CurrentItems.CurrentItem.ThirdDescription.Entity.FirstName;
            thirdToSend.ThirdDescription.HasAllFarmGroupRights =
                this.CurrentItems.CurrentItem.ThirdDescription.Entity.HasAllFarmGroupRights;
            thirdToSend.ThirdDescription.Image = this.CurrentItems.CurrentItem.ThirdDescription.Entity.Image;
            thirdToSend.ThirdDescription.ImageId = this.CurrentItems.CurrentItem.ThirdDescription.Entity.ImageId;
            thirdToSend.ThirdDescription.JuridicalStatusId =
                this.CurrentItems.CurrentItem.ThirdDescription.Entity.JuridicalStatusId;
            thirdToSend.ThirdDescription.MobilePhone = this.CurrentItems.CurrentItem.ThirdDescription.Entity.MobilePhone;
            thirdToSend.ThirdDescription.Name = this.CurrentItems.CurrentItem.ThirdDescription.Entity.Name;
            thirdToSend.ThirdDescription.NationalIdentification =
                this.CurrentItems.CurrentItem.ThirdDescription.Entity.NationalIdentification;
            thirdToSend.ThirdDescription.Telephone = this.CurrentItems.CurrentItem.ThirdDescription.Entity.Telephone;
            thirdToSend.ThirdDescription.ThirdKind = this.CurrentItems.CurrentItem.ThirdDescription.Entity.ThirdKind;
            thirdToSend.ThirdDescription.UrlAddress = this.CurrentItems.CurrentItem.ThirdDescription.Entity.UrlAddress;
            thirdToSend.ThirdDescription.UserId = this.CurrentItems.CurrentItem.ThirdDescription.Entity.UserId;
            thirdToSend.ThirdDescription.Code = this.CurrentItems.CurrentItem.ThirdDescription.Entity.Code;
            thirdToSend.ThirdDescription.PostalAddress = new PostalAddress();
            thirdToSend.ThirdDescription.PostalAddress.Address = this.CurrentItems.CurrentItem.ThirdDescription.PostalAddress.Address;
            thirdToSend.ThirdDescription.PostalAddress.AddressComplement = this.CurrentItems.CurrentItem.ThirdDescription.PostalAddress.AddressComplement;
            thirdToSend.ThirdDescription.PostalAddress.City = this.CurrentItems.CurrentItem.ThirdDescription.PostalAddress.City;
            thirdToSend.ThirdDescription.PostalAddress.CityCode = this.CurrentItems.CurrentItem.ThirdDescription.PostalAddress.CityCode;
            thirdToSend.ThirdDescription.PostalAddress.CityId = this.CurrentItems.CurrentItem.ThirdDescription.PostalAddress.CityId;
            thirdToSend.ThirdDescription.PostalAddress.CountryCodeISO = this.CurrentItems.CurrentItem.ThirdDescription.PostalAddress.CountryCodeISO;
            thirdToSend.ThirdDescription.PostalAddress.PostalCode = this.CurrentItems.CurrentItem.ThirdDescription.PostalAddress.PostalCode;
            thirdToSend.ThirdDescription.PostalAddress.PostalCodeCityId = this.CurrentItems.CurrentItem.ThirdDescription.PostalAddress.PostalCodeCityId;
            thirdToSend.ThirdDescription.PostalAddress.PostOfficeCedex = this.CurrentItems.CurrentItem.ThirdDescription.PostalAddress.PostOfficeCedex;
            thirdToSend.ThirdDescription.PostalAddress.PostOfficeCity = this.CurrentItems.CurrentItem.ThirdDescription.PostalAddress.PostOfficeCity;
            thirdToSend.ThirdDescription.PostalAddress.PostOfficeCityId = this.CurrentItems.CurrentItem.ThirdDescription.PostalAddress.PostOfficeCityId;
            thirdToSend.ThirdDescription.PostalAddress.PostOfficeNumber = this.CurrentItems.CurrentItem.ThirdDescription.PostalAddress.PostOfficeNumber;
            thirdToSend.ThirdDescription.PostalAddress.PostOfficePostalCode = this.CurrentItems.CurrentItem.ThirdDescription.PostalAddress.PostOfficePostalCode;
            thirdToSend.ThirdDescription.PostalAddress.PostOfficePostalCodeCityId = this.CurrentItems.CurrentItem.ThirdDescription.PostalAddress.PostOfficePostalCodeCityId;
            thirdToSend.ThirdDescription.PostalAddress.Region = this.CurrentItems.CurrentItem.ThirdDescription.PostalAddress.Region;
            thirdToSend.ThirdDescription.PostalAddress.RegionCode = this.CurrentItems.CurrentItem.ThirdDescription.PostalAddress.RegionCode;
            // The aspect is rebuilt only when one exists. Each shape is rebuilt from its entity
            // with the aspect's id, so all parts refer to the same aspect.
            if (this.CurrentItems.CurrentItem.ThirdDescription.Aspect != null)
            {
                thirdToSend.ThirdDescription.Aspect = new Common.Map.Representation.Aspect();                
                thirdToSend.ThirdDescription.Aspect.Id = this.CurrentItems.CurrentItem.ThirdDescription.Aspect.Id;
                if (this.CurrentItems.CurrentItem.ThirdDescription.Aspect.AspectSurface != null)
                {
                    thirdToSend.ThirdDescription.Aspect.AspectSurface = new Common.Map.Representation.AspectSurface(this.CurrentItems.CurrentItem.ThirdDescription.Aspect.AspectSurface.Entity, thirdToSend.ThirdDescription.Aspect.Id);
                    // The surface also takes the aspect's id as its own Id. The line and point
                    // keep whatever their constructors set.
                    thirdToSend.ThirdDescription.Aspect.AspectSurface.Id = thirdToSend.ThirdDescription.Aspect.Id;
                }
                if (this.CurrentItems.CurrentItem.ThirdDescription.Aspect.AspectLine != null)
                {
                    thirdToSend.ThirdDescription.Aspect.AspectLine = new Common.Map.Representation.AspectLine(this.CurrentItems.CurrentItem.ThirdDescription.Aspect.AspectLine.Entity, thirdToSend.ThirdDescription.Aspect.Id);
                }
                if (this.CurrentItems.CurrentItem.ThirdDescription.Aspect.AspectPoint != null)
                {
                    thirdToSend.ThirdDescription.Aspect.AspectPoint = new Common.Map.Representation.AspectPoint(this.CurrentItems.CurrentItem.ThirdDescription.Aspect.AspectPoint.Entity, thirdToSend.ThirdDescription.Aspect.Id);
                }
            }
            // Custom city ids are set to null in the copy only, and the current view keeps them.
            // Example: CityId is custom and PostalCodeCityId is not, so only CityId is null in the
            // result.
            if (this.InstanceFor<LocationDataProvider>(LocationDataProvider.AppDescription).IsCustomCity(thirdToSend.ThirdDescription.PostalAddress.CityId))
                thirdToSend.ThirdDescription.PostalAddress.CityId = null;
            if (this.InstanceFor<LocationDataProvider>(LocationDataProvider.AppDescription).IsCustomCity(thirdToSend.ThirdDescription.PostalAddress.PostalCodeCityId))
                thirdToSend.ThirdDescription.PostalAddress.PostalCodeCityId = null;
            if (this.InstanceFor<LocationDataProvider>(LocationDataProvider.AppDescription).IsCustomCity(thirdToSend.ThirdDescription.PostalAddress.PostOfficeCityId))
                thirdToSend.ThirdDescription.PostalAddress.PostOfficeCityId = null;
            if (this.InstanceFor<LocationDataProvider>(LocationDataProvider.AppDescription).IsCustomCity(thirdToSend.ThirdDescription.PostalAddress.PostOfficePostalCodeCityId))
                thirdToSend.ThirdDescription.PostalAddress.PostOfficePostalCodeCityId = null;
            return thirdToSend;
        }

        /// <summary>
        /// Builds the partial entity sent on update. Id is always set, and each part is filled only
        /// when it is modified or the item is new. Example: only the farm-group rights changed, so
        /// the description, the attached user and the rights are all sent. Nothing changed gives
        /// the Id with a null description.
        /// </summary>
        protected TThird GetUpdatedThird()
        {
            TThird thirdToSend = new TThird();
            thirdToSend.Id = this.CurrentItems.CurrentItem.Id;
            // An added item always takes the description, and the attached user when there is one.
            if (this.CurrentItems.CurrentItem.ThirdDescription.IsModified || this.CurrentItems.CurrentItem.IsAdded)
            {
                thirdToSend.ThirdDescription = this.GetThirdWithoutCustomCitiesReference().ThirdDescription;
                if (this.CurrentItems.CurrentItem.AttachedUser != null)
                {
                    thirdToSend.AttachedUser = this.CurrentItems.CurrentItem.AttachedUser.Entity;
                }
            }
            else
            {
                thirdToSend.ThirdDescription = null;
            } 

            // A changed attached user brings the description along, so both parts are always sent
            // together.
            if (this.CurrentItems.CurrentItem.AttachedUser != null)
            {
                if (this.CurrentItems.CurrentItem.AttachedUser.IsModified || this.CurrentItems.CurrentItem.IsAdded)
                {
                    thirdToSend.AttachedUser = this.CurrentItems.CurrentItem.AttachedUser.Entity;
                    thirdToSend.ThirdDescription = this.GetThirdWithoutCustomCitiesReference().ThirdDescription;
                }
            }

            // Changed farm-group rights also bring the attached user, if it is not already set,
            // and the description.
            if (this.CurrentItems.CurrentItem.FarmGroupRights != null)
            {
                if (this.CurrentItems.CurrentItem.FarmGroupRights.IsModified || this.CurrentItems.CurrentItem.IsAdded)
                {
                    thirdToSend.FarmGroupRights = this.CurrentItems.CurrentItem.Entity.FarmGroupRights;
                    // Entries whose Id is Guid.Empty are removed from the list before it is sent.
                    thirdToSend.FarmGroupRights.RemoveAll(
                        (thirdfarm) => thirdfarm.Id == Guid.Empty);
                    if (thirdToSend.AttachedUser == null)
                    {
                        thirdToSend.AttachedUser = this.CurrentItems.CurrentItem.AttachedUser.Entity;
                    }
                    thirdToSend.ThirdDescription = this.GetThirdWithoutCustomCitiesReference().ThirdDescription;
                }
            }    
            return thirdToSend;
        }

        /// <summary>
        /// Gives the info-level flags matching the parts that GetUpdatedThird may send. A modified
        /// description adds ThirdDescription. In the default deployment, a missing or modified
        /// attached user adds AttachedUser. Modified farm-group rights add FarmGroupRights and
        /// AttachedUser.
        /// </summary>
        protected ThirdInfoLevels GetUpdatedThirdInfoLevels()
        {
            ThirdInfoLevels thirdRecordedInDatabaseInfoLevel = ThirdInfoLevels.None;
            if (this.CurrentItems.CurrentItem.ThirdDescription.IsModified)
            {
                thirdRecordedInDatabaseInfoLevel = ThirdInfoLevels.ThirdDescription;
            }

            // Example: in the default configuration a third with no attached user gets
            // AttachedUser even when nothing else changed. Outside the default configuration only
            // the other two rules apply.
            if (DynamicDeploymentManager.IsCurrentConfigDefault)
            {
                if (this.CurrentItems.CurrentItem.AttachedUser == null ||
                    this.CurrentItems.CurrentItem.AttachedUser.IsModified)
                {
                    thirdRecordedInDatabaseInfoLevel |= ThirdInfoLevels.AttachedUser;
                }
            }
            
            if (this.CurrentItems.CurrentItem.FarmGroupRights != null && this.CurrentItems.CurrentItem.FarmGroupRights.IsModified)
            {
                // The flags are ORed with what is already set, so a modified description together
                // with modified rights gives all three flags.
                thirdRecordedInDatabaseInfoLevel = thirdRecordedInDatabaseInfoLevel | ThirdInfoLevels.FarmGroupRights | ThirdInfoLevels.AttachedUser;
            }
            return thirdRecordedInDatabaseInfoLevel;
        }
        /// <summary>
        /// Fills the caches the list needs for a batch of thirds. A first pass collects country
        /// codes, city ids and region codes. One batched load then fetches roles, countries,
        /// regions and cities. A second pass copies city names and postal codes into each address.
        /// A null list returns at once.
        /// </summary>
        protected void InitCaches(List<TThird> thirds)
        {
            if (thirds == null)
                return;

            BusinessResult businessResult;
            HashSet<Guid> cityIds = new HashSet<Guid>();
            Dictionary<string, List<string>> regionIdsByCountryIdDictionary = new Dictionary<string, List<string>>();
            // The set starts with the solution's country code in upper case. Each third adds its
            // own code in upper case, so codes that differ only in case count once.
            HashSet<String> loadedCountryIds = new HashSet<string> { FunctionManagerClientHelper.GetSolutionCountryCode().ToUpperInvariant() };
            LoadingListManager<TThird> loadingListManager = new LoadingListManager<TThird>();
            foreach (TThird third in thirds)
            {
                if (!string.IsNullOrEmpty(third.ThirdDescription.PostalAddress.CountryCodeISO) && !loadedCountryIds.Contains(third.ThirdDescription.PostalAddress.CountryCodeISO.ToUpperInvariant()))
                    loadedCountryIds.Add(third.ThirdDescription.PostalAddress.CountryCodeISO.ToUpperInvariant());
                if (!string.IsNullOrEmpty(third.ThirdDescription.PostalAddress.CityId))
                {
                    // Each of the four city-id fields must hold a Guid string. The HashSet keeps
                    // each id once, even when several addresses share a city.
                    Guid cityId = new Guid(third.ThirdDescription.PostalAddress.CityId);
                    if (!cityIds.Contains(cityId))
                    {
                        cityIds.Add(cityId);
                    }
                }
                if (!string.IsNullOrEmpty(third.ThirdDescription.PostalAddress.PostalCodeCityId))
                {
                    Guid cityId = new Guid(third.ThirdDescription.PostalAddress.PostalCodeCityId);
                    if (!cityIds.Contains(cityId))
                    {
                        cityIds.Add(cityId);
                    }
                }
                if (!string.IsNullOrEmpty(third.ThirdDescription.PostalAddress.PostOfficeCityId))
                {
                    Guid cityId = new Guid(third.ThirdDescription.PostalAddress.PostOfficeCityId);
                    if (!cityIds.Contains(cityId))
                    {
                        cityIds.Add(cityId);
                    }
                }
                if (!string.IsNullOrEmpty(third.ThirdDescription.PostalAddress.PostOfficePostalCodeCityId))
                {
                    Guid cityId = new Guid(third.ThirdDescription.PostalAddress.PostOfficePostalCodeCityId);
                    if (!cityIds.Contains(cityId))
                    {
                        cityIds.Add(cityId);
                    }
                }
                // Region codes are grouped by country code as it is stored, without changing case.
                // A region name with no code instead gets a custom region code from the location
                // provider.
                if (!string.IsNullOrEmpty(third.ThirdDescription.PostalAddress.RegionCode))
                {
                    List<string> regionIds;
                    // Example: two thirds in the same country with region codes A and A add A
                    // once; a third third with B extends that country's list to A and B.
                    if (regionIdsByCountryIdDictionary.TryGetValue(third.ThirdDescription.PostalAddress.CountryCodeISO, out regionIds))
                    {
                        if (!regionIds.Contains(third.ThirdDescription.PostalAddress.RegionCode))
                        {
                            regionIdsByCountryIdDictionary[third.ThirdDescription.PostalAddress.CountryCodeISO].Add(third.ThirdDescription.PostalAddress.RegionCode);
                        }
                    }
                    else
                    {
                        regionIds = new List<string>();
                        regionIds.Add(third.ThirdDescription.PostalAddress.RegionCode);
                        regionIdsByCountryIdDictionary.Add(third.ThirdDescription.PostalAddress.CountryCodeISO, regionIds);
                    }
                }
                else if (!string.IsNullOrEmpty(third.ThirdDescription.PostalAddress.Region))
                {
                    third.ThirdDescription.PostalAddress.RegionCode = this.InstanceFor<LocationDataProvider>(LocationDataProvider.AppDescription).InitializeCustomRegionLevel2(third.ThirdDescription.PostalAddress.Region);
                }
            }
            // User roles for the module's directory are queued unless the directory is None.
            if (this.ThirdUserDirectory != DirectoryKind.None)
            {
                loadingListManager.GetEntities(new UserRoleFilter
                                                {
                                                    LoadingLevel = LoadingLevel.Full,
                                                    Directory = this.ThirdUserDirectory
                                                });
            }
            if (loadedCountryIds.Count > 0)
            {
                // Countries are loaded at Reference level for every code collected above,
                // including the solution's own.
                loadingListManager.GetEntities(new CountryFilter
                                   {
                                       LoadingLevel = LoadingLevel.Reference,
                                       IdsToLoad = loadedCountryIds
                                   });
            }
            // Regions are queued for every loaded country, but only when some third has a region
            // code in the solution's country. Example: if region codes appear only for other
            // countries, no regions are loaded at all.
            if ( regionIdsByCountryIdDictionary.ContainsKey(FunctionManagerClientHelper.GetSolutionCountryCode()))
            {
                foreach (string countryInitializeId in loadedCountryIds)
                {
                    loadingListManager.GetEntities(new RegionLevel2Filter
                                               {
                                                   CountryCodeISO = countryInitializeId,
                                                   LoadingLevel = LoadingLevel.Full
                                               });
                }
            }
            if (cityIds.Count > 0)
            {
                // Cities are looked up by the collected ids among Creation data.
                loadingListManager.GetEntities(new CityFilter {
                                           IdsToLoad = cityIds,
                                           LoadingLevel = LoadingLevel.Reference,
                                           DataKinds = PV.Common.DataKinds.Creation
                                       });
            }
            // All queued requests run in one LoadEntities call. Addresses are updated only when
            // that call reports no violation.
            loadingListManager.LoadEntities(this, out businessResult);
            if (!businessResult.HasViolations())
            {
                // Each stored city id is resolved to fill the matching display field: the city
                // name for CityId and PostOfficeCityId, and the postal code for the two
                // postal-code ids.
                foreach (TThird third in thirds)
                {
                    City city = null;
                    if (!string.IsNullOrEmpty(third.ThirdDescription.PostalAddress.CityId))
                    {
                        city = this.InstanceFor<LocationDataProvider>(LocationDataProvider.AppDescription).GetCity(new LocationFilter
                        {
                            CityId = third.ThirdDescription.PostalAddress.CityId,
                            CountryCodeISO = third.ThirdDescription.PostalAddress.CountryCodeISO,
                        }, out businessResult);
                        third.ThirdDescription.PostalAddress.City = city.Name;
                    }
                    if (!string.IsNullOrEmpty(third.ThirdDescription.PostalAddress.PostalCodeCityId))
                    {
                        city = this.InstanceFor<LocationDataProvider>(LocationDataProvider.AppDescription).GetCity(new LocationFilter
                        {
                            CityId = third.ThirdDescription.PostalAddress.PostalCodeCityId,
                            CountryCodeISO = third.ThirdDescription.PostalAddress.CountryCodeISO,
                        }, out businessResult);
                        third.ThirdDescription.PostalAddress.PostalCode = city.PostalCode;
                    }
                    if (!string.IsNullOrEmpty(third.ThirdDescription.PostalAddress.PostOfficeCityId))
                    {
                        city = this.InstanceFor<LocationDataProvider>(LocationDataProvider.AppDescription).GetCity(new LocationFilter
                        {
                            CityId = third.ThirdDescription.PostalAddress.PostOfficeCityId,
                            CountryCodeISO = third.ThirdDescription.PostalAddress.CountryCodeISO,
                        }, out businessResult);
                        third.ThirdDescription.PostalAddress.PostOfficeCity = city.Name;
                    }
                    if (!string.IsNullOrEmpty(third.ThirdDescription.PostalAddress.PostOfficePostalCodeCityId))
                    {
                        city = this.InstanceFor<LocationDataProvider>(LocationDataProvider.AppDescription).GetCity(new LocationFilter
                        {
                            CityId = third.ThirdDescription.PostalAddress.PostOfficePostalCodeCityId,
                            CountryCodeISO = third.ThirdDescription.PostalAddress.CountryCodeISO,
                        }, out businessResult);
                        third.ThirdDescription.PostalAddress.PostOfficePostalCode = city.PostalCode;
                    }
                }
            }
            // Reports the business result held at this point, whether it came from the batched
            // load or from the last city lookup.
            this.ThrowBusinessResult(businessResult);
          }


        #endregion

        /// <summary>
        /// Each call builds a new manager. The delete-message handler and SaveExecutedInternal each
        /// ask for their own.
        /// </summary>
        protected abstract TThirdDeleteManager CreateDeleteManager();

        /// <summary>
        /// True only while SaveExecutedInternal is handling queued deletions. It is reset to false
        /// at the start of every save.
        /// </summary>
        internal bool IsDeleting;
        #endregion
    }
}
