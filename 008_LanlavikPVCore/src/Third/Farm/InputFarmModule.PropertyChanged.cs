/*
 * Handles property-change and lookup-initialisation events for the farm input screen. Edits to a
 * farm's name, identification, contact details or postal address pass the farm's Id to the Mileos
 * helper when one exists. A change to a farm group's organism client kind is copied to every
 * loaded farm of that group. The farmer collection is kept in step through the footer dialog and
 * the farmer Id property: AddFarmer adds or replaces the current farmer, reselects it and reloads
 * farmer data, and the replaceCurrentFarmer flag carries the choice made at the ConfigureDialog
 * step over to the FinishDialog step. New farms get default values from a farm group chosen by
 * customer and user kind, plus the harvest year list, and the shared farmGroup field is set back
 * to null once those defaults are applied.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Characteristic;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Third.Company;
using Lanlavik.PV.Common.Third.ExternalThird;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Common.Third.FarmLabor;
using Lanlavik.PV.Core.Characteristic;
using Lanlavik.PV.Core.Characteristic.InputCharacteristic;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Core.Location;
using Lanlavik.PV.Core.Mileos;
using Lanlavik.PV.Core.Third.Farm.InputFarm;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Rights;

namespace Lanlavik.PV.Core.Third.Farm
{
	public partial class InputFarmModule : InputThirdModule<Common.Third.Farm.Farm, FarmView, FarmDeleteManager, Guid>, IFarmsInfo
    {
        #region Properties

        /// <summary>
        /// Picks the customer id that goes with the new client kind, then writes that id and the
        /// new kind to every loaded farm of the edited farm group. For example, switching to
        /// OADCustomer puts MobileOnlyOADCustomerId on all of those farms.
        /// </summary>
        private void FarmGroupOrganismClientKindProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<Common.Third.Farm.FarmDescription, FarmDescriptionView, OrganismClientKinds> e)
        {
            string farmGroupCustomerId;
            switch (e.CurrentValue)
            {
                // Cas de l'écran mobile pour les OAD, on impose le client dédié
                case OrganismClientKinds.OADCustomer:
                    farmGroupCustomerId = PVContextManager.DefaultFilterSettings.MobileOnlyOADCustomerId;
                    break;
                // Cas de l'écran mobile pour les AGRICULTEUR_GPS, on impose le client à Aucun
                case OrganismClientKinds.CanceledOutFarmer:
                    farmGroupCustomerId = PVContextManager.DefaultFilterSettings.MobileOnlyCustomerId;
                    break;
                default:
                {
                    // Any other new kind keeps the current farm's customer id only when the old
                    // kind was SaveFarmer or OADAdvisor. It falls back to an empty id if there is
                    // no current item. Every other transition clears the id to empty.
                    if (e.OldValue == OrganismClientKinds.SaveFarmer || e.OldValue == OrganismClientKinds.OADAdvisor)
                    {
                        farmGroupCustomerId = CurrentItems?.CurrentItem != null
                            ? CurrentItems.CurrentItem.Description.FarmGroupCustomerId
                            : string.Empty;
                    }
                    else
                    {
                        farmGroupCustomerId = string.Empty;
                    }
                    break;
                }
            }

            // Farms are matched by FarmGroupId, so farms of other groups keep their values.
            // BeginEdit puts each matching description into edit mode before its fields are
            // written, and nothing here ends that edit.
            for (int i = 0; i < CurrentItems.Count; i++)
            {
                if (CurrentItems[i].Description.FarmGroupId == e.EntityView.FarmGroupId)
                {
                    CurrentItems[i].Description.BeginEdit();
                    CurrentItems[i].Description.FarmGroupCustomerId = farmGroupCustomerId;
                    CurrentItems[i].Description.FarmGroupOrganismClientKind = e.EntityView.FarmGroupOrganismClientKind;
                }
            }
        }

        /// <summary>
        /// Invalidates the cached city list of the location provider so the next city lookup
        /// reloads it, then records the owning farm for Mileos.
        /// </summary>
        private void CityIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<Common.Third.PostalAddress, PostalAddressView, string> e)
        {
            InstanceFor<LocationDataProvider>(LocationDataProvider.AppDescription).InstanceFor<CityDataProvider>(CityDataProvider.Description).Invalidate();
            // The postal address view sits two levels below the farm: its parent is the third
            // description view, whose parent is the FarmView that holds the Id.
            AddIdToMileosHelper(((((InputPropertyDescriptorEventArgs<Common.Third.PostalAddress, PostalAddressView>)e).
                EntityView.ParentView as ThirdDescriptionView).ParentView as FarmView).Id);
        }

        private void AddressProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<Common.Third.PostalAddress, PostalAddressView, string> e)
        {
            AddIdToMileosHelper(((((InputPropertyDescriptorEventArgs<Common.Third.PostalAddress, PostalAddressView>)e).
                EntityView.ParentView as ThirdDescriptionView).ParentView as FarmView).Id);
        }

        /// <summary>
        /// Handles the footer's dialog sequence for adding a farmer. A null argument or the None
        /// level does nothing; other levels drive the open, configure and finish steps in turn.
        /// </summary>
        private void FarmLaborFooter_Notified(object sender, FarmLaborFooterNotifierEventArgs e)
        {
            if (e == null || e.NotifierLevel == FooterNotifierLevel.None)
            {
                return;
            }
            switch (e.NotifierLevel)
            {
                case FooterNotifierLevel.OpenDialog:
                    // Case to build a new entity and command open dialog too.
                    e.CanExecute = true;
                    break;
                // The dialog is locked to the current farm's group and to the Farmer kind.
                // replaceCurrentFarmer becomes true only when the entity already has a farmer list
                // and the view's current farmer has a non-empty Id, so the farmer created at the
                // finish step replaces that row instead of being added next to it.
                case FooterNotifierLevel.ConfigureDialog:
                    // the owner of the collection is necessarily the current farm item.
                    e.FarmGroupId = CurrentItems.CurrentItem.Description.FarmGroupId;
                    e.LockFarmGroup = true;
                    e.FarmLaborKind = Lanlavik.PV.Common.Third.FarmLabor.FarmLaborKinds.Farmer;
                    e.LockFarmLaborKinds = true;
                    e.CancelAdd = false;
                    replaceCurrentFarmer = false;
                    if (CurrentItems.CurrentItem.Entity.FarmerIds != null &&
                        CurrentItems.CurrentItem.FarmerIds.CurrentItem != null &&
                        !CurrentItems.CurrentItem.FarmerIds.CurrentItem.Id.IsNullOrEmpty())
                    {
                        replaceCurrentFarmer = true;
                    }
                    break;
                case FooterNotifierLevel.FinishDialog:
                    // Validate modify of main module
                    AddFarmer(e.AddedEntityId);
                    break;
            }
        }

        /// <summary>
        /// Builds filter settings from the selected farms, or from the current farm when nothing is
        /// selected. With two selected farms in one group and onlyFirstItem false, FarmIds gets two
        /// entries and FarmGroupIds one. With onlyFirstItem true, the loop stops after the first
        /// farm. With neither a selection nor a current item, the farm and group lists stay empty.
        /// </summary>
        private static DefaultFilterSettings InitializeFilter(ViewCommandExecutedEventArgs<InputFarmModule> e, bool onlyFirstItem)
        {
            var defaultFilter = new DefaultFilterSettings
            {
                FarmIds = new List<Guid>(),
                FarmGroupIds = new List<Guid>(),
                CompanyIds = e.EntityView.FarmFilter.DefaultFilterSettings.CompanyIds,
            };
            if (e.EntityView.CurrentItems.SelectedItems.Any())
            {
                foreach (var farm in e.EntityView.CurrentItems.SelectedItems)
                {
                    defaultFilter.FarmIds.Add(farm.Id);
                    // In the selection branch, group and company ids are added only when not
                    // already present, so several farms of one group add that group once.
                    if (!defaultFilter.FarmGroupIds.Contains(farm.Description.FarmGroupId))
                    {
                        defaultFilter.FarmGroupIds.Add(farm.Description.FarmGroupId);
                    }
                    if (!defaultFilter.CompanyIds.Contains(farm.Description.CompanyId))
                    {
                        defaultFilter.CompanyIds.Add(farm.Description.CompanyId);
                    }
                    if (onlyFirstItem) break;
                }
            }
            else if (e.EntityView.CurrentItems.CurrentItem != null)
            {
                defaultFilter.FarmIds.Add(e.EntityView.CurrentItems.CurrentItem.Id);
                defaultFilter.FarmGroupIds.Add(e.EntityView.CurrentItems.CurrentItem.Description.FarmGroupId);
                defaultFilter.CompanyIds.Add(e.EntityView.CurrentItems.CurrentItem.Description.CompanyId);
            }
            return defaultFilter;
        }

        private void IsSelectedProperty_Farm_Changed(object sender, UpdatablePropertyChangedEventArgs<Common.Third.Farm.Farm, Lanlavik.Windows.Data.EntityViewBase<Common.Third.Farm.Farm>, bool> e)
        {
            // Selecting or unselecting a farm re-raises NavigatorRightType so anything bound to it
            // is re-evaluated for the new selection.
            base.RaisePropertyChanged("NavigatorRightType");
        }

        private void NameProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<ThirdDescription, ThirdDescriptionView, string> e)
        {
            // When the edited farm is the only one in its group, the group name follows the farm
            // name; groups with several farms keep their own name.
            if (GetFarmsCountInSameGroup(CurrentItems.CurrentItem.Description.FarmGroupId) == 1)
            {
                CurrentItems.CurrentItem.Description.BeginEdit();
                CurrentItems.CurrentItem.Description.FarmGroupName =
                    ((InputPropertyDescriptorEventArgs<ThirdDescription, ThirdDescriptionView, string>)e).CurrentValue;
            }
            AddIdToMileosHelper((((InputPropertyDescriptorEventArgs<ThirdDescription, ThirdDescriptionView>)e).
                EntityView.ParentView as FarmView).Id);
        }

        private void NationalIdentificationProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<ThirdDescription, ThirdDescriptionView, string> e)
        {
            AddIdToMileosHelper((((InputPropertyDescriptorEventArgs<ThirdDescription, ThirdDescriptionView>)e).
                EntityView.ParentView as FarmView).Id);
        }

        private void MobilePhoneProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<ThirdDescription, ThirdDescriptionView, string> e)
        {
            AddIdToMileosHelper((((InputPropertyDescriptorEventArgs<ThirdDescription, ThirdDescriptionView>)e).
                EntityView.ParentView as FarmView).Id);
        }

        private void TelephoneProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<ThirdDescription, ThirdDescriptionView, string> e)
        {
            // A telephone change is recorded only when no mobile phone is set, so the mobile
            // number takes precedence.
            if (((InputPropertyDescriptorEventArgs<ThirdDescription, ThirdDescriptionView>)e).EntityView.MobilePhone.IsNullOrEmpty())
            {
                AddIdToMileosHelper((((InputPropertyDescriptorEventArgs<ThirdDescription, ThirdDescriptionView>)e).EntityView.ParentView as FarmView)
                    .Id);
            }
        }

        private void EmailProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<ThirdDescription, ThirdDescriptionView, string> e)
        {
            AddIdToMileosHelper((((InputPropertyDescriptorEventArgs<ThirdDescription, ThirdDescriptionView>)e).
                EntityView.ParentView as FarmView).Id);
        }

        /// <summary>
        /// Every contact and address handler goes through here, so a module without a Mileos helper
        /// ignores those changes.
        /// </summary>
        private void AddIdToMileosHelper(Guid farmId)
        {
            if (_mileosUIHelper == null)
            {
                return;
            }
            _mileosUIHelper.AddFarmId(farmId);
            
        }

        private void InitializeLookupCompany(object sender, InitializeLookupModuleEventArgs<LookupCompanyFilter> e)
        {
            // Preselects the companies of the current filter. When the user has typed filter
            // criteria, data is loaded at once, with the criteria as the filter value.
            e.Params.SelectedKeys = new HashSet<Guid>(FarmFilter.DefaultFilterSettings.CompanyIds);
            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.WithData;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
        }

        #endregion

        protected override FarmDeleteManager CreateDeleteManager()
        {
            return new FarmDeleteManager(this);
        }

        #region Initialize lookup modules for extensions

        /// <summary>
        /// Configures the farmer lookup. Without filter criteria, the control-load trigger loads no
        /// data. Results are limited to Physician thirds in farmer mode and to the current farm's
        /// group, and the farmers already on the farm are passed as affected thirds.
        /// </summary>
        private void InputFarmModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupThirdFilter> e)
        {
            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.WithData;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else if (e.CurrentTrigger == InitializeTrigger.ControlLoad)
            {
                e.Params.LoadingLevel = LoadingLevel.NoData;
            }
            e.Params.ThirdCategories = ThirdCategories.Physician;
            e.Params.FarmerMode = true;
            if (CurrentItems != null && CurrentItems.CurrentItem != null)
            {
                e.Params.FarmGroupId = CurrentItems.CurrentItem.Description.FarmGroupId;
                if (CurrentItems.CurrentItem.FarmerIds != null)
                {
                    e.Params.AffectedThirds = new List<Guid>();
                    foreach (var farmerView in CurrentItems.CurrentItem.FarmerIds)
                    {
                        // Rows whose Id is Guid.Empty, with no farmer chosen yet, are left out of
                        // the affected list.
                        if (farmerView.Id != Guid.Empty)
                        {
                            e.Params.AffectedThirds.Add(farmerView.Id);
                        }
                    }
                    // The highlighted farmer row is passed as CurrentThirdId so the lookup can
                    // show it as the current choice.
                    if (CurrentItems.CurrentItem.FarmerIds.CurrentItem != null)
                    {
                        e.Params.CurrentThirdId = CurrentItems.CurrentItem.FarmerIds.CurrentItem.Id;
                    }
                }
            }
        }

        private void InputServiceProviderKindModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupServiceProviderFilter> e)
        {
            // Reads the current farm directly, so this lookup expects a current item to exist when
            // it opens.
            e.Params.FarmGroupId = CurrentItems.CurrentItem.Description.FarmGroupId;
            e.Params.CompanyId = CurrentItems.CurrentItem.Description.CompanyId;
        }

        private void InputIrrigationClassKindModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupIrrigationClassKindFilter> e)
        {
            // This module never set e.FilterParam because it only store CharacteristicId from module
            // The following configuration is not done in code xaml like other modules (DataAccessor) because the module is only used here.
            e.Params.LoadingLevel = LoadingLevel.NoData;
            // Selection is keyed by the int IrrigationClassKindId. A farm without an irrigation
            // class opens the lookup with an empty selection.
            e.Params.SelectedKeys = new HashSet<int>();
            if (CurrentItems.CurrentItem.Description.IrrigationClassKindId != null)
            {
                e.Params.SelectedKeys.Add(CurrentItems.CurrentItem.Description.IrrigationClassKindId.Value);
            }
        }

        private void InitializeLookupFarm(object sender, InitializeLookupModuleEventArgs<LookupFarmFilter> e)
        {
            // No data is loaded up front. When a current farm exists, the farm lookup is limited
            // to that farm's group.
            e.Params.LoadingLevel = LoadingLevel.NoData;
            if (CurrentItems.CurrentItem != null)
            {
                e.Params.FarmGroupIds = new List<Guid> { CurrentItems.CurrentItem.Description.FarmGroupId };
            }
        }

        #endregion

        #region Collection Farmers events

        private void IdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<Common.Third.FarmLabor.FarmLabor, ThirdView<Common.Third.FarmLabor.FarmLabor>, Guid> e)
        {
            // Picking a non-empty farmer in a row undoes the row's own edit and adds the chosen
            // farmer as a new entry. replaceCurrentFarmer is forced to false so the existing
            // farmer stays.
            if (((InputPropertyDescriptorEventArgs<Common.Third.FarmLabor.FarmLabor, ThirdView<Common.Third.FarmLabor.FarmLabor>, Guid>) e).CurrentValue != Guid.Empty)
            {
                CurrentItems.CurrentItem.FarmerIds.CurrentItem.CancelEdit();
                replaceCurrentFarmer = false;
                AddFarmer(((InputPropertyDescriptorEventArgs<Common.Third.FarmLabor.FarmLabor, ThirdView<Common.Third.FarmLabor.FarmLabor>, Guid>)e).CurrentValue);
            }
        }

        /// <summary>
        /// Adds a farmer to the current farm's view, removing the current row first when
        /// replaceCurrentFarmer is set. It then reselects the new farmer, loads farmer details
        /// through the third lookup provider and refreshes the list.
        /// </summary>
        public void AddFarmer(Guid farmLaborId)
        {
            // The entity's farmer list may still be null on a farm that never had farmers, so it
            // is created before the view adds to it.
            if (CurrentItems.CurrentItem.Entity.FarmerIds == null)
            {
                CurrentItems.CurrentItem.Entity.FarmerIds = new List<Common.Third.Farm.Farmer>();
            }

            var farmer = new Common.Third.Farm.Farmer {Id = farmLaborId};
            if (replaceCurrentFarmer)
            {
                CurrentItems.CurrentItem.FarmerIds.RemoveCurrentItem();
            }

            CurrentItems.CurrentItem.FarmerIds.AddEntity(farmer);

            // Sélectionner l'exploitant ajouté dans la liste des exploitants ( par ce que dans la lookup, le clé est l’id de l’exploitant => pas d’unicité)
            // FarmerIds est déjà trié => FistOrDefault
            var farmerView = CurrentItems.CurrentItem.FarmerIds.Where(item => item.Id == farmer.Id).FirstOrDefault();
            // The lookup key is the farmer Id, which need not be unique, so the first row with
            // that Id is selected. Only when no row matches does the cursor move to the last row.
            if (farmerView != null)
            {
                CurrentItems.CurrentItem.FarmerIds.MoveCurrentTo(farmerView);
            }
            else
            {
                CurrentItems.CurrentItem.FarmerIds.MoveCurrentToLast();
            }

            BusinessResult result;
            // farmGroupIds is filled with the Id of every farmer on the entity, and these are the
            // ids the lookup is asked to load.
            var farmGroupIds = new HashSet<Guid>();
            foreach (var farmer2 in this.CurrentItems.CurrentItem.Entity.FarmerIds)
            {
                farmGroupIds.Add(farmer2.Id);
            }
            var lookupThirdFilter = new LookupThirdFilter() { ThirdCategories = ThirdCategories.Physician, FarmerMode = true };
            lookupThirdFilter.IdsToLoad = farmGroupIds;
            lookupThirdFilter.LoadingLevel = LoadingLevel.WithFarmerInfo;
            // Loads these thirds with farmer information. A failed result is thrown before the
            // list refresh, so the view only refreshes after a successful load.
            this.InstanceFor<LookupThirdDataProvider>(LookupThirdDataProvider.Description).GetEntities(lookupThirdFilter, out result);
            this.ThrowBusinessResult(result);
            this.CurrentItems.CurrentItem.FarmerIds.Refresh();
            // The flag is cleared after each add so a later add does not remove a row by accident.
            replaceCurrentFarmer = false;
        }

        #endregion

        #region Methods and properties overriden

        /// <summary>
        /// Fills a new farm with defaults. Outside domain initialisation, the farm group comes from
        /// the service: for an Individual customer kind it is fetched directly; for a Group
        /// customer with a Cooperative user it starts from the filter's default farm group id.
        /// </summary>
        private void FarmViewInstance_SetDefaultValues(object sender, EntityInstancePropertySetDefaultValuesEventArgs<Common.Third.Farm.Farm, FarmView> e)
        {
            var result = new BusinessResult();
            if (!this.IsDomainInitializing)
            {
                this.farmGroup = null;
                CustomerKind solutionCustomerKind = FunctionManagerClientHelper.GetSolutionCustomerKind();
                UserKind userKindValue = FunctionManagerClientHelper.GetUserKind(FunctionManager.Instance);
                if (solutionCustomerKind == CustomerKind.Individual)
                {
                    this.farmGroup = null;

                    farmGroup = this.InstanceOf<IInputFarmService>().GetIndividualFarmGroup(this.farmGroup, out result);

                }
                else if (solutionCustomerKind == CustomerKind.Group && userKindValue == UserKind.Cooperative)
                {
              
                    this.farmGroup = new FarmGroup();

                    this.farmGroup.Id = this.FarmFilter.DefaultFilterSettings.GetDefaultFarmGroupId();

                    farmGroup = ServiceProviderHelper<IInputFarmService>.Instance.GetIndividualFarmGroup(this.farmGroup, out result);
                }

                // When no group was produced, an empty one is used, and a missing company id is
                // taken from the filter's default company.
                if (this.farmGroup == null)
                {
                    this.farmGroup = new FarmGroup();
                }

                if (farmGroup.CompanyId.IsNullOrEmpty())
                {
                    this.farmGroup.CompanyId = this.FarmFilter.DefaultFilterSettings.GetDefaultCompanyId();
                }
            }
            else
            {
                // During domain initialisation the group comes from InitializeFarmGroup instead of
                // the service.
                this.farmGroup = InitializeFarmGroup;
            }

            List<Guid?> harvestYearIds = new List<Guid?>();

            // For SAFV2 no harvest years are loaded, so the defaults receive an empty list.
            if (FunctionManagerClientHelper.GetSolutionCustomerKind() != CustomerKind.SAFV2)
            {
                var lookupHarvestYearDataProvider = LookupHarvestYearDataProvider;
                var lookupFilter = new LookupHarvestYearFilter() { LoadingLevel = LoadingLevel.WithData };
                // This result is kept apart from the one from the group service, so an error from
                // that service is still thrown below.
                BusinessResult lookupResult;
                var lookupHarvestYears = lookupHarvestYearDataProvider.GetEntities(lookupFilter, out lookupResult);
                if (!lookupResult.IsSuccess && result.IsSuccess)
                {
                    result = lookupResult;
                }
                if (lookupResult.IsSuccess)
                {
                    foreach (var lookupHarvestYear in lookupHarvestYears)
                    {
                        harvestYearIds.Add(lookupHarvestYear.Id);
                    }
                }
            }
            FarmRule.InitializeDefaultValues(e.NewEntity, farmGroup, PVContextManager.DefaultFilterSettings, harvestYearIds);
            // Characteristics are attached by the new entity's Id, so they are built after the
            // defaults are set.
            e.NewEntity.DataCharacteristics = this.GetCharacteristics(e.NewEntity.Id);

            // The shared field is cleared before any error is thrown, so the next new farm starts
            // without a group. Defaults have already been applied when the error is raised.
            this.farmGroup = null;
            this.ThrowBusinessResult(result);
        }

        public CharacteristicDataProvider CharacteristicDataProvider => InstanceFor<CharacteristicDataProvider>(CharacteristicDataProvider.Description);
        
        /// <summary>
        /// Loads the characteristic definitions of the FarmDescription concept. A failed load is
        /// checked before the farm's characteristics are built from them.
        /// </summary>
        private List<DataCharacteristic> GetCharacteristics(Guid id)
        {
            var resultCharacteristic = CharacteristicDataProvider.Load(Concept.FarmDescription);
            this.CheckBusinessResult(resultCharacteristic);
            return DataCharacteristicHelper.GetCharacteristics(id, resultCharacteristic.Value);
        }

        public LookupHarvestYearDataProvider LookupHarvestYearDataProvider
        {
            get
            {
                // The provider is fetched once and cached in the field for later calls.
                if (_lookupHarvestYearDataProvider == null)
                {
                    _lookupHarvestYearDataProvider = base.InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription);
                }
                return _lookupHarvestYearDataProvider;
            }
        }

        /// <summary>
        /// Runs when the farmers area becomes visible. A farm that is being added is saved first,
        /// since its data cannot be loaded before it exists. Farmers are loaded only when the view
        /// has none yet.
        /// </summary>
        private void FarmersProperty_LoadingValueOnVisible(object sender, Windows.Data.PropertyDescription.LoadingOnVisibleEventArgs<FarmView> e)
        {
            if (e.ParentView.IsModifying && e.ParentView.IsAdding)
            {
                // Impossible to load data if the entity is in add mode.
                // Save automatically to perform Load Data.
                Manager.SaveExecutedDefault(this);
            }

            if (e.ParentView.FarmerIds == null)
            {
                LoadDataExecutedDefault(FarmInfoLevels.GeographyAndBoundariesPlots);
                // The first set of farmer ids seen for each farm is recorded once. Later loads of
                // the same farm do not overwrite it, and a farm still without farmers gets an
                // empty set.
                if (!_firstLoadFarmerIdsByFarmId.ContainsKey(e.ParentView.Id))
                {
                    _firstLoadFarmerIdsByFarmId.Add(e.ParentView.Id, e.ParentView.FarmerIds == null ? new HashSet<Guid>() : new HashSet<Guid>(e.ParentView.FarmerIds.Select(item => item.Id)));
                }
            }
        }
        #endregion
    }
}
