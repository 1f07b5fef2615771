/*
 * Supplies the farm editor's lookup, validation and default-value handlers, each working from the
 * farm selected in CurrentItems and, below it, the current OAD, technician-info and benefit rows.
 * Lookup initializers fill the filter parameters before a lookup loads: when the user typed a
 * filter, loading is Complete and the filter text comes from the criteria; on Open with no filter,
 * loading is Full. Technician lookups depend on the solution's customer kind and on the current
 * user's company ids. Those ids come from the user's company labor or, failing that, from the
 * user's farm group. Validators pass FarmRule results to CheckBusinessResult, and default-value
 * handlers hand new entities to FarmRule initializers along with the current farm's id and harvest
 * years.
 */
using Lanlavik;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.IC.Common.Linq;
using Lanlavik.Rights;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Rights;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Core.Characteristic.InputCharacteristic;
using Lanlavik.PV.Core.Mileos;
using Lanlavik.PV.Engine.Mileos;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;


namespace Lanlavik.PV.Core.Third.Farm
{
	public partial class InputFarmModule : InputThirdModule<Common.Third.Farm.Farm, InputFarm.FarmView, FarmDeleteManager, Guid>, IFarmsInfo
	{
        private void InputFarmModule_MainTechnician_Initialize(object sender, InitializeLookupModuleEventArgs<Common.Third.LookupThirdFilter> e)
        {
            // The main technician lookup gets only its own current id and no affected third.
            InitializeFarmOAD_Technician(e, CurrentItems?.CurrentItem?.FarmOADs?.CurrentItem?.TechnicianInfos?.CurrentItem?.MainTechnicianId);
        }

        private void InputFarmModule_SecondTechnician_Initialize(object sender, InitializeLookupModuleEventArgs<Common.Third.LookupThirdFilter> e)
        {
            // The second technician lookup is given the second technician as its current third and
            // the main technician of the same row as its affected third.
            InitializeFarmOAD_Technician(e,
            CurrentItems?.CurrentItem?.FarmOADs?.CurrentItem?.TechnicianInfos?.CurrentItem?.SecondTechnicianId,
            CurrentItems?.CurrentItem?.FarmOADs?.CurrentItem?.TechnicianInfos?.CurrentItem?.MainTechnicianId);
        }

        /// <summary>
        /// Both technician lookups share this setup, which reads the current user's rights and
        /// company data.
        /// </summary>
        private void InitializeFarmOAD_Technician(InitializeLookupModuleEventArgs<Common.Third.LookupThirdFilter> e, Guid? currentThirdId, Guid? affectedThirdId = null)
        {
            // Organisme solutions and external organisms pick companies, limited to the current
            // user's companies and their children. All other solutions pick technician thirds.
            if (FunctionManagerClientHelper.GetSolutionCustomerKind() == CustomerKind.Organisme || FunctionManagerClientHelper.IsExternalOrganisme(FunctionManager.Instance))
            {
                e.Params.ThirdCategories = ThirdCategories.Company;
                e.Params.CompanyIds = GetCurrentCompanyIds().ToList();
            }
            else
            {
                e.Params.ThirdCategories = ThirdCategories.Technician;
                e.Params.ThirdKinds = ThirdKinds.Technician;
            }

            // These two flags are set for every caller, whichever branch ran above.
            e.Params.FarmerMode = false;
            e.Params.HideAddFooter = true;

            // The current id is only set when it is neither null nor empty, so an unset technician
            // leaves CurrentThirdId untouched.
            if (!GuidHelper.IsNullOrEmpty(currentThirdId))
            {
                e.Params.CurrentThirdId = currentThirdId.Value;
            }

            if (!GuidHelper.IsNullOrEmpty(affectedThirdId))
            {
                e.Params.AffectedThirds = new List<Guid> { affectedThirdId.Value };
            }

            // A typed filter wins over the trigger. Triggers other than Open with no filter leave
            // LoadingLevel unchanged.
            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.Complete;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else if (e.CurrentTrigger == InitializeTrigger.Open)
            {
                e.Params.LoadingLevel = LoadingLevel.Full;
            }
        }

        private void InputFarmModule_Partner_Initialize(object sender, InitializeLookupModuleEventArgs<Common.OAD.LookupOADPartnerFilter> e)
        {
            // NoSpotifarmRight is true only when the function fetched by that code is Blocked for
            // the user.
            e.Params.NoSpotifarmRight = (FunctionManager.Instance.GetFunction("287").RightType == RightType.Blocked);
            e.Params.LoadingLevel = LoadingLevel.Full;
        }

        private void InputFarmModule_Contract_Initialize(object sender, InitializeLookupModuleEventArgs<Common.OAD.LookupOADContractFilter> e)
        {
            e.Params.LoadingLevel = LoadingLevel.Full;
            // Contracts are filtered by the partner on the current technician-info row. A missing
            // row anywhere in the chain gives a null PartnerId.
            e.Params.PartnerId = CurrentItems?.CurrentItem?.FarmOADs?.CurrentItem?.TechnicianInfos?.CurrentItem?.PartnerId;
        }

        private void CurrentItemsProperty_CurrentItemChange(object sender, CurrentItemChangeEventArgs<InputFarm.FarmView> e)
        {
            // Both the current-item change and the selection change re-evaluate the command, so
            // its state follows whichever farm or farms are active.
            AssociateSpecificationsCommand.Refresh();
        }

        private void CurrentItems_SelectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            AssociateSpecificationsCommand.Refresh();
        }

        /// <summary>
        /// Specific CuadernoInfo validation: At least one required field must be filled 
        /// </summary>
        private void CuadernoInfoViewInstance_Validating(object sender, EntityInstancePropertyValidatingEventArgs<Common.Third.Farm.Cuaderno.CuadernoInfo, InputFarm.Cuaderno.CuadernoInfoView> e)
        {
            // The rule receives the pending edited entity, not the saved one, together with the
            // function fetched by that code.
            BusinessResult ret = FarmRule.CheckRequiredCuadernoFields((e.EntityView).UpdatingEntity, FunctionManager.Instance.GetFunction("303"));

            CheckBusinessResult(ret);
        }

	    public override void OnInitialized()
	    {
	        base.OnInitialized();
            // The helper is built only after base initialization has run. The farmer-id cache is
            // replaced with an empty dictionary on every initialization.
            _mileosUIHelper = new MileosUIHelper(LookupHarvestYearDataProvider, this.InstanceOf<IMileosManagerService>());
            _firstLoadFarmerIdsByFarmId = new Dictionary<Guid, HashSet<Guid>>();
	    }

        private void CurrentItemsProperty_AddItem(object sender, AddItemEventArgs<InputFarm.FarmView> e)
        {
            // A newly added farm view gets its displayable characteristic values computed from its
            // own DataCharacteristics.
            e.NewItem.CharacteristicValuesToDisplay = DataCharacteristicViewHelper
                .GetCharacteristicValuesToDisplay(e.NewItem.DataCharacteristics);
        }

        private void FarmOADTechnicianInfoViewInstance_Validating(object sender, EntityInstancePropertyValidatingEventArgs<Common.Third.Farm.OAD.FarmOADTechnicianInfo, OAD.FarmOADTechnicianInfoView> e)
        {
            // The parent view is cast to FarmOADView. If the parent is missing or of another type,
            // the rule gets null as the OAD.
            CheckBusinessResult(FarmRule.CheckOADTechnicianInfo(e.EntityView.UpdatingEntity, (e.EntityView?.ParentView as OAD.FarmOADView)?.UpdatingEntity));
        }

        private void BenefitViewInstance_Validating(object sender, EntityInstancePropertyValidatingEventArgs<Common.Third.Farm.Benefit, InputFarm.BenefitView> e)
        {
            BusinessResult ret = FarmRule.CheckBenefit((e.EntityView).UpdatingEntity);

            CheckBusinessResult(ret);
        }

        private void LookupFarmBenefitKind_Initialize(object sender, InitializeLookupModuleEventArgs<Common.Third.Farm.LookupFarmBenefitKindFilter> e)
        {
            // These are the benefits of the current farm-benefit row of the selected farm.
            var currentBenefits = CurrentItems.CurrentItem?.FarmBenefits.CurrentItem.Benefits;

            // Kinds already used by other benefits are excluded, except the current row's own
            // kind, so that kind stays selectable. Benefits without a kind are skipped. Example:
            // rows with kinds 1, 2, 3 and null, current row 2, give ExcludedIds {1, 3}.
            e.Params.ExcludedIds = new HashSet<int>(
                currentBenefits.Where(item => item.BenefitKindId != null && item.BenefitKindId != currentBenefits.CurrentItem?.BenefitKindId)
                               .Select(item => item.BenefitKindId.Value));

            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.Complete;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else if (e.CurrentTrigger == InitializeTrigger.Open)
            {
                e.Params.LoadingLevel = LoadingLevel.Full;
            }
        }

        private void LookupCompanyLabor_Initialize(object sender, InitializeLookupModuleEventArgs<Common.Third.CompanyLabor.LookupCompanyLaborFilter> e)
        {
            // Company labors are scoped by the default filter's companies and harvest year, and by
            // the current farm's group.
            e.Params.CompanyIds = FarmFilter.DefaultFilterSettings.CompanyIds.ToList();
            e.Params.FarmGroupIds = new List<Guid> { CurrentItems.CurrentItem.Description.FarmGroupId };
            e.Params.HarvestYearId = FarmFilter.DefaultFilterSettings.HarvestYearId;

            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.Complete;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else if (e.CurrentTrigger == InitializeTrigger.Open)
            {
                e.Params.LoadingLevel = LoadingLevel.Full;
            }
        }

        private void LookupCommunity_Initialize(object sender, InitializeLookupModuleEventArgs<Common.Third.Farm.PLVH.LookupCommunityFilter> e)
        {
            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.Complete;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else if (e.CurrentTrigger == InitializeTrigger.Open)
            {
                e.Params.LoadingLevel = LoadingLevel.Full;

                // On Open only, the farm's current community is preselected. A null chain or an
                // unset CommunityId leaves SelectedKeys untouched.
                if (CurrentItems != null && CurrentItems.CurrentItem != null && CurrentItems.CurrentItem.FarmPLVH != null)
                {
                    if (CurrentItems.CurrentItem.FarmPLVH.CommunityId.HasValue)
                    {
                        e.Params.SelectedKeys = new HashSet<int> { CurrentItems.CurrentItem.FarmPLVH.CommunityId.Value };
                    }
                }

            }
        }

        private void LookupFarmMode_Initialize(object sender, InitializeLookupModuleEventArgs<Common.Third.Farm.PLVH.LookupFarmModeFilter> e)
        {
            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.Complete;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else if (e.CurrentTrigger == InitializeTrigger.Open)
            {
                e.Params.LoadingLevel = LoadingLevel.Full;

                // The current farm mode is preselected only when opening, in the same way as the
                // community lookup.
                if (CurrentItems != null && CurrentItems.CurrentItem != null && CurrentItems.CurrentItem.FarmPLVH != null)
                {
                    if (CurrentItems.CurrentItem.FarmPLVH.FarmModeId.HasValue)
                    {
                        e.Params.SelectedKeys = new HashSet<int> { CurrentItems.CurrentItem.FarmPLVH.FarmModeId.Value };
                    }
                }
            }
        }

        private void LookupRegionKind_Initialize(object sender, InitializeLookupModuleEventArgs<Common.Third.Farm.PLVH.LookupRegionKindFilter> e)
        {
            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.Complete;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else if (e.CurrentTrigger == InitializeTrigger.Open)
            {
                e.Params.LoadingLevel = LoadingLevel.Full;

                // The current region kind is preselected only when opening, in the same way as the
                // community lookup.
                if (CurrentItems != null && CurrentItems.CurrentItem != null && CurrentItems.CurrentItem.FarmPLVH != null)
                {
                    if (CurrentItems.CurrentItem.FarmPLVH.RegionKindId.HasValue)
                    {
                        e.Params.SelectedKeys = new HashSet<int> { CurrentItems.CurrentItem.FarmPLVH.RegionKindId.Value };
                    }
                }
            }
        }

        private void BenefitViewInstance_SetDefaultValues(object sender, EntityInstancePropertySetDefaultValuesEventArgs<Common.Third.Farm.Benefit, InputFarm.BenefitView> e)
        {
            // The current user's third id is used both for the company-labor query and as the
            // benefit's initial third.
            Guid currentThirdId = PVContextManager.GetCurrentThirdUserId();
            var criteria = new Common.Third.CompanyLabor.LookupCompanyLaborFilter
            {
                IdsToLoad = new HashSet<Guid> { currentThirdId },
                LoadingLevel = LoadingLevel.Entity,
                OrganizationIncluded = true,
            };
            BusinessResult<IEnumerable<Common.Third.CompanyLabor.LookupCompanyLabor>> companyLabor = LookupCompanyLaborDataProvider.GetEntities(criteria);
            // A failed company-labor query is reported through CheckBusinessResult before the
            // defaults are applied.
            CheckBusinessResult(companyLabor);
            // The new benefit takes the current farm's benefit harvest year and the farm's id.
            FarmRule.InitializeFarmBenefitDefaultValues(e.NewEntity, currentThirdId, CurrentItems.CurrentItem.CurrentBenefitHarvestYearId, CurrentItems.CurrentItem.Id);
        }

        /// <summary>
        /// Returns the ids of the companies visible to the current user. If the user's company
        /// labor names a company, that company comes first, followed by child companies. Otherwise
        /// the user's farm group decides, yielding a single id.
        /// </summary>
        private IEnumerable<Guid> GetCurrentCompanyIds()
        {
            // get companies of the current user
            Guid currentCompanyId = Guid.Empty;
            Common.Third.CompanyLabor.LookupCompanyLabor currentCompanyLabor = GetCurrentCompanyLabor();

            // This branch runs only when the user's company labor exists and has a non-empty
            // CompanyId.
            if (!GuidHelper.IsNullOrEmpty(currentCompanyLabor?.CompanyId))
            {
                List<Guid> currentCompaniesIds = new List<Guid> { currentCompanyLabor.CompanyId };

                // All companies are loaded at Full level. The list is used both to find the user's
                // company and to collect the private companies.
                IEnumerable<Common.Third.Company.LookupCompany> currentCompanies =
                    InstanceFor<Core.Third.Company.LookupCompanyDataProvider>
                        (Core.Third.Company.LookupCompanyDataProvider.ApplicationDescription)
                    .GetEntities(new Common.Third.Company.LookupCompanyFilter { LoadingLevel = LoadingLevel.Full }, out BusinessResult businessResult);

                CheckBusinessResult(businessResult);

                // Companies are only examined after a successful load. On failure the list holds
                // just the user's company id.
                if (businessResult.IsSuccess && currentCompanies != null)
                {
                    Common.Third.Company.LookupCompany currentCompany =
                        currentCompanies.FirstOrDefault(item => GuidHelper.IsEqual(item.Id, currentCompanyLabor.CompanyId));

                    // If the user's company is absent from the bulk result, it is fetched on its
                    // own by id.
                    if (currentCompany == null)
                    {
                        currentCompany = InstanceFor<Core.Third.Company.LookupCompanyDataProvider>(
                            Core.Third.Company.LookupCompanyDataProvider.ApplicationDescription).GetEntity(currentCompanyLabor.CompanyId);
                    }

                    // add child companies
                    if (currentCompany != null && currentCompany.CompanyKind == CompanyKind.Public)
                    {
                        // A public company adds every private company from the loaded list.
                        // Example: user company A (public) with B and C private gives [A, B, C]. A
                        // private user company gives just [A].
                        currentCompaniesIds.AddRange(currentCompanies.Where(item => item.CompanyKind == CompanyKind.Private)
                                                                     .Select(item => item.Id));
                    }
                }

                return currentCompaniesIds;
            }

            // in private version, we have to filter the data according the user's farmgroup
            LookupThirdFilter filter = new LookupThirdFilter
            {
                IdsToLoad = new HashSet<Guid> { PVContextManager.GetCurrentThirdUserId() },
                LoadingLevel = LoadingLevel.Entity,
                ThirdCategories = ThirdCategories.Technician,
            };

            // The current user is loaded as a technician third to read its farm group.
            BusinessResult<IEnumerable<LookupThird>> userInformationResult = InstanceFor<Core.Third.LookupThirdDataProvider>
                                                           (Core.Third.LookupThirdDataProvider.Description).GetEntities(filter);

            // CheckBusinessResult's return value gates each step. Any failure or missing group
            // leaves currentCompanyId at its initial value.
            if (CheckBusinessResult(userInformationResult))
            {
                Guid? currentFarmGroupId = userInformationResult.Value?.FirstOrDefault()?.FarmGroupId;

                if (!GuidHelper.IsNullOrEmpty(currentFarmGroupId))
                {
                    BusinessResult<IEnumerable<Common.Third.Farm.LookupFarmGroup>> farmGroup = InstanceFor<LookupFarmGroupDataProvider>
                                                                                                (LookupFarmGroupDataProvider.Description)
                                                                                                .GetEntities(new Common.Third.Farm.LookupFarmGroupFilter
                                                                                                {
                                                                                                    IdsToLoad = new HashSet<Guid> { currentFarmGroupId.Value },
                                                                                                    LoadingLevel = LoadingLevel.Entity,
                                                                                                });

                    if (CheckBusinessResult(farmGroup))
                    {
                        // Takes the first farm group's company. A null Value, an empty result or a
                        // null CompanyId falls back to Guid.Empty.
                        currentCompanyId = farmGroup.Value?.FirstOrDefault()?.CompanyId ?? Guid.Empty;
                    }
                }
            }

            // This branch always returns exactly one id.
            return currentCompanyId.Yield();
        }

        /// <summary>
        /// Returns the current user's company labor. It returns null when the query has no value or
        /// no rows, and CheckBusinessResult reports any failure first.
        /// </summary>
        private Common.Third.CompanyLabor.LookupCompanyLabor GetCurrentCompanyLabor()
        {
            Guid currentThirdId = PVContextManager.GetCurrentThirdUserId();
            // The query loads only the current user's own record at Entity level, with
            // OrganizationIncluded set.
            var filter = new Common.Third.CompanyLabor.LookupCompanyLaborFilter
            {
                IdsToLoad = new HashSet<Guid> { currentThirdId },
                LoadingLevel = LoadingLevel.Entity,
                OrganizationIncluded = true,
            };
            BusinessResult<IEnumerable<Common.Third.CompanyLabor.LookupCompanyLabor>> companyLabor = LookupCompanyLaborDataProvider.GetEntities(filter);
            CheckBusinessResult(companyLabor);

            return companyLabor.Value?.FirstOrDefault();
        }

        private void FarmOADViewInstance_SetDefaultValues(object sender, EntityInstancePropertySetDefaultValuesEventArgs<Common.Third.Farm.OAD.FarmOAD, OAD.FarmOADView> e)
        {
            // A new OAD takes the current farm's OAD harvest year and the farm's id.
            FarmRule.InitializeFarmOADDefaultValues(e.NewEntity, CurrentItems.CurrentItem.CurrentOADHarvestYearId, CurrentItems.CurrentItem.Id);
        }

        private void FarmOADTechnicianInfoViewInstance_SetDefaultValues(object sender, EntityInstancePropertySetDefaultValuesEventArgs<Common.Third.Farm.OAD.FarmOADTechnicianInfo, OAD.FarmOADTechnicianInfoView> e)
        {
            // A new technician info takes the current user's company labor id. It gets null when
            // the user has none.
            FarmRule.InitializeFarmTechnicianOADDefaultValues(e.NewEntity, GetCurrentCompanyLabor()?.Id);
        }
        /// <summary>
        /// Created on first access and cached in the field. GetCurrentCompanyLabor and the benefit
        /// default-value handler both use it.
        /// </summary>
        public Core.Third.CompanyLabor.LookupCompanyLaborDataProvider LookupCompanyLaborDataProvider
        {
            get
            {
                // The instance is resolved with the provider's ContextDescription only while the
                // field is still null.
                if (_lookupCompanyLaborDataProvider == null)
                {
                    _lookupCompanyLaborDataProvider =
                        InstanceFor<Core.Third.CompanyLabor.LookupCompanyLaborDataProvider>(Core.Third.CompanyLabor.LookupCompanyLaborDataProvider.ContextDescription);
                }

                return _lookupCompanyLaborDataProvider;
            }
        }

        /// <summary>
        /// This method handle when the IsFinished poperty is changed (Dynamic event)
        /// </summary>
        /// <param name="sender">Value given by Fringe Services</param>
        /// <param name="e">Value given by Fringe Services</param>
        internal void IsFinishedProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<Common.Third.Farm.Benefit,
            InputFarm.BenefitView, bool?> e)
        {
            // Call finalize farm benefit method
            Common.Third.Farm.Benefit benefit = FarmRule.FinalizeFarmBenefit(CurrentItems.CurrentItem.FarmBenefits.CurrentItem.Benefits.CurrentItem.UpdatingEntity, PVContextManager.GetCurrentThirdUserId());

            // Update values
            CurrentItems.CurrentItem.FarmBenefits.CurrentItem.Benefits.CurrentItem.BeginEdit();
            // FarmRule computes the finished state, end date and end company labor from the
            // benefit being edited and the current user. After BeginEdit, these three values are
            // copied onto the current benefit view.
            CurrentItems.CurrentItem.FarmBenefits.CurrentItem.Benefits.CurrentItem.IsFinished = benefit.IsFinished;
            CurrentItems.CurrentItem.FarmBenefits.CurrentItem.Benefits.CurrentItem.EndDate = benefit.EndDate;
            CurrentItems.CurrentItem.FarmBenefits.CurrentItem.Benefits.CurrentItem.EndCompanyLaborId = benefit.EndCompanyLaborId;
        }
	}
}
