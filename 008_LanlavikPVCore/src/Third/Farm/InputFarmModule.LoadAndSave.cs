/*
 * Loads and saves farms for the farm input module. The public LoadData picks info levels from the
 * user's rights and hands them to LoadDataExecutedDefault. The protected LoadData then loads the
 * farm list through the farm service, or fills the current item's farmer ids or FarmPERs, and
 * loads the lookups those farms refer to. FarmPERs are loaded lazily when their property becomes
 * visible, and entries missing for any harvest year are created and saved at once. Saving copies
 * the current entity, normalizes decimal characteristics, adds or updates it through the service,
 * notifies listeners and reloads the lookup farms.
 */
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Characteristic;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Common.Third.Farm.Cuaderno;
using Lanlavik.PV.Common.Third.Farm.PLVH;
using Lanlavik.PV.Common.Third.FarmLabor;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Core.Third.Farm.InputFarm;
using Lanlavik.PV.Core.UIManager;
using Lanlavik.Rights;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Rights;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Lanlavik.PV.Core.Third.Farm
{
    public partial class InputFarmModule : InputThirdModule<Common.Third.Farm.Farm, FarmView, FarmDeleteManager, Guid
        >, IFarmsInfo
    {

        #region Event Handlers

        /// <summary>
        /// Runs when the FarmPERs property is about to become visible. A farm still being added is
        /// saved first, because FarmPERs are loaded and created by the current item's Id. FarmPERs
        /// are loaded only while still null, so showing the property again does not reload them.
        /// </summary>
        private void FarmPERsProperty_LoadingValueOnVisible(object sender, Windows.Data.PropertyDescription.LoadingOnVisibleEventArgs<FarmView> e)
        {
            if (e.ParentView.IsModifying && e.ParentView.IsAdding)
            {
                this.Manager.SaveExecutedDefault(this);               
            }

            if (e.ParentView.FarmPERs == null)
            {
                LoadDataExecutedDefault(FarmInfoLevels.FarmPERs);
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// infoLevels must hold a FarmInfoLevels value; unboxing any other enum type throws.
        /// Details loads the farm list. FarmerIds and FarmPERs each fill one part of the current
        /// item and leave farms null, so InitLookups then skips its per-farm work. For example,
        /// FarmPERs alone returns null and only updates the current item.
        /// </summary>
        protected override List<Common.Third.Farm.Farm> LoadData(Enum infoLevels, out BusinessResult businessResult)
        {
            FarmInfoLevels farmInfoLevels = (FarmInfoLevels)infoLevels;

            businessResult = new BusinessResult();
            FarmCollection farms = null;
            // The business filter is loaded once per module instance; the flag keeps later loads
            // from loading it again.
            if (this._isFilterLoaded == false)
            {
                this.BusinessFilterModule.LoadFilter();

                this._isFilterLoaded = true;
            }

            if ((farmInfoLevels & FarmInfoLevels.Details) == FarmInfoLevels.Details)
            {
                // Details always uses the full loading level and adds Characteristics: Details |
                // Managers becomes Details | Managers | Characteristics in the filter.
                this.FarmFilter.LoadingLevel = LoadingLevel.Full;
                this.FarmFilter.FarmInfoLevels = farmInfoLevels | FarmInfoLevels.Characteristics;

                farms = this.InstanceFor<IInputFarmService>().LoadFarms(this.FarmFilter, out businessResult);
            }

            if (farmInfoLevels.HasFlag(FarmInfoLevels.FarmerIds))
            {
                // Reuses the service's single-farm load to fetch only the farmer ids of the
                // current item, so a current item is required here.
                this.CurrentItems.CurrentItem.Entity.FarmerIds = this.InstanceFor<IInputFarmService>()
                    .LoadFarm(this.CurrentItems.CurrentItem.Id, FarmInfoLevels.FarmerIds, out businessResult).FarmerIds;

                // Add farm labours and service providers ids if there are some farmers
                if (this.CurrentItems.CurrentItem.Entity.FarmerIds != null && this.CurrentItems.CurrentItem.Entity.FarmerIds.Any())
                {
                    // The lookup call's entities are discarded; only its business result is
                    // merged.
                    businessResult.Merge(this.InitLookupFarmLabors());
                }
            }

            if (farmInfoLevels.HasFlag(FarmInfoLevels.FarmPERs))
            {
                this.CurrentItems.CurrentItem.Entity.FarmPERs = this.InstanceFor<IInputFarmService>()
                    .LoadFarm(this.CurrentItems.CurrentItem.Id, FarmInfoLevels.FarmPERs, out businessResult).FarmPERs;

                // Runs after the loaded list is assigned, because AddFarmPERs compares harvest
                // years against that list.
                businessResult.Merge(AddFarmPERs());

                if (this.CurrentItems.CurrentItem.Entity.FarmPERs != null && this.CurrentItems.CurrentItem.Entity.FarmPERs.Any())
                {
                    businessResult.Merge(this.InitLookupFarmPER());
                }

                // The harvest year shown for the current item starts as the filter's default
                // harvest year.
                this.CurrentItems.CurrentItem.CurrentHarvestYearId = this.FarmFilter.DefaultFilterSettings.HarvestYearId;
            }

            // Also runs when farms is null; InitLookups checks for null before any per-farm work.
            businessResult.Merge(this.InitLookups(farms));

            return farms;
        }

        /// <summary>
        /// Builds the info levels from rights. Details and Managers are always loaded.
        /// WaterUsePermits, ArableAreas and Contacts are added only when the matching function's
        /// right is not None. Example: with only function "223" granted, the levels are Details |
        /// Managers | ArableAreas.
        /// </summary>
        public bool LoadData()
        {
            FarmInfoLevels farmInfoLevels = FarmInfoLevels.Details | FarmInfoLevels.Managers;

            if (FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "303") == false)
            {
                farmInfoLevels = farmInfoLevels | FarmInfoLevels.WaterUsePermits;
            }

            if (FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "223") == false)
            {
                farmInfoLevels = farmInfoLevels | FarmInfoLevels.ArableAreas;
            }

            // The null check comes before RightType is read, so a function that is not found just
            // leaves Contacts out.
            if (FunctionManager.Instance.GetFunction("10501") is not null && FunctionManager.Instance.GetFunction("10501").RightType != RightType.None)
            {
                farmInfoLevels = farmInfoLevels | FarmInfoLevels.Contacts;
            }

            return LoadDataExecutedDefault(farmInfoLevels);
        }

        /// <summary>
        /// Makes sure the current farm has a FarmPER for every harvest year in the harvest year
        /// lookup. Missing ones are created and saved in one save. For the Poultry customer kind no
        /// years are collected, so nothing is added and a new, empty result is returned.
        /// </summary>
        private BusinessResult AddFarmPERs()
        {
            BusinessResult loadCurrentHarvestyearBusinessResult = new BusinessResult();
            List<Guid?> IdsMissingFarmPERs = new List<Guid?>();

            if (FunctionManagerClientHelper.GetSolutionCustomerKind() != CustomerKind.Poultry)
            {
                LookupHarvestYearDataProvider lookupMobileHarvestYearDataProvider = this.InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription);
                LookupHarvestYearFilter lookupHarvestYearFilter = new LookupHarvestYearFilter();
                lookupHarvestYearFilter.LoadingLevel = LoadingLevel.Full;
                IEnumerable<LookupHarvestYear> loadedLookupHarvestYears = lookupMobileHarvestYearDataProvider.GetEntities(lookupHarvestYearFilter, out loadCurrentHarvestyearBusinessResult);

                // If the load fails the id list stays empty, so nothing is added and the failed
                // result is returned.
                if (loadCurrentHarvestyearBusinessResult.IsSuccess)
                {
                    foreach (LookupHarvestYear lookupHarvestYear in loadedLookupHarvestYears)
                    {
                        IdsMissingFarmPERs.Add(lookupHarvestYear.Id);
                    }
                }
            }

            // A year counts as missing when no existing FarmPER has its HarvestYearId. Example:
            // lookup years A, B and C with an existing PER for A leave B and C missing.
            List<Guid?> missingPers = IdsMissingFarmPERs.Where(item => this.CurrentItems.CurrentItem.Entity.FarmPERs.All(per => per.HarvestYearId != item))
                .ToList();

            if (missingPers.Any())
            {
                foreach (Guid? missingPer in missingPers)
                {
                    // Null lookup ids are skipped, since HarvestYearId needs a value.
                    if (missingPer != null)
                    {
                        // New entries are added through the view's FarmPERs collection, not
                        // straight to the entity list.
                        this.CurrentItems.CurrentItem.FarmPERs.AddEntity(new Common.Third.Farm.FarmPER
                        {
                            FarmId = this.CurrentItems.CurrentItem.Id,
                            HarvestYearId = missingPer.Value
                        });
                    }
                }

                // One save for all additions; when no year is missing nothing is saved.
                this.Manager.SaveExecutedDefault(this);
            }

            return loadCurrentHarvestyearBusinessResult;
        }

        /// <summary>
        /// Puts the current farm's farmer ids into a set, so duplicates collapse. It then requests
        /// those thirds as farm labors at id-only level. The caller checks that FarmerIds is
        /// non-empty, and only the business result is returned.
        /// </summary>
        private BusinessResult InitLookupFarmLabors()
        {
            BusinessResult initFarmersBusinessResult;
            HashSet<Guid> farmerIds = new HashSet<Guid>();

            foreach (Farmer farmer in this.CurrentItems.CurrentItem.Entity.FarmerIds)
            {
                farmerIds.Add(farmer.Id);
            }

            LookupThirdFilter farmLaborsFilter = new LookupThirdFilter()
            {
                ThirdCategories = ThirdCategories.FarmLabor,
                FarmerMode = true,
                IdsToLoad = farmerIds,
                LoadingLevel = LoadingLevel.IdOnly,
            };

            this.InstanceFor<LookupThirdDataProvider>().GetEntities(farmLaborsFilter, out initFarmersBusinessResult);
            return initFarmersBusinessResult;
        }

        /// <summary>
        /// Requests the service providers of the current farm's group at full level and keeps only
        /// the business result.
        /// </summary>
        private BusinessResult InitLookupFarmPER()
        {
            LookupServiceProviderFilter farmerFilter = new LookupServiceProviderFilter()
            {
                FarmGroupId = this.CurrentItems.CurrentItem.Description.FarmGroupId
            };
            farmerFilter.LoadingLevel = LoadingLevel.Full;
            BusinessResult initFarmersBusinessResult;
            this.InstanceFor<LookupServiceProviderDataProvider>().GetEntities(farmerFilter, out initFarmersBusinessResult);

            return initFarmersBusinessResult;
        }

        /// <summary>
        /// Init <see cref="LookupFarmCollection"/> with given farm ids.
        /// </summary>
        /// <param name="farmIds"></param>
        /// <returns></returns>
        private BusinessResult InitLookupFarms(HashSet<Guid> farmIds)
        {
            BusinessResult businessResult = new BusinessResult();

            // A null or empty set skips the call and returns a new, empty result.
            if (farmIds.IsNotNullOrEmpty())
            {
                var filter = new LookupFarmFilter
                {
                    IdsToLoad = farmIds,
                    LoadingLevel = LoadingLevel.IdOnly
                };

                this.InstanceFor<LookupFarmDataProvider>(LookupFarmDataProvider.Description).GetEntities(filter, out businessResult);
            }

            return businessResult;
        }

        /// <summary>
        /// Init common lookups used in each farms
        /// </summary>
        /// <param name="farms">Current farms list to load lookups for</param>
        /// <returns></returns>
        private BusinessResult InitLookups(FarmCollection farms)
        {
            BusinessResult businessResult = new BusinessResult();
            if (FunctionManager.Instance.GetFunction("238") is FunctionPV function)
            {
                // Load lookup regional office kind only if we have the right to modify the WaterUsePermit
                // If not, SearchBusinessDataEdit will throw an exception
                if (function.RightType == RightType.Modify)
                {
                    LookupRegionalOfficeKindFilter lookupRegionalOfficeKindFilter = new LookupRegionalOfficeKindFilter { LoadingLevel = LoadingLevel.Full };
                    // This out parameter replaces the result created above, which is safe because
                    // nothing was merged into it yet.
                    this.InstanceFor<LookupRegionalOfficeKindDataProvider>().GetEntities(lookupRegionalOfficeKindFilter, out businessResult);

                    if (farms != null)
                    {
                        //Load lookup IrrigationClassKind if needed
                        var farmsWithIrrigationClassId = new HashSet<int>();
                        // Collects distinct irrigation class ids: farms with classes 2, 2 and 5
                        // give {2, 5}. The lookup is skipped when no farm has one.
                        foreach (Common.Third.Farm.Farm farm in farms)
                        {
                            if (farm.Description.IrrigationClassKindId.HasValue)
                            {
                                farmsWithIrrigationClassId.Add(farm.Description.IrrigationClassKindId.Value);
                            }
                        }

                        if (farmsWithIrrigationClassId.Any())
                        {
                            LookupIrrigationClassKindFilter lookupIrrigationClassKindFilter = new LookupIrrigationClassKindFilter();
                            lookupIrrigationClassKindFilter.IdsToLoad = farmsWithIrrigationClassId;
                            lookupIrrigationClassKindFilter.LoadingLevel = LoadingLevel.IdOnly;

                            // Here InitEntities is used with the id set, and its result is merged.
                            businessResult.Merge(this.InstanceFor<LookupIrrigationClassKindDataProvider>().InitEntities(lookupIrrigationClassKindFilter));
                        }
                    }
                }
            }

            if (farms != null)
            {
                businessResult.Merge(this.InitLookupFarms(new HashSet<Guid>(farms.Select(item => item.Id))));
            }

            //FA205552 récupérer le lookupEnvironmentalLabel si on en a besoin
            if (farms != null)
            {
                // The query is lazy, so Any stops at the first farm with a certification. The
                // filter that follows has no ids, so it does not restrict to these certifications.
                var environmentalLabelIds = farms.Where(i => i.Description.EnvironmentalCertificationId != null).Select(f => f.Description.EnvironmentalCertificationId);
                if (environmentalLabelIds.Any())
                {
                    var lookupEnvironnementalCertificationFilter = new LookupEnvironmentalCertificationFilter();
                    var lookupEnvironmentalCertificationView = this.InstanceFor<LookupEnvironmentalCertificationDataProvider>().GetEntities(lookupEnvironnementalCertificationFilter);
                    businessResult.Merge(lookupEnvironmentalCertificationView);
                }
            }

            // Returns early on failure, so none of the queued lists below are requested.
            if (businessResult.IsSuccess == false)
            {
                return businessResult;
            }

            // Requests made through GetEntities are queued and run together by LoadEntities at the
            // end.
            var loadingListManager = new LoadingListManager(this);

            // The farms checks come first, so a null or empty list skips the right lookups
            // entirely.
            if (farms != null && farms.Any() && FunctionManager.Instance.GetFunction("303").RightType != RightType.None)
            {
                loadingListManager.GetEntities(new LookupPreventiveMeasureFilter());
                loadingListManager.GetEntities(new LookupMeasureEfficiencyFilter());
                loadingListManager.GetEntities(new LookupAutonomousCommunityFilter());
            }

            if (farms != null && farms.Any() && FunctionManager.Instance.GetFunction("10501") != null
                && FunctionManager.Instance.GetFunction("10501").RightType != RightType.None)
            {
                loadingListManager.GetEntities(new LookupCommunityFilter());
                loadingListManager.GetEntities(new LookupFarmModeFilter());
                loadingListManager.GetEntities(new LookupRegionKindFilter());
            }

            businessResult.Merge(loadingListManager.LoadEntities());
            return businessResult;
        }

        /// <summary>
        /// Sets up the third lookup used to pick farmers: a shown search filter over farm labors of
        /// kind Farmer, at full level. Current farmer ids are preselected, and the search is
        /// limited to the farm's group when a description is present.
        /// </summary>
        private void InitializeLookupThird(object sender, InitializeLookupModuleEventArgs<LookupThirdFilter> e)
        {
            e.Params.IsFilterShown = true;
            e.Params.LoadingLevel = LoadingLevel.Full;
            e.Params.ThirdCategories = ThirdCategories.FarmLabor;
            e.Params.FarmLaborKinds = FarmLaborKinds.Farmer;
            e.Params.FarmerMode = true;

            // Empty ids are dropped so they are never preselected, and the HashSet removes
            // duplicates.
            e.Params.SelectedKeys = new HashSet<Guid>(this.CurrentItems.CurrentItem.FarmerIds.Where(farmerId => farmerId.Id.IsNullOrEmpty() == false)
                .Select(farmerId => farmerId.Id));

            if (this.CurrentItems.CurrentItem != null && this.CurrentItems.CurrentItem.Description != null)
            {
                e.Params.FarmGroupIds = new List<Guid> { this.CurrentItems.CurrentItem.Description.FarmGroupId };
            }

            e.Params.InputKind = InputKinds.Search;
        }

        /// <summary>
        /// Base save runs first, and a false result stops here. With no current item the save
        /// counts as a success. When deleting, or when the item is neither added nor modified, no
        /// service call is made and saveBusinessResult stays empty.
        /// </summary>
        protected override bool SaveExecutedInternal()
        {
            BusinessResult saveBusinessResult = new BusinessResult();
            DataChangedNotifierEventArgs dataChangedNotifierEventArgs = new DataChangedNotifierEventArgs();

            if (base.SaveExecutedInternal() == false)
            {
                return false;
            }

            if (this.CurrentItems.CurrentItem == null)
            {
                return true;
            }

            // The result of CloneableManager.DeepCopy is what gets normalized and sent to the
            // service.
            Common.Third.Farm.Farm updatedFarm = CloneableManager.DeepCopy(this.CurrentItems.CurrentItem.Entity);
            ManageNumericDataCharacteristics(updatedFarm);

            if (IsDeleting == false)
            {
                if (this.CurrentItems.CurrentItem.IsAdded)
                {
                    this.InstanceFor<IInputFarmService>().AddFarm(updatedFarm, out saveBusinessResult);
                    // After an add, the new farm's company becomes the default company in the
                    // filter settings.
                    this.FarmFilter.DefaultFilterSettings.SetDefaultCompanyId(this.CurrentItems.CurrentItem.Description.CompanyId);

                    // Adds notify with Local and modifications with Modify, each carrying the
                    // saved farm's id.
                    dataChangedNotifierEventArgs.Action = StateContextInfoLevel.Local;
                    dataChangedNotifierEventArgs.Ids = new List<Guid> { this.CurrentItems.CurrentItem.Id };
                }
                else if (this.CurrentItems.CurrentItem.IsModified)
                {
                    // Modifications also pass the info levels from CalculateFarmInfoLevel.
                    this.InstanceFor<IInputFarmService>().UpdateFarm(updatedFarm,
                        CalculateFarmInfoLevel(), out saveBusinessResult);

                    dataChangedNotifierEventArgs.Action = StateContextInfoLevel.Modify;
                    dataChangedNotifierEventArgs.Ids = new List<Guid> { updatedFarm.Id };
                }
            }

            // Violations are reported through CheckBusinessResult, and the method returns false
            // before any notification or lookup reload.
            if (saveBusinessResult.HasViolations())
            {
                this.CheckBusinessResult(saveBusinessResult);
                return false;
            }
            else
            {
                // Notifies even when nothing was added or modified; the arguments then keep their
                // default values.
                this.InstanceFor<UINotifier<DataChangedNotifierEventArgs>>(
                    ThirdDataChangedNotifierDescriptions.FarmDataNotifierChangedDescription)
                    .Notify(dataChangedNotifierEventArgs);

                //Charge les noms de farm groups et societé si nécessaire
                UpdateFarmGroupNamesAndCompaniesAfterSave();
            }

            // Merge business results with init lookup farm ids of the current entity after save.
            // We can only load lookup farm after save because we must ensure that the current farm is updated

            saveBusinessResult.Merge(
                this.InitLookupFarms(new HashSet<Guid>(this.CurrentEntities.Select(item => item.Id))));
            
            // Lookup farm errors merged above can make the final result false after a save that
            // already succeeded.
            this.ThrowBusinessResult(saveBusinessResult);

            return saveBusinessResult.HasViolations() == false;
        }

        /// <summary>
        /// Each Decimal characteristic with a non-null value is turned into a string and parsed
        /// back with the current culture, so the value ends up as a decimal. Example: "1,5" under a
        /// culture that uses a comma becomes 1.5. decimal.Parse throws FormatException for a string
        /// the culture cannot read. A null farm or characteristics list returns at once.
        /// </summary>
        private static void ManageNumericDataCharacteristics(Common.Third.Farm.Farm updatedFarm)
        {
            if (updatedFarm?.DataCharacteristics is null)
            {
                return;
            }

            //Filtre les caractéristiques du type  numériques
            foreach (var charact in updatedFarm.DataCharacteristics.Where(item => item.Kind is CharacteristicKind.Decimal 
                     && item.Value is not null))
            {
                //Caractère séparateur décimal selon la culture ex : 1,5
                string numeric = charact.Value.ToString();
                // Empty strings are left unchanged instead of being parsed.
                if (numeric.IsNullOrEmpty()==false)
                { 
                    charact.Value = decimal.Parse(numeric, CultureInfo.CurrentCulture);
                } 
            }
        }
        #endregion
    }
}
