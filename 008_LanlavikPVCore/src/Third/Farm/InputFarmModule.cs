/*
 * Drives the farm input screen: it computes the right types and visibilities that show, hide or
 * disable parts of the screen, and it holds the command handlers that edit the current farm. Most
 * right values come from FunctionManager.Instance function rights, the solution's customer kind or
 * country, exchange settings, or the current organism mobility mode. The filter state is read
 * through the FarmBusinessFilterModule that backs BusinessFilterModule. The static command
 * handlers get the module from e.EntityView and work on CurrentItems.CurrentItem, the farm being
 * edited. The lookup handlers follow one order: snapshot the current ids, open a multi-selection
 * lookup, then add and remove rows so the farm's list matches the lookup's selected keys.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Rights;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Third.CompanyLabor;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Core.Mobility;
using Lanlavik.PV.Core.Mileos;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Third.CompanyLabor;
using Lanlavik.PV.Core.Third.Farm.InputFarm;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Rights;
using System.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Third.Farm
{
    /// <summary>
    /// Represents the module to manage the farm view.
    /// </summary>
    public partial class InputFarmModule : InputThirdModule<Common.Third.Farm.Farm, InputFarm.FarmView, FarmDeleteManager, Guid>, IFarmsInfo
    {
        #region Private fields

        private FarmGroup farmGroup;
        private bool replaceCurrentFarmer;
        private Guid _mergeFarmGroupDestinationId;

        private Core.Mileos.MileosUIHelper _mileosUIHelper;

        /// <summary>
        /// Keyed by Guid; each value is a HashSet, so a Guid appears at most once under a given
        /// key.
        /// </summary>
        private Dictionary<Guid, HashSet<Guid>> _firstLoadFarmerIdsByFarmId;
        private LookupCompanyLaborDataProvider _lookupCompanyLaborDataProvider;
        private LookupHarvestYearDataProvider _lookupHarvestYearDataProvider;
        private bool _isFilterLoaded;

        #endregion

        #region CompanyRightType property

        /// <summary>
        /// Setter CompanyRightType to FarmWizard
        /// </summary>
        public RightType CompanyRightType
        {
            get
            {
                // Any right on "CompanyMaster" other than none gives Browse, so this getter never
                // returns Disabled.
                if (FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "CompanyMaster"))
                {
                    return RightType.Hidden;
                }
                else
                {
                    return RightType.Browse;
                }
            }
        }
        #endregion

        #region InputRightId

        /// <summary>
        /// Gets the id of right on the module
        /// </summary>
        protected override string InputRightId
        {
            // The same function id "20" is also checked for creation or modification rights by
            // AddFarmInFarmGroupOverrideRightType, MergeFarmGroupRightType and
            // EnvironmentalCertificationRightType.
            get { return "20"; }
        }
        #endregion

        #region FarmFilter

        /// <summary>
        /// Gets or sets the FarmFilterModule in FarmModuleManger 
        /// </summary>
        public FarmFilter FarmFilter
        {
            // Both accessors cast with 'as', so they need BusinessFilterModule to be a
            // FarmBusinessFilterModule; any other type gives null, and the member access then
            // throws a NullReferenceException.
            get { return (BusinessFilterModule as FarmBusinessFilterModule).CurrentEntity; }
            set { (BusinessFilterModule as FarmBusinessFilterModule).CurrentEntity = value; }
        }

        #endregion

        #region InitializeFarmGroup

        /// <summary>
        /// Allows to initialize a module with a group of farms
        /// </summary>
        public FarmGroup InitializeFarmGroup { get; set; }
        #endregion

        #region IsDomainInitializing

        /// <summary>
        /// Boolean to know when domain is initializing
        /// </summary>
        public bool IsDomainInitializing { get; set; }
        #endregion

        #region PlotOverrideRightType

        /// <summary>
        /// The plot right is done only if the farm card override right type is browse
        /// </summary>
        public RightType PlotOverrideRightType
        {
            get
            {
                // The null-conditional call makes a missing function "54" compare as null, which
                // is not Browse, so the result is Hidden. A Disabled right also maps to Hidden.
                return FunctionManager.Instance.GetFunction("54")?.RightType == RightType.Browse ? RightType.Browse : RightType.Hidden;
            }
        }
        #endregion

        #region WizardImportOverrideRightType

        /// <summary>
        /// The wizard import right is done only if the identification override right type is exist
        /// </summary>
        public RightType WizardImportOverrideRightType
        {
            get
            {
                // Any right type other than Hidden on function "10142", Disabled included, is
                // widened to Browse. A missing function gives Hidden.
                return FunctionManager.Instance.GetFunction("10142") != null && FunctionManager.Instance.GetFunction("10142").RightType != RightType.Hidden ? RightType.Browse : RightType.Hidden;
            }
        }
        #endregion

        #region WizardExportOverrideRightType

        /// <summary>
        /// The wizard export right is done only if both exchange tools right types are browse
        /// </summary>
        public static RightType WizardExportOverrideRightType
        {
            get
            {
                // Both functions "114" and "138" must exist and be exactly Browse; if either is
                // missing, Hidden, Disabled or anything else, the result is Hidden.
                return FunctionManager.Instance.GetFunction("114") != null && FunctionManager.Instance.GetFunction("114").RightType == RightType.Browse && FunctionManager.Instance.GetFunction("138") != null && FunctionManager.Instance.GetFunction("138").RightType == RightType.Browse ? RightType.Browse : RightType.Hidden;
            }
        }
        #endregion

        #region PaperOptionFarmStarOverrideRightType

        /// <summary>
        /// The paper option farmStar combo box right type is visible or hidden depending on is farmstar
        /// </summary>
        public static RightType PaperOptionFarmStarOverrideRightType
        {
            get
            {
                // Only an IsFarmstar value of exactly 1 shows the combo box. Zero or any other
                // number hides it.
                return Core.Settings.SettingsManager.GetSettings<ExchangeExportSettings>().IsFarmstar == 1 ? RightType.Browse : RightType.Hidden;
            }
        }
        #endregion

        #region FarmGroupNameOverrideRightType

        /// <summary>
        /// Provides a right type when the current selected farm is not alone
        /// in his group, changes the given id farm right type.
        /// Needed to avoid changing another farm of the group.
        /// </summary>
        [DependOn("CurrentItems[AnyItems].IsSelected")]
        public RightType FarmGroupNameOverrideRightType
        {
            get
            {
                // Hidden unless a current farm exists and function "128" is exactly Browse. The
                // DependOn attribute re-raises this property whenever an item's IsSelected
                // changes.
                if (CurrentItems.CurrentItem != null && FunctionManager.Instance.GetFunction("128") != null && FunctionManager.Instance.GetFunction("128").RightType == RightType.Browse)
                {
                    // Counts the loaded farms in CurrentItems that share the current farm's
                    // FarmGroupId. The current farm is always one of them, so a count of 1 means
                    // it is alone in its group and gets Disabled. With two farms in the group the
                    // result is Browse.
                    if (CurrentItems.Where(farm => farm.Description.FarmGroupId == CurrentItems.CurrentItem.Description.FarmGroupId).Select(farm=>farm.Id).ToList().Count == 1)
                    {
                        return RightType.Disabled;
                    }
                    else { return RightType.Browse; }
                }
                return RightType.Hidden;
            }
        }
        #endregion

        #region AddFarmInFarmGroupOverrideRightType

        /// <summary>
        /// Gets a value indicating whether the user with the given profile can create a new farm
        /// or link to an unused farmKey
        /// </summary>
        public RightType AddFarmInFarmGroupOverrideRightType
        {
            get
            {
                // All four checks must pass for Browse: an Organisme solution, an Administratif
                // user, Browse on function "19", and creation right on function "20". Each
                // GetFunction result is tested for null before its RightType is read.
                var userKind = FunctionManagerClientHelper.GetUserKind(Lanlavik.Windows.Rights.FunctionManager.Instance);

                if (FunctionManagerClientHelper.GetSolutionCustomerKind() == CustomerKind.Organisme && userKind == UserKind.Administratif &&
                    (FunctionManager.Instance.GetFunction("19") != null && FunctionManager.Instance.GetFunction("19").RightType == RightType.Browse) &&
                    (FunctionManager.Instance.GetFunction("20") != null && FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "20")))
                {
                    return RightType.Browse;
                }
                return RightType.Hidden;
            }
        }
        #endregion

        /// <summary>
        /// Gets the right type for the farmer tab item.
        /// </summary>
        [DependOn("CurrentItems.CurrentPosition")]
        [DependOn("CurrentItems.CurrentItem.ThirdDescription.Name")]
        [DependOn("CurrentItems.CurrentItem.ThirdDescription.PostalAddress.City")]
        [DependOn("CurrentItems.CurrentItem.CuadernoInfo.AutonomousCommunityId")]
        public RightType FarmerTabItemRightType
        {
            get
            {
                // The initializing flag wins over every other check. After that, the tab is
                // Disabled while the farm has no Name or City, and also when creation right on
                // "303" is held but AutonomousCommunityId has no value. For example, Name "A" with
                // an empty City gives Disabled.
                if (this.IsDomainInitializing)
                    return RightType.Hidden;

                //Disable farmer tab item creation when CurrentItem is null or name or city aren't completed or Identification third right registered require province
                if (CurrentItems.CurrentItem == null || string.IsNullOrEmpty(CurrentItems.CurrentItem.ThirdDescription.Name) || string.IsNullOrEmpty(CurrentItems.CurrentItem.ThirdDescription.PostalAddress.City) ||
                    (FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "303") && !CurrentItems.CurrentItem.CuadernoInfo.AutonomousCommunityId.HasValue))
                    return RightType.Disabled;
                else
                    return RightType.Browse;
            }
        }

        /// <summary>
        /// Gets the right type for the second tab item.
        /// </summary>
        [DependOn("CurrentItems.CurrentPosition")]
        [DependOn("CurrentItems.CurrentItem.ThirdDescription.Name")]
        [DependOn("CurrentItems.CurrentItem.ThirdDescription.PostalAddress.City")]
        public RightType ThirdKindsTabItemRightType
        {
            // Same name and city rule as the farmer tab, without the initializing flag or the
            // autonomous community check. The DependOn attributes re-evaluate it when the
            // position, the name or the city changes.
            get
            {
                //Disable secondTab item creation when CurrentItem is null or name or city aren't completed
                if (CurrentItems.CurrentItem == null || string.IsNullOrEmpty(CurrentItems.CurrentItem.ThirdDescription.Name) || string.IsNullOrEmpty(CurrentItems.CurrentItem.ThirdDescription.PostalAddress.City))
                    return RightType.Disabled;
                else
                    return RightType.Browse;
            }
        }

        #region HasBusinessFilterApplied

        /// <summary>
        /// Determines when an business filter has been applied
        /// </summary>
        public override bool HasBusinessFilterApplied
        {
            get
            {
                // Derived only from the current filter entity, and it ignores the base value.
                // Example: Name "", Code null and an empty CityIds list give false; one city id
                // alone gives true. A null FarmFilterSettings or null CityIds counts as no city
                // filter.
                if ((this.FarmFilter.FarmFilterSettings != null && this.FarmFilter.FarmFilterSettings.CityIds != null && this.FarmFilter.FarmFilterSettings.CityIds.Any())||
                    !String.IsNullOrEmpty(this.FarmFilter.Name)||!String.IsNullOrEmpty(this.FarmFilter.Code))
                    return true;
                return false;
            }
            set
            {
                // Writes only reach the base property. The getter above keeps computing its result
                // from the filter, so a value set here is not what this getter returns.
                base.HasBusinessFilterApplied = value;
            }
        }
        #endregion
        #region INSEECityLabelRightType

        /// <summary>
        /// Gets INSEECityLabelRightType, shown only for a French solution.
        /// </summary>
        public static RightType INSEECityLabelRightType
        {
            get
            {
                // Plain ordinal string comparison, so only the exact code "FR" shows the label.
                if (FunctionManagerClientHelper.GetSolutionCountryCode() == "FR")
                {
                    return RightType.Browse;
                }
                return RightType.Hidden;
            }
        }
        #endregion

        #region MergeFarmGroupRightType

        /// <summary>
        /// Gets MergeFarmGroupRightType.
        /// </summary>
        public static RightType MergeFarmGroupRightType
        {
            get
            {
                // All five conditions must hold for Browse. The user must be admin, and function
                // "20" must be Browse and also pass the creation check. Functions "19" and "127"
                // only need to be something other than Hidden.
                if (FunctionManager.Instance.GetFunction("19").RightType != RightType.Hidden &&
                    FunctionManager.Instance.GetFunction("20").RightType == RightType.Browse &&
                    FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "20") &&
                    FunctionManager.Instance.GetFunction("127").RightType != RightType.Hidden &&
                    FunctionManagerClientHelper.GetIsUserAdmin(FunctionManager.Instance))

                {
                    return RightType.Browse;
                }
                else

                {
                    return RightType.Hidden;
                }
            }
        }
        #endregion

        #region MergeFarmGroupDestinationId

        /// <summary>
        /// Gets or sets MergeFarmGroupDestinationId.
        /// </summary>
        public Guid MergeFarmGroupDestinationId
        {
            get
            {
                // Plain backing field with no validation; Guid.Empty is stored like any other
                // value.
                return this._mergeFarmGroupDestinationId;
            }
            set
            {
                this._mergeFarmGroupDestinationId = value;
            }
        }
        #endregion

        #region WorkProviderKindRightType

        /// <summary>
        /// Gets WorkProviderKindRightType.
        /// </summary>
        public static RightType WorkProviderKindRightType
        {
            get
            {
                // Fixed value that no right or setting changes. The same holds for
                // IsEffluentProducerReceiverRightType.
                return RightType.Browse;
            }
        }
        #endregion

        #region IsEffluentProducerReceiverRightType

        /// <summary>
        /// Gets IsEffluentProducerReceiverRightType.
        /// </summary>
        public static RightType IsEffluentProducerReceiverRightType
        {
            get
            {
                return RightType.Browse;
            }
        }
        #endregion

        #region ThirdAndCompanyThirdKindsVisibility

        /// <summary>
        /// Gets ThirdKindsVisibility.
        /// </summary>
        public static Visibility ThirdAndCompanyThirdKindsVisibility
        {
            get
            {
                // Fixed values. The third and company kind list and the table rows are always
                // collapsed, while FarmThirdKindsVisibility is always visible.
                return Visibility.Collapsed;
            }
        }
        #endregion

        #region FarmThirdKindsVisibility

        /// <summary>
        /// Gets FarmThirdKindsVisibility.
        /// </summary>
        public static Visibility FarmThirdKindsVisibility
        {
            get
            {
                return Visibility.Visible;
            }
        }
        #endregion

        #region TableRowsVisibility

        /// <summary>
        /// Gets TableRowsVisibility.
        /// </summary>
        public static Visibility TableRowsVisibility
        {
            get
            {
                return Visibility.Collapsed;
            }
        }
        #endregion

        #region PurchaseFarmRightType

        /// <summary>
        /// Gets PurchaseFarmRightType.
        /// </summary>
        public static RightType PurchaseFarmRightType
        {
            get
            {
                // Functions "19", "150" and "283" must all be non-Hidden before the mobility mode
                // is checked. In ExternalMultisitesMobile mode the purchase is then shown but
                // Disabled; in every other mode it is Browse.
                if (FunctionManager.Instance.GetFunction("19").RightType != RightType.Hidden &&
                    FunctionManager.Instance.GetFunction("150").RightType != RightType.Hidden &&
                    FunctionManager.Instance.GetFunction("283").RightType != RightType.Hidden)
                    if (OrganismMobilityModeManager.CurrentMode == OrganismMobilityMode.ExternalMultisitesMobile)
                    {
                        return RightType.Disabled;
                    }
                    else
                    {
                        return RightType.Browse;
                    }
                else
                {
                    return RightType.Hidden;
                }
            }
        }
        #endregion

        #region SyncBasketRightType

        /// <summary>
        /// Gets SyncBasketRightType.
        /// </summary>
        public static RightType SyncBasketRightType
        {
            get
            {
                // Only the InternalMultisitesMobile mode shows the sync basket; every other mode
                // hides it.
                if (OrganismMobilityModeManager.CurrentMode == OrganismMobilityMode.InternalMultisitesMobile)
                {
                    return RightType.Browse;
                }
                else
                {
                    return RightType.Hidden;
                }
            }
        }
        #endregion

        #region FarmBenefitTabItemRightType

        /// <summary>
        /// Gets FarmBenefitTabItemRightType.
        /// </summary>
        public static RightType FarmBenefitTabItemRightType
        {
            get
            {
                // Needs an Organisme solution that is not an external organisme, and a right on
                // function "241" other than none.
                if (FunctionManagerClientHelper.GetSolutionCustomerKind() == CustomerKind.Organisme &&
                    !FunctionManagerClientHelper.IsExternalOrganisme(FunctionManager.Instance) &&
                    !FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "241"))
                {
                    return RightType.Browse;
                }
                else
                {
                    return RightType.Hidden;
                }
            }
        }
        #endregion

        #region OADTabRightType

        public static RightType OADTabRightType
        {
            get
            {
                // The reverse of the sync basket rule: this tab is hidden only in
                // ExternalMultisitesMobile mode.
                if (OrganismMobilityModeManager.CurrentMode == OrganismMobilityMode.ExternalMultisitesMobile)
                {
                    return RightType.Hidden;
                }
                else
                {
                    return RightType.Browse;
                }
            }
        }
        #endregion

        #region EnvironmentalCertificationVisibility

        /// <summary>
        /// Gets EnvironmentalCertificationVisibility.
        /// </summary>
        public static Visibility EnvironmentalCertificationVisibility
        {
            get
            {
                // Uses Visibility.Hidden, not Collapsed, so the hidden element still takes its
                // layout space.
                if (FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "10569"))
                {
                    return Visibility.Hidden;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }
        #endregion

        #region EnvironmentalCertificationRightType

        public static RightType EnvironmentalCertificationRightType
        {
            get
            {
                // Modification or creation right on function "20" gives Browse; any other right
                // only disables the control and never hides it.
                if (FunctionManagerClientHelper.IsRightTypeModification(FunctionManager.Instance, "20") ||
                FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "20"))
                {
                    return RightType.Browse;
                }
                return RightType.Disabled;
            }
        }
        #endregion

        #region Components

        #region ShowFarmLaborLookup

        /// <summary>
        /// Gets the command to show the farmLabor lookup
        /// </summary>
        public ViewCommand ShowFarmLaborLookupCommand
        {
            get
            {
                // Returns the command stored under ShowFarmLaborLookupCommandProperty. The
                // handlers below are static and reach the module only through e.EntityView.
                return GetValue(ShowFarmLaborLookupCommandProperty);
            }
        }

        /// <summary>
        /// Opens the farm labor lookup and then rebuilds the current farm's FarmerIds list so it
        /// matches the keys picked in the lookup.
        /// </summary>
        private static void ShowFarmLaborLookupCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputFarmModule> e)
        {
            //get selected farmers of the current farm :
            if (e.EntityView.CurrentItems != null && e.EntityView.CurrentItems.CurrentItem != null && e.EntityView.CurrentItems.CurrentItem.FarmerIds != null)
            {
                //check if all farmers don't have properties violation
                foreach (FarmerView farmer in e.EntityView.CurrentItems.CurrentItem.FarmerIds)
                {
                    // A single farmer with an Error-level violation stops the whole command before
                    // the lookup opens, so invalid rows are never merged with the new selection.
                    if (farmer.HasPropertiesViolation(BusinessViolationLevel.Error))
                        return;
                }

                //close edition attemp on the current new farmer detail :
                if (e.EntityView.CurrentItems.CurrentItem.FarmerIds.CurrentItem != null && e.EntityView.CurrentItems.CurrentItem.FarmerIds.CurrentItem.IsAdding)
                {
                    // A row still being added with an empty Id is discarded. A row that already
                    // has an Id must validate in the current culture, or the command stops.
                    if (GuidHelper.IsNullOrEmpty(e.EntityView.CurrentItems.CurrentItem.FarmerIds.CurrentItem.Id))
                        e.EntityView.CurrentItems.CurrentItem.FarmerIds.CurrentItem.CancelEdit();
                    else
                        if (!e.EntityView.CurrentItems.CurrentItem.FarmerIds.CurrentItem.Validate(System.Globalization.CultureInfo.CurrentCulture))
                        return;
                }

                //Update the FarmerflowView according of the selected farmers of the farm
                var previousFarmerIds = e.EntityView.CurrentItems.CurrentItem.FarmerIds.Where(p => !p.IsAdding).Select(x => x.Id).ToList<Guid>();

                // previousFarmerIds leaves out rows that are still adding, so the lookup opens
                // preselected with committed farmers only.
                LookupHelper lookupHelper = LookupHelper.CreateHelper(e.EntityView);
                lookupHelper.KindId = "FarmLaborModalLookupKind";
                lookupHelper.IsMultiSelection = true;
                lookupHelper.SelectedKeys = previousFarmerIds;
                // Attached before Show so that the module's InitializeLookupThird handler runs
                // while the lookup is set up; the event is looked up per helper instance.
                LookupThirdModule.LookupEvents[lookupHelper].Initialize += e.EntityView.InitializeLookupThird;
                // SelectedKeys is read as soon as Show returns, so the code relies on Show
                // returning only after the user has made the selection.
                lookupHelper.Show();

                // SequenceEqual compares by order, so the same ids in a new order also enter the
                // update branch. That branch then adds and removes nothing.
                if (!(previousFarmerIds.SequenceEqual(lookupHelper.SelectedKeys.Cast<Guid>().ToList<Guid>())))
                {
                    // Example: previous {A, B} and selected {B, C}. Except yields only C, so one
                    // row is added and its Id is set to C.
                    foreach (Guid entityId in lookupHelper.SelectedKeys.Cast<Guid>().ToList<Guid>().Except(previousFarmerIds))
                    {
                        e.EntityView.CurrentItems.CurrentItem.FarmerIds.Add();
                        e.EntityView.CurrentItems.CurrentItem.FarmerIds.CurrentItem.Id = entityId;
                    }

                    // Commits the last added row. The loop below then removes every row whose Id
                    // is not in the selection, which removes A in the example.
                    if (e.EntityView.CurrentItems.CurrentItem.FarmerIds.CurrentItem != null)
                        e.EntityView.CurrentItems.CurrentItem.FarmerIds.CurrentItem.EndEdit();

                    //Delete unselected freelance
                    foreach (FarmerView freelanceOrSalariedView in e.EntityView.CurrentItems.CurrentItem.FarmerIds.Where(x => !lookupHelper.SelectedKeys.Contains(x.Id)).ToList())
                        e.EntityView.CurrentItems.CurrentItem.FarmerIds.Remove(freelanceOrSalariedView);
                }
            }
        }

        #endregion

        #region ShowMultiSelectionBenefits

        /// <summary>
        /// Gets the command to show the multiselection of benefits
        /// </summary>
        public ViewCommand ShowMultiSelectionFarmBenefitsCommand
        {
            get
            {
                return GetValue(ShowMultiSelectionFarmBenefitsCommandProperty);
            }
        }

        /// <summary>
        /// Opens the benefit lookup for the current farm benefit and syncs its Benefits list with
        /// the chosen benefit kinds.
        /// </summary>
        private static void ShowMultiSelectionFarmBenefitsCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputFarmModule> e)
        {
            if (e.EntityView.CurrentItems != null && e.EntityView.CurrentItems.CurrentItem != null && e.EntityView.CurrentItems.CurrentItem.FarmBenefits != null && e.EntityView.CurrentItems.CurrentItem.FarmBenefits.CurrentItem != null)
            {
                // This reads FarmBenefits.CurrentItem, which the guard above has already tested
                // for null.
                var benefitViews = e.EntityView.CurrentItems.CurrentItem.FarmBenefits.CurrentItem.Benefits;
                // Only benefits with a BenefitKindId are collected, so rows with no kind are
                // neither preselected nor removed later.
                var benefitIds = new List<int>();

                foreach (var benefitView in benefitViews)
                {
                    if (benefitView.BenefitKindId.HasValue)
                        benefitIds.Add(benefitView.BenefitKindId.Value);
                }

                // The helper is created from e.EntityView.CurrentModule, while the farm labor
                // lookup is created from the module itself.
                LookupHelper lookup = LookupHelper.CreateHelper(e.EntityView.CurrentModule);
                lookup.KindId = "LookupFarmBenefitModal";
                lookup.IsMultiSelection = true;
                lookup.SelectedKeys = benefitIds;

                lookup.Show();

                // Both calls compare against the same snapshot taken before the lookup. Example:
                // current {1, 2} and selected {2, 3}: kind 1 is removed, then a row for kind 3 is
                // added.
                RemoveDeletedBenefitViews(benefitViews, benefitIds, lookup.SelectedKeys.Cast<int>().ToList<int>());
                AddNewBenefitViews(benefitViews, benefitIds, lookup.SelectedKeys.Cast<int>().ToList<int>());
            }
        }

        /// <summary>
        /// Adds one row for each selected kind id that is not among the current ids. Each new row
        /// is left in edit mode after BeginEdit.
        /// </summary>
        internal static void AddNewBenefitViews(ListView<Lanlavik.PV.Core.Third.Farm.InputFarm.BenefitView> benefitViews, IEnumerable<int> currentBenefitIds, List<int> selectedKeys)
        {
            //Create list for new added benefits
            List<int> addedBenefitIds = new List<int>();

            //Parse selected benefits
            foreach (var benefitKindId in selectedKeys)
            {
                //If it's not in the current benefits, then add it and flag it
                if (!currentBenefitIds.Contains(benefitKindId))
                    addedBenefitIds.Add(benefitKindId);
            }

            //Create new benefits
            foreach (var addedBenefitId in addedBenefitIds)
            {
                // A new row is found as the first row whose BenefitKindId equals 0 and is given
                // the selected id. If no row matches, that id is skipped with no error.
                benefitViews.Add();
                var newBenefit = benefitViews.FirstOrDefault(item => item.BenefitKindId == 0);
                if (newBenefit != null)
                {
                    newBenefit.BeginEdit();
                    newBenefit.BenefitKindId = addedBenefitId;
                }
            }


        }

        /// <summary>
        /// Builds the list of current kind ids that are missing from the selection, then removes
        /// the first row matching each one. A kind id that appears twice in currentBenefitIds is
        /// listed twice, so two matching rows are removed.
        /// </summary>
        internal static void RemoveDeletedBenefitViews(ListView<Lanlavik.PV.Core.Third.Farm.InputFarm.BenefitView> benefitViews, IEnumerable<int> currentBenefitIds, List<int> selectedKeys)
        {
            //Create list for deleted benefits
            List<int> deletedBenefitIds = new List<int>();

            //Parse current benefits
            foreach (var benefitKindId in currentBenefitIds)
            {
                //If it's not in the selected benefits, then add it and flag it
                if (!selectedKeys.Contains(benefitKindId))
                    deletedBenefitIds.Add(benefitKindId);
            }

            //Remove deleted benefits
            foreach (var deletedBenefitId in deletedBenefitIds)
                benefitViews.Remove(benefitViews.FirstOrDefault(item => item.BenefitKindId == deletedBenefitId));


        }

        #endregion

        #region OpenPlotFromFarm

        /// <summary>
        /// Gets the command
        /// </summary>
        public ViewCommand OpenPlotFromFarmCommand
        {
            get
            {
                // Returns the command stored under OpenPlotFromFarmCommandProperty; its CanExecute
                // handler requires a current item.
                return GetValue(OpenPlotFromFarmCommandProperty);
            }
        }

        private static void OpenPlotFromFarmCommandProperty_CanExecute(object sender, ViewCommandCanExecuteEventArgs<InputFarmModule> e)
        {
            e.CanExecute = HasCurrentItem(e);
        }

        private static void OpenPlotFromFarmCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputFarmModule> e)
        {
            // The second argument of InitializeFilter is false here. The form opens only when the
            // resulting filter has at least one farm id.
            var defaultFilter = InitializeFilter(e, false);

            // With an empty FarmIds list nothing happens: the map is not reset and no plot form is
            // shown.
            if (defaultFilter.FarmIds.Count > 0)
            {
                // The map repositioning reset for the current setting mode runs, and its result
                // goes through CheckBusinessResult, before the plot form is shown with the farm
                // filter.
                e.EntityView.CheckBusinessResult(ServiceModel.ServiceProviderHelper<IFormatService>.Instance.ResetMapRepositioning(PVContextManager.CurrentSettingMode));
                UIFormProxy<InputPlotFormProxy>.Instance.Show(defaultFilter);
            }
        }

        #endregion

        #region AddFarmInFarmGroupCommand

        /// <summary>
        /// Gets the command
        /// </summary>
        public ViewCommand AddFarmInFarmGroupCommand
        {
            get
            {
                return GetValue(AddFarmInFarmGroupCommandProperty);
            }
        }

        private static void AddFarmInFarmGroupCommandProperty_CanExecute(object sender, ViewCommandCanExecuteEventArgs<InputFarmModule> e)
        {
            // && binds tighter than ||, so the test is true when exactly one farm is selected and
            // has a non-empty name, or when nothing is selected and a current item exists. Two
            // selected farms fail both branches.
            if ((e.EntityView.CurrentItems.SelectedItems.Count == 1 && !(string.IsNullOrEmpty(e.EntityView.CurrentItems.SelectedItems.First().ThirdDescription.Name)) ||
                e.EntityView.CurrentItems.SelectedItems.Count == 0 && e.EntityView.CurrentItems.CurrentItem != null))
            {
                // Only the true case is set here; when the test fails, CanExecute is left as it
                // was.
                e.CanExecute = true;
            }
        }
        #endregion

        #endregion
    }
}
