/*
 * Saves the crop list module's pending edits in one of three ways: it deletes queued entities,
 * adds a new crop, or updates a modified crop through the input crop service. For an add or an
 * update, it builds a trimmed crop object whose contents depend on the flags from
 * CalculateCropInfoLevel. It splits the current view's growth stages and varieties into new,
 * edited and deleted collections and sends them all in one service call. Every rule check and
 * service call merges into one BusinessResult, and some "in use" violations are rewritten, shown
 * in a dialog or cleared. On success, ids returned by the service are written back to the views,
 * module change flags are reset and a crop data change is notified. Otherwise the result is thrown
 * and the command reports failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using IC = Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.Windows.Data;
using Lanlavik.Windows;
using PVList = Lanlavik.PV.Common.List;
using Lanlavik.PV.Common.List;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Core.Map.Representation;

namespace Lanlavik.PV.Core.List.Crop
{
    public partial class InputCropModule : PVModule<PVList.Crop.Crop, InputCrop.CropView>
    {
        /// <summary>
        /// Save command handler: at most one of three branches runs. Deletion runs when
        /// DeletedEntities is non-empty. Add runs when the current item is marked added. Update
        /// runs when it is modified and at least one info level flag is set. Otherwise an empty
        /// result is used. The cleanup sections after the branches run in every case.
        /// </summary>
        private void Manager_SaveExecuted(object sender, ExecutedEventArgs e)
        {
            // Collects violations from the rule check and the service calls. Each later step tests
            // HasViolations on it, so it must start empty for the add and update branches.
            BusinessResult result = new BusinessResult();

            // Stays null unless AddCrop or UpdateCrop runs, and is written back to the view only
            // when it holds a non-empty Guid.
            Guid? newCropId = null;

            // These six collections stay null when their info level bit is not set, and in that
            // case they are passed to the service as null.
            PVList.Crop.GrowthStageCollection newGrowthStages = null;
            PVList.Crop.GrowthStageCollection editedGrowthStages = null;
            PVList.Crop.GrowthStageCollection deletedGrowthStages = null;

            PVList.Crop.VarietyCollection newVarieties = null;
            PVList.Crop.VarietyCollection editedVarieties = null;
            PVList.Crop.VarietyCollection deletedVarieties = null;

            BusinessResult<Guid?> businessResult;

            // Flags value computed from the pending edits, and each section below tests its own
            // bit with (level & flag) == flag. For example, a level with GrowthStages and
            // CropExport set builds the growth stage collections and the export, but leaves the
            // variety collections null.
            PVList.Crop.CropInfoLevels cropInformationLevel = CalculateCropInfoLevel();
            // Filled by the service through an out parameter. Its keys are ids returned by the
            // service, and its values are ids currently held by variety views. After a successful
            // save it is used to rename those views.
            Dictionary<Guid, Guid> varietiesIds = null;
            // Set when a botanical species change is refused because the crop is in use. The
            // cleanup sections below then keep the UsingError violations instead of clearing them.
            bool botanicalSpeciesChangeRefused = false;

            // Deletions take precedence: while anything is queued for deletion, the current item
            // is neither added nor updated in this call.
            if (DeletedEntities.Count > 0)
            {
                CropDeleteManager cropDeleteManager = new CropDeleteManager(this);

                // The delete manager receives the module itself and replaces result through its
                // out parameter, so nothing recorded before this point would survive.
                cropDeleteManager.TryDeleteEntities(out result);
            }
            else if (CurrentItems.CurrentItem != null && CurrentItems.CurrentItem.IsAdded)
            {
                #region New Crop
                // Only the id, the description and CuadernoInfo are copied. Child collections
                // start null and are filled only for the info level bits that are set, so the
                // service receives just the parts that changed.
                PVList.Crop.Crop modifiedCrop = new PVList.Crop.Crop()
                {
                    Id = CurrentItems.CurrentItem.Entity.Id,
                    CropDescription = CurrentItems.CurrentItem.Entity.CropDescription,
                    CuadernoInfo = CurrentItems.CurrentItem.Entity.CuadernoInfo,
                    GrowthStages = null,
                    Varieties = null,
                    CropExport = null
                };

                // The unicity rule runs only when growth stages or varieties are part of the save.
                // Its violations land in result and skip both the collection split and the AddCrop
                // call.
                if (((cropInformationLevel & PVList.Crop.CropInfoLevels.GrowthStages) == PVList.Crop.CropInfoLevels.GrowthStages) || ((cropInformationLevel & PVList.Crop.CropInfoLevels.Varieties) == PVList.Crop.CropInfoLevels.Varieties))
                {
                    // Reports into result, which the check on the next line reads.
                    new CropRule().CheckVarietiesAndGrowthStagesUnicity(CurrentItems.CurrentItem.Entity, result);

                    if (!result.HasViolations())
                    {
                        // Deferred query for other crop views that share the current crop's
                        // botanical species id. It is evaluated again by each foreach that uses
                        // it, not here.
                        var modifiedCropsWithSamePACCrop = from item in CurrentItems
                                                           where (item.CropDescription.BotanicalSpecies.Id == CurrentItems.CurrentItem.CropDescription.BotanicalSpecies.Id)
                                                                && (item.Id != CurrentItems.CurrentItem.Id)
                                                           select item;

                        if ((cropInformationLevel & PVList.Crop.CropInfoLevels.GrowthStages) == PVList.Crop.CropInfoLevels.GrowthStages)
                        {
                            #region Growth stages

                            // Added views count as new, and views that are not added but modified
                            // count as edited. A view that is both added and modified lands only
                            // in the new collection.
                            newGrowthStages = new PVList.Crop.GrowthStageCollection(from item in CurrentItems.CurrentItem.GrowthStages
                                                                                    where item.IsAdded
                                                                                    select item.Entity);

                            editedGrowthStages = new PVList.Crop.GrowthStageCollection(from item in CurrentItems.CurrentItem.GrowthStages
                                                                                       where !item.IsAdded && item.IsModified
                                                                                       select item.Entity);

                            // Deleted stages come from the module's pending list, not from the
                            // current item's collection.
                            deletedGrowthStages = new PVList.Crop.GrowthStageCollection(from item in _deletedGrowthStages
                                                                                        select item.Entity);

                            // Check if GrowthStageCollection is initialized by default (grand champ).
                            if (CurrentItems.CurrentItem.IsGrowthStageCollectionInitializedByReferential)
                            {
                                // When the stages came from referential data, every stage on the
                                // entity that is not already in newGrowthStages (matched by id) is
                                // appended. This makes the service create the whole set.
                                foreach (var gs in CurrentItems.CurrentItem.Entity.GrowthStages)
                                {
                                    if (newGrowthStages.Find(item => item.Id == gs.Id) == null)
                                    {
                                        newGrowthStages.Add(gs);
                                    }
                                }

                                if (modifiedCrop.GrowthStages == null)
                                {
                                    modifiedCrop.GrowthStages = new PVList.Crop.GrowthStageCollection();
                                }

                                // Only the first entry of newGrowthStages is placed on the crop
                                // object itself; the full set travels in the separate collection
                                // argument.
                                modifiedCrop.GrowthStages.Add(newGrowthStages.First());
                            }

                            foreach (InputCrop.CropView cropFromSameGroup in modifiedCropsWithSamePACCrop)
                            {
                                // Drops the cached growth stage collection on every other view of
                                // the same botanical species.
                                cropFromSameGroup.Entity.GrowthStages = null;
                            }

                            #endregion
                        }

                        if ((cropInformationLevel & PVList.Crop.CropInfoLevels.Varieties) == PVList.Crop.CropInfoLevels.Varieties)
                        {
                            #region Varieties

                            newVarieties = new PVList.Crop.VarietyCollection(from item in CurrentItems.CurrentItem.Varieties
                                                                             where item.IsAdded
                                                                             select item.Entity);

                            editedVarieties = new PVList.Crop.VarietyCollection(from item in CurrentItems.CurrentItem.Varieties
                                                                                where !item.IsAdded && item.IsModified
                                                                                select item.Entity);

                            // Deleted varieties are sent as bare Variety objects that carry only
                            // the id taken from _deletedVarietiesIds.
                            deletedVarieties = new PVList.Crop.VarietyCollection();
                            foreach (Guid varietyId in _deletedVarietiesIds)
                            {
                                deletedVarieties.Add(new PVList.Crop.Variety() { Id = varietyId });
                            }

                            foreach (InputCrop.CropView cropFromSameGroup in modifiedCropsWithSamePACCrop)
                            {
                                // Same-species views also lose their cached varieties, mirroring
                                // the growth stage handling above.
                                cropFromSameGroup.Entity.Varieties = null;
                            }

                            #endregion
                        }
                    }
                }

                // Export data does not depend on the unicity check and is built even when that
                // check failed. It is only sent if result has no violations.
                if ((cropInformationLevel & PVList.Crop.CropInfoLevels.CropExport) == PVList.Crop.CropInfoLevels.CropExport)
                {
                    modifiedCrop.CropExport = new PVList.Crop.CropExport();

                    // Residues and meadow exports are copied only when present and non-empty.
                    // Otherwise the new CropExport keeps its defaults.
                    if ((CurrentItems.CurrentItem.CropExport.Residues != null) && (CurrentItems.CurrentItem.CropExport.Residues.Count > 0))
                    {
                        modifiedCrop.CropExport.Residues = new PVList.Crop.ResiduesCollection(CurrentItems.CurrentItem.CropExport.Residues.Select(item => item.Entity).ToList());
                    }

                    if ((CurrentItems.CurrentItem.CropExport.MeadowExports != null) && (CurrentItems.CurrentItem.CropExport.MeadowExports.Count > 0))
                    {
                        modifiedCrop.CropExport.MeadowExports = new PVList.Crop.MeadowExportCollection(CurrentItems.CurrentItem.CropExport.MeadowExports.Select(item => item.Entity).ToList());
                    }
                }

                if (!result.HasViolations())
                {
                    // Any of the six collections left null tells the service that section is not
                    // part of this save. The info level is passed alongside them.
                    businessResult = ServiceProviderHelper<IInputCropService>.Instance.AddCrop(modifiedCrop,
                                                                                                newVarieties,
                                                                                                editedVarieties,
                                                                                                deletedVarieties,
                                                                                                newGrowthStages,
                                                                                                editedGrowthStages,
                                                                                                deletedGrowthStages,
                                                                                                cropInformationLevel,
                                                                                                out varietiesIds);

                    // Merge keeps earlier rule violations and adds those from the service, so
                    // later checks see both.
                    result.Merge(businessResult);
                    newCropId = businessResult.Value;

                    if (result.IsSuccess)
                    {
                        // The description's aspect is registered with AspectDataProvider only
                        // after a successful add.
                        AspectDataProvider.Add(modifiedCrop.CropDescription.Aspect);
                    }
                }

                #endregion
            }
            else if ((CurrentItems.CurrentItem != null) && CurrentItems.CurrentItem.IsModified && (cropInformationLevel != PVList.Crop.CropInfoLevels.None))
            {
                #region Modified Crop
                // The update sends a reduced description with the species id and yield units. The
                // species id must be set here, because .Value on an empty Nullable throws.
                PVList.Crop.Crop modifiedCrop = new PVList.Crop.Crop()
                {
                    Id = CurrentItems.CurrentItem.Entity.Id,
                    CropDescription =
                    new PVList.Crop.CropDescription()
                    {
                        BotanicalSpecies =
                            new PVList.Crop.BotanicalSpecies()
                            {
                                Id = CurrentItems.CurrentItem.CropDescription.BotanicalSpecies.Id!.Value
                            },
                        YieldUnitId = CurrentItems.CurrentItem.CropDescription.YieldUnitId,
                        ResidueYieldUnitId = CurrentItems.CurrentItem.CropDescription.ResidueYieldUnitId
                    },
                    CuadernoInfo = CurrentItems.CurrentItem.Entity.CuadernoInfo,
                    GrowthStages = null,
                    Varieties = null,
                    CropExport = null
                };

                // NationalId and MinistryCode are copied only when they hold a value, so empty
                // ones are left unset on the reduced description.
                if (!GuidHelper.IsNullOrEmpty(CurrentItems.CurrentItem.CropDescription.NationalId))
                {
                    modifiedCrop.CropDescription.NationalId = CurrentItems.CurrentItem.CropDescription.NationalId;
                }
                if (!String.IsNullOrEmpty(CurrentItems.CurrentItem.CropDescription.MinistryCode))
                {
                    modifiedCrop.CropDescription.MinistryCode = CurrentItems.CurrentItem.CropDescription.MinistryCode;
                }
                // With LookupCrop set, the reduced description is replaced by the entity's full
                // description, discarding the fields set just above.
                if ((cropInformationLevel & PVList.Crop.CropInfoLevels.LookupCrop) == PVList.Crop.CropInfoLevels.LookupCrop)
                {
                    modifiedCrop.CropDescription = CurrentItems.CurrentItem.Entity.CropDescription;
                }

                if (((cropInformationLevel & PVList.Crop.CropInfoLevels.GrowthStages) == PVList.Crop.CropInfoLevels.GrowthStages) || ((cropInformationLevel & PVList.Crop.CropInfoLevels.Varieties) == PVList.Crop.CropInfoLevels.Varieties))
                {
                    // Same unicity gate as in the add branch: a violation skips the split and
                    // UpdateCrop.
                    new CropRule().CheckVarietiesAndGrowthStagesUnicity(CurrentItems.CurrentItem.Entity, result);

                    if (!result.HasViolations())
                    {
                        // Deferred query for same-species views, evaluated by each foreach below.
                        var modifiedCropsWithSamePACCrop = from item in CurrentItems
                                                           where (item.CropDescription.BotanicalSpecies.Id == CurrentItems.CurrentItem.CropDescription.BotanicalSpecies.Id)
                                                                && (item.Id != CurrentItems.CurrentItem.Id)
                                                           select item;

                        if ((cropInformationLevel & PVList.Crop.CropInfoLevels.GrowthStages) == PVList.Crop.CropInfoLevels.GrowthStages)
                        {
                            #region Growth stages

                            // Same new/edited/deleted split as in the add branch, this time read
                            // from the item being updated.
                            newGrowthStages = new PVList.Crop.GrowthStageCollection(from item in CurrentItems.CurrentItem.GrowthStages
                                                                                    where item.IsAdded
                                                                                    select item.Entity);

                            editedGrowthStages = new PVList.Crop.GrowthStageCollection(from item in CurrentItems.CurrentItem.GrowthStages
                                                                                       where !item.IsAdded && item.IsModified
                                                                                       select item.Entity);

                            deletedGrowthStages = new PVList.Crop.GrowthStageCollection(from item in _deletedGrowthStages
                                                                                        select item.Entity);

                            // Check if GrowthStageCollection is initialized by default (grand champ).
                            if (CurrentItems.CurrentItem.IsGrowthStageCollectionInitializedByReferential)
                            {
                                // Referential stages that are missing from newGrowthStages are
                                // appended by id, as in the add branch.
                                foreach (var gs in CurrentItems.CurrentItem.Entity.GrowthStages)
                                {
                                    if (newGrowthStages.Find(item => item.Id == gs.Id) == null)
                                    {
                                        newGrowthStages.Add(gs);
                                    }
                                }

                                if (modifiedCrop.GrowthStages == null)
                                {
                                    modifiedCrop.GrowthStages = new PVList.Crop.GrowthStageCollection();
                                }

                                modifiedCrop.GrowthStages.Add(newGrowthStages.First());
                            }

                            foreach (InputCrop.CropView cropFromSameGroup in modifiedCropsWithSamePACCrop)
                            {
                                cropFromSameGroup.Entity.GrowthStages = null;
                            }

                            #endregion
                        }

                        if ((cropInformationLevel & PVList.Crop.CropInfoLevels.Varieties) == PVList.Crop.CropInfoLevels.Varieties)
                        {
                            #region Varieties

                            // Variety split for the update, with deleted varieties again sent as
                            // id-only stubs.
                            newVarieties = new PVList.Crop.VarietyCollection(from item in CurrentItems.CurrentItem.Varieties
                                                                             where item.IsAdded
                                                                             select item.Entity);

                            editedVarieties = new PVList.Crop.VarietyCollection(from item in CurrentItems.CurrentItem.Varieties
                                                                                where !item.IsAdded && item.IsModified
                                                                                select item.Entity);

                            deletedVarieties = new PVList.Crop.VarietyCollection();
                            foreach (Guid varietyId in _deletedVarietiesIds)
                            {
                                deletedVarieties.Add(new PVList.Crop.Variety() { Id = varietyId });
                            }

                            foreach (InputCrop.CropView cropFromSameGroup in modifiedCropsWithSamePACCrop)
                            {
                                cropFromSameGroup.Entity.Varieties = null;
                            }

                            #endregion
                        }
                    }
                }

                // Export handling identical to the add branch.
                if ((cropInformationLevel & PVList.Crop.CropInfoLevels.CropExport) == PVList.Crop.CropInfoLevels.CropExport)
                {
                    modifiedCrop.CropExport = new PVList.Crop.CropExport();

                    if ((CurrentItems.CurrentItem.CropExport.Residues != null) && (CurrentItems.CurrentItem.CropExport.Residues.Count > 0))
                    {
                        modifiedCrop.CropExport.Residues = new PVList.Crop.ResiduesCollection(CurrentItems.CurrentItem.CropExport.Residues.Select(item => item.Entity).ToList());
                    }

                    if ((CurrentItems.CurrentItem.CropExport.MeadowExports != null) && (CurrentItems.CurrentItem.CropExport.MeadowExports.Count > 0))
                    {
                        modifiedCrop.CropExport.MeadowExports = new PVList.Crop.MeadowExportCollection(CurrentItems.CurrentItem.CropExport.MeadowExports.Select(item => item.Entity).ToList());
                    }
                }

                if (!result.HasViolations())
                {
                    // First attempt of the update, which includes the ChangeBotanicalSpecies bit
                    // when that bit is set.
                    businessResult = ServiceProviderHelper<IInputCropService>.Instance.UpdateCrop(modifiedCrop,
                                                                                                    newVarieties,
                                                                                                    editedVarieties,
                                                                                                    deletedVarieties,
                                                                                                    newGrowthStages,
                                                                                                    editedGrowthStages,
                                                                                                    deletedGrowthStages,
                                                                                                    cropInformationLevel,
                                                                                                    out varietiesIds);

                    result.Merge(businessResult);
                    // May be replaced by the retry below.
                    newCropId = businessResult.Value;

                    // Contains CropId modification, we must try to update CropId
                    if ((cropInformationLevel & PVList.Crop.CropInfoLevels.ChangeBotanicalSpecies) == PVList.Crop.CropInfoLevels.ChangeBotanicalSpecies)
                    {
                        // Change CropId is forbidden if using or linkeddata
                        if (result.HasViolations(BusinessErrorKindsPV.EntityRef.UsingError))
                        {
                            // Looks up the previous crop's name by _oldCropNationalId; it becomes
                            // the second message parameter.
                            string oldCropName = InstanceFor<LookupCropDataProvider>(LookupCropDataProvider.Description).GetEntity(_oldCropNationalId).Name!;

                            // The current crop name comes first, then the old crop name, in the
                            // order the messages expect.
                            string?[] resultMessageParamaters = [CurrentItems.CurrentItem.CropDescription.Name, oldCropName];

                            // Only the first property reference under CropDescription is
                            // inspected. If it is NationalId, the CanNotChangeBontanicalSpecies
                            // message is used. If it is PACCropId, the PACCropUsed message is
                            // used. Any other name leaves the service violation untouched.
                            if (result.EntitiesRef[CurrentItems.CurrentItem.Entity]
                                      .PropertiesRef["CropDescription"]
                                      .EntityChildRef[CurrentItems.CurrentItem.Entity.CropDescription]
                                      .PropertiesRef[0]
                                      .PropertyName == "NationalId")
                            {
                                // Removes the service's own violation before a replacement with
                                // the user message is attached.
                                result.EntitiesRef[CurrentItems.CurrentItem.Entity]
                                      .PropertiesRef["CropDescription"]
                                      .EntityChildRef[CurrentItems.CurrentItem.Entity.CropDescription]
                                      .PropertiesRef[0]
                                      .Violations.Clear();

                                // The replacement is always attached to NationalId, so the message
                                // appears on that field whichever property triggered it.
                                result.EntitiesRef[CurrentItems.CurrentItem.Entity]
                                      .PropertiesRef["CropDescription"]
                                      .EntityChildRef[CurrentItems.CurrentItem.Entity.CropDescription]
                                      .PropertiesRef["NationalId"]
                                      .Violations.Add(BusinessErrorKindsPV.EntityRef.UsingError, BusinessViolationLevel.Violation, "Core.List.Crop.%Activity%.Message.CanNotChangeBontanicalSpecies", resultMessageParamaters);
                                // Keeps this UsingError from being cleared by the growth stage and
                                // variety cleanup below.
                                botanicalSpeciesChangeRefused = true;
                            }
                            else if (result.EntitiesRef[CurrentItems.CurrentItem.Entity]
                                           .PropertiesRef["CropDescription"]
                                           .EntityChildRef[CurrentItems.CurrentItem.Entity.CropDescription]
                                           .PropertiesRef[0]
                                           .PropertyName == "PACCropId")
                            {
                                result.EntitiesRef[CurrentItems.CurrentItem.Entity]
                                      .PropertiesRef["CropDescription"]
                                      .EntityChildRef[CurrentItems.CurrentItem.Entity.CropDescription]
                                      .PropertiesRef[0]
                                      .Violations.Clear();
                                result.EntitiesRef[CurrentItems.CurrentItem.Entity]
                                      .PropertiesRef["CropDescription"]
                                      .EntityChildRef[CurrentItems.CurrentItem.Entity.CropDescription]
                                      .PropertiesRef["NationalId"]
                                      .Violations.Add(BusinessErrorKindsPV.EntityRef.UsingError, BusinessViolationLevel.Violation, "Core.List.Crop.%Activity%.Message.PACCropUsed", resultMessageParamaters);
                                botanicalSpeciesChangeRefused = true;
                            }
                        }

                        // try to change CropId
                        if (result.HasViolations(BusinessErrorKindsPV.EntityRef.SavingError))
                        {
                            // The SavingError is cleared before the user is asked, so only the
                            // retry's outcome decides success.
                            result.Clear(BusinessErrorKindsPV.EntityRef.SavingError);
                            // Any answer other than Yes puts the previous NationalId back on the
                            // view and on modifiedCrop, so the retry sends the previous value.
                            if (DialogBox.ShowMessage("Core.List.Crop.%Activity%.Message.ValidateChangingBotanicalSpecies", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                            {
                                // restore old value
                                modifiedCrop.CropDescription.NationalId = _oldCropNationalId;
                                // BeginEdit and EndEdit wrap the change so the view records the
                                // restored NationalId as one edit.
                                CurrentItems.CurrentItem.CropDescription.BeginEdit();
                                CurrentItems.CurrentItem.CropDescription.NationalId = _oldCropNationalId;
                                CurrentItems.CurrentItem.CropDescription.EndEdit();
                            }

                            // remove CropInfoLevels.ChangeBotanicalSpecies case
                            cropInformationLevel ^= PVList.Crop.CropInfoLevels.ChangeBotanicalSpecies;

                            // The retry runs with ChangeBotanicalSpecies removed by the XOR just
                            // before. This branch is only entered when that bit is set, so XOR
                            // always clears it here. The changed level also governs the variety
                            // write-back later.
                            businessResult = ServiceProviderHelper<IInputCropService>.Instance.UpdateCrop(modifiedCrop,
                                                                                                    newVarieties,
                                                                                                    editedVarieties,
                                                                                                    deletedVarieties,
                                                                                                    newGrowthStages,
                                                                                                    editedGrowthStages,
                                                                                                    deletedGrowthStages,
                                                                                                    cropInformationLevel,
                                                                                                    out varietiesIds);

                            result.Merge(businessResult);
                            // The retry's crop id replaces the first attempt's value.
                            newCropId = businessResult.Value;
                        }
                    }

                    // Update Aspect Cache if needed
                    if (CurrentItems.CurrentItem.CropDescription.Aspect.IsModified && result.IsSuccess)
                    {
                        // Listeners are told about the aspect change only when the aspect was
                        // edited and the save succeeded.
                        AspectDataProvider.OnAspectsModified(this, new AspectDataProvider.AspectsModifiedEventArgs(modifiedCrop.CropDescription.Aspect));
                    }
                }

                #endregion
            }
            else
            {
                // Nothing to save, so a fresh empty result makes the handler report success.
                result = new BusinessResult();
            }

            // Growth stage cleanup runs after every branch, including deletion and the no-change
            // case.
            if (_hasDeletedGrowthStages)
            {
                // A UsingError here is read as deleted growth stages that are still in use. The
                // names are shown in a dialog and the violation is cleared, so the save still
                // succeeds. This is skipped when the species change was refused, so that violation
                // is kept.
                if (!botanicalSpeciesChangeRefused && result.HasViolations(BusinessErrorKindsPV.EntityRef.UsingError))
                {
                    List<string> gsInUseDisplayNames = new List<string>();
                    foreach (BusinessViolation violation in result.AllViolations(BusinessErrorKindsPV.EntityRef.UsingError))
                    {
                        // The violation's EntityRefKey entry named Id is cast to Guid and matched
                        // against the deleted views. A violation with no matching view adds no
                        // name.
                        InputCrop.GrowthStageView? item = _deletedGrowthStages.FirstOrDefault(item => item.Id == (Guid)violation.EntityRefKey[nameof(InputCrop.GrowthStageView.Id)]);
                        if (item != null)
                        {
                            gsInUseDisplayNames.Add(item.Name!);
                        }
                    }

                    // Builds the name list. For the names A and B the result is "\n - A\n - B\n",
                    // for a single name A it is just "A", and with no names it is "".
                    string gsInUseDisplayNamesString = "";
                    if (gsInUseDisplayNames.Count > 1)
                    {
                        gsInUseDisplayNamesString = "\n - ";
                    }

                    gsInUseDisplayNamesString += String.Join("\n - ", gsInUseDisplayNames.ToArray());

                    if (gsInUseDisplayNames.Count > 1)
                    {
                        gsInUseDisplayNamesString += "\n";
                    }

                    string message;
                    // One name uses the single-entity message. Two to five names use the
                    // small-list message, as does zero names, since 0 <= 5. More than five names
                    // use the large-list message, which only gets the count.
                    if (gsInUseDisplayNames.Count == 1)
                    {
                        message = ApplicationResources.Instance.GetString("Core.List.Crop.Message.MessageUndeletedOneEntityGrowthStage", gsInUseDisplayNamesString);
                    }
                    else if (gsInUseDisplayNames.Count <= 5)
                    {
                        message = ApplicationResources.Instance.GetString("Core.List.Crop.Message.MessageUndeletedSmallListGrowthStage", gsInUseDisplayNamesString);
                    }
                    else
                    {
                        message = ApplicationResources.Instance.GetString("Core.List.Crop.Message.MessageUndeletedLargeListGrowthStage", gsInUseDisplayNames.Count);
                    }

                    DialogBox.ShowMessage(message, MessageBoxButton.OK);

                    // Sets _needRefreshGrowthStages before the UsingError violations are cleared.
                    _needRefreshGrowthStages = true;
                    result.Clear(BusinessErrorKindsPV.EntityRef.UsingError);
                }

                if ((CurrentItems.CurrentItem.GrowthStages != null) && (CurrentItems.CurrentItem.GrowthStages.Count > 0))
                {
                    // The remaining stages of the current entity are renumbered after deletions,
                    // but only when the view still has stages.
                    CropHelper.CalculateGrowthStageOrderAfterDeletedGrowthStages(CurrentItems.CurrentItem.Entity.GrowthStages);
                }

                // Unlike the deferred query above, this loop runs on every pass through the
                // cleanup, clearing cached stages on other views of the same species.
                foreach (InputCrop.CropView cropFromSameGroup in CurrentItems)
                {
                    if ((cropFromSameGroup.CropDescription.BotanicalSpecies.Id == CurrentItems.CurrentItem.CropDescription.BotanicalSpecies.Id)
                        && (cropFromSameGroup.Id != CurrentItems.CurrentItem.Id))
                    {
                        cropFromSameGroup.Entity.GrowthStages = null;
                    }
                }

                // Pending deletion state is reset whether or not the save succeeded.
                _hasDeletedGrowthStages = false;
                _deletedGrowthStages.Clear();
            }

            if (_hasDeletedVarieties)
            {
                // Same-species views drop their cached varieties.
                foreach (InputCrop.CropView cropFromSameGroup in CurrentItems)
                {
                    if ((cropFromSameGroup.CropDescription.BotanicalSpecies.Id == CurrentItems.CurrentItem.CropDescription.BotanicalSpecies.Id)
                        && (cropFromSameGroup.Id != CurrentItems.CurrentItem.Id))
                    {
                        cropFromSameGroup.Entity.Varieties = null;
                    }
                }

                // Unlike growth stages, the pending variety ids are cleared before the UsingError
                // check, and no dialog is shown.
                _hasDeletedVarieties = false;
                _deletedVarietiesIds.Clear();

                // UsingError violations left after a variety deletion are cleared unless a species
                // change was refused, and _needRefreshVarieties is set.
                if (!botanicalSpeciesChangeRefused && result.HasViolations(BusinessErrorKindsPV.EntityRef.UsingError))
                {
                    _needRefreshVarieties = true;
                    result.Clear(BusinessErrorKindsPV.EntityRef.UsingError);
                }
            }

            if (!result.HasViolations())
            {
                // Writes back ids only when no violation is left, varieties were part of the final
                // info level and the service filled varietiesIds.
                if (((cropInformationLevel & PVList.Crop.CropInfoLevels.Varieties) == PVList.Crop.CropInfoLevels.Varieties) && (varietiesIds != null))
                {
                    foreach (Guid newVarietyId in varietiesIds.Keys)
                    {
                        // Finds the view whose id equals the mapped value and gives it the key as
                        // its new id. For example, with the pair {N1: T1} returned, the view with
                        // id T1 becomes N1.
                        InputCrop.VarietyView? varietyViewToChange = CurrentItems.CurrentItem.Varieties.FirstOrDefault(item => item.Id == varietiesIds[newVarietyId]);
                        if (varietyViewToChange != null)
                        {
                            // The id change is wrapped in BeginEdit and EndEdit, as is done for
                            // other view edits in this handler.
                            varietyViewToChange.BeginEdit();
                            varietyViewToChange.Id = newVarietyId;
                            varietyViewToChange.EndEdit();
                        }
                    }
                }

                // Guid.Empty counts as no new id, so the view keeps its current id.
                if (newCropId.HasValue && (newCropId != Guid.Empty))
                {
                    CurrentItems.CurrentItem.BeginEdit();
                    CurrentItems.CurrentItem.Id = newCropId;
                    CurrentItems.CurrentItem.EndEdit();
                }
            }

            if (result.HasViolations())
            {
                // Passes the remaining violations to the module, and e.Success false tells the
                // command that the save failed.
                ThrowBusinessResult(result);

                e.Success = false;
            }
            else
            {
                if (CurrentItems.CurrentItem != null) // Could be null in lookup mode ?? 
                {
                    // Clearing this flag stops a later save from re-adding all referential growth
                    // stages, since it gates that step in both branches.
                    CurrentItems.CurrentItem.IsGrowthStageCollectionInitializedByReferential = false;
                }
                // The change flags are reset only after success, so a failed save keeps them.
                _hasFertiCropIdChanged = false;
                _hasCropNameChanged = false;
                _hasPACCropIdChanged = false;

                // The UINotifier instance is resolved through InstanceFor and notified with fresh
                // event args after every successful save.
                InstanceFor<Lanlavik.ComponentModel.UINotifier<CropDataChangedNotifierEventArgs>>(ListDataChangedNotifierDescriptions.CropDataNotifierChangedDescription)
                    .Notify(new CropDataChangedNotifierEventArgs());
            }
        }
    }
}
