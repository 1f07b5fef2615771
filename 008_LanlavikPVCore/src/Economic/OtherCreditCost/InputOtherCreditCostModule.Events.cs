/*
 * Handles the events of the module that enters other credits or costs. The constructor subscribes
 * handlers for lookup set-up, view defaults and validation, support surface changes, saving,
 * delete prompts, list sorting and the external-third footer notifier. LoadData loads the business
 * filter once and fetches the entities through IInputOtherCreditCostService. InitializeLookups
 * then preloads the farm, third, kind and plot lookups those entities refer to, before the list
 * and its amount total are filled. The delete prompt handler stores a message path that
 * Manager_SaveExecuted reuses, so a delete request has to come before the save that performs it.
 * Adding a new item records its farm and economic item, and these are handed to the rule that sets
 * the next new entity's defaults.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Data.Query;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Economic.OtherCreditCost;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Parcel;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Third.ExternalThird;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.Economic.OtherCreditCost.InputOtherCreditCost;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Parcels;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.Third.ExternalThird;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Core.UIManager;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Lookups.Internal;
using Lanlavik.Windows.Rights;

namespace Lanlavik.PV.Core.Economic.OtherCreditCost
{
    /// <summary>
    /// UI module for the input of other credits and costs.
    /// </summary>
    public partial class InputOtherCreditCostModule : PVModule<Common.Economic.OtherCreditCost.OtherCreditCost, OtherCreditCostView>
    {
        /// <summary>
        /// Keeps the third in line with the farm. When a third is set, its farm group is read from
        /// the external-third lookup and compared with the group of the new farm. The third is
        /// cleared if it has no group or if the two groups differ. Example: a third in group A
        /// stays set after a change to a farm in group A, and is cleared after a change to a farm
        /// in group B.
        /// </summary>
        private void FarmIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<Common.Economic.OtherCreditCost.OtherCreditCost, OtherCreditCostView, Guid> e)
        {
            if(!e.EntityView.ThirdId.IsNullOrEmpty())
            {
                var lookupExternalThirdDataProvider = this.InstanceFor<LookupExternalThirdDataProvider>(LookupExternalThirdDataProvider.Description);
                var lookupExternalThird = lookupExternalThirdDataProvider.GetEntity(e.EntityView.ThirdId.Value);
                var farmGroupId = lookupExternalThird.FarmGroupId;
                var newFarmId = e.CurrentValue;

                // A third that has no farm group at all is cleared too, not only one whose group
                // does not match.
                if((!farmGroupId.HasValue) || (farmGroupId.HasValue && farmGroupId.Value != GetFarmGroupId(newFarmId)))
                {
                    e.EntityView.ThirdId = null;
                }
            }
        }

        /// <summary>
        /// Handlers are attached to events reached through type names, such as the view property
        /// descriptors and the LookupEvents tables. Each module that is built therefore adds its
        /// own handlers to those events.
        /// </summary>
        public InputOtherCreditCostModule()
            : base(new UIModuleOption[] { UIListModuleOptions.ItemSaveMode, UIModuleBaseOptions.ValidationScopeStable })
        {
            InitLookupEvents();
            InitViewEvents();

            // Manager events used in order to manage entities.
            this.Manager.SaveExecuted += this.Manager_SaveExecuted;

            // List Item events used in order to manage a single entity item in list.
            CurrentItemsProperty.DeleteRequestMessage += this.CurrentItemsProperty_DeleteRequestMessage;

            // Changes to the list's sort go through InputOtherCreditCostModule_CollectionChanged,
            // which calls AddSort to put back the remembered sort and link OrderDate to InputDate.
            this.CurrentItems.SortDescriptions.CollectionChanged += InputOtherCreditCostModule_CollectionChanged;

            // Notifications from the external-third footer are answered by
            // InputOtherCreditCostModule_Notified, which can lock a farm group or assign a newly
            // added third.
            this.InstanceFor<UINotifier<ExternalThirdFooterNotifierEventArgs>>(Core.Third.ThirdFooterNotifierDescriptions.ExternalThirdFooterNotifierDescription).Notified += InputOtherCreditCostModule_Notified;
            OtherCreditCostView.FarmIdProperty.Changed += FarmIdProperty_Changed;
            CurrentTabControlIndex = 1;
            // OtherCreditCostFilter reads and writes this module's CurrentEntity, so that property
            // can only be used once the module is created here.
            this.BusinessFilterModule = new OtherCreditCostBusinessFilterModule();
            this.BusinessFilterModule.HostModule = this;
        }

        /// <summary>
        /// Answers the footer notifier according to its level. Household only allows the command.
        /// ThirdFarm supplies a locked farm group, taken from the current item's farm or, when it
        /// has none, from the default filter. ExternalPartner loads the newly added third by its id
        /// and assigns it to the current item. Null arguments and level None are ignored.
        /// </summary>
        private void InputOtherCreditCostModule_Notified(object sender, ExternalThirdFooterNotifierEventArgs e)
        {
            if (e != null && e.NotifierLevel !=FooterNotifierLevel.None)
            {
                switch (e.NotifierLevel)
                {
                    case FooterNotifierLevel.Household:
                        {
                            e.CanExecute = true;
                            break;
                        }
                    case FooterNotifierLevel.ThirdFarm:
                        {
                            Guid farmGroupId;
                            // This branch reads CurrentItems.CurrentItem directly, so it expects a
                            // current item to exist.
                            if (CurrentItems.CurrentItem.FarmId.IsNullOrEmpty())
                            {
                                farmGroupId = DefaultFilterSettingsHelper.GetDefaultFarmGroupId(DefaultFilter);
                            }
                            else
                            {
                                farmGroupId = GetFarmGroupId(CurrentItems.CurrentItem.FarmId);
                            }

                            e.FarmGroupId = farmGroupId;
                            e.LockFarmGroup = true;
                            break;
                        }
                    case FooterNotifierLevel.ExternalPartner:
                        {
                            LookupExternalThirdFilter lookupExternalThirdFilter = new LookupExternalThirdFilter();
                            // The just-created third is requested by its id alone, and any errors
                            // are reported through CheckBusinessResult.
                            lookupExternalThirdFilter.IdsToLoad = new HashSet<Guid> { e.AddedEntityId };
                            lookupExternalThirdFilter.LoadingLevel = LoadingLevel.DataSource;
                            var lookupExternalThirdDataProvider = this.InstanceFor<LookupExternalThirdDataProvider>(LookupExternalThirdDataProvider.Description);
                            BusinessResult businessResult;
                            lookupExternalThirdDataProvider.GetEntities(lookupExternalThirdFilter, out businessResult);
                            CheckBusinessResult(businessResult);

                            // The new third is assigned only when loading it produced no
                            // violations. BeginEdit puts the current item into edit mode before
                            // ThirdId is written.
                            if (!businessResult.HasViolations())
                            {
                                CurrentItems.CurrentItem.BeginEdit();
                                CurrentItems.CurrentItem.ThirdId = e.AddedEntityId;
                            }
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Picks the resource path from the category kind: OtherCost uses the cost path and every
        /// other kind uses the credit path. The path is stored in _deleteMessagePath because
        /// Manager_SaveExecuted later passes it to the delete manager. The prompt text itself is
        /// built by OtherCreditCostDeleteManager.
        /// </summary>
        private void CurrentItemsProperty_DeleteRequestMessage(object sender, DeleteRequestMessageEventArgs<OtherCreditCostView> e)
        {
            if (_otherCreditCostCategoryKind == OtherCreditCostCategoryKind.OtherCost)
            {
                _deleteMessagePath = "Core.Economic.OtherCreditCost.OtherCost";
            }
            else
            {
                _deleteMessagePath = "Core.Economic.OtherCreditCost.OtherCredit";
            }

            e.Message = new OtherCreditCostDeleteManager(this, _deleteMessagePath).GetDeleteRequestMessage(false);
        }

        /// <summary>
        /// When DeletedEntities holds anything, this save pass only runs the delete manager, and
        /// the current item is not added or updated. Otherwise only the current item is sent,
        /// wrapped in a one-element collection. Added items go to AddOtherCreditCosts and modified
        /// ones to UpdateOtherCreditCosts. An unchanged item leaves the result as newly created.
        /// </summary>
        private void Manager_SaveExecuted(object sender, ExecutedEventArgs e)
        {
            BusinessResult result = new BusinessResult();

            if (DeletedEntities.Any())
            {
                new OtherCreditCostDeleteManager(this, _deleteMessagePath).TryDeleteEntities(out result);
            }
            else
            {
                if (CurrentItems.CurrentItem.IsAdded)
                {
                    result.Merge(ServiceProviderHelper<IInputOtherCreditCostService>.Instance.AddOtherCreditCosts(new OtherCreditCostCollection() { CurrentItems.CurrentItem.UpdatingEntity }));
                    // The farm and economic item of the item being added are remembered.
                    // OtherCreditCostViewInstance_SetDefaultValues passes them to the rule for the
                    // next new entity.
                    _lastEconomicItemId = CurrentItems.CurrentItem.UpdatingEntity.EconomicItemId;
                    _lastFarmId = CurrentItems.CurrentItem.UpdatingEntity.FarmId;
                }
                else if (CurrentItems.CurrentItem.IsModified)
                {
                    result.Merge(ServiceProviderHelper<IInputOtherCreditCostService>.Instance.UpdateOtherCreditCosts(new OtherCreditCostCollection() { CurrentItems.CurrentItem.UpdatingEntity }));
                }
            }
            
            // The merged result is shown to the user, and its success flag is reported back to the
            // manager that raised SaveExecuted.
            this.CheckBusinessResult(result);
            e.Success = result.IsSuccess;
        }


        #region Initialize
        /// <summary>
        /// Hooks the defaults and validation of the entity view, plus the changing and changed
        /// events of each support's surface.
        /// </summary>
        private void InitViewEvents()
        {
            OtherCreditCostView.OtherCreditCostViewInstance.SetDefaultValues += this.OtherCreditCostViewInstance_SetDefaultValues;
            OtherCreditCostView.OtherCreditCostViewInstance.Validating += this.OtherCreditCostViewInstance_Validating;
            OtherCreditCostSupportView.SurfaceProperty.Changed += SurfaceProperty_Changed;
            OtherCreditCostSupportView.SurfaceProperty.Changing += SurfaceProperty_Changing;
        }

        /// <summary>
        /// Rejects a negative proposed surface by adding a Required violation on Surface and
        /// setting Handled. A null proposal compares false with 0, so it passes, and so does zero.
        /// Zero is handled after the change by SurfaceProperty_Changed.
        /// </summary>
        private void SurfaceProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<Common.Economic.OtherCreditCost.OtherCreditCostSupport, OtherCreditCostSupportView, decimal?> e)
        {
            var surface = e.ProposedValue;
            if (surface < 0)
            {
                e.BusinessResult.EntitiesRef[e.EntityView.Entity].PropertiesRef["Surface"].Violations.Add(BusinessErrorKindsPV.FieldRef.Required, BusinessViolationLevel.Error, "Core.Economic.OtherCreditCost.Message.OtherCreditCostSupportRequiredSurface");
                e.Handled = true;
            }
        }

        /// <summary>
        /// A new surface of zero, on an entity that has a support list, raises a Required violation
        /// on the matching support and returns. The support is found by PlotId in the entity's
        /// list. If no entity support has that PlotId, the index of the view with that PlotId is
        /// used instead. Any other value, or a zero on an entity without a support list,
        /// recalculates the parent's AmountPerSurface. Example: TotalAmount 500 and TotalSurface
        /// 2.5 give 200. A TotalSurface that is null or not positive gives null.
        /// </summary>
        private void SurfaceProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<Common.Economic.OtherCreditCost.OtherCreditCostSupport, OtherCreditCostSupportView, decimal?> e)
        {
            if (e.CurrentValue == 0 && CurrentItems.CurrentItem.Entity.OtherCreditCostSupports != null)
            {
                BusinessResult result = new BusinessResult();

                OtherCreditCostSupport otherCreditCostSupport = CurrentItems.CurrentItem.Entity.OtherCreditCostSupports.Find(item => item.PlotId == e.EntityView.PlotId);
                if (otherCreditCostSupport != null)
                {
                    result.EntitiesRef[CurrentItems.CurrentItem.Entity].PropertiesRef["OtherCreditCostSupports"].EntityChildRef[otherCreditCostSupport].PropertiesRef["Surface"].Violations.Add(BusinessErrorKindsPV.FieldRef.Required, BusinessViolationLevel.Error, "Core.Economic.OtherCreditCost.Message.OtherCreditCostSupportRequiredSurface");
                    CheckBusinessResult(result);
                    return;
                }
                else
                {
                    // Falls back to matching by position: the index of the support view that
                    // carries the plot selects the support at the same index in the entity's list.
                    var otherCreditCostSupportView = CurrentItems.CurrentItem.OtherCreditCostSupports.First(item => item.PlotId == e.EntityView.PlotId);
                    var otherCreditCostSupporIndex = CurrentItems.CurrentItem.OtherCreditCostSupports.IndexOf(otherCreditCostSupportView);
                    if (otherCreditCostSupportView != null && otherCreditCostSupporIndex != -1)
                    {
                        result.EntitiesRef[CurrentItems.CurrentItem.Entity].PropertiesRef["OtherCreditCostSupports"].EntityChildRef[CurrentItems.CurrentItem.Entity.OtherCreditCostSupports[otherCreditCostSupporIndex]].PropertiesRef["Surface"].Violations.Add(BusinessErrorKindsPV.FieldRef.Required, BusinessViolationLevel.Error, "Core.Economic.OtherCreditCost.Message.OtherCreditCostSupportRequiredSurface");
                        CheckBusinessResult(result);
                        return;
                    }
                }
            }
            else
            {
                // The support view's ParentView is the owning OtherCreditCostView, whose totals
                // drive the amount per surface.
                OtherCreditCostView otherCreditCostView = (OtherCreditCostView)e.EntityView.ParentView;
                if (otherCreditCostView.TotalSurface > 0)
                {
                    otherCreditCostView.AmountPerSurface = otherCreditCostView.TotalAmount / otherCreditCostView.TotalSurface;
                }
                else
                {
                    otherCreditCostView.AmountPerSurface = null;
                }
            }
        }

        /// <summary>
        /// Required-field checks are delegated to OtherCreditCostRule on the UpdatingEntity, and
        /// its result is merged into the event's own result.
        /// </summary>
        private void OtherCreditCostViewInstance_Validating(object sender, EntityInstancePropertyValidatingEventArgs<Common.Economic.OtherCreditCost.OtherCreditCost, OtherCreditCostView> e)
        {
            OtherCreditCostRule rule = new OtherCreditCostRule();
            BusinessResult result = rule.CheckRequiredFields(e.EntityView.UpdatingEntity);
            e.BusinessResult.Merge(result);
        }


        /// <summary>
        /// New-entity defaults come from the rule. It is given the farm and economic item of the
        /// last added entity and the default filter. When CheckBusinessResult returns false,
        /// Handled is set on the event.
        /// </summary>
        private void OtherCreditCostViewInstance_SetDefaultValues(object sender, EntityInstancePropertySetDefaultValuesEventArgs<Common.Economic.OtherCreditCost.OtherCreditCost, OtherCreditCostView> e)
        {
            OtherCreditCostRule rule = new OtherCreditCostRule();
            BusinessResult result = rule.InitializeDefaultValues(e.NewEntity, _lastFarmId, _lastEconomicItemId, DefaultFilter);
            if (!CheckBusinessResult(result))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Four methods share the name InputOtherCreditCostModule_Initialize. Each subscription
        /// picks the overload whose filter type matches that lookup's event arguments.
        /// </summary>
        private void InitLookupEvents()
        {
            LookupFarmModule.LookupEvents[OtherCreditCostView.FarmIdProperty].Initialize += InputOtherCreditCostModule_Initialize;
            LookupOtherCreditCostKindModule.LookupEvents[OtherCreditCostView.EconomicItemIdProperty].Initialize += InputOtherCreditCostModule_Initialize;
            LookupExternalThirdModule.LookupEvents[OtherCreditCostView.ThirdIdProperty].Initialize += InputOtherCreditCostModule_Initialize;
            LookupPlotModule.LookupEvents[OtherCreditCostSupportView.PlotIdProperty].Initialize += InputOtherCreditCostModule_Initialize;
        }

        /// <summary>
        /// Sets up the plot lookup. It starts from the default filter's farms and harvest year and
        /// from principal plots. Filter text typed by the user forces a load using that criteria,
        /// and a first initialization loads from the database. When there is a current item, its
        /// farm replaces the default farms. The plots already used by its supports are passed as
        /// AffectedIds, and the current support's plot is passed as CurrentPlotId.
        /// </summary>
        private void InputOtherCreditCostModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupPlotFilter> e)
        {
            e.Params.FarmIds = DefaultFilter.FarmIds;
            e.Params.HarvestYearIds = new List<Guid>(){DefaultFilter.HarvestYearId};
            e.Params.PVPlotKinds = PVPlotKinds.Principal;

            if (PlotSettings.IsUndersownCropsManaged == 1)
            {
                // Each setting equal to 1 adds its kind. Example: both settings at 1 give
                // Principal | UndersownCrop | SecondaryCrop.
                e.Params.PVPlotKinds = e.Params.PVPlotKinds | PVPlotKinds.UndersownCrop;
            }
            if (PlotSettings.IsSecondaryCropsManaged == 1)
            {
                e.Params.PVPlotKinds = e.Params.PVPlotKinds | PVPlotKinds.SecondaryCrop;
            }

            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.Forced;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else
            {
                if (e.CurrentTrigger == InitializeTrigger.Initialization)
                {
                    e.Params.LoadingLevel = LoadingLevel.FromDatabase;
                }
            }

            if (CurrentItems.CurrentItem != null)
            {
                if (CurrentItems.CurrentItem.FarmId != Guid.Empty)
                {
                    e.Params.FarmIds = new List<Guid>() {CurrentItems.CurrentItem.FarmId};
                }
                if (CurrentItems.CurrentItem.OtherCreditCostSupports.Any())
                {
                    // AffectedIds is created only when it is missing, so any ids already present
                    // are kept and the support plots are appended to them.
                    if (e.Params.AffectedIds == null)
                    {
                        e.Params.AffectedIds = new List<Guid>();
                    }
                    foreach (var sellItemView in CurrentItems.CurrentItem.OtherCreditCostSupports)
                    {
                        if (!sellItemView.PlotId.IsNullOrEmpty())
                        {
                            e.Params.AffectedIds.Add(sellItemView.PlotId);
                        }
                    }
                    if (CurrentItems.CurrentItem.OtherCreditCostSupports.CurrentItem != null)
                    {
                        e.Params.CurrentPlotId = CurrentItems.CurrentItem.OtherCreditCostSupports.CurrentItem.PlotId;
                    }
                }
            }
            // These column choices match those in InitializeLookupPlot_Selector, so both plot
            // pickers show the same columns.
            e.Params.DisplayPlotKindColumn = true;
            e.Params.DisplayIsletNameColumn = false;
            e.Params.DisplayIsletCodeColumn = true;
            e.Params.DisplayIsletCodeRoColumn= false;
            e.Params.DisplayCropNameColumn = true;
            e.Params.DisplaySoilKindColumn = false;
            e.Params.DisplayVarietyNameColumn = false;
        }

        /// <summary>
        /// The third lookup loads every third kind from the database. When the current item has a
        /// farm, the farm group and company come from that farm. Without a farm, the default
        /// filter's group and company are used only when function "127" exists and is not
        /// Forbidden. Without a current item, neither value is set.
        /// </summary>
        private void InputOtherCreditCostModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupExternalThirdFilter> e)
        {
            e.Params.ThirdKinds = ThirdKinds.Undefined;
            e.Params.LoadingLevel = LoadingLevel.FromDatabase;

            if (CurrentItems.CurrentItem != null)
            {
                if (CurrentItems.CurrentItem.FarmId != Guid.Empty)
                {
                    e.Params.FarmGroupId = GetFarmGroupId(CurrentItems.CurrentItem.FarmId);
                    e.Params.CompanyId = GetCurrentCompanyId();
                }
                else
                {
                    if (Lanlavik.Windows.Rights.FunctionManager.Instance.GetFunction("127") != null
                        && Lanlavik.Windows.Rights.FunctionManager.Instance.GetFunction("127").RightType != RightType.Forbidden)
                    {
                        e.Params.FarmGroupId = DefaultFilterSettingsHelper.GetDefaultFarmGroupId(DefaultFilter);
                        e.Params.CompanyId = DefaultFilterSettingsHelper.GetDefaultCompanyId(DefaultFilter);
                    } 
                }
            }
        }

        /// <summary>
        /// Restricts the kinds offered to the module's current category, the same value
        /// InitializeLookups preloads.
        /// </summary>
        private void InputOtherCreditCostModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupOtherCreditCostKindFilter> e)
        {
            e.Params.OtherCreditCostCategoryKind = _otherCreditCostCategoryKind;
        }

        /// <summary>
        /// Limits the farms offered to those of the default filter. A null filter, a null list or
        /// an empty list gives an empty IdsToLoad set.
        /// </summary>
        private void InputOtherCreditCostModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupFarmFilter> e)
        {
            if (DefaultFilter != null && DefaultFilter.FarmIds != null && DefaultFilter.FarmIds.Any())
            {
                e.Params.IdsToLoad = new HashSet<Guid>(DefaultFilter.FarmIds);
            }
            else
            {
                e.Params.IdsToLoad = new HashSet<Guid>();
            }
            e.Params.LoadingLevel = LoadingLevel.FromDatabase;
        }
        #endregion

        #region OTHER METHODS

        /// <summary>
        /// Collects the distinct non-empty farm, third and plot ids across all loaded entities. It
        /// registers one LoadingListManager request for each set that is not empty, plus an
        /// unconditional request for the category's kind list. LoadEntities runs these requests,
        /// and its result is returned. Example: two entities on farm F, one of them with third T
        /// and plots P1 and P2, give the sets {F}, {T} and {P1, P2}.
        /// </summary>
        private BusinessResult InitializeLookups(OtherCreditCostCollection otherCreditCosts)
        {
            BusinessResult result = new BusinessResult();

            var farmIds = new HashSet<Guid>();
            var thirdIds = new HashSet<Guid>();
            var plotIds = new HashSet<Guid>();
            PVPlotKinds plotKinds = PVPlotKinds.Principal;

            foreach (Common.Economic.OtherCreditCost.OtherCreditCost otherCreditCost in otherCreditCosts)
            {
                if (!otherCreditCost.FarmId.IsNullOrEmpty() && !farmIds.Contains(otherCreditCost.FarmId))
                {
                    farmIds.Add(otherCreditCost.FarmId);
                }

                if (!otherCreditCost.ThirdId.IsNullOrEmpty())
                {
                    if (!thirdIds.Contains(otherCreditCost.ThirdId.Value))
                    {
                        thirdIds.Add(otherCreditCost.ThirdId.Value);
                    }
                }

                // Any() is called on each entity's OtherCreditCostSupports, so every loaded entity
                // needs a support list, even an empty one.
                if (otherCreditCost.OtherCreditCostSupports.Any())
                {
                    foreach (OtherCreditCostSupport otherCreditCostSurface in otherCreditCost.OtherCreditCostSupports)
                    {
                        if (!otherCreditCostSurface.PlotId.IsNullOrEmpty() && !plotIds.Contains(otherCreditCostSurface.PlotId))
                        {
                            plotIds.Add(otherCreditCostSurface.PlotId);
                        }
                    }
                }
            }

            // Register the lookups that have to be loaded.
            LoadingListManager loadingListManager = new LoadingListManager(this);

            if (farmIds.Any())
            {
                loadingListManager.GetEntities(new LookupFarmFilter { IdsToLoad = farmIds, LoadingLevel = LoadingLevel.DataSource });
            }

            if (thirdIds.Any())
            {
                loadingListManager.GetEntities(new LookupExternalThirdFilter { IdsToLoad = thirdIds, LoadingLevel = LoadingLevel.DataSource });
            }

            loadingListManager.GetEntities(new LookupOtherCreditCostKindFilter { OtherCreditCostCategoryKind = _otherCreditCostCategoryKind, LoadingLevel = LoadingLevel.FromDatabase});

            if (plotIds.Any())
            {
                // The same plot kinds as the plot lookup are used, so the preloaded plots include
                // undersown and secondary crop plots whenever those kinds are managed.
                if (PlotSettings.IsUndersownCropsManaged == 1)
                {
                    plotKinds = plotKinds | PVPlotKinds.UndersownCrop;
                }
                if (PlotSettings.IsSecondaryCropsManaged == 1)
                {
                    plotKinds = plotKinds | PVPlotKinds.SecondaryCrop;
                }
                loadingListManager.GetEntities(new LookupPlotFilter { IdsToLoad = plotIds, LoadingLevel = LoadingLevel.DataSource, PVPlotKinds = plotKinds });
            }

            var lookupResult = loadingListManager.LoadEntities();
            result.Merge(lookupResult);

            return result;
        }

        /// <summary>
        /// Resolves a farm's group through the farm lookup provider. It returns Guid.Empty when the
        /// provider has no entity for farmId.
        /// </summary>
        protected Guid GetFarmGroupId(Guid farmId)
        {
            Guid farmGroupId = Guid.Empty;
            LookupFarm lookupFarm = null;

            lookupFarm = GetLookupFarm(farmId);

            if (lookupFarm != null)
            {
                farmGroupId = lookupFarm.FarmGroupId;
            }

            return farmGroupId;
        }

        private LookupFarm GetLookupFarm(Guid farmId)
        {
            return this.InstanceFor<LookupFarmDataProvider>(LookupFarmDataProvider.Description).GetEntity(farmId);
        }

        /// <summary>
        /// Returns Guid.Empty when there is no current item, when the item has no farm, or when its
        /// farm is not found in the farm lookup.
        /// </summary>
        protected Guid GetCurrentCompanyId()
        {
            Guid companyId = Guid.Empty;
            LookupFarm lookupFarm = null;

            if (CurrentItems != null &&
                CurrentItems.CurrentItem != null &&
                (!CurrentItems.CurrentItem.FarmId.IsNullOrEmpty()))
            {
                lookupFarm = GetLookupFarm(CurrentItems.CurrentItem.FarmId);
            }

            if (lookupFarm != null)
            {
                companyId = lookupFarm.CompanyId;
            }

            return companyId;
        } 
        #endregion
    
        /// <summary>
        /// Holds the user's chosen sort separately from CurrentItems.SortDescriptions, which
        /// AddSort rewrites.
        /// </summary>
        private SortDescriptionCollection _currentSortDescriptions;
        /// <summary>
        /// Set while AddSort runs, so that AddSort's own changes to SortDescriptions do not
        /// re-enter the CollectionChanged handler.
        /// </summary>
        private bool _isSorting;

        /// <summary>
        /// Does nothing while AddSort is running or while an item is being edited. A Reset clears
        /// the remembered sort, and an Add remembers the first new description. Only these two
        /// actions change the remembered list. AddSort then runs if any sort remains. Example: when
        /// the user sorts by InputDate, the Add is recorded, and AddSort rebuilds the list as
        /// InputDate followed by OrderDate ascending.
        /// </summary>
        private void InputOtherCreditCostModule_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (_currentSortDescriptions == null)
            {
                _currentSortDescriptions = new SortDescriptionCollection();
            }
            if (!_isSorting && !this.CurrentItems.IsEditing)
            {
                if (e.Action == NotifyCollectionChangedAction.Reset)
                {
                    _currentSortDescriptions.Clear();
                }

                if (e.Action == NotifyCollectionChangedAction.Add)
                {
                    _currentSortDescriptions.Add((SortDescription)e.NewItems[0]);
                }

                if (CurrentItems.SortDescriptions.Count > 0)
                {
                    AddSort();
                }
            }
        }

        /// <summary>
        /// Runs inside DeferRefresh, so the list refreshes only once. If a sort is present, it is
        /// replaced by the remembered list. If there is none, the remembered list is emptied to
        /// match. OrderDate ascending is then appended as a secondary key while InputDate is sorted
        /// in either direction, and removed otherwise.
        /// </summary>
        public void AddSort()
        {
            _isSorting = true;
            using (CurrentItems.DeferRefresh())
            {
                if (_currentSortDescriptions == null)
                {
                    _currentSortDescriptions = new SortDescriptionCollection();
                }
                if (CurrentItems.SortDescriptions.Count > 0)
                {
                    CurrentItems.SortDescriptions.Clear();
                    foreach (var sortDescription in _currentSortDescriptions)
                    {
                        CurrentItems.SortDescriptions.Add(sortDescription);
                    }
                }
                else
                {
                    _currentSortDescriptions.Clear();
                    foreach (var sortDescription in this.CurrentItems.SortDescriptions)
                    {
                        _currentSortDescriptions.Add(sortDescription);
                    }
                }

                if (this.CurrentItems.SortDescriptions.Count > 0)
                {
                    var targetSortDescription = new SortDescription("OrderDate", ListSortDirection.Ascending);
                    if (this.CurrentItems.SortDescriptions.Contains(new SortDescription("InputDate", ListSortDirection.Ascending))
                        || this.CurrentItems.SortDescriptions.Contains(new SortDescription("InputDate", ListSortDirection.Descending)))
                    {
                        if (!this.CurrentItems.SortDescriptions.Contains(targetSortDescription))
                        {
                            this.CurrentItems.SortDescriptions.Add(targetSortDescription);
                        }
                    }
                    else
                    {
                        if (this.CurrentItems.SortDescriptions.Contains(targetSortDescription))
                        {
                            int indexOf = this.CurrentItems.SortDescriptions.IndexOf(targetSortDescription);
                            this.CurrentItems.SortDescriptions.RemoveAt(indexOf);
                        }
                    }
                }
            }

            _isSorting = false;
        }

        /// <summary>
        /// Read from SettingsManager on every access; this module does not cache it.
        /// </summary>
        public PlotSettings PlotSettings
        {
            get
            {
                return SettingsManager.GetSettings<PlotSettings>();
            }
        }
        #region Overrides of PVModule<OtherCreditCost,OtherCreditCostView>

        public override FilterBase GetBusinessFilter()
        {
            return this.OtherCreditCostFilter;
        }

        #endregion

        #region LoadData
        /// <summary>
        /// Loads the filter module once per module, as tracked by _isFilterLoaded, and sets the
        /// category kind on its entity. Entities are loaded into the list only when neither the
        /// service call nor the lookup preload reports violations. Totals are rebuilt after every
        /// successful service call. Surface units are then requested from the application unit
        /// provider, the same provider SurfaceLookupUnit queries. The method returns true whatever
        /// happens, and errors are shown through CheckBusinessResult.
        /// </summary>
        public bool LoadData()
        {
            Wait.ShowWaitStatus();

            LoadingLevel level = LoadingLevel.FromDatabase;
            if (!_isFilterLoaded)
            {
                this.BusinessFilterModule.LoadFilter();
                (this.BusinessFilterModule as OtherCreditCostBusinessFilterModule).CurrentEntity.OtherCreditCostCategoryKind = _otherCreditCostCategoryKind;
                _isFilterLoaded = true;
            }
            BusinessResult<OtherCreditCostCollection> result = ServiceProviderHelper<IInputOtherCreditCostService>.Instance.LoadOtherCreditCosts(null, level, OtherCreditCostFilter);

            if (result.IsSuccess)
            {
                OtherCreditCostCollection otherCreditCosts = result.Value;

                BusinessResult lookupResult = InitializeLookups(otherCreditCosts);
                result.Merge(lookupResult);

                if (!result.HasViolations())
                {
                    CurrentEntities.LoadFrom(otherCreditCosts);
                }

                InitDataTotals();
            }

            this.CheckBusinessResult(result);

            LookupUnitDataProvider dataProvider = this.InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription);
            BusinessResult lookupLookupUnitResult;
            LookupUnitFilter filter = new LookupUnitFilter { UnitUsageKinds = UnitUsageKinds.None, UnitVisibility = UnitVisibilityKind.VisibleUnit, UnitKinds = UnitKinds.Surface, LoadingLevel = LoadingLevel.FromDatabase
            };
            dataProvider.GetEntities(filter, out lookupLookupUnitResult);
            this.CheckBusinessResult(lookupLookupUnitResult);
            return true;
        }
        #endregion

        /// <summary>
        /// True when the filter narrows the results. That means a period kind with a non-zero count
        /// or a date bound that is set, or a non-empty plot, kind or third id list. Example:
        /// LastDays with ForNumberDays 0 counts as not filtered. The setter only forwards to the
        /// base class, and this getter does not read the value it sets.
        /// </summary>
        public override bool HasBusinessFilterApplied
        {
            get
            {
                return this.OtherCreditCostFilter != null
                    && ((this.OtherCreditCostFilter.PeriodKind == OtherCreditCostPeriodKind.LastOtherCreditCost && this.OtherCreditCostFilter.LastOtherCreditCost != 0)
                    || (this.OtherCreditCostFilter.PeriodKind == OtherCreditCostPeriodKind.LastDays && this.OtherCreditCostFilter.ForNumberDays != 0)
                    || (this.OtherCreditCostFilter.PeriodKind == OtherCreditCostPeriodKind.DateIntervalPeriod && this.OtherCreditCostFilter.StartingFilterDate != null)
                    || (this.OtherCreditCostFilter.PeriodKind == OtherCreditCostPeriodKind.DateIntervalPeriod && this.OtherCreditCostFilter.EndingFilterDate != null)
                    || (this.OtherCreditCostFilter.PlotIds != null && this.OtherCreditCostFilter.PlotIds.Any())
                    || (this.OtherCreditCostFilter.OtherCreditCostKindIds != null && this.OtherCreditCostFilter.OtherCreditCostKindIds.Any())
                    || (this.OtherCreditCostFilter.ThirdIds != null && this.OtherCreditCostFilter.ThirdIds.Any()));

            }

            set
            {
                base.HasBusinessFilterApplied = value;
            }
        }

        /// <summary>
        /// Removes any existing total before adding the TotalAmount sum, so that each reload starts
        /// from a single fresh total definition.
        /// </summary>
        private void InitDataTotals()
        {
            if (this.CurrentItems != null)
            {
                if (this.CurrentItems.HasDataTotal)
                {
                    this.CurrentItems.RemoveDataTotal();
                }
                this.CurrentItems.DataTotal.AddSum(OtherCreditCostView.TotalAmountProperty.Name);
                this.CurrentItems.InitTotals();
            }
        }
    }
}
