/*
 * Binds a user fertilizer to a referential supply and keeps its per-harvest-year component data
 * sets in shape. CopyReferentialDataToUserData copies the referential description, units, supply
 * kind, nitrogen kind, Cuaderno data, component values, risk and safety phrases and toxicities
 * onto the view. It calls UpdateComponentDataSet for each component data set and
 * UpdateFertiFertilizer for the fertifertilizer link.
 * SetAllHarvestYearComponentDataSetsOnCurrentItem expands a lone component data set into one per
 * harvest year, and SetSingleHarvestYearComponentDataSetOnCurrentItem collapses them back to the
 * default filter year's set. The shared _fertiFertilizerIdChangedAutomatically field is raised
 * only around programmatic changes to the supply kind and fertifertilizer id, then lowered again.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Supply.Fertilizer;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Supply.Fertilizer.InputFertilizer;
using Lanlavik.Windows;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Supply.Fertilizer
{
    /// <summary>
    /// Module Entrée d'engrais
    /// 
    /// </summary>
    public partial class InputFertilizerModule : UIEntityForm.PVModule<Common.Supply.Fertilizer.Fertilizer, InputFertilizer.FertilizerView>
    {

        #region private methods

        /// <summary>
        /// Add a unit if is it possible
        /// </summary>
        /// <param name="unitId">Unit Id to add</param>
        /// <param name="supplyUnitKind">Supply Unit kind, if it's a purchase unit or a const unit</param>
        private void AddUnit(Guid unitId, SupplyUnitKind supplyUnitKind)
        {
            // check current item 
            // check if there is currentItem and the SupplyDescription of this item because the referential is not deleting by the center.
            if (CurrentItems.CurrentItem != null && CurrentItems.CurrentItem.SupplyDescription != null)
            {
                // Invalidate LookupUnitDataProvider, to merge the new unit linked to the input fertilizer with other instance of the same description.
                InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).Invalidate();
                // The provider is invalidated first so this lookup reloads its data; the unit is
                // assigned only if the provider then finds it, otherwise the description is left
                // unchanged.
                if (InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(unitId) != null)
                {
                    // The description is put in edit mode before the chosen unit property is
                    // written.
                    CurrentItems.CurrentItem.SupplyDescription.BeginEdit();

                    // set the Associate Unit to the PurchaseUnitId
                    if (supplyUnitKind == SupplyUnitKind.PurchaseUnit)
                        CurrentItems.CurrentItem.SupplyDescription.PurchaseUnitId = unitId;
                    else
                        CurrentItems.CurrentItem.SupplyDescription.UnitId = unitId;
                }
            }
        }

        /// <summary>
        /// Sets the on new entity.
        /// </summary>
        /// <param name="businessResult">Business Result to push events</param>
        private void SetAllHarvestYearComponentDataSetsOnCurrentItem(BusinessResult businessResult)
        {
            // A null result argument is rejected before any lookup is made.
            ParameterHelper.CheckNullParameter(businessResult, "businessResult");

            var provider = InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription);
            // All harvest years are loaded at the complete level, hidden ones included, so a data
            // set is built for every year.
            var filter = new LookupHarvestYearFilter
            {
                LoadingLevel = LoadingLevel.LevelComplete,
                GetOnlyVisible = false
            };

            var harvestYears = provider.GetEntities(filter, out businessResult);
            // When the lookup fails, the current item is left untouched.
            if (!CheckBusinessResult(businessResult))
                return;

            // Expansion happens only when the item holds exactly one data set; with none or
            // several it does nothing.
            if (CurrentItems.CurrentItem != null && CurrentItems.CurrentItem.ComponentDataSets.Count == 1)
            {
                // Sorting by YearId makes the rebuilt collection follow year order.
                harvestYears = harvestYears.OrderBy(item => item.YearId);
                // -1 => to force change
                CurrentItems.CurrentItem.CurrentHarvestYearId = Guid.Empty;

                // The single existing set is kept and moved to the default filter harvest year, so
                // it becomes that year's entry and is not duplicated.
                var unknownHarvestYearComponentDataSet = CurrentItems.CurrentItem.ComponentDataSets.First().UpdatingEntity;
                unknownHarvestYearComponentDataSet.HarvestYearId = FertilizerFilter.DefaultFilterSettings.HarvestYearId;

                var componentDataSetCollection = new FertilizerComponentDataSetCollection();
                foreach (var harvestYear in harvestYears)
                {
                    // Every other year gets a new set holding a DeepCopy of the original
                    // description. For example, with years A (the default), B and C, the result
                    // holds the original set for A and copies for B and C.
                    if (harvestYear.Id != FertilizerFilter.DefaultFilterSettings.HarvestYearId)
                        componentDataSetCollection.Add(new FertilizerComponentDataSet
                        {
                            HarvestYearId = harvestYear.Id,
                            Description = unknownHarvestYearComponentDataSet.Description.DeepCopy()
                        });
                    else
                        componentDataSetCollection.Add(unknownHarvestYearComponentDataSet);
                }

                // The old contents are cleared before the rebuilt sets are added, so the lone set
                // is not listed twice.
                CurrentItems.CurrentItem.ComponentDataSets.Clear();
                CurrentItems.CurrentItem.ComponentDataSets.AddRangeEntityWithoutMove(componentDataSetCollection);
                CurrentItems.CurrentItem.RefreshCurrentHarvestYearComponentDataSet();
                // Because CurrentHarvestYearId was emptied above, this assignment is a real change
                // even when the default year was already current.
                CurrentItems.CurrentItem.CurrentHarvestYearId = FertilizerFilter.DefaultFilterSettings.HarvestYearId;
            }
        }

        /// <summary>
        /// Sets the Single HarvestYear ComponentDataSets OnCurrentItem
        /// </summary>
        private void SetSingleHarvestYearComponentDataSetOnCurrentItem()
        {        
            // Without a current item there is nothing to collapse.
            if (CurrentItems.CurrentItem == null)
                return;

            // With one set or fewer, the collapse is skipped and only the harvest year is cleared
            // below.
            if (CurrentItems.CurrentItem.ComponentDataSets.Count > 1)
            {
                var fertilizerView = CurrentItems.CurrentItem;
                // The collapse needs a default filter harvest year; without one, all sets are kept
                // and only the current position moves.
                if (!FertilizerFilter.DefaultFilterSettings.HarvestYearId.IsNullOrEmpty())
                {
                    var componentDataSetCollection = new FertilizerComponentDataSetCollection();
                    // The kept set is read from UpdatingEntity and is the one whose HarvestYearId
                    // equals the default filter year.
                    componentDataSetCollection.Add(CurrentItems.CurrentItem.UpdatingEntity.ComponentDataSets.SingleOrDefault(item => item.HarvestYearId == FertilizerFilter.DefaultFilterSettings.HarvestYearId));
                    // Set LivestockOrigin to null, because the unknown component have an pessimist formula.

                    componentDataSetCollection[0].Description.LivestockOrigin = null;                   

                    // The view's collection is emptied and refilled with just that set.
                    fertilizerView.ComponentDataSets.Clear();
                    fertilizerView.ComponentDataSets.AddRangeEntityWithoutMove(componentDataSetCollection);

                    CurrentItems.CurrentItem.RefreshCurrentHarvestYearComponentDataSet();
                }

                // Moving to the first set makes the CurrentItem used below point at a known set,
                // whether or not the collection was collapsed.
                CurrentItems.CurrentItem.ComponentDataSets.MoveCurrentToFirst();
            }

            // BeginEdit is called only when the set is not already editing.
            if (!CurrentItems.CurrentItem.ComponentDataSets.CurrentItem.IsEditing)
                CurrentItems.CurrentItem.ComponentDataSets.CurrentItem.BeginEdit();
            // Clearing the set's harvest year and the item's current year leaves the item with a
            // single set that has no year.
            CurrentItems.CurrentItem.ComponentDataSets.CurrentItem.HarvestYearId = null;
            CurrentItems.CurrentItem.CurrentHarvestYearId = Guid.Empty;
        }

        /// <summary>
        /// Copy Referentiel data On UserData.
        /// </summary>
        /// <param name="fertilizerView"></param>
        /// <param name="referentialFertilizer"></param>
        /// <param name="isPartialComponentUpdate"></param>
        private void CopyReferentialDataToUserData(FertilizerView fertilizerView, LookupSupply referentialFertilizer, bool isPartialComponentUpdate)
        {
            // The view, its component data sets, the referential supply and its component data set
            // must all be non-null.
            ParameterHelper.CheckNullParameter(fertilizerView, "fertilizerView");
            ParameterHelper.CheckNullParameter(fertilizerView.ComponentDataSets, "fertilizerView.ComponentDataSets");
            ParameterHelper.CheckNullParameter(referentialFertilizer, "referentialFertilizer");
            ParameterHelper.CheckNullParameter(referentialFertilizer.FertilizerComponentDataSet, "referentialFertilizer.FertilizerComponentDataSet");

            // This stays null unless a lookup below runs; its value later decides whether the
            // fertifertilizer result is checked alone or merged.
            BusinessResult businessResult = null;
            // These two values are written on the underlying Entity, so their property
            // notifications are raised by hand at the end.
            fertilizerView.SupplyDescription.Entity.ReferentialSupplyId = referentialFertilizer.Id;
            // A name the user already entered is kept; the referential name is used only when it
            // is empty.
            if (fertilizerView.SupplyDescription.Entity.Name.IsNullOrEmpty())
                fertilizerView.SupplyDescription.Entity.Name = referentialFertilizer.Name;

            // Both units and the conversion between them are always overwritten from the
            // referential supply.
            fertilizerView.SupplyDescription.UnitId = referentialFertilizer.UnitId;
            fertilizerView.SupplyDescription.PurchaseUnitId = referentialFertilizer.PurchaseUnitId;
            fertilizerView.SupplyDescription.PurchaseUnitConversion = referentialFertilizer.PurchaseUnitConversion;

            // Add null before SupplyKindProperty because this is producted a bussinessResult events.
            this._fertiFertilizerIdChangedAutomatically = true;
            // The flag is raised only for the reset to 0, so the following assignment of the
            // referential kind runs with it lowered and goes from 0 to the new value.
            fertilizerView.SupplyDescription.SupplyKindId = 0;
            this._fertiFertilizerIdChangedAutomatically = false;
            fertilizerView.SupplyDescription.SupplyKindId = referentialFertilizer.SupplyKindId;

            // The nitrogen kind is copied only when the referential supply has one; otherwise the
            // view keeps its own.
            if (referentialFertilizer.NitrogenFertilizerKindId != null)
            {
                fertilizerView.Description.BeginEdit();
                fertilizerView.Description.NitrogenFertilizerKindId = referentialFertilizer.NitrogenFertilizerKindId;
                var provider = InstanceFor<LookupNitrogenFertilizerKindDataProvider>(LookupNitrogenFertilizerKindDataProvider.Description);
                var filter = new LookupNitrogenFertilizerKindFilter
                {
                    IdsToLoad = new HashSet<int> { referentialFertilizer.NitrogenFertilizerKindId.Value },
                    LoadingLevel = LoadingLevel.LevelInformation
                };
                // The chosen kind is loaded at information level. A failing result stops the copy,
                // so component sets, phrases, toxicities and the fertifertilizer link stay as they
                // were.
                businessResult = provider.GetEntities(filter);
                if (!CheckBusinessResult(businessResult))
                    return;
            }

            // CuadernoInfo -- NonConcerné-- Enable Not Object
            if (Windows.Rights.FunctionManager.Instance.GetFunction("303").RightType == Lanlavik.Rights.RightType.FullAccess)
            {
                // The Cuaderno material and the code are copied only when the function identified
                // by "303" grants full access.
                fertilizerView.CuadernoInfo.BeginEdit();
                fertilizerView.CuadernoInfo.FertilizerMaterialId = referentialFertilizer.CuadernoFertilizerMaterialId;
                fertilizerView.SupplyDescription.Code = referentialFertilizer.Code;
            }

            // Each component data set is updated from the referential values, and the current set
            // is refreshed after each one.
            if (referentialFertilizer.FertilizerComponentDataSet != null)
                foreach (var componentDataSetView in fertilizerView.ComponentDataSets)
                {
                    UpdateComponentDataSet(isPartialComponentUpdate, componentDataSetView, referentialFertilizer);
                    // force to change the currentdataSet to refresh the editability of N on partial Fertilizer
                    fertilizerView.RefreshCurrentHarvestYearComponentDataSet();
                }

            // A new description is built so that referential phrases replace the current ones
            // instead of being mixed with them.
            RiskAndSafetyPhrasesDescription referentialRiskAndSafetyDescription = new RiskAndSafetyPhrasesDescription();
            //check if there is referential risk phrases
            if (referentialFertilizer.RiskPhrases != null && referentialFertilizer.RiskPhrases.Count > 0)
            {
                // Risk phrases are taken only when the list is non-empty; a null or empty list
                // becomes an empty collection.
                referentialRiskAndSafetyDescription.RiskPhrases = referentialFertilizer.RiskPhrases;

                // init each risk phrase with the informations (libelle + code)
                var lookupRiskPhraseProvider = InstanceFor<LookupRiskPhraseDataProvider>(LookupRiskPhraseDataProvider.ContextDescription);
                var riskPhraseFilter = new LookupRiskPhraseFilter
                {
                    IdsToLoad = new HashSet<int>(referentialFertilizer.RiskPhrases.Select(riskPhrase => riskPhrase.Id)),
                    LoadingLevel = LoadingLevel.LevelInformation
                };
                // InitEntities is given the ids of the referential phrases at information level; a
                // failing result stops the copy before toxicities and the fertifertilizer step.
                lookupRiskPhraseProvider.InitEntities(riskPhraseFilter, out businessResult);
                if (!CheckBusinessResult(businessResult))
                    return;
            }
            else
                referentialRiskAndSafetyDescription.RiskPhrases = new RiskPhraseCollection();

            //check if there is referential safety phrases
            if (referentialFertilizer.SafetyPhrases != null)
            {
                // Safety phrases are taken whenever the list is not null, even when it is empty.
                referentialRiskAndSafetyDescription.SafetyPhrases = referentialFertilizer.SafetyPhrases;

                // init each safety phrase with the informations (libelle + code)
                var lookupSafetyPhraseProvider = InstanceFor<LookupSafetyPhraseDataProvider>(LookupSafetyPhraseDataProvider.ContextDescription);
                var safetyPhraseFilter = new LookupSafetyPhraseFilter
                {
                    IdsToLoad = new HashSet<int>(referentialFertilizer.SafetyPhrases.Select(safetyPhrase => safetyPhrase.Id)),
                    LoadingLevel = LoadingLevel.LevelInformation
                };
                // A failing result here also stops the copy before toxicities are set.
                lookupSafetyPhraseProvider.InitEntities(safetyPhraseFilter, out businessResult);
                if (!CheckBusinessResult(businessResult))
                    return;
            }
            else
                referentialRiskAndSafetyDescription.SafetyPhrases = new SafetyPhraseCollection();

            // Refresh RiskAndSafetyPhrasesDescription on CurrentItem
            CurrentItems.CurrentItem.RiskAndSafetyPhrasesDescription.SetValues(referentialRiskAndSafetyDescription, true);

            // Toxicities
            if (CurrentItems.CurrentItem.ToxicityDescription == null)
                CurrentItems.CurrentItem.Entity.ToxicityDescription = new ToxicityDescription();
            // The referential toxicity list replaces the current one inside a BeginEdit/EndEdit
            // pair; the referential ToxicityDescription must be non-null.
            CurrentItems.CurrentItem.ToxicityDescription.BeginEdit();
            CurrentItems.CurrentItem.ToxicityDescription.Toxicities = referentialFertilizer.ToxicityDescription.Toxicities;
            CurrentItems.CurrentItem.ToxicityDescription.EndEdit();

            // Compute Toxicities Right Type after BeginEdit & EndEdit because CurrentItems must to be IsEditing = True 
            CurrentItems.CurrentItem.ComputeToxicitiesRightType();

            // the  ToxicityDescrition must to be refreshed after BeginEdit & EndEdit 
            // because CurrentToxicities.SetCurrentSupply change the view NotEditingStandardToxicitiesView to UserToxicitiesView 
            // and the Description must to be refreshed to update the PG Visibility
            CurrentItems.CurrentItem.ToxicityDescription.Refresh();

            // Update Fertifertilizer            
            BusinessResult fertiFertilizerBusinessResult = UpdateFertiFertilizer(fertilizerView, referentialFertilizer);
            // When no lookup ran, the fertifertilizer result is checked by itself; otherwise it is
            // merged into the earlier result, which is then checked.
            if (businessResult == null)
                CheckBusinessResult(fertiFertilizerBusinessResult);
            else
                businessResult.Merge(fertiFertilizerBusinessResult);
            CheckBusinessResult(businessResult);

            // Refresh description
            SupplyDescriptionView.ReferentialSupplyIdProperty.RaiseProperty(fertilizerView.SupplyDescription);
            // Name may have been set on the Entity without going through the view, so its change
            // is announced here.
            SupplyDescriptionView.NameProperty.RaiseProperty(fertilizerView.SupplyDescription);
        }

        /// <summary>
        /// Copies referential component values onto one data set. A full update replaces the whole
        /// description, while a partial update only fills missing NH4 and dry matter, scaled to the
        /// user's N.
        /// </summary>
        private static void UpdateComponentDataSet(bool isPartialComponentUpdate, FertilizerComponentDataSetView componentDataSetView, LookupSupply referentialFertilizer)
        {
            if (componentDataSetView != null)
            {
                // A full update copies the entire referential description with SetValues.
                if (!isPartialComponentUpdate)
                    componentDataSetView.Description.SetValues(referentialFertilizer.FertilizerComponentDataSet.Description, true);
                else
                {
                    // Scaling needs a user N and a non-zero referential N; the second check keeps
                    // the division below from using zero.
                    if (componentDataSetView.Description.N != null && referentialFertilizer.FertilizerComponentDataSet.Description.N != 0)
                    {
                        componentDataSetView.Description.BeginEdit();
                        // NH4 is filled only when it is missing or zero. It is scaled by the ratio
                        // of user N to referential N, so a referential N 10 and NH4 4 with a user
                        // N 5 gives 4 × 5 / 10 = 2.
                        if (componentDataSetView.Description.NH4 == null || componentDataSetView.Description.NH4 == 0)
                            componentDataSetView.Description.NH4 = (referentialFertilizer.FertilizerComponentDataSet.Description.NH4 * componentDataSetView.Description.N) / referentialFertilizer.FertilizerComponentDataSet.Description.N;
                        // Dry matter follows the same rule, so a referential dry matter of 30 with
                        // N 10 and a user N 5 gives 15.
                        if (componentDataSetView.Description.DryMatter == null || componentDataSetView.Description.DryMatter == 0)
                            componentDataSetView.Description.DryMatter = (referentialFertilizer.FertilizerComponentDataSet.Description.DryMatter * componentDataSetView.Description.N) / referentialFertilizer.FertilizerComponentDataSet.Description.N;
                        componentDataSetView.Description.EndEdit();
                    }
                }
                // set null YearId to force IsEditable state when modify N.
                Guid? harvestYearId = componentDataSetView.HarvestYearId;
                //-1 => to force change
                componentDataSetView.BeginEdit();
                // The year is saved, set to Guid.Empty and then restored, so it changes twice
                // within one edit and ends on its original value.
                componentDataSetView.HarvestYearId = Guid.Empty;
                componentDataSetView.HarvestYearId = harvestYearId;
                componentDataSetView.EndEdit();
            }
        }

        /// <summary>
        /// Update fertilizer if the referential fertilizer is linked to fertifertilizer in database.
        /// </summary>
        private BusinessResult UpdateFertiFertilizer(FertilizerView fertilizerView, LookupSupply referentialFertilizer)
        {
            // This empty result is returned as-is when no fertifertilizer lookup runs.
            var businessResult = new BusinessResult();

            // The referential supply is read again by id through the supply lookup to get its
            // FertiFertilizerId.
            var lookupReferentialFertilizer = InstanceFor<LookupSupplyDataProvider>(LookupSupplyDataProvider.Description).GetEntity(referentialFertilizer.Id);
            if (!lookupReferentialFertilizer.FertiFertilizerId.IsNullOrEmpty())
            {
                var provider = InstanceFor<LookupFertiFertilizerDataProvider>(LookupFertiFertilizerDataProvider.Description);
                // Only system-extract data for that single id is loaded, at information level.
                var filter = new LookupFertiFertilizerFilter { IdsToLoad = new HashSet<Guid> { lookupReferentialFertilizer.FertiFertilizerId.Value }, DataKinds = DataKinds.SystemExtract, LoadingLevel = LoadingLevel.LevelInformation };
                provider.GetEntities(filter, out businessResult);
                // The id is assigned only when loading had no violations; the result is returned
                // either way so the caller can report it.
                if (!businessResult.HasViolations())
                {
                    // The flag is raised around the assignment, and the finally block lowers it
                    // even if the assignment throws.
                    this._fertiFertilizerIdChangedAutomatically = true;
                    try
                    {
                        fertilizerView.Description.BeginEdit();
                        fertilizerView.Description.FertiFertilizerId = lookupReferentialFertilizer.FertiFertilizerId;
                    }
                    finally { this._fertiFertilizerIdChangedAutomatically = false; }
                }
            }
            else
            {
                // The flag stays raised both when the id is cleared and when ManageUpdateFertiData
                // is called because the view had no id.
                this._fertiFertilizerIdChangedAutomatically = true;
                try
                {
                    // null the FertiFertilizer only if the referential supply is not linked to a fertifertilizer
                    // but the view be linked to a fertifertilizer because maybe the user chose to user it 
                    // before he change the referential supply.
                    if (fertilizerView.Description.FertiFertilizerId != null)
                    {
                        fertilizerView.Description.BeginEdit();
                        fertilizerView.Description.FertiFertilizerId = null;
                    }
                    else
                        ManageUpdateFertiData();
                }
                finally { this._fertiFertilizerIdChangedAutomatically = false; }
            }
            // The caller merges this result or checks it, depending on whether an earlier lookup
            // ran.
            return businessResult;
        }

        /// <summary>
        /// Copy unknownHarvestYear ComponentDataSet to all ComponentDataSet on some cases,
        /// use to copy the ComponentDataSet at the time when the item is new or when it is first modified.
        /// </summary>
        /// <param name="fertilizerView">The Fertilizer View.</param>
        private void CopyFertilizerComponentDataSet(FertilizerView fertilizerView)
        {
            // The view must be non-null.
            ParameterHelper.CheckNullParameter(fertilizerView, "fertilizerView");

            // Copying applies only to items that are added or being added; existing items are left
            // as they are.
            if (fertilizerView.IsAdded || fertilizerView.IsAdding)
            {
                var modifiedComponentDataSets = new List<FertilizerComponentDataSetView>();
                // Sets that are modified or being modified are collected.
                foreach (FertilizerComponentDataSetView item in fertilizerView.ComponentDataSets)
                {
                    if (item.IsModified || item.IsModifying)
                        modifiedComponentDataSets.Add(item);
                }

                // if only one ComponentDataSet item is modified, so update others what ComponentDataSetÏtem not must to be UnknownHarvestYear
                // UnknownHarestYear is the first item in the collection.
                if (modifiedComponentDataSets.Count == 1)
                {

                    // Propagation happens only when exactly one set changed. Its UpdatingEntity
                    // description is copied to every other set; with zero or several changed sets
                    // nothing is copied.
                    FertilizerComponentDataSetView fertilizerComponentDataSet = modifiedComponentDataSets.First();
                    foreach (FertilizerComponentDataSetView item in fertilizerView.ComponentDataSets)
                    {
                        // ReferenceEquals skips the source set so it is not written over with its
                        // own values.
                        if (!ReferenceEquals(item, fertilizerComponentDataSet))
                            item.Description.SetValues(fertilizerComponentDataSet.UpdatingEntity.Description, true);
                    }
                }
            }
        }

        #endregion
    }
}
