/*
 * Loads a farm's OAD and benefit sections, and its sync basket details, the first time their UI
 * properties become visible, through the input farm service, and then loads the lookup lists those
 * records refer to. Property-changed handlers keep the current item of the FarmPERs, FarmBenefits
 * and FarmOADs collections in step with the selected harvest year. For benefits and OADs they
 * create an empty record for that year when none exists. A footer notifier handler drives an
 * external-third creation dialog, and PER edits are checked through FarmRule.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.OAD;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Third.CompanyLabor;
using Lanlavik.PV.Common.Third.ExternalThird;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Common.Third.Farm.OAD;
using Lanlavik.PV.Core.Contracts;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Rules;
using Lanlavik.PV.Core.Third.ExternalThird;
using Lanlavik.PV.Core.Third.Farm.InputFarm;
using Lanlavik.PV.Core.Third.Farm.OAD;
using Lanlavik.PV.Core.UIManager;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Rights;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Third.Farm
{
    public partial class InputFarmModule : InputThirdModule<Common.Third.Farm.Farm, FarmView, FarmDeleteManager, Guid>, IFarmsInfo
    {
        #region PropertyChange

        private void FarmOADsProperty_LoadingValueOnVisible(object sender, LoadingOnVisibleEventArgs<FarmView> e)
        {
            // Loading happens only while FarmOADs is still null, so a view that has already loaded
            // its OADs is not fetched again. The filter asks only for the OAD info level of the
            // current item's farm.
            if (e.ParentView.FarmOADs == null)
            {
                var loading_filter = new FarmFilter
                {
                    RespectThreshold = false,
                    FarmInfoLevels = FarmInfoLevels.FarmOADs,
                    FarmId = CurrentItems.CurrentItem.Id,
                    LoadingLevel = LoadingLevel.Light,
                    DefaultFilterSettings = FarmFilter.DefaultFilterSettings
                };
                // FirstOrDefault yields null when no farm matches. In that case nothing is
                // assigned, but the harvest-year default below still runs.
                Common.Third.Farm.Farm farm = ServiceProviderHelper<IInputFarmService>.Instance.LoadFarms(loading_filter, out BusinessResult bsr).FirstOrDefault();
                if (CheckBusinessResult(bsr) && farm != null)
                {
                    // Padding runs before the list is assigned, so the view receives one OAD per
                    // known harvest year, sorted by year.
                    CompleteFarmOADsWithMissingYears(farm);
                    e.ParentView.SetValueWithoutEdit(FarmView.FarmOADsProperty, farm.FarmOADs);
                    // Lookups are built from the padded list. A failed lookup result is reported
                    // but does not undo the assignment above.
                    CheckBusinessResult(InitLookupFarmOADs(farm));
                }
                // The selected OAD year is reset to the default filter year when none is chosen or
                // the view is unmodified. An unedited farm therefore always opens on the default
                // year.
                if (e.ParentView.CurrentOADHarvestYearId.IsNullOrEmpty() || e.ParentView.EditState == EditState.Unmodified)
                {
                    e.ParentView.CurrentOADHarvestYearId = FarmFilter.DefaultFilterSettings.HarvestYearId;
                }
            }
        }

        /// <summary>
        /// Adds an empty FarmOAD for each harvest year the farm has none for, then sorts by YearId.
        /// Example: the lookup holds A (2021), B (2022) and C (2023), and the farm only has B. A
        /// and C are added, and the result is ordered A, B, C.
        /// </summary>
        private void CompleteFarmOADsWithMissingYears(Common.Third.Farm.Farm farm)
        {
            LookupHarvestYearDataProvider dataProvider = InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription);
            LookupHarvestYearFilter lhfilter = new LookupHarvestYearFilter();
            lhfilter.LoadingLevel = LoadingLevel.Complete;
            IEnumerable<Common.List.HarvestYear.LookupHarvestYear> hys = dataProvider.GetEntities(lhfilter, out BusinessResult bsr);
            CheckBusinessResult(bsr);
            if (farm.FarmOADs == null)
            {
                farm.FarmOADs = new List<Common.Third.Farm.OAD.FarmOAD>();
            }
            // The harvest-year result is used even when its check reported a problem.
            foreach (var hy in hys)
            {
                if (!farm.FarmOADs.Any(item => item.HarvestYearId.IsEqual(hy.Id)))
                {
                    farm.FarmOADs.Add(new Common.Third.Farm.OAD.FarmOAD
                    {
                        FarmId = farm.Id,
                        HarvestYearId = hy.Id,
                        TechnicianInfos = new List<FarmOADTechnicianInfo>()
                    });
                }
            }
            // Each OAD's HarvestYearId must be among the loaded harvest years, otherwise the
            // indexer throws KeyNotFoundException. Duplicate harvest-year ids make ToDictionary
            // throw.
            Dictionary<Guid, int> yearById = hys.ToDictionary(h => h.Id, h => h.YearId);
            farm.FarmOADs = farm.FarmOADs.OrderBy(foad => yearById[foad.HarvestYearId]).ToList();
        }

        private void FarmBenefitProperty_LoadingValueOnVisible(object sender, LoadingOnVisibleEventArgs<FarmView> e)
        {
            // This follows the same lazy pattern as OADs, with two differences: lookups are
            // initialised even when no farm came back, and no missing years are padded. A benefit
            // record for a year is created on demand by
            // CurrentBenefitHarvestYearIdProperty_Changed.
            if (e.ParentView.FarmBenefits == null)
            {
                var loading_filter = new FarmFilter
                {
                    RespectThreshold = false,
                    FarmInfoLevels = FarmInfoLevels.FarmBenefits,
                    FarmId = CurrentItems.CurrentItem.Id,
                    LoadingLevel = LoadingLevel.Light,
                    DefaultFilterSettings = FarmFilter.DefaultFilterSettings
                };
                Common.Third.Farm.Farm farm = ServiceProviderHelper<IInputFarmService>.Instance.LoadFarms(loading_filter, out BusinessResult bsr).FirstOrDefault();
                if (CheckBusinessResult(bsr))
                {
                    CheckBusinessResult(InitLookupFarmBenefits(farm));
                    if (farm != null)
                    {
                        e.ParentView.SetValueWithoutEdit(FarmView.FarmBenefitsProperty, farm.FarmBenefits);
                    }
                }

                if (e.ParentView.CurrentBenefitHarvestYearId.IsNullOrEmpty() || e.ParentView.EditState == EditState.Unmodified)
                {
                    e.ParentView.CurrentBenefitHarvestYearId = FarmFilter.DefaultFilterSettings.HarvestYearId;
                }
            }
        }

        /// <summary>
        /// Queues the benefit-kind lookup in every case, and a company labor lookup only for ids
        /// used as the start or end labor of any benefit. A single LoadEntities call then loads
        /// every queued list into this module.
        /// </summary>
        private BusinessResult InitLookupFarmBenefits(Common.Third.Farm.Farm farm)
        {
            LoadingListManager<Common.Third.Farm.Farm> lookupsManager = new LoadingListManager<Common.Third.Farm.Farm>();
            LookupFarmBenefitKindFilter lookupFarmBenefitKindFilter = new LookupFarmBenefitKindFilter { LoadingLevel = LoadingLevel.Complete };
            lookupsManager.GetEntities(lookupFarmBenefitKindFilter);
            // The set removes duplicates. Two benefits sharing one start labor id cause that id to
            // be requested once.
            HashSet<Guid> companyLaborIds = new HashSet<Guid>();
            if (farm?.FarmBenefits != null)
            {
                foreach (var fb in farm.FarmBenefits)
                {
                    foreach (var benefit in fb.Benefits)
                    {
                        if (benefit.StartCompanyLaborId != null)
                        {
                            companyLaborIds.Add(benefit.StartCompanyLaborId.Value);
                        }
                        if (benefit.EndCompanyLaborId != null)
                        {
                            companyLaborIds.Add(benefit.EndCompanyLaborId.Value);
                        }
                    }
                }
            }
            // The company labor lookup is only queued when at least one id was collected. A farm
            // with no benefits therefore loads benefit kinds alone.
            if (companyLaborIds.IsNotNullOrEmpty())
            {
                LookupCompanyLaborFilter lookupCompanyLaborFilter = new LookupCompanyLaborFilter
                {
                    LoadingLevel = LoadingLevel.FirstViewLevel,
                    IdsToLoad = companyLaborIds
                };
                lookupsManager.GetEntities(lookupCompanyLaborFilter);
            }

            lookupsManager.LoadEntities(this, out BusinessResult bsr);
            return bsr;
        }

        /// <summary>
        /// With no OADs it returns an empty BusinessResult, so the caller's check passes and no
        /// lookup is loaded.
        /// </summary>
        private BusinessResult InitLookupFarmOADs(Common.Third.Farm.Farm farm)
        {
            if (farm?.FarmOADs == null)
            {
                return new BusinessResult();
            }
            LoadingListManager<Common.Third.Farm.Farm> lookupsManager = new LoadingListManager<Common.Third.Farm.Farm>();
            // Partner and contract lookups are queued unfiltered. The third lookup is restricted
            // to the technicians actually referenced.
            lookupsManager.GetEntities(new LookupOADPartnerFilter());
            lookupsManager.GetEntities(new LookupOADContractFilter());
            HashSet<Guid> thirdIds = new HashSet<Guid>();
            foreach (var foad in farm.FarmOADs)
            {
                foreach (var ti in foad.TechnicianInfos)
                {
                    // The main technician id is always taken. The second one is optional and added
                    // only when present.
                    thirdIds.Add(ti.MainTechnicianId);
                    if (ti.SecondTechnicianId != null)
                    {
                        thirdIds.Add(ti.SecondTechnicianId.Value);
                    }
                }
            }
            LookupThirdFilter lookupThirdFilter;
            lookupThirdFilter = new LookupThirdFilter { IdsToLoad = new HashSet<Guid>(thirdIds), LoadingLevel = LoadingLevel.FirstViewLevel, FarmerMode = false };
            // For the ST customer kind or an external organisme, technicians are looked up as
            // company labor of the current companies. Otherwise they are looked up among external
            // thirds and third parties of kind technician.
            if (Lanlavik.PV.Common.Right.FunctionManagerClientHelper.GetSolutionCustomerKind() == CustomerKind.ST || Lanlavik.PV.Common.Right.FunctionManagerClientHelper.IsExternalOrganisme(Windows.Rights.FunctionManager.Instance))
            {
                lookupThirdFilter.ThirdCategories = ThirdCategories.CompanyLabor;
                lookupThirdFilter.CompanyIds = GetCurrentCompanyIds().ToList();
            }
            else
            {
                lookupThirdFilter.ThirdCategories = ThirdCategories.ExternalThird | ThirdCategories.ThirdParty;
                lookupThirdFilter.ThirdKinds = ThirdKinds.Technician;
            }
            lookupsManager.GetEntities(lookupThirdFilter);

            lookupsManager.LoadEntities(this, out BusinessResult bsr);
            return bsr;
        }

        private void SyncBasketDetailsProperty_LoadingValueOnVisible(object sender, LoadingOnVisibleEventArgs<FarmDescriptionView> e)
        {
            // Details are fetched once, and only when the description reports a positive basket
            // count. The result is stored on the underlying entity, not set through the view.
            if (e.ParentView.SyncBasketDetails == null)
            {
                if (e.ParentView.SyncBasketCount > 0)
                {
                    BusinessResult<List<SyncBasketDetail>> bsresult = ServiceProviderHelper<IInputFarmService>.Instance.LoadSyncBasketDetails(e.ParentView.FarmGroupId);
                    if (CheckBusinessResult(bsresult))
                    {
                        e.ParentView.Entity.SyncBasketDetails = bsresult.Value;
                    }
                }
            }
        }

        /// <summary>
        /// Answers the external-third footer dialog by notifier level. Check enables the command.
        /// OpenInput presets the farm group from the current farm's description, marks the new
        /// third as a service provider and locks both choices. EntityAddedFromOpen handles the
        /// entity the dialog just created.
        /// </summary>
        private void InputFarmModule_Notified(object sender, ExternalThirdFooterNotifierEventArgs e)
        {
            if (e != null)
            {
                switch (e.NotifierLevel)
                {
                    case FooterNotifierLevel.Check:
                        e.CanExecute = true;
                        break;
                    case FooterNotifierLevel.OpenInput:
                        e.FarmGroupId = CurrentItems.CurrentItem.Description.FarmGroupId;
                        e.LockFarmGroup = true;
                        e.ThirdKind.IsServiceProvider = true;
                        e.LockServiceProviderKind = true;
                        break;
                    case FooterNotifierLevel.EntityAddedFromOpen:
                        {
                            // The newly created third is reloaded as a technician lookup so it is
                            // available before it is assigned as advisor.
                            LookupExternalThirdFilter dataProviderFilter3 = new LookupExternalThirdFilter()
                            {
                                IdsToLoad = new HashSet<Guid>() { e.AddedEntityId },
                                LoadingLevel = LoadingLevel.FirstViewLevel,
                                ThirdKinds = (ThirdKinds.Technician),
                            };
                            InstanceFor<LookupExternalThirdDataProvider>(LookupExternalThirdDataProvider.ApplicationDescription).GetEntities(dataProviderFilter3, out BusinessResult bsr3);
                            ThrowBusinessResult(bsr3);
                            // The advisor is assigned to the current PER only when the lookup load
                            // reported no violations. The assignment is wrapped in
                            // BeginEdit/EndEdit on that PER.
                            if (!bsr3.HasViolations())
                            {
                                CurrentItems.CurrentItem.FarmPERs.CurrentItem.BeginEdit();
                                CurrentItems.CurrentItem.FarmPERs.CurrentItem.AdvisorId = e.AddedEntityId;
                                CurrentItems.CurrentItem.FarmPERs.CurrentItem.EndEdit();
                            }
                        }
                        break;
                }
            }
        }

        private void FarmPERViewInstance_Validating(object sender, EntityInstancePropertyValidatingEventArgs<FarmPER, FarmPERView> e)
        {
            // The entity being updated is checked by FarmRule.CheckFarmPER. Violations are
            // reported through CheckBusinessResult.
            BusinessResult bsr = FarmRule.CheckFarmPER(e.EntityView.UpdatingEntity);
            CheckBusinessResult(bsr);

        }
        private void CurrentHarvestYearIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<Common.Third.Farm.Farm, FarmView, Guid> e)
        {
            // An empty year leaves the current PER unchanged.
            if (e.CurrentValue.IsNotNullOrEmpty())
            {
                // SingleOrDefault throws if two PERs share the harvest year. When no PER matches,
                // the first one becomes current.
                var perView = e.EntityView.FarmPERs.SingleOrDefault(per => per.HarvestYearId.Equals(e.CurrentValue));
                if (perView != null)
                {
                    e.EntityView.FarmPERs.MoveCurrentTo(perView);
                }
                else
                {
                    e.EntityView.FarmPERs.MoveCurrentToFirst();
                }
            }
        }
        private void CurrentBenefitHarvestYearIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<Common.Third.Farm.Farm, FarmView, Guid> e)
        {
            // This returns before the benefits are lazily loaded, so a year change on an unloaded
            // view creates nothing.
            if (e.EntityView.FarmBenefits == null)
            {
                return;
            }
            if (e.CurrentValue.IsNotNullOrEmpty())
            {
                var benefitView = e.EntityView.FarmBenefits.SingleOrDefault(fb => fb.HarvestYearId.Equals(e.CurrentValue));
                if (benefitView != null)
                {
                    e.EntityView.FarmBenefits.MoveCurrentTo(benefitView);
                }
                else
                {
                    // When the selected year has no benefit record, a new one with a fresh id and
                    // an empty BenefitCollection is added inside an edit and made current. An
                    // empty year moves to the first record instead.
                    e.EntityView.FarmBenefits.BeginEdit();
                    int position = e.EntityView.FarmBenefits.AddEntity(new FarmBenefit
                    {
                        Id = Guid.NewGuid(),
                        HarvestYearId = e.CurrentValue,
                        Benefits = new BenefitCollection()
                    });
                    e.EntityView.FarmBenefits.MoveCurrentToPosition(position);
                }
            }
            else
            {
                e.EntityView.FarmBenefits.MoveCurrentToFirst();
            }
        }

        private void CurrentOADHarvestYearIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<Common.Third.Farm.Farm, FarmView, Guid> e)
        {
            // This returns when OADs are not loaded or the list is empty. With no OADs, no record
            // is created.
            if (e.EntityView.FarmOADs.IsNullOrEmpty())
            {
                return;
            }

            if (e.CurrentValue.IsNotNullOrEmpty())
            {
                // Because loading pads every known harvest year, a match normally exists. The add
                // branch below runs when the selected year has no record in the list.
                var foadView = e.EntityView.FarmOADs.SingleOrDefault(fb => fb.HarvestYearId.Equals(e.CurrentValue));
                if (foadView != null)
                {
                    e.EntityView.FarmOADs.MoveCurrentTo(foadView);
                }
                else
                {
                    // The new OAD gets a fresh id and an empty technician list, and it becomes
                    // current at the position AddEntity returns.
                    e.EntityView.FarmOADs.BeginEdit();
                    int position = e.EntityView.FarmOADs.AddEntity(new FarmOAD
                    {
                        Id = Guid.NewGuid(),
                        HarvestYearId = e.CurrentValue,
                        TechnicianInfos = new List<FarmOADTechnicianInfo>()
                    });
                    e.EntityView.FarmOADs.MoveCurrentToPosition(position);
                }
            }
            else
            {
                e.EntityView.FarmOADs.MoveCurrentToFirst();
            }
        }

        #endregion
    }
}
