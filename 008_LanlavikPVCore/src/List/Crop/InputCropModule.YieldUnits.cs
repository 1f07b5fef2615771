/*
 * Supplies the event handlers for the crop input form: setting up the lookups for species
 * qualifiers, yield units, residue yield units and crops; reacting to changes of unit and
 * reference ids; handling growth stage deletion; and filling in defaults for new crops, varieties
 * and growth stages. The unit lookup initializers raise one of two opening flags, and the footer
 * notifier handler reads those flags to decide which unit field receives a newly added unit. When
 * a yield unit changes, a conversion ratio between the old and new unit is computed and the crop's
 * export and residue amounts are recalculated with it. The confirmation handlers for the
 * fertilizing crop, national variety and national growth stage either collect the affected ids in
 * lazily created lists or cancel the edit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.IC.Core;
using Lanlavik.IC.Core.Representation;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.Fertilizing;
using Lanlavik.PV.Core.List.Crop.InputCrop;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows;
using Lanlavik.Windows.Lookups;
using System.Windows.Media;
using System.Windows.Markup;
using System.Linq.Expressions;


namespace Lanlavik.PV.Core.List.Crop
{
    /// <summary>
    /// Represents the input Crop module.
    /// </summary>
    public partial class InputCropModule : PVModule<Common.List.Crop.Crop, InputCrop.CropView>
    {
        #region Methods

        /// <summary>
        /// Configures the species qualifier lookup. When the user typed a filter, full details are
        /// loaded and the criteria text becomes the filter value. On a smart load, only the
        /// selected entity is loaded. If neither applies, the params are left as they came.
        /// </summary>
        void InputCropModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupEDISpeciesQualifierFilter> e)
        {
            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.WithDetail;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else if (e.CurrentTrigger == InitializeTrigger.SmartLoad)
            {
                e.Params.LoadingLevel = LoadingLevel.SelectedEntity;
            }
        }

        /// <summary>
        /// Keeps the yield unit id that was in place before the first change. Because it only
        /// writes when _oldUnitId is empty, later changes do not overwrite it. The value is read
        /// from the current crop description, not from the event arguments.
        /// </summary>
        private void YieldUnitIdProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<CropDescription, CropDescriptionView, Guid> e)
        {

            if (_oldUnitId.IsNullOrEmpty())
            {
                _oldUnitId = CurrentItems.CurrentItem.CropDescription.YieldUnitId;
            }
        }

        /// <summary>
        /// Rescales the exported amounts after a yield unit change. This only happens when the crop
        /// has an export record and both the old and new unit ids are non-empty; otherwise nothing
        /// is recalculated.
        /// </summary>
        private void YieldUnitIdPropertyChanged(object sender, UpdatablePropertyChangedEventArgs<CropDescription, CropDescriptionView, Guid> e)
        {
            //Il s'agit de s'assurer que l'on a un suivi de prélevement sur lequel le rendement peut influer.
            if (CurrentItems.CurrentItem.CropExport !=null && !e.OldValue.IsNullOrEmpty() && !e.CurrentValue.IsNullOrEmpty() )
            {
                //récup de l'unité du rendement
                var oldLookupUnit = this.InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(e.OldValue);
                // Both units are resolved through the same application-level unit lookup. If
                // either id is unknown there, no ratio is formed.
                var newLookupUnit = this.InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(e.CurrentValue);

                if (oldLookupUnit != null && newLookupUnit != null)
                {
                    // The ratio is the new unit's Conversion divided by the old one's. For
                    // example, an old Conversion of 1 and a new Conversion of 100 give a ratio of
                    // 100. The Calc methods receive this ratio.
                    decimal conversionRatio = (decimal)(newLookupUnit.Conversion / oldLookupUnit.Conversion);

                    // Meadow exports and residues are checked separately. Either, both or neither
                    // may be recalculated, depending on which collections exist.
                    if (CurrentItems.CurrentItem.CropExport.MeadowExports != null)
                    {
                        //faire le calcul des rendements exportés
                        this.CalcExports(GetMeadowExportsFromUserData(CurrentItems.CurrentItem.CropExport), conversionRatio);
                    }

                    if (CurrentItems.CurrentItem.CropExport.Residues != null)
                    {
                        //faire le calcul des rendements exportés
                        this.CalcResidues(GetResiduesFromUserData(CurrentItems.CurrentItem.CropExport), conversionRatio);
                    }
                }
            }

        }

        /// <summary>
        /// Rescales only the residues when the residue yield unit changes. It uses the same guards
        /// as the yield unit handler, written as early returns, and calls CalcExportedStraws
        /// instead of CalcResidues.
        /// </summary>
        private void ResidueYieldUnitIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<CropDescription, CropDescriptionView, Guid> e)
        {
            //Il s'agit de s'assurer que l'on a un suivi de prélevement sur lequel le rendement peut influer.
            if (CurrentItems.CurrentItem.CropExport == null)
            {
                return;
            }


            // A ratio needs both an old and a new unit. Setting a first unit, or clearing one,
            // leaves the amounts untouched.
            if (e.OldValue.IsNullOrEmpty() || e.CurrentValue.IsNullOrEmpty())
            {
                return;
            }

            //récup de l'unité du rendement
            var oldLookupUnit = this.InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(e.OldValue);
            var newLookupUnit = this.InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(e.CurrentValue);

            if (oldLookupUnit == null || newLookupUnit == null)
            {
                return;
            }

            // The ratio is computed the same way as for the yield unit: new Conversion divided by
            // old Conversion.
            decimal conversionRatio = (decimal)(newLookupUnit.Conversion / oldLookupUnit.Conversion);

            //faire le calcul des rendements exportés
            if (CurrentItems.CurrentItem.CropExport.Residues == null)
            {
                return;
            }


            this.CalcExportedStraws(GetResiduesFromUserData(CurrentItems.CurrentItem.CropExport), conversionRatio);

        }

        /// <summary>
        /// Handles the OFAG's crop id property changed event.
        /// </summary>
        private void OFAGCropIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<CropDescription, CropDescriptionView, Guid?> e)
        {
            // Only raises the flag; neither the old nor the new value is inspected here.
            _hasOFAGCropIdChanged = true;
        }

        /// <summary>
        /// Handles the national crop id property changed event.
        /// </summary>
        private void NormCropIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<CropDescription, CropDescriptionView, Guid?> e)
        {
            // Only raises the flag; the value itself is not inspected.
            _hasNormCropIdChanged = true;
        }

        /// <summary>
        /// Handles the fertilizing crop id property changing event.
        /// </summary>
        private void FertiCropIdProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<CropDescription, CropDescriptionView, Guid> e)
        {
            var businessResult = new BusinessResult();
            // No confirmation is asked while a new crop is being added, and none when
            // _canManageUpdateFertiData is false. In both cases the change goes through without
            // being recorded.
            if (!CurrentItems.CurrentItem.IsAdding)
            {
                if (_canManageUpdateFertiData)
                {
                    // Demande de confirmation lors du changement de culture de fertilisation uniquement sur la base des diagnotics.
                    if (_fertiCropIdChangedAutomatically
                        || DialogBoxService.Warning(ApplicationResources.Instance.GetString("Core.List.Crop.%Activity%.Message.ConfirmFertiCropChanging", ApplicationResources.Instance.GetString("Core.List.Crop.%Activity%.InputCropForm.FormTitle")), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        // The prompt is skipped when the change was flagged as automatic.
                        // Answering Yes, or an automatic change, records the crop id; answering No
                        // cancels the new value. A crop without an id is accepted but not
                        // recorded.
                        if (CurrentItems.CurrentItem.Id.HasValue)
                        {
                            if (_cropIdsWithFertiAssociationChange == null)
                            {
                                _cropIdsWithFertiAssociationChange = new List<Guid>();
                            }

                            // The list is not checked for existing entries, so repeated changes to
                            // the same crop add its id again.
                            _cropIdsWithFertiAssociationChange.Add(CurrentItems.CurrentItem.Id.Value);
                        }
                    }
                    else
                    {
                        e.CancelValue = true;
                    }
                }
            }

            CheckBusinessResult(businessResult);
        }

        /// <summary>
        /// Handles the variety national id property changing event.
        /// </summary>
        private void VarietyNationalIdProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<Common.List.Crop.Variety, VarietyView, Guid?> e)
        {
            // Asks for confirmation only for an existing variety, when fertilizing data can be
            // managed and the crop's national entry has a fertilizing botanical species with a
            // needs kind that FertilizingRule accepts. In every other case the change passes
            // silently.
            if (!e.EntityView.IsAdding)
            {
                if (_canManageUpdateFertiData)
                {
                    var lookupCrop = InstanceFor<LookupCropDataProvider>(LookupCropDataProvider.Description).GetEntity(CurrentItems.CurrentItem.CropDescription.NationalId);
                    if (lookupCrop != null)
                    {
                        if (lookupCrop.FertiBotanicalSpeciesId.HasValue && FertilizingRule.IsFertiBotanicalSpeciesVarietyCropNeedsKind(lookupCrop.FertiCropNeedsKindCode))
                        {
                            if (DialogBoxService.Warning(ApplicationResources.Instance.GetString("Core.List.Crop.%Activity%.Message.ConfirmNationalVarietyChanging", ApplicationResources.Instance.GetString("Core.List.Crop.%Activity%.InputCropForm.FormTitle")), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                            {
                                if (_varietyIdsWithNationalAssociationChange == null)
                                {
                                    _varietyIdsWithNationalAssociationChange = new List<Guid>();
                                }

                                // The recorded id is that of the crop's current variety, not of
                                // e.EntityView. This relies on the edited variety being the
                                // current one. Answering No cancels the new value.
                                _varietyIdsWithNationalAssociationChange.Add(CurrentItems.CurrentItem.Varieties.CurrentItem.Id);
                            }
                            else
                            {
                                e.CancelValue = true;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles the growth stage national id property changing event.
        /// </summary>
        private void GrowthStageNationalIdProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<Common.List.Crop.GrowthStage, GrowthStageView, Guid?> e)
        {
            // Follows the same pattern as the variety handler, but the deciding flag lives on the
            // fertilizing botanical species. For that reason, the species is loaded before the
            // question is asked.
            var businessResult = new BusinessResult();
            if (!e.EntityView.IsAdding)
            {
                if (_canManageUpdateFertiData)
                {
                    var lookupCrop = InstanceFor<LookupCropDataProvider>(LookupCropDataProvider.Description).GetEntity(CurrentItems.CurrentItem.CropDescription.NationalId);
                    if (lookupCrop != null)
                    {
                        if (lookupCrop.FertiBotanicalSpeciesId.HasValue)
                        {
                            var dataProvider = InstanceFor<LookupFertiBotanicalSpeciesDataProvider>(LookupFertiBotanicalSpeciesDataProvider.ContextDescription);
                            // The filter limits loading to the single species id at detail level.
                            // Any violations from this load end up in businessResult and are
                            // checked at the end of the method.
                            var fertiBotanicalSpeciesFilter = new LookupFertiBotanicalSpeciesFilter
                            {
                                IdsToLoad = new HashSet<Guid> { lookupCrop.FertiBotanicalSpeciesId.Value },
                                LoadingLevel = LoadingLevel.WithDetail,
                            };
                            dataProvider.InitEntities(fertiBotanicalSpeciesFilter, out businessResult);
                            var fertiBotanicalSpecies = InstanceFor<LookupFertiBotanicalSpeciesDataProvider>(LookupFertiBotanicalSpeciesDataProvider.ContextDescription).GetEntity(lookupCrop.FertiBotanicalSpeciesId.Value);
                            if (fertiBotanicalSpecies != null)
                            {
                                // The prompt appears only when IsInGpeStadeCAU equals
                                // BooleanKind.Yes cast to short. Yes records the crop's current
                                // growth stage id; No cancels the new value.
                                if (fertiBotanicalSpecies.IsInGpeStadeCAU == (short)BooleanKind.Yes)
                                {
                                    if (DialogBoxService.Warning(ApplicationResources.Instance.GetString("Core.List.Crop.%Activity%.Message.ConfirmNationalGrowthStageChanging", ApplicationResources.Instance.GetString("Core.List.Crop.%Activity%.InputCropForm.FormTitle")), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                                    {
                                        if (_growthStageIdsWithNationalAssociationChange == null)
                                        {
                                            _growthStageIdsWithNationalAssociationChange = new List<Guid>();
                                        }

                                        _growthStageIdsWithNationalAssociationChange.Add(CurrentItems.CurrentItem.GrowthStages.CurrentItem.Id);
                                    }
                                    else
                                    {
                                        e.CancelValue = true;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            CheckBusinessResult(businessResult);
        }

        /// <summary>
        /// Handles the current item delete message request event.
        /// </summary>
        private void CurrentItemsProperty_DeleteRequestMessage(object sender, DeleteRequestMessageEventArgs<CropView> e)
        {
            // The crop's delete message comes from CropDeleteManager, built on this module.
            e.Message = new CropDeleteManager(this).GetDeleteRequestMessage(false);
        }

        /// <summary>
        /// Handles the growth stages delete message request event.
        /// </summary>
        private void GrowthStagesProperty_DeleteRequestMessage(object sender, DeleteRequestMessageEventArgs<GrowthStageView> e)
        {
            // The message is built from the growth stages actually being deleted.
            e.Message = new GrowthStageDeleteManager(e.DeleteItems).GetDeleteRequestMessage(false);
        }

        /// <summary>
        /// Handles the growth stages delete items event.
        /// </summary>
        private void GrowthStagesProperty_DeleteItems(object sender, DeleteItemsEventArgs<GrowthStageView> e)
        {
            // Records the deletion and keeps the removed views. The remaining stages are then
            // renumbered so their orders start at 0 and have no gaps.
            _hasDeletedGrowthStages = true;
            _deletedGrowthStages.AddRange(e.DeleteItems);
            if (e.ListView.Count > 0)
            {
                // Reorder stages.
                short order = 0;
                // OrderBy is deferred, so each First() call re-sorts the list. The foreach sorts
                // once and buffers the result, so renumbering inside the loop does not reorder it.
                IOrderedEnumerable<GrowthStageView> growthStages = e.ListView.OrderBy(growthStage => growthStage.Order);
                // If the lowest remaining stage does not start at 0, it is moved to 0. For
                // example, when stage 0 is deleted, the stage with order 1 becomes 0.
                if (growthStages.First().Order != 0)
                {
                    growthStages.First().BeginEdit();
                    growthStages.First().Order = 0;
                    growthStages.First().EndEdit();
                }

                // Each stage whose order exceeds the previous one's becomes previous + 1. Example:
                // remaining orders 0, 2, 5 become 0, 1, 2. Two stages sharing an order are not
                // greater than each other, so both keep it.
                foreach (GrowthStageView growthStage in growthStages)
                {
                    if (growthStage.Order > order)
                    {
                        growthStage.BeginEdit();
                        growthStage.Order = (short)(order + 1);
                        growthStage.EndEdit();
                    }

                    // Business results are cleared on every remaining stage, renumbered or not.
                    growthStage.ClearBusinessResult();
                    order = growthStage.Order;
                }
            }
        }

        /// <summary>
        /// Handles the varieties delete message request event.
        /// </summary>
        private void VarietiesProperty_DeleteRequestMessage(object sender, DeleteRequestMessageEventArgs<VarietyView> e)
        {
            e.Message = null;
        }

        /// <summary>
        /// Handles the new growth stage set default values event.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event arguments.</param>
        private void GrowthStageViewInstance_SetDefaultValues(object sender, EntityInstancePropertySetDefaultValuesEventArgs<Common.List.Crop.GrowthStage, GrowthStageView> e)
        {
            var businessResult = new BusinessResult();
            // The new stage's order is the stage count minus one; four stages in the list give
            // order 3. The crop must already have a botanical species id, because .Value is read.
            // Violations are thrown rather than collected.
            new CropRule().InitializeGrowthStageDefaultValues(e.NewEntity, (short)(CurrentItems.CurrentItem.GrowthStages.Count() - 1), CurrentItems.CurrentItem.CropDescription.BotanicalSpecies.Id.Value, businessResult);
            if (businessResult.HasViolations())
            {
                this.ThrowBusinessResult(businessResult);
            }

        }

        /// <summary>
        /// Handles the new variety set default values event.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event arguments.</param>
        private void VarietyViewInstance_SetDefaultValues(object sender, EntityInstancePropertySetDefaultValuesEventArgs<Common.List.Crop.Variety, VarietyView> e)
        {
            // Defaults apply only to a variety that has no id yet. One that arrives with an id is
            // left unchanged.
            if (!e.NewEntity.Id.IsNullOrEmpty())
            {
                return;
            }

            var businessResult = new BusinessResult();
            // As with growth stages, the botanical species id must be set, and any violations are
            // thrown.
            new CropRule().InitializeVarietyDefaultValues(e.NewEntity, CurrentItems.CurrentItem.CropDescription.BotanicalSpecies.Id.Value, businessResult);
            if (businessResult.HasViolations())
            {
                this.ThrowBusinessResult(businessResult);
            }
        }

        /// <summary>
        /// Handles the new crop set default values event.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event arguments.</param>
        private void CropViewInstance_SetDefaultValues(object sender, EntityInstancePropertySetDefaultValuesEventArgs<Common.List.Crop.Crop, CropView> e)
        {
            // After the rule defaults, each new crop gets its own map aspect. The aspect receives
            // a new id, and its surface reuses that same id. The pen and brush get new ids, there
            // is no brush pattern, the fill is gray and the outline is a custom black line of
            // width 2.
            CropRule.InitializeCropDefaultValues(e.NewEntity);
            e.NewEntity.CropDescription.Aspect = new Aspect();
            e.NewEntity.CropDescription.Aspect.Id = Guid.NewGuid();
            e.NewEntity.CropDescription.Aspect.AspectSurface = new AspectSurface();
            e.NewEntity.CropDescription.Aspect.AspectSurface.Id = e.NewEntity.CropDescription.Aspect.Id;
            e.NewEntity.CropDescription.Aspect.AspectSurface.PenId = Guid.NewGuid();
            e.NewEntity.CropDescription.Aspect.AspectSurface.BrushId = Guid.NewGuid();
            e.NewEntity.CropDescription.Aspect.AspectSurface.BrushPattern = new BrushPattern();
            e.NewEntity.CropDescription.Aspect.AspectSurface.BrushPattern.Id = BrushPattern.IdNoBrush;
            e.NewEntity.CropDescription.Aspect.AspectSurface.FillColor = System.Drawing.Color.Gray;
            e.NewEntity.CropDescription.Aspect.AspectSurface.LineStyle = LineStyle.Custom;
            e.NewEntity.CropDescription.Aspect.AspectSurface.LineWidth = 2;
            e.NewEntity.CropDescription.Aspect.AspectSurface.LineColor = System.Drawing.Color.Black;
        }

        /// <summary>
        /// Handles the initialize event (unit).
        /// </summary>
        private void InputCropModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupUnitFilter> e)
        {
            // Marks the yield unit lookup as the open one, so InputCropModule_Notified assigns any
            // unit added from its footer to YieldUnitId.
            _isYieldUnitLookupOpening = true;
            _isResidueYieldUnitLookupOpening = false;
            // Potentiel des unités autorisées dépendant de l'espèce botanique.
            var unitKinds = UnitKinds.None;
            // Only technical units are offered, and the lookup allows adding new ones. The footer
            // notifier is enabled so that InputCropModule_Notified is raised.
            e.Params.UnitUsageKinds = UnitUsageKinds.Technical;
            e.Params.UnitVisibility = UnitVisibilityKind.AddNew;

            e.Params.HasFooterNotifier = true;
            if (CurrentItems.CurrentItem != null)
            {
                // The crop's current yield unit is preselected when it is set.
                if (!CurrentItems.CurrentItem.CropDescription.YieldUnitId.IsNullOrEmpty())
                {
                    e.Params.SelectedKeys = new HashSet<Guid> { CurrentItems.CurrentItem.CropDescription.YieldUnitId };
                }
            }

            // With a botanical species, the allowed kinds are those of the species' default unit.
            // If the species or its unit cannot be found, unitKinds stays None.
            if (CurrentItems.CurrentItem != null && CurrentItems.CurrentItem.CropDescription.BotanicalSpecies.Id != 0)
            {
                var botanicalSpecies = this.InstanceFor<LookupBotanicalSpeciesDataProvider>(LookupBotanicalSpeciesDataProvider.ContextDescription).GetEntity(CurrentItems.CurrentItem.CropDescription.BotanicalSpecies.Id.Value);
                LookupUnit defaultUnit = null;
                if (botanicalSpecies != null)
                {
                    defaultUnit = this.InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(botanicalSpecies.UnitId);
                }

                if (defaultUnit != null)
                {
                    unitKinds |= defaultUnit.UnitKinds;
                }
            }
            else
            {
                // Without a botanical species, a fixed set of linear and volumic yield kinds is
                // allowed.
                unitKinds |= UnitKinds.LinearWorkMeasure | UnitKinds.VolumicLinearYield | UnitKinds.VolumicBiomassLinearYield | UnitKinds.VolumicBiomassSurfaceYield | UnitKinds.VolumicFlatYield | UnitKinds.VolumicSurfaceYield | UnitKinds.VolumicSurfaceYieldInverse;
            }

            e.Params.UnitKinds = unitKinds;
            // The loading level is chosen the same way as in the species qualifier lookup.
            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.WithDetail;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else if (e.CurrentTrigger == InitializeTrigger.SmartLoad)
            {
                e.Params.LoadingLevel = LoadingLevel.SelectedEntity;
            }
        }

        private void Initialize_ResidueYieldUnit(object sender, InitializeLookupModuleEventArgs<LookupUnitFilter> e)
        {
            // Marks the residue unit lookup as the open one, so an added unit goes to
            // ResidueYieldUnitId. Unlike the yield unit lookup, it always allows only work measure
            // kinds, whatever the species.
            _isYieldUnitLookupOpening = false;
            _isResidueYieldUnitLookupOpening = true;
            // Potentiel des unités autorisées
            var unitKinds = UnitKinds.WorkMeasure;
            e.Params.UnitUsageKinds = UnitUsageKinds.Technical;
            e.Params.UnitVisibility = UnitVisibilityKind.AddNew;

            e.Params.HasFooterNotifier = true;
            if (CurrentItems.CurrentItem != null)
            {
                // The crop's current residue yield unit is preselected when it is set.
                if (!CurrentItems.CurrentItem.CropDescription.ResidueYieldUnitId.IsNullOrEmpty())
                {
                    e.Params.SelectedKeys = new HashSet<Guid> { CurrentItems.CurrentItem.CropDescription.ResidueYieldUnitId };
                }
            }


            e.Params.UnitKinds = unitKinds;
            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.WithDetail;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else if (e.CurrentTrigger == InitializeTrigger.SmartLoad)
            {
                e.Params.LoadingLevel = LoadingLevel.SelectedEntity;
            }
        }
        /// <summary>
        /// Handles the unit lookup footer. IsNotifier only enables the command.
        /// IsNotifierAndUpdater assigns the newly added unit to whichever unit field's lookup was
        /// opened last. None and any other level do nothing.
        /// </summary>
        private void InputCropModule_Notified(object sender, UnitFooterNotifierEventArgs e)
        {
            if (e != null)
            {
                switch (e.NotifierLevel)
                {
                    case FooterNotifierLevel.None:
                        break;
                    case FooterNotifierLevel.IsNotifier:
                        e.CanExecute = true;
                        break;
                    case FooterNotifierLevel.IsNotifierAndUpdater:
                        if (CurrentItems.CurrentItem != null && CurrentItems.CurrentItem.CropDescription != null)
                        {
                            // The unit provider is invalidated before GetEntity, so the lookup for
                            // the just-added id is not answered from the state held before the
                            // unit existed.
                            this.InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).Invalidate();
                            LookupUnit unitAdded = this.InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(e.AddedEntityId);
                            if (unitAdded != null)
                            {
                                // The opening flags set by the two initializers decide the target
                                // field. The yield unit is checked first, and at most one field is
                                // assigned. If the added id does not resolve to a unit, nothing is
                                // assigned.
                                if (_isYieldUnitLookupOpening)
                                {
                                    CurrentItems.CurrentItem.CropDescription.BeginEdit();
                                    CurrentItems.CurrentItem.CropDescription.YieldUnitId = e.AddedEntityId;
                                }
                                else if (_isResidueYieldUnitLookupOpening)
                                {
                                    CurrentItems.CurrentItem.CropDescription.BeginEdit();
                                    CurrentItems.CurrentItem.CropDescription.ResidueYieldUnitId = e.AddedEntityId;
                                }
                            }
                        }

                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Handles the initialize event (crop).
        /// </summary>
        private void InputCropModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupCropFilter> e)
        {
            // The crop lookup shows public data. It shows all crop info levels when fertilizing
            // data can be managed, and only OFAG-level crops otherwise.
            e.Params.DataKinds = DataKinds.PublicData;
            if (_canManageUpdateFertiData)
            {
                e.Params.CropInfoLevels = LookupCropInfoLevels.All;
            }
            else
            {
                e.Params.CropInfoLevels = LookupCropInfoLevels.IsOFAG;
            }

            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.WithDetail;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else if (e.CurrentTrigger == InitializeTrigger.SmartLoad)
            {
                // On a smart load, the crop's national id is preselected. This branch reads
                // CurrentItems.CurrentItem without the null check used just below.
                e.Params.LoadingLevel = LoadingLevel.SelectedEntity;
                e.Params.SelectedKeys = new HashSet<Guid> { CurrentItems.CurrentItem.CropDescription.NationalId };
            }

            if (CurrentItems != null && CurrentItems.CurrentItem != null)
            {
                // Whether filtering is enabled is decided by PVLookupHelper from the current crop
                // and its national id.
                e.Params.IsFilterEnable = PVLookupHelper.GetIsFilterEnable(CurrentItems.CurrentItem, CurrentItems.CurrentItem.CropDescription.NationalId);
            }

            // An attachment kind is passed on only when one is set.
            if(AddingAttachmentKind != AttachmentKind.None)
            {
                e.Params.AttachmentKind = AddingAttachmentKind;
            }
        }
        #endregion Methods
    }
}
