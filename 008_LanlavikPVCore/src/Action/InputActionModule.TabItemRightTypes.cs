/*
 * Computes the RightType (None, ReadOnly or ReadWrite) that the action module exposes for its
 * fields, tabs, cells and buttons, recalculating on every read from the current action, the
 * function rights in FunctionManager.Instance, diagnosis settings, module states and the
 * third-user kind. Several getters share one guard chain: no current item, an empty operation id,
 * or function "303" with no right gives None before any lookup runs. The flooding and drying
 * rights then load the plots' crops and the operation through data providers and test them with
 * CuadernoActionRule. Most tab rights pass IsExtendedTabItemProdFactRightType through, after gates
 * on function rights and on IsCurrentActionAdvised. Only three members hold state: two
 * auto-properties and DefaultFilter, which forwards to ActionFilter.
 */
#region INCLUDE *** C#

using System;
using System.Collections.Generic;
using System.Linq;

using Lanlavik.Data;
using Lanlavik.ServiceModel;
using Lanlavik.Rights;
using Lanlavik.Windows.Rights;

using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.List.Operation;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;

using Lanlavik.PV.Core.Action.CuadernoAction;
using Lanlavik.PV.Core.Action.InputAction;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.List.Operation;
using Lanlavik.PV.Core.Mobility;
using Lanlavik.PV.Core.Settings;

using Lanlavik.PV.Core.UIEntityForm;

#endregion

#region PUBLIC *** CS Source Class, Implements, Extends InputActionModule

namespace Lanlavik.PV.Core.Action
{
    public partial class InputActionModule : PVModule<Common.Action.Action, ActionView>, ICropProvider
    {    
        /// <summary>
        /// IsForFloodingDate
        /// </summary>
        [DependOn("CurrentItems.CurrentPosition")]
        [DependOn("CurrentItems.CurrentItem.ActionDescription.OperationId")]
        [DependOn("CurrentItems.CurrentItem.ActionPlots[AnyItems].CropId")]
        public RightType FloodingDateRightType
        {
            // Returns ReadWrite only when an operation is chosen, function "303" grants some
            // right, the crops load, the operation is a sowing operation and the rice test on the
            // crops' species passes; every other path reaches the final None.
            get
            {
                // With no current item the getter skips every lookup and falls through to None.
                if (CurrentItems.CurrentItem != null)
                {
                    //[FRA_TR#41907] mantis PV : 41228 - IP-5FM1J8
                    //Filtre pour ne pas déclencher d'exception lors de l'upgrade
                    //Tant que l'intervention n'est pas validée on retourne RightType.None
                    if (GuidHelper.IsEqual(CurrentItems.CurrentItem.ActionDescription.OperationId, Guid.Empty))
                    {
                        return RightType.None;
                    }
                    //MTIS. #65679 : [TR] Données Environnement
                    if (FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "303"))
                    {
                        // Function "303" is checked before any crop or operation is loaded, so a
                        // user without that right costs no data-provider calls.
                        return RightType.None;
                    }
                    if (CurrentItems.CurrentItem.ActionPlots != null)
                    {
                        // Select is deferred, so the plots are enumerated once by IsNotNullOrEmpty
                        // and again when the HashSet is built. The set collapses duplicates: plots
                        // on crops A, A and B request only {A, B}.
                        IEnumerable<Guid> cropIds = CurrentItems.CurrentItem.ActionPlots.Select(ap => ap.CropId);

                        if (cropIds.IsNotNullOrEmpty())
                        {
                            LookupCropDataProvider lookupCropDataProvider = InstanceFor<LookupCropDataProvider>
                                    (LookupCropDataProvider.Description);
                           
                            // Short loading and basic crop info are enough here, because the only
                            // value read from the loaded crops is BotanicalSpeciesId.
                            LookupCropFilter lookupCropFilter = new LookupCropFilter
                            {
                                IdsToLoad = new HashSet<Guid>(cropIds),
                                LoadingLevel = LoadingLevel.Short,
                                DataKinds = DataKinds.AllItems,
                                CropInfoLevels = LookupCropInfoLevels.BasicInfo
                            };
                            BusinessResult<IEnumerable<LookupCrop>> lookupCropBusinessResult =
                                lookupCropDataProvider.GetEntities(lookupCropFilter);
                            // A failed crop load returns None at once instead of judging the
                            // action on a partial crop list.
                            if (!lookupCropBusinessResult.IsSuccess)
                            {
                                return RightType.None;
                            }

                            // The operation is loaded only after the crops load successfully; its
                            // kind id and national id decide whether this is a sowing operation.
                            var lookupOp = InstanceFor<LookupOperationDataProvider>
                               (LookupOperationDataProvider.Description).GetEntity(CurrentItems.CurrentItem.ActionDescription.OperationId);
                            if (CuadernoActionRule.IsSowingOperation(lookupOp.OperationKindId, lookupOp.NationalId))
                            {
                                // The rule receives the botanical species id of each loaded crop,
                                // one per distinct crop id.
                                if (CuadernoActionRule.ContainsRiceBotanicalSpecies(lookupCropBusinessResult.Value.Select
                                    (lookupCrop => lookupCrop.BotanicalSpeciesId)))
                                {
                                    return RightType.ReadWrite;
                                }
                            }
                        }
                    }
                }
                // Reached with no current item, no plots, no crop ids, a non-sowing operation or a
                // failed rice test.
                return RightType.None;
            }
        }
        
        /// <summary>
        /// ApplicationOriginDate Right
        /// </summary> 
        [DependOn("CurrentItems.CurrentPosition")]
        [DependOn("CurrentItems.CurrentItem.ActionDescription.OperationId")]
        public RightType TreatmentOriginAndDateRightType
        {
            // Runs the same empty-operation and function "303" guards as the flooding right, then
            // lets only the operation's national id decide; no crops are loaded, so the plots have
            // no effect on the result.
            get
            {
                if (CurrentItems.CurrentItem != null)
                {
                    //[FRA_TR#41907] mantis PV : 41228 - IP-5FM1J8
                    //Filtre pour ne pas déclencher d'exception lors de l'upgrade
                    //Tant que l'intervention n'est pas validée on retourne RightType.None
                    if (GuidHelper.IsEqual(CurrentItems.CurrentItem.ActionDescription.OperationId, Guid.Empty))
                    {
                        return RightType.None;
                    }
                    else if (FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "303"))
                    {
                        return RightType.None;
                    }
                    // If no operation is found for the id, the null check below sends the getter
                    // to None.
                    LookupOperation operation = InstanceFor<LookupOperationDataProvider>(LookupOperationDataProvider.Description).GetEntity(CurrentItems.CurrentItem.ActionDescription.OperationId);
                    if (operation != null && CuadernoActionRule.NeedsTreatmentInfo(operation.NationalId))
                    {
                        return RightType.ReadWrite;
                    }
                    return RightType.None;
                }
                // No current item means no operation to test, so None.
                return RightType.None;
            }
        }
        

        /// <summary>
        /// Gets the type of the phenological stage right.
        /// </summary>
        /// <value>The type of the phenological stage right.</value>
        [DependOn("CurrentItems.CurrentItem.ActionDescription.OperationId")]
        public RightType PhenologicalStageRightType
        {
            // With no current item this getter returns None, like the sibling properties.
            get
            {
                // Unlike the flooding and drying rights, this getter returns early on each failed
                // guard rather than nesting, and its single DependOn path is the operation id.
                if (CurrentItems.CurrentItem == null)
                {
                    return RightType.None;
                }
                //[FRA_TR#41907] mantis PV : 41228 - IP-5FM1J8
                //Filtre pour ne pas déclencher d'exception lors de l'upgrade
                //Tant que l'intervention n'est pas validée on retourne RightType.None
                if (GuidHelper.IsEqual(CurrentItems.CurrentItem.ActionDescription.OperationId, Guid.Empty))
                {
                    return RightType.None;
                }
                //MTIS. #65679 : [TR] Données Environnement
                if (FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "303"))
                {
                    return RightType.None;
                }
                var lookupOp = InstanceFor<LookupOperationDataProvider>(LookupOperationDataProvider.Description).GetEntity(CurrentItems.CurrentItem.ActionDescription.OperationId);
                // Only the operation's kind id decides; the national id and the plots' crops are
                // not consulted.
                if (CuadernoActionRule.IsTreatmentOperation(lookupOp.OperationKindId))
                {
                    return RightType.ReadWrite;
                }
                return RightType.None;
            }
        }

        /// <summary>
        /// Gets the type of the drying Date right.
        /// </summary>
        /// <value>The type of the drying date right.</value>
        [DependOn("CurrentItems.CurrentPosition")]
        [DependOn("CurrentItems.CurrentItem.ActionDescription.OperationId")]
        [DependOn("CurrentItems.CurrentItem.ActionPlots[AnyItems].CropId")]
        public RightType DryingDateRightType
        {
            // Follows the flooding-date structure step by step; the only difference is the
            // operation test, which here is NeedsDryingDate on kind id and national id. Both tests
            // still require a rice species among the plots' crops.
            get
            {
                if (CurrentItems.CurrentItem != null)
                {
                    //[FRA_TR#41907] mantis PV : 41228 - IP-5FM1J8
                    //Filtre pour ne pas déclencher d'exception lors de l'upgrade
                    //Tant que l'intervention n'est pas validée on retourne RightType.None
                    if (GuidHelper.IsEqual(CurrentItems.CurrentItem.ActionDescription.OperationId, Guid.Empty))
                    {
                        return RightType.None;
                    }
                    //MTIS. #65679 : [TR] Données Environnement
                    if (FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "303"))
                    {
                        return RightType.None;
                    }
                    if (CurrentItems.CurrentItem.ActionPlots != null)
                    {
                        // As above, the HashSet built from these ids requests each distinct crop
                        // once.
                        IEnumerable<Guid> cropIds = CurrentItems.CurrentItem.ActionPlots.Select(ap => ap.CropId);

                        if (cropIds.IsNotNullOrEmpty())
                        {
                            LookupCropDataProvider lookupCropDataProvider = InstanceFor<LookupCropDataProvider>
                                    (LookupCropDataProvider.Description);
                            
                            LookupCropFilter lookupCropFilter = new LookupCropFilter
                            {
                                IdsToLoad = new HashSet<Guid>(cropIds),
                                LoadingLevel = LoadingLevel.Short,
                                DataKinds = DataKinds.AllItems,
                                CropInfoLevels = LookupCropInfoLevels.BasicInfo
                            };
                            BusinessResult<IEnumerable<LookupCrop>> lookupCropBusinessResult =
                                lookupCropDataProvider.GetEntities(lookupCropFilter);
                            // A failed crop load gives None, so the drying date stays closed
                            // whenever crop data cannot be read.
                            if (!lookupCropBusinessResult.IsSuccess)
                            {
                                return RightType.None;
                            }
                            
                            var lookOp = InstanceFor<LookupOperationDataProvider>
                                (LookupOperationDataProvider.Description).GetEntity(CurrentItems.CurrentItem.ActionDescription.OperationId);
                            // The drying-date rule and the rice test must both pass; a drying
                            // operation on plots with no rice crop returns None.
                            if (CuadernoActionRule.NeedsDryingDate(lookOp.OperationKindId, lookOp.NationalId))
                            {
                                if (CuadernoActionRule.ContainsRiceBotanicalSpecies(lookupCropBusinessResult.Value.Select
                                    (lookupCrop => lookupCrop.BotanicalSpeciesId)))
                                {
                                    return RightType.ReadWrite;
                                }
                            }
                        }
                    }
                }
                return RightType.None;
            }
        }
        
        /// <summary>
        /// Has Right On All Actions
        /// </summary>
        /// <returns></returns>
        public static bool GetHasRightOnAllActions()
        {
            // A MAIN third-user kind gets true without consulting function "324". For any other
            // kind, a ReadOnly or ReadWrite right on that function counts as having the right;
            // only None refuses.
            if (PVContextManager.GetThirdUserKind() == ThirdUserKind.MAIN)
            {
                return true;
            }
            return FunctionManager.Instance.GetFunction("324").RightType != RightType.None;
        }

        /// <summary>
        /// Has Right On All Actions
        /// </summary>
        public static bool HasRightOnAllActions
        {
            // Static and recomputed on every read, so it reflects the current context and function
            // rights without needing a module instance.
            get
            {
                return GetHasRightOnAllActions();
            }
        }

        /// <summary>
        /// Has Right On All Actions Right Type
        /// </summary>
        public static RightType HasRightOnAllActionsRightType
        {
            get
            {
                // This value is never None: lacking the right still leaves ReadOnly, having it
                // gives ReadWrite.
                if (!HasRightOnAllActions)
                {
                    return RightType.ReadOnly;
                }
                return RightType.ReadWrite;
            }
        }

        /// <summary>
        /// Gets the type of the diag phyto excluded right.
        /// </summary>
        /// <value>The type of the diag phyto excluded right.</value>
        [DependOn("CurrentItems.CurrentPosition")]
        [DependOn("CurrentItems.CurrentItem.ActionDescription.ActionStatusId")]
        public RightType ActionDiagPhytoExcludedRightType
        {
            // Starts at None and stays there with no current item, for an advised action, or when
            // the diagnosis settings disallow phyto exclusion. Otherwise only a ReadWrite right on
            // function "333" yields ReadWrite; a missing function or any other right yields
            // ReadOnly. For example, function "333" at None gives ReadOnly, not None.
            get
            {
                RightType rightType = RightType.None;
                if (CurrentItems.CurrentItem != null )
                {
                    if (IsCurrentActionAdvised)
                    {
                        rightType = RightType.None;
                    }
                    else if (SettingsManager.GetSettings<DiagnosisSettings>().
                        DiagnosisDomainSettings.IsDiagPhytoExclusionAllowed)
                    {
                        //Check the right to modify the custom field
                        if (FunctionManager.Instance.GetFunction("333") != null)
                        {
                            // GetFunction is called a second time here, after the null check above
                            // has confirmed the function exists.
                            if (FunctionManager.Instance.GetFunction("333").RightType.Equals
                                (RightType.ReadWrite))
                            {
                                rightType = RightType.ReadWrite;
                            }
                            else
                            {
                                rightType = RightType.ReadOnly;
                            }
                        }
                        else
                        {
                            rightType = RightType.ReadOnly;
                        }
                    }
                }
                return rightType;
            }
        }

        /// <summary>
        /// Gets the type of the diag phyto excluded right.
        /// </summary>
        /// <value>The type of the diag phyto excluded right.</value>
        public static RightType DisplayDiagPhytoExcludedColumn
        {
            // Depends only on the diagnosis setting, not on the current item or any function
            // right, so the result is ReadWrite or None and never ReadOnly.
            get
            {
                if (SettingsManager.GetSettings<DiagnosisSettings>().
                        DiagnosisDomainSettings.IsDiagPhytoExclusionAllowed)
                {
                    return RightType.ReadWrite;
                }
                return RightType.None;
            }
        }
        
        /// <summary>
        /// Gets the IsExtendedTabItemProdFactRightType.
        /// </summary>
        /// <value>The IsExtendedTabItemProdFact right type.</value>
        [DependOn("CurrentItems.CurrentPosition")]
        [DependOn("CurrentItems.CurrentItem.ActionDescription.OperationId")]
        [DependOn("CurrentItems.CurrentItem.ActionPlots[AnyItems].SupportId")]
        [DependOn("CurrentItems.CurrentItem.ActionPlots.IsEmpty")]
        public RightType IsExtendedTabItemProdFactRightType
        {
            // ReadWrite when the user cannot add actions, or when the current item's first plot
            // has a non-empty SupportId; otherwise ReadOnly, so never None. Only ActionPlots[0] is
            // inspected. Example: a user who can add actions, with no plots or with a first plot
            // lacking a support, gets ReadOnly. Many getters below return this value, so changing
            // it changes all of them.
            get
            {
                if (!CanUserAddAction || (CurrentItems.CurrentItem != null && CurrentItems.CurrentItem.ActionPlots != null &&
                    CurrentItems.CurrentItem.ActionPlots.Any() &&
                    !GuidHelper.IsNullOrEmpty(CurrentItems.CurrentItem.ActionPlots[0].SupportId)))
                {
                    return RightType.ReadWrite;
                }
                return RightType.ReadOnly;
            }
        }
        
        /// <summary>
        /// Gets the type of the ActionDocument navigator override right.
        /// </summary>
        /// <value>The type of the ActionDocument navigator override right.</value>
        [DependOn("IsExtendedTabItemProdFactRightType")]
        public RightType ActionDocumentTabItemOverrideRightType
        {
            get
            {
                // The variable holds function "321"; a missing function or any right short of
                // ReadWrite closes the tab with None.
                var function426 = FunctionManager.Instance.GetFunction("321");
                if (function426 == null || function426.RightType != RightType.ReadWrite)
                {
                    return RightType.None;
                }

                //Mantis #81323 (IP-64V6U9) Ajout d'une condition supplémentaire afin de ne pas afficher cette onglet
                // - si on donne les informations technico-commerciales pour les organismes augmentés en volumes
                // ou les mobilités temporaires.
                if (OrganismMobilityModeManager.CurrentMode == OrganismMobilityMode.MobilityTempVol)
                {
                    return RightType.None;
                }

                // Any configuration type other than FonctionnementNormal also gives None.
                if (ServiceProvider.Instance.CurrentConfigurationType != Lanlavik.ServiceModel.Configuration.ConfigurationType.FonctionnementNormal)
                {
                    return RightType.None;
                }
                // Past all three gates the result is the ReadOnly or ReadWrite of
                // IsExtendedTabItemProdFactRightType.
                return IsExtendedTabItemProdFactRightType;
            }
        }

        /// <summary>
        /// Gets the type of the ActionDocument navigator right.
        /// </summary>
        /// <value>The type of the ActionDocument navigator right.</value>
        [DependOn("CurrentItems.CurrentPosition")]
        [DependOn("CurrentItems[AnyItems].ActionDescription.ActionStatusId")]
        [DependOn("IsExtendedTabItemProdFactRightType")]
        public RightType ActionDocumentNavigatorRightType
        {
            // For an advised action the document navigator shows the override right only while the
            // OpenFromFertiPlot state is active, and None otherwise; for any other action it
            // always returns the override right.
            get
            {
                //on intervention advised
                if (IsCurrentActionAdvised)
                {
                    if (States.IsActive(CommonStates.OpenFromFertiPlot))
                    {
                        return ActionDocumentTabItemOverrideRightType;
                    }
                    return RightType.None;
                }
                return ActionDocumentTabItemOverrideRightType;
            }
        }
        
        /// <summary>
        /// None unless there is a current, non-advised action whose operation loads with
        /// IsHarvestVisible equal to 1 and function "35" exists with a right at or above ReadOnly;
        /// then the tab takes IsExtendedTabItemProdFactRightType.
        /// </summary>
        [DependOn("IsExtendedTabItemProdFactRightType")]
        [DependOn("CurrentItems[AnyItems].ActionDescription.ActionStatusId")]
        public RightType HarvestTabItemOverrideRightType
        {
            get
            {
                RightType result = RightType.None;
                if (CurrentItems.CurrentItem != null && !IsCurrentActionAdvised)
                {
                    LookupOperation currentLookupOperation = null;

                    // The operation is loaded only for a set id, so a new action without an
                    // operation leaves it null and the result at None.
                    if (!GuidHelper.IsNullOrEmpty(CurrentItems.CurrentItem.ActionDescription.OperationId))
                    {
                        currentLookupOperation = LookupOperationDataProviderDescription.GetEntity(CurrentItems.CurrentItem.ActionDescription.OperationId);
                    }
                    // The >= test uses the numeric order of RightType members, so any member
                    // ordered at or above ReadOnly passes.
                    if (currentLookupOperation != null && (currentLookupOperation.IsHarvestVisible == 1 &&
                        FunctionManager.Instance.GetFunction("35") != null &&
                        FunctionManager.Instance.GetFunction("35").RightType >= RightType.ReadOnly))
                    {
                        result = IsExtendedTabItemProdFactRightType;
                    }
                }
                return result;
            }
        }
        
        #region Tabitems with RightType override properties *** UI Logic

        /// <summary>
        /// Gets the farm override right type.
        /// </summary>
        /// <value>The type of the farm override right.</value>
        public RightType FarmOverrideRightType
        {
            // Always ReadWrite, independent of the current item, rights and states.
            get
            {
                return RightType.ReadWrite;
            }
        }

        #endregion

        /// <summary>
        /// Gets the type of the supply drench ratio cell override right.
        /// </summary>
        /// <value>The type of the supply drench ratio cell override right.</value>
        [DependOn("CurrentItems.CurrentItem.ActionDescription.SupplyDrenchOverrideRightType")]
        [DependOn("CurrentItems.CurrentItem.ActionDescription.DrenchVolume")]
        [DependOn("CurrentItems.CurrentItem.ActionDescription.OperationId")]
        public RightType SupplyDrenchRatioCellOverrideRightType
        {
            get
            {
                RightType result = RightType.None;
                // The cell appears only when there is a current item, it is not post-treatment and
                // the description's drench override is ReadWrite; with no current item it is None,
                // like the sibling properties.
                if (CurrentItems.CurrentItem != null && !IsCurrentItemPostTreatment() && CurrentItems.CurrentItem.ActionDescription.SupplyDrenchOverrideRightType == RightType.ReadWrite)
                {
                    decimal? drenchVolume = CurrentItems.CurrentItem.ActionDescription.DrenchVolume;
                    // A lifted comparison with null is false, so a null volume gives ReadOnly, as
                    // do zero and negative volumes; 2.5 gives ReadWrite, 0 gives ReadOnly.
                    result = (drenchVolume > default(decimal) && drenchVolume != null) ? RightType.ReadWrite : RightType.ReadOnly;
                }
                return result;
            }
        }

        [DependOn("IsExtendedTabItemProdFactRightType")]
        [DependOn("CurrentItems[AnyItems].ActionDescription.ActionStatusId")]
        public RightType ThirdRightType
        {
            // None for an advised action, or when functions "21", "22" and "23" all exist and all
            // have None. If any of the three is missing, that all-None test fails and the result
            // follows IsExtendedTabItemProdFactRightType.
            get
            {
                RightType rightType;
                if (IsCurrentActionAdvised)
                {
                    rightType = RightType.None;
                }
                else if (FunctionManager.Instance.GetFunction("21") != null && FunctionManager.Instance.GetFunction("21").RightType == RightType.None &&
                    FunctionManager.Instance.GetFunction("22") != null && FunctionManager.Instance.GetFunction("22").RightType == RightType.None &&
                    FunctionManager.Instance.GetFunction("23") != null && FunctionManager.Instance.GetFunction("23").RightType == RightType.None)
                {
                    rightType = RightType.None;
                }
                else if (IsExtendedTabItemProdFactRightType == RightType.ReadOnly)
                {
                    // Since IsExtendedTabItemProdFactRightType is never None, these two branches
                    // simply copy its ReadOnly or ReadWrite.
                    rightType = RightType.ReadOnly;
                }
                else
                {
                    rightType = RightType.ReadWrite;
                }
                return rightType;
            }
        }

        /// <summary>
        /// Equipments RightType
        /// </summary>
        /// <value>The equipment right type.</value>
        [DependOn("IsExtendedTabItemProdFactRightType")]
        [DependOn("CurrentItems[AnyItems].ActionDescription.ActionStatusId")]
        public RightType EquipmentRightType
        {
            // None for an advised action or when function "10226" is missing. A ReadWrite function
            // right is capped by IsExtendedTabItemProdFactRightType; any other function right
            // passes through unchanged. Example: function "10226" at ReadOnly gives ReadOnly
            // whatever the plots' supports.
            get
            {
                RightType rightType = RightType.None;
                if (!IsCurrentActionAdvised && FunctionManager.Instance.GetFunction("10226") != null)
                {
                    rightType = FunctionManager.Instance.GetFunction("10226").RightType == RightType.ReadWrite
                     ? IsExtendedTabItemProdFactRightType : FunctionManager.Instance.GetFunction("10226").RightType;
                }
                return rightType;
            }
        }
        
        [DependOn("IsExtendedTabItemProdFactRightType")]
        [DependOn("CurrentItems[AnyItems].ActionDescription.ActionStatusId")]
        public RightType MotivationRightType
        {
            // Advised actions get None, as do users whose function "38" exists with None; a
            // missing function "38" does not block, and the tab then takes
            // IsExtendedTabItemProdFactRightType.
            get
            {
                RightType rightType;
                if (IsCurrentActionAdvised || (FunctionManager.Instance.GetFunction("38") != null && FunctionManager.Instance.GetFunction("38").RightType == RightType.None))
                {
                    rightType = RightType.None;
                }
                else
                {
                    rightType = IsExtendedTabItemProdFactRightType;
                }
                return rightType;
            }
        }
        
        [DependOn("IsExtendedTabItemProdFactRightType")]
        [DependOn("CurrentItems[AnyItems].ActionDescription.ActionStatusId")]
        public RightType EconomicRightType
        {
            // Unlike its siblings this getter does not test IsCurrentActionAdvised; only function
            // "143" existing with None closes the tab.
            get
            {
                RightType rightType;
                if (FunctionManager.Instance.GetFunction("143") != null && FunctionManager.Instance.GetFunction("143").RightType == RightType.None)
                {
                    rightType = RightType.None;
                }
                else
                {
                    rightType = IsExtendedTabItemProdFactRightType;
                }
                return rightType;
            }
        }
        
        [DependOn("IsExtendedTabItemProdFactRightType")]
        [DependOn("CurrentItems[AnyItems].ActionDescription.ActionStatusId")]
        public RightType SupplyOverrideRightType
        {
            // Advised actions test only functions "41" and "42"; other actions need all of "41" to
            // "45", "111" and "112" to exist with None before the result is None. Any missing
            // function, or a single one with a right, breaks that chain, and the result then
            // copies IsExtendedTabItemProdFactRightType. Example: a non-advised action where only
            // "112" is ReadOnly still gets ReadOnly or ReadWrite.
            get
            {
                RightType rightType;
                if (IsCurrentActionAdvised)
                {
                    if ((FunctionManager.Instance.GetFunction("41") != null && FunctionManager.Instance.GetFunction("41").RightType == RightType.None &&
                            FunctionManager.Instance.GetFunction("42") != null && FunctionManager.Instance.GetFunction("42").RightType == RightType.None))
                    {
                        rightType = RightType.None;
                    }
                    else if (IsExtendedTabItemProdFactRightType == RightType.ReadOnly)
                    {
                        rightType = RightType.ReadOnly;
                    }
                    else
                    {
                        rightType = RightType.ReadWrite;
                    }
                }
                else
                {
                    if ((FunctionManager.Instance.GetFunction("41") != null && FunctionManager.Instance.GetFunction("41").RightType == RightType.None &&
                        FunctionManager.Instance.GetFunction("42") != null && FunctionManager.Instance.GetFunction("42").RightType == RightType.None &&
                        FunctionManager.Instance.GetFunction("43") != null && FunctionManager.Instance.GetFunction("43").RightType == RightType.None && 
                        FunctionManager.Instance.GetFunction("44") != null && FunctionManager.Instance.GetFunction("44").RightType == RightType.None && 
                        FunctionManager.Instance.GetFunction("45") != null && FunctionManager.Instance.GetFunction("45").RightType == RightType.None &&
                        FunctionManager.Instance.GetFunction("111") != null && FunctionManager.Instance.GetFunction("111").RightType == RightType.None &&
                        FunctionManager.Instance.GetFunction("112") != null && FunctionManager.Instance.GetFunction("112").RightType == RightType.None))
                    {
                        rightType = RightType.None;
                    }
                    else if (IsExtendedTabItemProdFactRightType == RightType.ReadOnly)
                    {
                        rightType = RightType.ReadOnly;
                    }
                    else
                    {
                        rightType = RightType.ReadWrite;
                    }
                }
                return rightType;
            }
        }
        
        /// <summary>
        /// Gets the default filter of the module.
        /// </summary>
        public override DefaultFilterSettings DefaultFilter
        {
            // The module keeps no copy of the default filter; reads and writes go straight to
            // ActionFilter.DefaultFilterSettings.
            get
            {
                return ActionFilter.DefaultFilterSettings;
            }
            set
            {
                // Assigning replaces the filter's settings object with the value given.
                ActionFilter.DefaultFilterSettings = value;
            }
        }
        
        /// <summary>
        /// Plain auto-property with no validation or change logic attached.
        /// </summary>
        public bool IsStartingDateModifying
        {
            get; set;
        }

        /// <summary>
        /// Is used to update the product formulations (and display a technical message)
        /// </summary>
        public ActionView OldCurrentItem
        {
            // Holds whatever action view callers assign; nothing in these getters sets or reads
            // it.
            get;
            set;
        }
        
        [DependOn("CurrentItems.CurrentItem.ActionPlots[AnyItems].PlotId")]
        [DependOn("CurrentItems.CurrentItem.ActionDescription.OperationId")]
        [DependOn("CurrentItems.CurrentItem.ActionDescription.ActionStatusId")]
        [DependOn("CurrentItems.CurrentPosition")]
        public RightType IsCeeModaleButtonVisibleRightType
        {
            // None when the intake-dose right is None; otherwise HasAfterIntakeDoseAndCoeffRight
            // decides. Unlike AfterIntakeDoseRightType, an advised action is not forced to
            // ReadOnly here.
            get
            {
                if (this.ActionIntakeDoseRightTypeMethod() == RightType.None)
                {
                    return RightType.None;
                }
                return HasAfterIntakeDoseAndCoeffRight();
            }
        }
               
        [DependOn("CurrentItems.CurrentItem.ActionDescription.OperationId")]
        [DependOn("CurrentItems.CurrentItem.ActionDescription.ActionStatusId")]
        public RightType ActionIntakeDoseRightType
        {
            get
            {
                // Forwards to ActionIntakeDoseRightTypeMethod, the same computation that guards
                // the CEE button and the after-intake dose rights.
                return this.ActionIntakeDoseRightTypeMethod();
            }
        }
        
        /// <summary>
        /// Gets the after intake dose right type.
        /// </summary>
        /// <value>The type of the after intake dose right.</value>
        [DependOn("CurrentItems.CurrentItem.ActionDescription.OperationId")]
        [DependOn("CurrentItems.CurrentItem.ActionDescription.ActionStatusId")]
        [DependOn("CurrentItems.CurrentItem.ActionPlots[AnyItems].PlotId")]
        [DependOn("CurrentItems.CurrentPosition")]
        public RightType AfterIntakeDoseRightType
        {
            // The order matters: a None intake-dose right wins first, then an advised action gets
            // ReadOnly, and only a non-advised action reaches HasAfterIntakeDoseAndCoeffRight. An
            // advised action with an intake-dose right therefore reads ReadOnly.
            get
            {
                if (this.ActionIntakeDoseRightTypeMethod() == RightType.None)
                {
                    return RightType.None;
                }
                if (IsCurrentActionAdvised)
                {
                    return RightType.ReadOnly;
                }
                return HasAfterIntakeDoseAndCoeffRight();
            }
        }
        
        [DependOn("CurrentItems.CurrentPosition")]
        [DependOn("CurrentItems[AnyItems].ActionDescription.ActionStatusId")]
        public RightType UserActionRightType
        {
            // ReadWrite for any action that is not advised, None for advised ones; this is the
            // inverse of FertiActionRightType, so exactly one of the two is ReadWrite.
            get
            {
                if (IsCurrentActionAdvised)
                {
                    return RightType.None;
                }
                return RightType.ReadWrite;
            }
        }

        /// <summary>
        /// Gets the type of the ferti action right.
        /// </summary>
        /// <value>The type of the ferti action right.</value>
        [DependOn("CurrentItems.CurrentPosition")]
        [DependOn("CurrentItems[AnyItems].ActionDescription.ActionStatusId")]
        public RightType FertiActionRightType
        {
            // ReadWrite only for an advised action, None otherwise.
            get
            {
                if (IsCurrentActionAdvised)
                {
                    return RightType.ReadWrite;
                }
                return RightType.None;
            }
        }

        /// <summary>
        /// Gets the type of the ferti action read only right.
        /// </summary>
        /// <value>The type of the ferti action readonly right.</value>
        [DependOn("CurrentItems.CurrentPosition")]
        [DependOn("CurrentItems[AnyItems].ActionDescription.ActionStatusId")]
        public RightType FertiActionReadOnlyRightType
        {
            // Same test as FertiActionRightType, giving ReadOnly instead of ReadWrite for an
            // advised action.
            get
            {
                if (IsCurrentActionAdvised)
                {
                    return RightType.ReadOnly;
                }
                return RightType.None;
            }
        }

        public RightType ActionStatusRightType
        {
            // ReadOnly while the module state OpenFromFertiPlot is active, ReadWrite otherwise;
            // the current item and the function rights play no part.
            get
            {
                RightType rightType;
                if (States.IsActive(CommonStates.OpenFromFertiPlot))
                {
                    rightType = RightType.ReadOnly;
                }
                else
                {
                    rightType = RightType.ReadWrite;
                }
                return rightType;
            }
        }
    }
}

#endregion
