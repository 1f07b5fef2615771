/*
 * Runs the plot input-specification screen: it loads specifications from the input specification
 * service, fills in default child data and cached crop lookups, and saves each edit as a single
 * delete, add or update call. The constructor subscribes to save, delete, current-item, footer and
 * lookup-initialization events. The crop, company and active-substance lookups are configured
 * against the current specification, and each crop lookup hides crops already used by sibling
 * rows. Static view commands reach the module through e.EntityView and drive multi-select lookups,
 * a diagnostic task, the collaborative-platform link, unlink and consent calls, and the farm
 * association form. A reachability flag set during loading feeds the right type of the link tab.
 */
using Lanlavik.Data;
using Lanlavik.Diagnostics;
using Lanlavik.Diagnostics.Tracing;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Fertilizing.FertiCeiling;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Parcels.Plot.Specification;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Supply.ActiveSubstance;
using Lanlavik.PV.Common.Task;
using Lanlavik.PV.Common.Third.Company;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.Parcels.Plot.InputSpecification;
using Lanlavik.PV.Core.Supply;
using Lanlavik.PV.Core.Supply.ActiveSubstance;
using Lanlavik.PV.Core.Supply.Phyto.InputPhyto;
using Lanlavik.PV.Core.Third.Company;
using Lanlavik.PV.Core.Third.Farm.Specifications;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Core.UIManager;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Host;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Rights;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;

namespace Lanlavik.PV.Core.Parcels.Plot.InputSpecification
{
    using Specification = Lanlavik.PV.Common.Parcels.Plot.Specification.Specification;

    /// <summary>
    /// Edits Specification entities through SpecificationView rows. Every handler works on
    /// CurrentItems.CurrentItem and its child collections: restrictions, exclusions, ceiling crop
    /// groups and the collaborative platform.
    /// </summary>
    public class InputSpecificationModule : PVModule<Specification, SpecificationView>
    {
        #region Constructors

        /// <summary>
        /// Every subscription in this constructor is an instance handler, so each module instance
        /// configures the lookups and events raised while it exists. None of them is removed in
        /// this class.
        /// </summary>
        public InputSpecificationModule() : base(UIListModuleOptions.ItemSaveMode, UIModuleBaseOptions.ValidationScopeStable)
        {
            // Saving goes through Manager_SaveExecuted. It picks exactly one service call: delete,
            // add or update.
            Manager.SaveExecuted += Manager_SaveExecuted;

            CurrentItemsProperty.DeleteRequestMessage += CurrentItemsProperty_DeleteRequestMessage;
            CurrentItemsProperty.CurrentItemChange += CurrentItemsProperty_CurrentItemChange;

            // The excluded-crop column and the restriction crop column each get their own
            // initializer. Each initializer hides only the crops used by other rows of its own
            // collection.
            LookupCropModule.LookupEvents[ExcludedCropView.IdProperty].Initialize += InputSpecificationModule_InitializeExcludedCrop;
            LookupCropModule.LookupEvents[ActiveSubstanceRestrictionView.CropIdProperty].Initialize += InputSpecificationModule_InitializeLookupCrop;
            // The company lookup opened from the specification row preselects the companies of the
            // module's default filter.
            LookupCompanyModule.LookupEvents[SpecificationView.CompanyIdProperty].Initialize += InputSpecificationModule_InitializeLookupCompany;

            // When a crop is created from the list footer, the new id is assigned to the current
            // row of the open tab.
            InstanceFor(ListFooterNotifierDescriptions.CropFooterNotifierDescription).Notified += InputSpecificationModule_Notified;

            // Switching the crop-ceiling mode rebuilds the crop groups of the ceiling; see
            // IsCropCeilingProperty_Changed.
            FertiCeilingView.IsCropCeilingProperty.Changed += IsCropCeilingProperty_Changed;

            // These two handlers run for every restriction row. PreviewDelete drops the row's
            // business result, and Initialized keeps the rows sorted by crop.
            ActiveSubstanceRestrictionView.ActiveSubstanceRestrictionViewInstance.PreviewDelete += ActiveSubstanceRestrictionViewInstance_PreviewDelete;
            ActiveSubstanceRestrictionView.ActiveSubstanceRestrictionViewInstance.Initialized += ActiveSubstanceRestrictionViewInstance_Initialized;

            // When active-substance data changes, the lookup caches are invalidated, so later name
            // computations query fresh data.
            InstanceFor(SupplyDataChangedNotifierDescriptions.ActiveSubstanceDataChangedNotifierDescription).Notified += ActiveSubstance_Notified;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The right type comes from the function lookup. Creation is lowered to LimitedWrite when
        /// the mobility mode is PrescriptionCreationAtHome, and an unknown function gives NoRight.
        /// </summary>
        public Lanlavik.Rights.RightType ActiveSubstanceRestrictionTabContentRightType
        {
            get
            {
                Lanlavik.Rights.Function functiondesc = FunctionManager.Instance.GetFunction("266");

                if (functiondesc != null)
                {
                    // Example: a Creation right in PrescriptionCreationAtHome mode returns
                    // LimitedWrite. Any other right, or any other mode, returns the function's
                    // right unchanged.
                    if (functiondesc.RightType == RightType.Creation
                        && Mobility.OrganismMobilityModeManager.CurrentMode == OrganismMobilityMode.PrescriptionCreationAtHome)
                    {
                        return RightType.LimitedWrite;
                    }
                    return functiondesc.RightType;
                }

                return RightType.NoRight;
            }
        }
        /// <summary>
        /// Gives Creation only when four conditions hold: the function grants Creation, the
        /// configuration is not Gescom, a current item exists, and one of the inner tests passes.
        /// Every other path returns NoRight.
        /// </summary>
        public Lanlavik.Rights.RightType CollaborativePlatformLinkTabContentRightType
        {
            get
            {
                Lanlavik.ServiceModel.Configuration.ConfigurationType configurationtype = ServiceProvider.Instance.CurrentConfigurationType;
                Lanlavik.Rights.Function retarain = Lanlavik.Windows.Rights.FunctionManager.Instance.GetFunction("294");
                if (retarain != null && retarain.RightType == RightType.Creation && configurationtype != Lanlavik.ServiceModel.Configuration.ConfigurationType.Gescom 
                    && CurrentItems.CurrentItem != null)
                {
                    // _isPlatformReachable starts true and is only ever set to false, by LoadData.
                    // After one unreachable load, a subscription code alone no longer grants
                    // Creation.
                    if (!String.IsNullOrEmpty(CurrentItems.CurrentItem.SubscriptionCode) && _isPlatformReachable)
                        return RightType.Creation;
                    else if (FunctionManagerClientHelper.GetSolutionCustomerKind() == Lanlavik.PV.Common.CustomerKind.REVHO && FunctionManagerClientHelper.GetIsUserAdmin(Lanlavik.Windows.Rights.FunctionManager.Instance) 
                        || FunctionManagerClientHelper.GetSolutionCustomerKind() == Lanlavik.PV.Common.CustomerKind.RURAL)
                        return RightType.Creation;
                    else
                        return RightType.NoRight;

                }
                return RightType.NoRight;
            }
        }
        /// <summary>
        /// Static version of the restriction-tab rule for the excluded-crop tab. It reads another
        /// function but applies the same Creation-to-LimitedWrite downgrade in
        /// PrescriptionCreationAtHome mode.
        /// </summary>
        public static Lanlavik.Rights.RightType ExcludedCropTabItemContentRightType
        {
            get
            {
                Lanlavik.Rights.Function functiondesc = FunctionManager.Instance.GetFunction("223");
                if (functiondesc == null)
                    return RightType.NoRight;
                if (functiondesc.RightType == RightType.Creation
                    && Mobility.OrganismMobilityModeManager.CurrentMode == OrganismMobilityMode.PrescriptionCreationAtHome)
                    return RightType.LimitedWrite;
                return functiondesc.RightType;
            }
        }
        #endregion

        /// <summary>
        /// ComputeActiveSubstanceNames cuts the ';'-joined active-substance names to this many
        /// characters.
        /// </summary>
        public const int ActiveSubstanceGroupNameMaxLength = 70;
        /// <summary>
        /// The crop group name built in SelectCropIdsCommandProperty_Execute is cut to this many
        /// characters.
        /// </summary>
        public const int FertiCeilingCropGroupNameMaxLength = 70;
        /// <summary>
        /// Read by CollaborativePlatformLinkTabContentRightType and cleared by LoadData when the
        /// service reports the platform unreachable.
        /// </summary>
        private bool _isPlatformReachable = true;

        #region Methods Search


        /// <summary>
        /// Configures the crop lookup opened from an excluded-crop row. A typed search
        /// (FilterParams set) loads only matching user crops and forbids creating user data from
        /// the referential. Autocomplete loads the complete user list.
        /// </summary>
        private void InputSpecificationModule_InitializeExcludedCrop(object sender, InitializeLookupModuleEventArgs<LookupCropFilter> e)
        {
            e.Params.CropInfoLevels = LookupCropInfoLevels.All;

            if (e.FilterParams != null) // Trigger == InitializeTrigger.CodeBehind
            {
                e.Params.LoadingLevel = LoadingLevel.Filtered;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
                e.Params.DataKinds = DataKinds.User;
                e.Params.CanCreateUserDataFromReferential = false;
            }
            else if (e.CurrentTrigger == InitializeTrigger.Autocomplete)
            {
                e.Params.LoadingLevel = LoadingLevel.Complete;
                e.Params.DataKinds = DataKinds.User;
            }

            // Hides the crops that other exclusion rows already use, so one crop cannot be
            // excluded twice. The current row's own crop and empty ids are not hidden, so the row
            // can keep its value.
            e.Params.NotDisplayedCropIds = new List<Guid>();
            foreach (ExcludedCropView item in CurrentItems.CurrentItem.ExcludedCrops)
            {
                if (item != CurrentItems.CurrentItem.ExcludedCrops.CurrentItem && !GuidHelper.IsNullOrEmpty(item.Id))
                    e.Params.NotDisplayedCropIds.Add(item.Id);
            }
        }

        /// <summary>
        /// Used only through OpenCropLookup from the crop selector modal. It hides nothing, because
        /// the selector shows all user crops with the current exclusions preselected.
        /// </summary>
        private void InputSpecificationModule_InitializeExcludedCropSelector(InitializeLookupModuleEventArgs<LookupCropFilter> e)
        {
            // Executé depuis la modale de selection de culture
            e.Params.CropInfoLevels = LookupCropInfoLevels.All;
            e.Params.DataKinds = DataKinds.User;
            e.Params.LoadingLevel = LoadingLevel.Complete;
        }

        /// <summary>
        /// The default filter's company ids are copied into a fresh set on every initialization, so
        /// the lookup never shares the filter's own collection.
        /// </summary>
        private void InputSpecificationModule_InitializeLookupCompany(object sender, InitializeLookupModuleEventArgs<LookupCompanyFilter> e)
        {
            e.Params.SelectedKeys = new HashSet<Guid>(DefaultFilter.CompanyIds);

            if (e.FilterParams != null) // Trigger == InitializeTrigger.CodeBehind
            {
                e.Params.LoadingLevel = LoadingLevel.Filtered;
                // The criteria are turned into text with the current culture, matching what the
                // user typed.
                e.Params.FilterValue = Convert.ToString(e.FilterParams.Criteria, CultureInfo.CurrentCulture);
            }
        }

        /// <summary>
        /// Drops both the cached entities and every cached query of the provider. Otherwise
        /// ComputeActiveSubstanceNames could return names from before the change.
        /// </summary>
        private void ActiveSubstance_Notified(object sender, DataChangedNotifierEventArgs e)
        {
            InstanceFor(LookupActiveSubstanceDataProvider.Description).Invalidate();
            InstanceFor(LookupActiveSubstanceDataProvider.Description).InvalidateAllQueries();
        }

        /// <summary>
        /// ChildIsChanged initializations are ignored. For the others, an ascending crop sort is
        /// added once, only when the restriction collection has a current row.
        /// </summary>
        private void ActiveSubstanceRestrictionViewInstance_Initialized(object sender, EntityInstancePropertyInitializedEventArgs<ActiveSubstanceRestriction, ActiveSubstanceRestrictionView> e)
        {
            if (e.Trigger == EntityInstancePropertyInitializedTrigger.ChildIsChanged)
                return;

            if (CurrentItems.CurrentItem.ActiveSubstanceRestrictions.CurrentItem != null)
            {
                SortDescription crop_sort = new SortDescription(ActiveSubstanceRestrictionView.CropIdProperty.Name, ListSortDirection.Ascending);

                // The Contains check keeps the sort list from gaining a copy each time a row
                // initializes.
                if (!CurrentItems.CurrentItem.ActiveSubstanceRestrictions.SortDescriptions.Contains(crop_sort))
                {
                    CurrentItems.CurrentItem.ActiveSubstanceRestrictions.SortDescriptions.Add(crop_sort);
                }
            }
        }

        /// <summary>
        /// Runs before a restriction row is deleted and clears that row's business result.
        /// </summary>
        private void ActiveSubstanceRestrictionViewInstance_PreviewDelete(object sender, EntityInstancePropertyBaseEventArgs<ActiveSubstanceRestriction, ActiveSubstanceRestrictionView> e)
        {
            e.EntityView.ClearBusinessResult();
        }


        /// <summary>
        /// FooterNotifierLevel.None and every level other than Add are ignored, and so are null
        /// arguments.
        /// </summary>
        private void InputSpecificationModule_Notified(object sender, FooterNotifierEventArgs e)
        {
            // Métier SpecificationModule => notification pour l'ajout uniquement

            if (e != null && e.NotifierLevel != FooterNotifierLevel.None)
            {
                // Tab index 2 is the restriction grid and 4 the excluded-crop grid; a crop created
                // from the footer is loaded into the crop cache and then assigned to the current
                // row of the open tab.
                if (e.NotifierLevel == FooterNotifierLevel.Add)
                {
                    // The crop is requested by primary key as user data with every info level, the
                    // same way LoadData loads crops.
                    HashSet<Guid> ids = new HashSet<Guid>();
                    ids.Add(e.AddedEntityId);
                    LookupCropFilter filter = new LookupCropFilter { LoadingLevel = LoadingLevel.PK_Complete, DataKinds = DataKinds.User, IdsToLoad = ids, CropInfoLevels = LookupCropInfoLevels.All };
                    BusinessResult getcrop_result;

                    InstanceFor(LookupCropDataProvider.Description).GetEntities(filter, out getcrop_result);

                    if (CurrentTabControlIndex == 2)
                    {
                        if (CurrentItems.CurrentItem != null && CurrentItems.CurrentItem.ActiveSubstanceRestrictions != null
                            && CurrentItems.CurrentItem.ActiveSubstanceRestrictions.CurrentItem != null)
                        {
                            // Each assignment is preceded by BeginEdit on the row, and is skipped
                            // when there is no specification, collection or current row.
                            CurrentItems.CurrentItem.ActiveSubstanceRestrictions.CurrentItem.BeginEdit();
                            CurrentItems.CurrentItem.ActiveSubstanceRestrictions.CurrentItem.CropId = e.AddedEntityId;
                        }
                    }

                    if (CurrentTabControlIndex == 4)
                    {
                        if (CurrentItems.CurrentItem != null && CurrentItems.CurrentItem.ExcludedCrops != null
                            && CurrentItems.CurrentItem.ExcludedCrops.CurrentItem != null)
                        {
                            CurrentItems.CurrentItem.ExcludedCrops.CurrentItem.BeginEdit();
                            CurrentItems.CurrentItem.ExcludedCrops.CurrentItem.Id = e.AddedEntityId;
                        }
                    }

                    // The lookup result is shown only after the assignment. The new id is set on
                    // the row even if loading the crop failed.
                    CheckBusinessResult(getcrop_result);
                }
            }
        }

        /// <summary>
        /// In this module, the active-substance names column is written only by
        /// ComputeActiveSubstanceNames. When the current specification changes, every restriction
        /// row is recomputed, one lookup query per row.
        /// </summary>
        private void CurrentItemsProperty_CurrentItemChange(object sender, CurrentItemChangeEventArgs<SpecificationView> e)
        {

            // Patch permettant de calculer les noms des AS après le changement d'item
            if (CurrentItems.CurrentItem != null && CurrentItems.CurrentItem.ActiveSubstanceRestrictions != null)
            {
                foreach (ActiveSubstanceRestrictionView asr in CurrentItems.CurrentItem.ActiveSubstanceRestrictions)
                {
                    ComputeActiveSubstanceNames(asr);
                }

            }
        }

        /// <summary>
        /// Before the base save, reverts ceiling input that was typed and then fully cleared. This
        /// happens only when the calculation mode is 0, pasture return is 0 and the crop-ceiling
        /// switch is 0.
        /// </summary>
        protected override bool BeforeSaveExecuted()
        {
            // Si les données des CEG sont vides, on annule la saisie pour éviter des problèmes à la réouverture de la fiche
            if (CurrentItems.CurrentItem != null)
            {
                if (CurrentItems.CurrentItem.FertiCeiling != null && CurrentItems.CurrentItem.FertiCeiling.FertiCeilingCalculModeId == 0)
                {
                    // IsCropCeiling is nullable, so a null switch does not equal 0, and nothing is
                    // reverted in that case.
                    if (CurrentItems.CurrentItem.FertiCeiling.IsPastureReturnIncluded == (short)0 && CurrentItems.CurrentItem.FertiCeiling.IsCropCeiling == 0)
                    {
                        // L'utilisateur a mis des valeurs puis les a supprimées 
                        // dans ce cas là on annule la saisie
                        if (CurrentItems.CurrentItem.FertiCeiling.FertiCeilingCropGroups.Count > 0
                            && CurrentItems.CurrentItem.FertiCeiling.FertiCeilingCropGroups[0].MineralK == null
                            && CurrentItems.CurrentItem.FertiCeiling.FertiCeilingCropGroups[0].MineralP == null
                            && CurrentItems.CurrentItem.FertiCeiling.FertiCeilingCropGroups[0].MineralN == null
                            && CurrentItems.CurrentItem.FertiCeiling.FertiCeilingCropGroups[0].OrganicK == null
                            && CurrentItems.CurrentItem.FertiCeiling.FertiCeilingCropGroups[0].OrganicP == null
                            && CurrentItems.CurrentItem.FertiCeiling.FertiCeilingCropGroups[0].OrganicN == null
                            && CurrentItems.CurrentItem.FertiCeiling.FertiCeilingCropGroups[0].TotalK == null
                            && CurrentItems.CurrentItem.FertiCeiling.FertiCeilingCropGroups[0].TotalP == null
                            && CurrentItems.CurrentItem.FertiCeiling.FertiCeilingCropGroups[0].TotalN == null)
                            CurrentItems.CurrentItem.FertiCeiling.CancelEdit();
                    }
                }

            }

            
            // The base result decides the outcome whether or not the ceiling edit was cancelled.
            return base.BeforeSaveExecuted();
        }

        #endregion

        #region Lookup Configurations

        /// <summary>
        /// Configures the crop lookup of the restriction grid. It follows the excluded-crop rules,
        /// except that a typed search also includes referential crops and allows creating user data
        /// from them when the user has Creation or AddFromReferential on the checked function.
        /// </summary>
        private void InputSpecificationModule_InitializeLookupCrop(object sender, InitializeLookupModuleEventArgs<LookupCropFilter> e)
        {
            e.Params.CropInfoLevels = LookupCropInfoLevels.All;

            if (e.FilterParams != null) // Trigger == InitializeTrigger.CodeBehind
            {
                e.Params.LoadingLevel = LoadingLevel.Filtered;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
                e.Params.DataKinds = DataKinds.User;
                e.Params.CanCreateUserDataFromReferential = false;

                if (FunctionManagerClientHelper.IsRightTypeCreation(Lanlavik.Windows.Rights.FunctionManager.Instance, "215")
                    || FunctionManagerClientHelper.IsRightTypeAddFromReferential(Lanlavik.Windows.Rights.FunctionManager.Instance, "215"))
                {
                    e.Params.DataKinds = DataKinds.User | DataKinds.Referential;
                    e.Params.CanCreateUserDataFromReferential = true;
                }
            }
            else if (e.CurrentTrigger == InitializeTrigger.Autocomplete)
            {
                e.Params.LoadingLevel = LoadingLevel.Complete;
                e.Params.DataKinds = DataKinds.User;
            }

            // The crop of the current restriction row is preselected, but only when it is not
            // empty.
            if (CurrentItems.CurrentItem != null && CurrentItems.CurrentItem.ActiveSubstanceRestrictions.CurrentItem != null
                && !GuidHelper.IsNullOrEmpty(CurrentItems.CurrentItem.ActiveSubstanceRestrictions.CurrentItem.CropId))
            {
                e.Params.SelectedKeys = new HashSet<Guid>();
                e.Params.SelectedKeys.Add(CurrentItems.CurrentItem.ActiveSubstanceRestrictions.CurrentItem.CropId);
            }

            // Crops of the other restriction rows are hidden, so each crop appears in at most one
            // restriction row. The current row and empty ids stay visible.
            e.Params.NotDisplayedCropIds = new List<Guid>();
            foreach (ActiveSubstanceRestrictionView item in CurrentItems.CurrentItem.ActiveSubstanceRestrictions)
            {
                if (item != CurrentItems.CurrentItem.ActiveSubstanceRestrictions.CurrentItem && !GuidHelper.IsNullOrEmpty(item.CropId))
                    e.Params.NotDisplayedCropIds.Add(item.CropId);
            }
        }

        #endregion

        #region Delete Operation

        /// <summary>
        /// The delete confirmation text is supplied by SpecificationDeleteManager for this module.
        /// </summary>
        private void CurrentItemsProperty_DeleteRequestMessage(object sender, DeleteRequestMessageEventArgs<SpecificationView> e)
        {
            e.Message = new SpecificationDeleteManager(this).GetDeleteRequestMessage(false);
        }

        #endregion


        #region Save Operation

        /// <summary>
        /// Builds a collection with a single element: a deep copy of the current entity, or no
        /// element when there is no current item. The service receives the copy, not the displayed
        /// entity.
        /// </summary>
        private void Manager_SaveExecuted(object sender, ExecutedEventArgs e)
        {
            BusinessResult result = new BusinessResult();

            SpecificationCollection specifications = new SpecificationCollection(1);
            if (CurrentItems.CurrentItem != null)
            {
                Specification clone = CloneableManager.DeepCopy(CurrentItems.CurrentItem.Entity);

                // Si le mode de calcul est à "Aucun", on passe le calcul de renchaissement à null
                if (CurrentItems.CurrentItem.Entity.FertiCeiling?.FertiCeilingCalculModeId == 0)
                {
                    clone.FertiCeiling = null;
                }
                specifications.Add(clone);
            }

            // Pending deletions take priority over everything else. An added item is sent whole.
            // Otherwise an update is sent only when the specification or one of its four child
            // parts is modified.
            if (DeletedEntities.Count > 0)
            {
                result.Merge(new SpecificationDeleteManager(this).TryDeleteEntities());
            }
            else if (CurrentItems.CurrentItem?.IsAdded ?? false)
            {
                result.Merge(ServiceProviderHelper<IInputSpecificationService>.Instance.AddSpecifications(specifications));
            }
            else if ((CurrentItems.CurrentItem?.IsModified ?? false)
                || (CurrentItems.CurrentItem.FertiCeiling?.IsModified ?? false)
                || (CurrentItems.CurrentItem.ActiveSubstanceRestrictions?.IsModified ?? false)
                || (CurrentItems.CurrentItem.ExcludedCrops?.IsModified ?? false)
                || (CurrentItems.CurrentItem.CollabPlatform?.IsModified ?? false))
            {
                // The flags tell the service which parts to write. Example: if only exclusions
                // changed, infoLevel is ExcludedCrops alone. A change to CollabPlatform alone
                // enters this branch with infoLevel None.
                SpecificationInfoLevel infoLevel = CurrentItems.CurrentItem.IsModified ? SpecificationInfoLevel.Specification : SpecificationInfoLevel.None;

                if (CurrentItems.CurrentItem.ExcludedCrops?.IsModified ?? false)
                {
                    infoLevel |= SpecificationInfoLevel.ExcludedCrops;
                }
                if (CurrentItems.CurrentItem.FertiCeiling?.IsModified ?? false)
                {
                    infoLevel |= SpecificationInfoLevel.FertiCeiling;
                }
                if (CurrentItems.CurrentItem.ActiveSubstanceRestrictions?.IsModified ?? false)
                {
                    infoLevel |= SpecificationInfoLevel.ActiveSubstanceRestriction;
                }

                result.Merge(ServiceProviderHelper<IInputSpecificationService>.Instance.UpdateSpecifications(specifications, infoLevel));
            }

            // When no branch ran, the merged result is still the fresh BusinessResult created at
            // the top of this method.
            e.Success = result.IsSuccess;
            CheckBusinessResult(result);

            // Synchronize the Specification internal items because the backend may make some computations before saving 
            CurrentItems?.CurrentItem?.Refresh();
        }

        #endregion

        #region Load Operation

        /// <summary>
        /// Always loads with the module's default filter settings and complete loading, whatever
        /// the caller set. Returns true only if every merged step succeeded. The entities are still
        /// handed to CurrentEntities when a later step such as the crop lookup fails.
        /// </summary>
        public bool LoadData(SpecificationFilter filter, SpecificationInfoLevel infoLevel)
        {
            filter.DefaultFilterSettings = DefaultFilter;
            filter.LoadingLevel = LoadingLevel.Complete;

            BusinessResult<SpecificationCollection> result = ServiceProviderHelper<IInputSpecificationService>.Instance.LoadSpecifications(filter, infoLevel);

            // The platform-unreachable violation is replaced by a localized error and recorded in
            // the flag. CheckBusinessResult shows it, and it is then cleared, so an unreachable
            // platform alone does not fail the load.
            if (result.HasViolations(BusinessErrorKindsPV.PlatformAPI.PlatformUnreachable))
            {
                result.Clear(BusinessErrorKindsPV.PlatformAPI.PlatformUnreachable);
                result.AddError(BusinessErrorKindsPV.PlatformAPI.PlatformUnreachable, "Core.Parcels.Plot.InputSpecification.Message.PlatformUnreachableError");
                _isPlatformReachable = false;
            }



            CheckBusinessResult(result);
            result.Clear(BusinessErrorKindsPV.PlatformAPI.PlatformUnreachable);
            // Enrichment runs only for a successful load with at least one specification. An empty
            // result leaves CurrentEntities untouched.
            if (result.IsSuccess && result.Value.Count > 0)
            {
                foreach (Specification specification in result.Value as List<Specification>)
                {
                    // On enrichi les SRA si vide
                    if (specification.ActiveSubstanceRestrictions.Count == 0)
                    {
                        ActiveSubstanceRestriction initsra = new ActiveSubstanceRestriction();
                        ActiveSubstanceRestrictionRule.InitializeActiveSubstanceRestrictionDefaultValues(initsra, specification.Id);
                        specification.ActiveSubstanceRestrictions.Add(initsra);
                    }
                }

                // Restriction and exclusion crop ids of all specifications go into one set, so
                // every crop name is fetched in a single by-id query.
                HashSet<Guid> cropIds = new HashSet<Guid>();
                foreach (Specification specification in result.Value as List<Specification>)
                {
                    foreach (ActiveSubstanceRestriction asr in specification.ActiveSubstanceRestrictions)
                    {
                        cropIds.Add(asr.CropId);
                    }
                    // On enrichit les CCE pour l'affichage de leur libellé
                    foreach (ExcludedCrop excludedCrop in specification.ExcludedCrops)
                    {
                        cropIds.Add(excludedCrop.Id);
                    }
                }

                LookupCropFilter cropLookupFilter =
                    new LookupCropFilter { LoadingLevel = LoadingLevel.PK_Complete, DataKinds = DataKinds.User, IdsToLoad = cropIds, CropInfoLevels = LookupCropInfoLevels.All };
                // The crop lookup result is shown to the user and also merged, so a failure here
                // makes LoadData return false.
                InstanceFor(LookupCropDataProvider.Description).GetEntities(cropLookupFilter, out BusinessResult businessResult);
                CheckBusinessResult(businessResult);
                result.Merge(businessResult);

                foreach (Specification specification in result.Value as List<Specification>)
                {
                    // After this loop, every specification has a ceiling and every ceiling has a
                    // crop group list. InitializeLookups depends on this when it reads
                    // FertiCeiling without a null check. A missing list gets one default group.
                    if (specification.FertiCeiling == null)
                    {
                        FertiCeiling fertiCeiling = new FertiCeiling();
                        FertiCeilingRule.InitializeFertiCeilingDefaultValues(fertiCeiling, specification.Id);
                        specification.FertiCeiling = fertiCeiling;
                    }
                    else if (specification.FertiCeiling.FertiCeilingCropGroups == null)
                    {
                        specification.FertiCeiling.FertiCeilingCropGroups = new FertiCeilingCropGroupCollection();
                        specification.FertiCeiling.FertiCeilingCropGroups.Add(FertiCeilingRule.CreateDefaultFertiCeilingCropGroup());
                    }
                }

                // Queues and runs the lookups for calculation modes and ceiling crop groups. Its
                // result is merged into the return value.
                result.Merge(InitializeLookups(result.Value));



                CurrentEntities.LoadFrom(result.Value);
            }

            return result.IsSuccess;
        }

        #endregion

        #region Associate Business

        /// <summary>
        /// Static command descriptor; its handler reaches the module through e.EntityView.
        /// </summary>
        public static readonly ViewCommandProperty<InputSpecificationModule> SelectActiveSubstanceIdsCommandProperty =
           new ViewCommandProperty<InputSpecificationModule>("SelectActiveSubstanceIdsCommand", SelectActiveSubstanceIdsCommandProperty_Execute);

        /// <summary>
        /// Gets the SelectActiveSubstanceIds ViewCommand property.
        /// </summary>
        public ViewCommand SelectActiveSubstanceIdsCommand
        {
            get { return GetValue(SelectActiveSubstanceIdsCommandProperty); }
        }

        /// <summary>
        /// Opens the multi-select active-substance modal with the current restriction row's
        /// substances preselected. On OK, the selection is stored on that row and its names are
        /// recomputed.
        /// </summary>
        private static void SelectActiveSubstanceIdsCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputSpecificationModule> e)
        {
            LookupHelper lookupHelper = LookupHelper.CreateHelper(e.EntityView);
            lookupHelper.KindId = "ActiveSubstanceLookupKindModal";
            lookupHelper.IsMultiSelection = true;
            if (e.EntityView.CurrentItems.CurrentItem.ActiveSubstanceRestrictions.CurrentItem.ActiveSubstanceIds != null)
            {
                lookupHelper.SelectedKeys = e.EntityView.CurrentItems.CurrentItem.ActiveSubstanceRestrictions.CurrentItem.ActiveSubstanceIds.ToList();
            }

            // The initializer is attached only to this helper's lookup events. It is removed in
            // the finally block, so it is not left attached if the dialog throws.
            LookupActiveSubstanceModule.LookupEvents[lookupHelper].Initialize += InputSpecificationModule_InitializeLookupActiveSubstance;

            try
            {
                if (lookupHelper.ShowDialog() == DialogResult.OK)
                {
                    e.EntityView.CurrentItems.CurrentItem.ActiveSubstanceRestrictions.CurrentItem.BeginEdit();
                    e.EntityView.CurrentItems.CurrentItem.ActiveSubstanceRestrictions.CurrentItem.ActiveSubstanceIds = (List<Guid>)lookupHelper.SelectedKeys;
                    e.EntityView.ComputeActiveSubstanceNames(e.EntityView.CurrentItems.CurrentItem.ActiveSubstanceRestrictions.CurrentItem);
                }
            }
            finally
            {
                LookupActiveSubstanceModule.LookupEvents[lookupHelper].Initialize -= InputSpecificationModule_InitializeLookupActiveSubstance;
            }
        }

        /// <summary>
        /// Loads the row's active substances by id, with null ids treated as an empty set. The
        /// names are joined with ';' in the order the provider returns them and cut to
        /// ActiveSubstanceGroupNameMaxLength.
        /// </summary>
        public void ComputeActiveSubstanceNames(ActiveSubstanceRestrictionView asrv)
        {
            StringBuilder sb = new StringBuilder();

            LookupActiveSubstanceFilter filter = new LookupActiveSubstanceFilter
            {
                IdsToLoad = new HashSet<Guid>(asrv.ActiveSubstanceIds ?? Enumerable.Empty<Guid>()),
                LoadingLevel = LoadingLevel.PK_Complete,
                DataKinds = DataKinds.User
            };

            BusinessResult result;
            // A failed lookup is reported, and the names it did return are still joined.
            IEnumerable<LookupActiveSubstance> names = InstanceFor(LookupActiveSubstanceDataProvider.Description).GetEntities(filter, out result);
            CheckBusinessResult(result);

            foreach (LookupActiveSubstance name in names)
            {
                if (sb.Length > 0)
                {
                    sb.Append(';');
                }

                sb.Append(name.Name);
            }

            // Example: names of 40 and 35 characters give 40 + 1 + 35 = 76 characters, cut to 70.
            // No ids gives an empty string. The value is set through SetValueWithoutEdit rather
            // than an edit.
            asrv.SetValueWithoutEdit(ActiveSubstanceRestrictionView.ActiveSubstanceNamesProperty, sb.ToString().Substring(0, Math.Min(sb.Length, ActiveSubstanceGroupNameMaxLength)));
        }

        /// <summary>
        /// Configures the active-substance lookup of the selector modal. It follows the same rules
        /// as the restriction crop lookup, including the right check on the same function. The
        /// CENTER customer rule applies only to autocomplete.
        /// </summary>
        private static void InputSpecificationModule_InitializeLookupActiveSubstance(object sender, InitializeLookupModuleEventArgs<LookupActiveSubstanceFilter> e)
        {
            if (e.FilterParams != null) // Trigger == InitializeTrigger.CodeBehind
            {
                e.Params.LoadingLevel = LoadingLevel.Filtered;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
                e.Params.DataKinds = DataKinds.User;
                e.Params.CanCreateUserDataFromReferential = false;

                if (FunctionManagerClientHelper.IsRightTypeCreation(Lanlavik.Windows.Rights.FunctionManager.Instance, "215")
                    || FunctionManagerClientHelper.IsRightTypeAddFromReferential(Lanlavik.Windows.Rights.FunctionManager.Instance, "215"))
                {
                    e.Params.DataKinds = DataKinds.User | DataKinds.Referential;
                    e.Params.CanCreateUserDataFromReferential = true;
                }
            }
            else if (e.CurrentTrigger == InitializeTrigger.Autocomplete)
            {
                e.Params.LoadingLevel = LoadingLevel.Complete;
                e.Params.DataKinds = DataKinds.User;

                // Le client centre réf est limité aux données référentiel dans le GeoConseil
                if (FunctionManagerClientHelper.GetSolutionCustomerKind() == CustomerKind.CENTER)
                {
                    e.Params.DataKinds = DataKinds.Referential;
                }
            }
        }

        #endregion

        #region Geofolink Business

        public static readonly
            ViewCommandProperty<InputSpecificationModule> LaunchGeofolinkDiagCommandProperty =
           new ViewCommandProperty<InputSpecificationModule>("LaunchGeofolinkDiagCommand", LaunchGeofolinkDiagCommandProperty_Execute);

        /// <summary>
        /// Gets the LaunchGeofolinkDiag ViewCommand property.
        /// </summary>
        public ViewCommand LaunchGeofolinkDiagCommand
        {
            get { return GetValue(LaunchGeofolinkDiagCommandProperty); }
        }

        /// <summary>
        /// Runs the diagnostic task with no argument while the hourglass is shown. StopWait sits in
        /// finally, so the cursor is restored even if the task throws.
        /// </summary>
        private static void LaunchGeofolinkDiagCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputSpecificationModule> e)
        {
            Hourglass.StartWait();
            try
            {
                BusinessResult result = TaskPVLauncherManager.ExecuteTaskPV(TaskPVRule.GeofolinkDiagId, null);
                // A failure is traced with all its violation messages before the result is shown
                // to the user.
                if (!result.IsSuccess)
                {
                    TraceEventParameters tep = new TraceEventParameters();
                    tep.SetProperty("Message", result.GetAllViolationMessages());
                    Trace.TrackEvent("GeofolinkDiagCommandProperty_Execute_Error", tep);
                }
                e.EntityView.CheckBusinessResult(result);
            }
            finally
            {
                Hourglass.StopWait();
            }
        }

        #endregion

        #region Collaborative platform link Business

        public static readonly
            ViewCommandProperty<InputSpecificationModule> RemoveCollabPlatformLinkCommandProperty =
           new ViewCommandProperty<InputSpecificationModule>("RemoveCollabPlatformLinkCommand", RemoveCollabPlatformLinkCommandProperty_Execute);

        /// <summary>
        /// Gets the RemoveCollabPlatformLink ViewCommand property.
        /// </summary>
        public ViewCommand RemoveCollabPlatformLinkCommand
        {
            get { return GetValue(RemoveCollabPlatformLinkCommandProperty); }
        }

        /// <summary>
        /// Asks for confirmation, then removes the platform link using the current subscription
        /// code. On success, it resets the platform data on the row.
        /// </summary>
        private static void RemoveCollabPlatformLinkCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputSpecificationModule> e)
        {
            // Demande de confirmation 
            bool usercancel = false;
            if (DialogBox.ShowMessage("Core.Parcels.Plot.InputSpecification.Message.MessageDeleteLinkCollabPlatform",
                  MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                // Patch pour contrer les comportements non-standard.
                // ->la modif des masques ne fonctionne pas sans ça
                if (e.EntityView.IsModifying)
                {
                    usercancel = !e.EntityView.Manager.SaveExecutedDefault(e.EntityView);
                }
                if (!usercancel)
                {
                    Hourglass.StartWait();
                    BusinessResult result = ServiceProviderHelper<IInputSpecificationService>.Instance.RemoveCollabPlatformLink(e.EntityView.CurrentItems.CurrentItem.Entity, e.EntityView.CurrentItems.CurrentItem.CollabPlatform.SubscriptionCode);
                    Hourglass.StopWait();

                    // Only after the service succeeds are the platform object replaced with an
                    // empty one and the code, id and link date cleared. All of these go through
                    // SetValueWithoutEdit.
                    if (e.EntityView.CheckBusinessResult(result))
                    {
                        e.EntityView.CurrentItems.CurrentItem.SetValueWithoutEdit(SpecificationView.CollabPlatformProperty, new Lanlavik.PV.Common.Parcels.Plot.Specification.CollabPlatform());
                        e.EntityView.CurrentItems.CurrentItem.SetValueWithoutEdit(SpecificationView.SubscriptionCodeProperty, null);
                        e.EntityView.CurrentItems.CurrentItem.SetValueWithoutEdit(SpecificationView.SubscriptionIdProperty, null);
                        e.EntityView.CurrentItems.CurrentItem.SetValueWithoutEdit(SpecificationView.PlatformLinkingUTCDateProperty, null);
                    }
                }
            }
        }

        public static readonly
            ViewCommandProperty<InputSpecificationModule> LinkToCollabPlatformCommandProperty =
           new ViewCommandProperty<InputSpecificationModule>("LinkToCollabPlatformCommand", LinkToCollabPlatformCommandProperty_Execute);

        /// <summary>
        /// Gets the LinkToCollabPlatform ViewCommand property.
        /// </summary>
        [Lanlavik.Data.DependOnAttribute("CurrentItems.CurrentItem.CollabPlatform.SubscriptionCodeInput")]
        public ViewCommand LinkToCollabPlatformCommand
        {
            get { return GetValue(LinkToCollabPlatformCommandProperty); }
        }

        /// <summary>
        /// Validates the edited specification, saves pending changes, then links using the
        /// subscription code typed in CollabPlatform. The &amp;&amp; short-circuit skips the save
        /// when validation fails.
        /// </summary>
        private static void LinkToCollabPlatformCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputSpecificationModule> e)
        {

            if (e.EntityView.CheckBusinessResult(Lanlavik.PV.Core.Parcels.Plot.InputSpecification.SpecificationRule.CheckSpecification(e.EntityView.CurrentItems.CurrentItem.UpdatingEntity)) &&
                // sauvegarde de la fiche s'il y a des données modifiées
                e.EntityView.Manager.SaveExecutedDefault(e.EntityView))
            {
                // The previous link date is kept, because the new date is written before the
                // service call and must be restored if the link fails.
                DateTime? previousPlafformLink = e.EntityView.CurrentItems.CurrentItem.PlatformLinkingUTCDate;

                // Etape 1 mettre la date de saisie du code dans le champ MAJ de la date de liaison
                e.EntityView.CurrentItems.CurrentItem.SetValueWithoutEdit(SpecificationView.PlatformLinkingUTCDateProperty, DateTime.UtcNow);

                Hourglass.StartWait();
                BusinessResult<Lanlavik.PV.Common.Parcels.Plot.Specification.CollabPlatform> result = ServiceProviderHelper<IInputSpecificationService>.Instance.LinkToCollabPlatform(e.EntityView.CurrentItems.CurrentItem.Entity, e.EntityView.CurrentItems.CurrentItem.CollabPlatform.SubscriptionCodeInput);
                Hourglass.StopWait();
                // On success, a message shows the returned subscription and partner names. The
                // returned platform, code and id are then stored without edit. The new link date
                // stays.
                if (e.EntityView.CheckBusinessResult(result))
                {
                    DialogBox.ShowMessage("Core.Parcels.Plot.InputSpecification.Message.MessageLinkedSubscriptionSuccess", 
                        MessageBoxButton.OK,result.Value.SubscriptionName, result.Value.PartnerName);
                    e.EntityView.CurrentItems.CurrentItem.SetValueWithoutEdit(SpecificationView.CollabPlatformProperty, result.Value);
                    e.EntityView.CurrentItems.CurrentItem.SetValueWithoutEdit(SpecificationView.SubscriptionCodeProperty, result.Value.SubscriptionCode);
                    e.EntityView.CurrentItems.CurrentItem.SetValueWithoutEdit(SpecificationView.SubscriptionIdProperty, result.Value.SubscriptionId);
                }
                else
                    e.EntityView.CurrentItems.CurrentItem.SetValueWithoutEdit(SpecificationView.PlatformLinkingUTCDateProperty, previousPlafformLink);


            }
        }


        public static readonly
            ViewCommandProperty<InputSpecificationModule> ManageConsentCollabPlatformCommandProperty =
           new ViewCommandProperty<InputSpecificationModule>("ManageConsentCollabPlatformCommand", ManageConsentCollabPlatformCommandProperty_Execute);

        /// <summary>
        /// Gets the ManageConsentCollabPlatform ViewCommand property.
        /// </summary>
        public ViewCommand ManageConsentCollabPlatformCommand
        {
            get { return GetValue(ManageConsentCollabPlatformCommandProperty); }
        }

        /// <summary>
        /// Sends the edited consent data with the first farm group of the default filter. When
        /// there is no current item or platform, nothing happens.
        /// </summary>
        private static void ManageConsentCollabPlatformCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputSpecificationModule> e)
        {
            if (e.EntityView.CurrentItems != null && e.EntityView.CurrentItems.CurrentItem != null && e.EntityView.CurrentItems.CurrentItem.CollabPlatform != null)
            {

                Hourglass.StartWait();

                BusinessResult<List<string>> result = ServiceProviderHelper<IInputSpecificationService>.Instance.ManageConsentCollabPlatform(e.EntityView.CurrentItems.CurrentItem.CollabPlatform.UpdatingEntity, e.EntityView.DefaultFilter.FarmGroupIds.First());


                Hourglass.StopWait();

                if (e.EntityView.CheckBusinessResult(result))
                {
                    // When consent is true, each returned term name is listed on its own "- "
                    // line, with a blank line before and after the list, inside the confirmation
                    // message.
                    if (e.EntityView.CurrentItems.CurrentItem.CollabPlatform.UpdatingEntity.Consent)
                    {
                        // Affichage de la modale indiquant que des nouvelles conditions générales ont été acceptées et validées par l'utilisateur (celui qui est connecté)
                        StringBuilder message = new StringBuilder();
                        message.AppendLine();
                        foreach (string termName in result.Value)
                            message.AppendLine("- " + termName);
                        message.AppendLine();
                        DialogBox.ShowMessage("Core.Parcels.Plot.InputSpecification.Message.SubscriptionConsentMessage", MessageBoxButton.OK, message.ToString());
                    }


                    // sauvegarde de la fiche s'il y a des données modifiées
                    if (e.EntityView.Manager.SaveExecutedDefault(e.EntityView))
                    {
                        if (e.EntityView.CurrentItems.CurrentItem.CollabPlatform.GeofolinkDiagRightType == RightType.Creation
                            && e.EntityView.CurrentItems.CurrentItem.CollabPlatform.UpdatingEntity.Consent)
                        {
                            e.EntityView.CheckBusinessResult(TaskPVLauncherManager.ExecuteTaskPV(TaskPVRule.GeofolinkDiagId, null));
                        }
                    }
                }
                else
                {
                    // When the service fails, CancelEdit is called on the platform data, reverting
                    // its edits.
                    e.EntityView.CurrentItems.CurrentItem.CollabPlatform.CancelEdit();
                }
            }
        }
        #endregion

        #region FertiCeilingCropGroup

        /// <summary>
        /// True only when IsCropCeiling equals 1. A missing item, a missing ceiling, a null value
        /// or any other number gives false.
        /// </summary>
        [Lanlavik.Data.DependOnAttribute("CurrentItems.CurrentItem.FertiCeiling.IsCropCeiling")]
        public bool CanUserAddFertiCeilingCrop
        {
            get
            {
                if (CurrentItems.CurrentItem != null && CurrentItems.CurrentItem.FertiCeiling != null)
                {
                    if (CurrentItems.CurrentItem.FertiCeiling.IsCropCeiling.HasValue)
                        return CurrentItems.CurrentItem.FertiCeiling.IsCropCeiling.Value == 1; // IsCropCeiling = 1
                    else
                        return false;
                }
                else
                    return false;
            }
        }

        /// <summary>
        /// Follows the same test as CanUserAddFertiCeilingCrop: Creation when IsCropCeiling equals
        /// 1, otherwise NoRight.
        /// </summary>
        [Lanlavik.Data.DependOnAttribute("CurrentItems.CurrentItem.FertiCeiling.IsCropCeiling")]
        public RightType CropGroupNavigatorRightType
        {
            get
            {
                if (CurrentItems.CurrentItem != null && CurrentItems.CurrentItem.FertiCeiling != null)
                {
                    if (CurrentItems.CurrentItem.FertiCeiling.IsCropCeiling.HasValue)
                    {
                        if (CurrentItems.CurrentItem.FertiCeiling.IsCropCeiling.Value == 1) // IsCropCeiling = 1
                            return RightType.Creation;
                    }
                }
                return RightType.NoRight;
            }
        }

        public static readonly ViewCommandProperty<InputSpecificationModule> SelectCropIdsCommandProperty =
           new ViewCommandProperty<InputSpecificationModule>("SelectCropIdsCommand", SelectCropIdsCommandProperty_Execute);

        /// <summary>
        /// Gets the SelectCropIds ViewCommand property.
        /// </summary>
        public ViewCommand SelectCropIdsCommand
        {
            get { return GetValue(SelectCropIdsCommandProperty); }
        }

        /// <summary>
        /// Opens the multi-select crop modal for the current ceiling crop group. Its crops are
        /// preselected, and crops of other groups are hidden by InitializeLookupCropSelector.
        /// </summary>
        private static void SelectCropIdsCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputSpecificationModule> e)
        {
            LookupHelper lookupHelper = LookupHelper.CreateHelper(e.EntityView);
            lookupHelper.KindId = "LookupCropModal";
            lookupHelper.IsMultiSelection = true;
            if (e.EntityView.CurrentItems.CurrentItem.FertiCeiling.FertiCeilingCropGroups.CurrentItem.CropIds != null)
            {
                lookupHelper.SelectedKeys = e.EntityView.CurrentItems.CurrentItem.FertiCeiling.FertiCeilingCropGroups.CurrentItem.CropIds.ToList();
            }

            LookupCropModule.LookupEvents[lookupHelper].Initialize += e.EntityView.InitializeLookupCropSelector;

            if (lookupHelper.ShowDialog() == DialogResult.OK)
            {
                // Confirming with nothing selected clears both the group's crop ids and its name.
                if (lookupHelper.SelectedKeys.Count == 0)
                {
                    e.EntityView.CurrentItems.CurrentItem.FertiCeiling.FertiCeilingCropGroups.CurrentItem.CropIds = null;
                    e.EntityView.CurrentItems.CurrentItem.FertiCeiling.FertiCeilingCropGroups.CurrentItem.Name = null;
                }
                else
                {
                    List<Guid> cropIds = new List<Guid>(lookupHelper.SelectedKeys.Count);
                    var sb = new StringBuilder();

                    // Each crop name is read from the module's crop data provider. The names are
                    // joined with ';' in selection order and cut to
                    // FertiCeilingCropGroupNameMaxLength, as in ComputeActiveSubstanceNames.
                    foreach (Guid cropId in lookupHelper.SelectedKeys)
                    {
                        cropIds.Add(cropId);

                        if (sb.Length > 0)
                        {
                            sb.Append(';');
                        }

                        var c = e.EntityView.CurrentModule.InstanceFor(LookupCropDataProvider.Description).GetEntity(cropId);
                        sb.Append(c.Name);
                    }

                    e.EntityView.CurrentItems.CurrentItem.FertiCeiling.FertiCeilingCropGroups.CurrentItem.BeginEdit();
                    e.EntityView.CurrentItems.CurrentItem.FertiCeiling.FertiCeilingCropGroups.CurrentItem.CropIds = cropIds;
                    e.EntityView.CurrentItems.CurrentItem.FertiCeiling.FertiCeilingCropGroups.CurrentItem.Name = sb.ToString().Substring(0, Math.Min(sb.Length, FertiCeilingCropGroupNameMaxLength));
                }
            }

            // The initializer is detached after the dialog closes, so it does not run for later
            // crop lookups.
            LookupCropModule.LookupEvents[lookupHelper].Initialize -= e.EntityView.InitializeLookupCropSelector;
        }

        /// <summary>
        /// Hides every crop that belongs to another crop group, so one crop ends up in at most one
        /// group of the ceiling. The current group's crops are preselected.
        /// </summary>
        private void InitializeLookupCropSelector(object sender, InitializeLookupModuleEventArgs<LookupCropFilter> e)
        {
            e.Params.CropInfoLevels = LookupCropInfoLevels.All;
            e.Params.DataKinds = DataKinds.User;
            e.Params.LoadingLevel = LoadingLevel.Complete;

            e.Params.NotDisplayedCropIds = new List<Guid>();
            if (CurrentItems.CurrentItem.FertiCeiling.FertiCeilingCropGroups.CurrentItem.CropIds != null)
            {
                e.Params.SelectedKeys = new HashSet<Guid>(CurrentItems.CurrentItem.FertiCeiling.FertiCeilingCropGroups.CurrentItem.CropIds);
            }

            foreach (FertiCeilingCropGroupView item in CurrentItems.CurrentItem.FertiCeiling.FertiCeilingCropGroups)
            {
                if (item != CurrentItems.CurrentItem.FertiCeiling.FertiCeilingCropGroups.CurrentItem && item.CropIds != null)
                {
                    foreach (Guid cropid in item.CropIds)
                    {
                        e.Params.NotDisplayedCropIds.Add(cropid);
                    }
                }
            }
        }

        #endregion

        #region DependOn specification fertilizing

        /// <summary>
        /// Every change to the crop-ceiling switch clears the crop groups.
        /// </summary>
        private void IsCropCeilingProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<FertiCeiling, FertiCeilingView, int?> e)
        {
            e.EntityView.FertiCeilingCropGroups.Clear();

            // A null value or 0 puts back one default group and refreshes its right types. Any
            // other value, such as 1, leaves the list empty so the user can add groups.
            if (!e.CurrentValue.HasValue || e.CurrentValue.Value == 0)
            {
                e.EntityView.FertiCeilingCropGroups.AddEntity(FertiCeilingRule.CreateDefaultFertiCeilingCropGroup());
                foreach (FertiCeilingCropGroupView fertiCeiling in e.EntityView.FertiCeilingCropGroups)
                {
                    fertiCeiling.UpdateRightTypes();
                }
            }
        }

        #endregion

        #region LookupInitializing

        /// <summary>
        /// Queues the calculation-mode list and then loads every queued request in one LoadEntities
        /// call. The calculation modes are always queued.
        /// </summary>
        private BusinessResult InitializeLookups(SpecificationCollection specifications)
        {
            ParameterHelper.CheckNullParameter(specifications, nameof(specifications));
            FertiCeilingCollection fertiCeilings = new FertiCeilingCollection();
            LoadingListManager manager = new LoadingListManager(this);
            LookupFertiCeilingCalculModeFilter calculModeFilter = new LookupFertiCeilingCalculModeFilter { LoadingLevel = LoadingLevel.Complete };
            manager.GetEntities(calculModeFilter);

            // Only ceilings whose calculation mode is not 0 have their crop ids loaded. Every
            // specification must have a FertiCeiling here, which LoadData ensures.
            foreach (Specification specification in specifications)
            {
                if (specification.FertiCeiling.FertiCeilingCalculModeId != 0)
                {
                    fertiCeilings.Add(specification.FertiCeiling);
                }
            }

            // Collects the crop ids of every group, skipping groups or lists that are null.
            // Example: groups {A,B} and {B,C} give {A,B,C}.
            var cropids =
                new HashSet<Guid>(fertiCeilings.Where(item => item.FertiCeilingCropGroups != null).SelectMany(item => item.FertiCeilingCropGroups).Where(item => item.CropIds != null).SelectMany(item => item.CropIds).Distinct());

            // The crop query is queued only when at least one id was found.
            if (cropids.Count > 0)
            {
                LookupCropFilter fertiCeilingCropGroupFilter = new LookupCropFilter() { LoadingLevel = LoadingLevel.PK_Complete, IdsToLoad = cropids, DataKinds = DataKinds.User, CropInfoLevels = LookupCropInfoLevels.All };
                manager.GetEntities(fertiCeilingCropGroupFilter);
            }

            return manager.LoadEntities();
        }

        #endregion

        #region CropFooter

        public static readonly ViewCommandProperty<InputSpecificationModule> ShowCropLookupCommandProperty =
           new ViewCommandProperty<InputSpecificationModule>("ShowCropLookupCommand", ShowCropLookupCommandProperty_Execute);

        /// <summary>
        /// Gets the ShowCropLookup ViewCommand property.
        /// </summary>
        public ViewCommand ShowCropLookupCommand
        {
            get { return GetValue(ShowCropLookupCommandProperty); }
        }

        /// <summary>
        /// Does nothing when there is no current specification; otherwise it delegates to the
        /// instance method.
        /// </summary>
        private static void ShowCropLookupCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputSpecificationModule> e)
        {
            if (e.EntityView.CurrentItems == null || e.EntityView.CurrentItems.CurrentItem == null)
                return;

            e.EntityView.ShowCropLookupCommand_Execute();
        }

        /// <summary>
        /// Opens the crop selector with the current exclusions preselected, then applies the
        /// differences to the exclusion rows. Empty ids are left out of the previous set.
        /// </summary>
        private void ShowCropLookupCommand_Execute()
        {
            var previousCropIds =
                new HashSet<Guid>(CurrentItems.CurrentItem.ExcludedCrops.Where(item => item.Id != Guid.Empty).Select(excludedCrop => excludedCrop.Id));

            var curCropIds = OpenCropLookup(previousCropIds, InputSpecificationModule_InitializeExcludedCropSelector);

            UpdateExcludedCrops(CurrentItems.CurrentItem, previousCropIds, curCropIds);
        }

        /// <summary>
        /// Adds rows for newly selected crops and removes rows whose crop is no longer selected.
        /// Equal sets change nothing.
        /// </summary>
        private static void UpdateExcludedCrops(SpecificationView specification, HashSet<Guid> previousCropIds, HashSet<Guid> curCropIds)
        {
            if (curCropIds.SetEquals(previousCropIds))
                return;

            // Each new crop gets a new row, and its id is set inside a BeginEdit/EndEdit pair.
            // Example: previous {A,B} and current {B,C} add C.
            foreach (var cropId in curCropIds.Where(item => previousCropIds.All(item2 => item != item2)))
            {
                specification.ExcludedCrops.Add();
                specification.ExcludedCrops.CurrentItem.BeginEdit();
                specification.ExcludedCrops.CurrentItem.Id = cropId;
                specification.ExcludedCrops.CurrentItem.EndEdit();
            }

            // In the same example, A's row is removed. Rows with an empty id are removed too,
            // unless the empty id was selected. The ToList keeps the collection from changing
            // while it is being enumerated.
            var deletedCrops = specification.ExcludedCrops.Where(item => curCropIds.All(item2 => item.Id != item2)).ToList();
            foreach (var deletedCrop in deletedCrops)
            {
                specification.ExcludedCrops.Remove(deletedCrop);
            }
        }

        /// <summary>
        /// Opens the crop modal with the given ids preselected, runs the given initializer for its
        /// lookup, and returns the selection as a set.
        /// </summary>
        private HashSet<Guid> OpenCropLookup(HashSet<Guid> selectedIds, Action<InitializeLookupModuleEventArgs<LookupCropFilter>> initializeDelegate)
        {
            LookupHelper lookupHelper = LookupHelper.CreateHelper(this);
            lookupHelper.KindId = "LookupCropModal";
            lookupHelper.IsMultiSelection = true;
            lookupHelper.SelectedKeys = selectedIds.ToList();

            // The Action is wrapped in an event handler held in a variable, so the same delegate
            // instance can be detached later.
            EventHandler<InitializeLookupModuleEventArgs<LookupCropFilter>> initializehandler = delegate (object s, InitializeLookupModuleEventArgs<LookupCropFilter> e)
            {
                initializeDelegate(e);
            };

            LookupCropModule.LookupEvents[lookupHelper].Initialize += initializehandler;

            lookupHelper.Show();

            // Detached right after Show returns, so the initializer only serves this lookup.
            LookupCropModule.LookupEvents[lookupHelper].Initialize -= initializehandler;

            // The selected keys are copied into a new set. The caller compares this set with the
            // previous ids.
            return new HashSet<Guid>((List<Guid>)lookupHelper.SelectedKeys);
        }
        #endregion

        #region AssociateFarmSpecifications

        public static readonly
            ViewCommandProperty<InputSpecificationModule> OpenAssociateFarmSpecificationFormCommandProperty =
           new ViewCommandProperty<InputSpecificationModule>("OpenAssociateFarmSpecificationFormCommand", OpenAssociateFarmSpecificationFormCommand_Execute, OpenAssociateFarmSpecificationFormCommand_CanExecute);

        public ViewCommand OpenAssociateFarmSpecificationFormCommand
        {
            get { return GetValue(OpenAssociateFarmSpecificationFormCommandProperty); }
        }

        /// <summary>
        /// Always executable; nothing about the current selection is checked.
        /// </summary>
        private static void OpenAssociateFarmSpecificationFormCommand_CanExecute(object sender, ViewCommandCanExecuteEventArgs<InputSpecificationModule> e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Opens the farm association form for the selected specifications, using the harvest year
        /// and farms of the global default filter. The form is disposed when it closes.
        /// </summary>
        private static void OpenAssociateFarmSpecificationFormCommand_Execute(
            object sender,
            ViewCommandExecutedEventArgs<InputSpecificationModule> e)
        {
            using (AssociateFarmSpecificationForm form = new AssociateFarmSpecificationForm())
            {
                var defaultSettings = new AssociateFarmSpecificationSettings();
                defaultSettings.HarvestYearId = PVContextManager.DefaultFilterSettings.HarvestYearId;
                defaultSettings.FarmIds = PVContextManager.DefaultFilterSettings.FarmIds;
                defaultSettings.SpecificationIds = e.EntityView.CurrentItems.SelectedItems.Select(item => item.Id).ToList();
                // Those specifications are loaded by id into the form module's lookup provider
                // before the form loads its data. Failures are shown on this module.
                LookupSpecificationDataProvider provider = form.Module.InstanceFor(LookupSpecificationDataProvider.Description);

                LookupSpecificationFilter lookupSpecificationFilter = new LookupSpecificationFilter()
                { FarmIds = defaultSettings.FarmIds };
                lookupSpecificationFilter.LoadingLevel = LoadingLevel.PK_Complete;
                lookupSpecificationFilter.IdsToLoad = new HashSet<Guid>(defaultSettings.SpecificationIds);
                BusinessResult<IEnumerable<LookupSpecification>> result = provider.GetEntities(lookupSpecificationFilter);
                e.EntityView.CheckBusinessResult(result);
                form.Module.LoadData(defaultSettings);
                form.ShowDialog(DialogHostButton.Ok | DialogHostButton.Cancel);
            }
        }
        #endregion
    }
}
