/*
 * Imports islets, crops, burying delays, burying modes and targets one item at a time, counting
 * what was really written and merging each item's own result into the result handed back. Islet
 * import checks each islet, fills a missing city id from its map object, and loads the plan sheet
 * id once, sharing it across adds and updates. Updated Alrarix islets are handled differently: the
 * stored Alrarix islets of their farms and harvest year are deleted, and the updates are re-added
 * as new islets. Crops are enriched from the referential before import, and each crop gets its
 * ministry code from there when it is added.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Burrying;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.List.Target;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Common.Parcels.Islet;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.List.Burrying;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.List.Target;
using Lanlavik.PV.Core.Map.Config.Sheet;
using Lanlavik.PV.Core.Map.Representation;
using Lanlavik.PV.Core.Parcels.Islet;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.PV.Core.List.City;

namespace Lanlavik.PV.Core.Import
{
    public partial class ImportService : ServiceBase, IImportService
    {
        /// <summary>
        /// Adds and updates islets with their map objects. reallyImported counts successful adds,
        /// including updates that fell back to an add because the islet did not exist.
        /// reallyUpdated counts successful updates only. Every per-islet result ends up merged into
        /// businessResult.
        /// </summary>
        public void ImportIslets(List<Islet> addedIslets, List<PVMapObject> addedMapObjects,
            List<Islet> updatedIslets, List<PVMapObject> updatedMapObjects,
            bool canAddFromReferential,
            out int reallyImported, out int reallyUpdated, out Data.BusinessResult businessResult)
        {
            // Collects the merged outcome of the rights load, the AN code assignment, the sheet
            // lookup and every islet.
            businessResult = new Data.BusinessResult();
            var isletService = new IsletDalService();
            var isletRuleBase = new IsletRuleService();
            // Only used for the required-field check that runs after the collection-level rules.
            var isletRuleNoInherit = new IsletRule();
            // Shared by both loops, but it is filled and merged only on the single call that loads
            // the sheet id.
            BusinessResult sheetBusinessResult = new BusinessResult();

            reallyImported = 0;
            reallyUpdated = 0;

            Guid sheetId = Guid.Empty;//récupéré à l'intérieur des ajouts et/ou des modif, tous ces ajouts/modifs appartiennent normalement à la même fiche plan

            // The function rights are loaded once. They drive the AN code decision here and are
            // passed to every CheckIslets call below.
            var functionManager = ComputeRightDalService.GetFunctions(null, businessResult);

            /*
             * Test right Crop Rotation replacement
             * Si cacul des îlots demandé alors il faut assigné automatiquement le code AN
             */
            bool computePrevisionelCrop = functionManager.GetFunction("239").RightType != RightType.NoRights;

            // This runs before the Alrarix branch appends updated islets to addedIslets, so that
            // branch assigns AN codes to them separately.
            if (computePrevisionelCrop)
            {
                IsletRuleService.AssignANCode(addedIslets, null, null, businessResult);
            }


            // On updates => delete all .. and adds
            if ((updatedIslets != null) && (updatedIslets.Count > 0) && updatedIslets[0].PVIsletKind is PVIsletKinds.Alrarix)
            {
                // on delete AND an ADD
                var lstFarmIds = updatedIslets.Select(x => x.FarmId).Distinct().ToList();
                // The harvest year comes from the first updated islet only, so the delete covers
                // one harvest year for all the listed farms.
                Guid harvestYearId = updatedIslets.Select(x => x.HarvestYearId).FirstOrDefault();

                //chargement sans sync des idlets alrarix pour eviter les evenments de synchro sur ce delete 
                //pour eviter une duplication de la bd legacy lors de la synchro
                var lstIdislets = IsletDalService.LoadNoSync(Common.Parcels.Islet.IsletFilter.CreateFromFarmsHarvestYear(lstFarmIds, harvestYearId, PVIsletKinds.Alrarix), null, new BusinessResult());
                var lstIdisletIds = lstIdislets.Select(x => x.Id).ToList();

                // The same id list serves both as the ids to delete and as the filter.
                BusinessResult deleteBusinessResult = new IsletDalService().DeleteIslets(lstIdisletIds, Common.Parcels.Islet.IsletFilter.CreateFromIds(lstIdisletIds));
                deleteBusinessResult.Merge(businessResult);

                // The updates become adds only when the delete succeeded. Otherwise they stay in
                // updatedIslets and go through the normal update loop below.
                if (deleteBusinessResult.IsSuccess)
                {
                    // A fresh list is created only when the caller passed none. A list the caller
                    // did pass gets the updated islets appended to that same object.
                    if (addedIslets.IsNullOrEmpty())
                    {
                        addedIslets = new List<Islet>();
                    }
                    if (computePrevisionelCrop)
                    {
                        IsletRuleService.AssignANCode(updatedIslets, null, null, businessResult);
                    }
                    addedIslets.AddRange(updatedIslets);

                    if (addedMapObjects.IsNullOrEmpty())
                    {
                        addedMapObjects = new List<PVMapObject>();
                    }
                    addedMapObjects.AddRange(updatedMapObjects);

                    // This clears the aspect on every islet in addedIslets, including the ones
                    // that were already there as plain adds.
                    foreach (Islet islet in addedIslets)
                    {
                        islet.Aspect = null;
                    }

                    // Emptying both lists makes the update section skip these islets, so each one
                    // is written once, as an add. Both lists belong to the caller, so the caller
                    // sees them emptied.
                    updatedIslets.Clear();
                    updatedMapObjects.Clear();
                }
            }


            // ADDs 
            if ((addedIslets != null) && (addedIslets.Count > 0))
            {
                // Each islet is checked and added on its own, so one rejected islet does not stop
                // the others.
                foreach (Islet isletToAdd in addedIslets)
                {
                    BusinessResult businessResultIsletAdd = new(); // Object used to avoid reset problem (whe reinitialize it to null)

                    IsletCollection isletColl = new();
                    isletColl.Add(isletToAdd);
                    // The collection rules run on a one-islet collection, with the rights loaded
                    // above.
                    isletRuleBase.CheckIslets(isletColl, functionManager, businessResultIsletAdd);

                    if (!businessResultIsletAdd.HasViolations())
                    {
                        List<PVMapObject> mapObjectsColl = new List<PVMapObject>();
                        PVMapObject mwapObject = null;
                        if (addedMapObjects != null)
                        {
                            // The map object is matched on the islet's MapObjectId. If none
                            // matches, the islet is added with an empty map-object list and the
                            // city lookup gets a null map object.
                            mwapObject = addedMapObjects.FirstOrDefault(mo => mo.Id == isletToAdd.MapObjectId);
                            if (mwapObject != null)
                            {
                                mapObjectsColl.Add(mwapObject);
                            }
                        }

                        if(string.IsNullOrEmpty(isletToAdd.CityId))
                        {
                            // The city is resolved from the map object and the farm, and
                            // canAddFromReferential is passed along. The returned value is stored
                            // as its string form.
                            isletToAdd.CityId = new CityPVDalService().GetCityIdForPlot(mwapObject, isletToAdd.FarmId, canAddFromReferential, businessResultIsletAdd).ToString();
                        }

                        // Checked again because the city lookup can add violations to this islet's
                        // result.
                        if (!businessResultIsletAdd.HasViolations())
                        {
                            // Only the first islet that gets this far loads the sheet. The sheet
                            // concept depends on that islet's kind, and later islets, in both
                            // loops, reuse the same id.
                            if (sheetId == Guid.Empty)
                            {
                                // Planparcel : loading sheetId
                                sheetId = SheetDalService.LoadSheetId(isletToAdd.PVIsletKind == PVIsletKinds.Alrarix ? Concept.AccessAlrarix : Concept.AccessPlor, sheetBusinessResult);

                                if (sheetId == Guid.Empty)
                                {
                                    // An empty sheet id throws instead of recording a violation,
                                    // so the remaining islets are not processed.
                                    throw new NotSupportedException($"{(isletToAdd.PVIsletKind == PVIsletKinds.Alrarix ? "ALRARIXIslet" : "Islet")} : SheetId shouldn't be empty");
                                }

                                businessResult.Merge(sheetBusinessResult);
                            }

                            // The required fields depend on whether AN codes are being computed.
                            isletRuleNoInherit.CheckRequiredFields(isletToAdd, computePrevisionelCrop, businessResultIsletAdd);

                            // Adding 
                            if (!businessResultIsletAdd.HasViolations())
                            {
                                // The add's result is merged into the per-islet result, so the
                                // counter below sees any add failure.
                                businessResultIsletAdd.Merge(isletService.AddIslets(isletColl, mapObjectsColl, sheetId));
                            }

                            // Check if pl was added (internal)
                            if (!businessResultIsletAdd.HasViolations())
                            {
                                ++reallyImported;
                            }
                        }
                    }
                
                    // Merged whatever the outcome, so a rejected islet's violations reach the
                    // caller.
                    businessResult.Merge(businessResultIsletAdd);
                }
            }

            // UPDATEs

            if (updatedIslets != null && updatedIslets.Count > 0)
            {
                /*
                 * Test right Crop Rotation replacement
                 * Si cacul des îlots demandé alors il faut assigné automatiquement le code AN
                 */
                if (functionManager.GetFunction("239").RightType != RightType.NoRights) //Calcul des îlots
                {
                    // This tests the same function right as at the start. Updated Alrarix islets
                    // converted above have already left this list.
                    IsletRuleService.AssignANCode(updatedIslets, null, null, businessResult);
                }

              

                foreach (Islet isletToUpdate in updatedIslets)
                {
                    BusinessResult businessResultIsletUpdate = new(); // Object used to avoid reset problem (whe reinitialize it to null)

                    IsletCollection planIslets = new();
                    planIslets.Add(isletToUpdate);
                    // Same per-islet rule check as for adds.
                    isletRuleBase.CheckIslets(planIslets, functionManager, businessResultIsletUpdate);

                    if (!businessResultIsletUpdate.HasViolations())
                    {
                        List<PVMapObject> mapObjectsColl = new List<PVMapObject>();
                        PVMapObject mapObject = null;
                        if (updatedMapObjects != null)
                        {
                            // Map objects are matched on MapObjectId, as in the add loop.
                            mapObject = updatedMapObjects.FirstOrDefault(mo => mo.Id == isletToUpdate.MapObjectId);
                            if (mapObject != null) mapObjectsColl.Add(mapObject);
                        }

                        if (string.IsNullOrEmpty(isletToUpdate.CityId))
                        {
                            isletToUpdate.CityId = new CityPVDalService().GetCityIdForPlot(mapObject, isletToUpdate.FarmId, canAddFromReferential, businessResultIsletUpdate).ToString();
                        }

                        // Unlike the add loop, there is no violation test between the city lookup
                        // and this check. Both feed the same result, so the next test covers them
                        // together.
                        isletRuleNoInherit.CheckRequiredFields(isletToUpdate, computePrevisionelCrop, businessResultIsletUpdate);

                        // Update System part
                        if (!businessResultIsletUpdate.HasViolations())
                        {
                            if (sheetId == Guid.Empty)
                            {
                                // Planparcel : loading sheetId
                                sheetId = SheetDalService.LoadSheetId(isletToUpdate.PVIsletKind == PVIsletKinds.Alrarix ? Concept.AccessAlrarix : Concept.AccessPlor, sheetBusinessResult);

                                if (sheetId == Guid.Empty)
                                {
                                    throw new NotSupportedException($"{(isletToUpdate.PVIsletKind == PVIsletKinds.Alrarix ? "ALRARIXIslet" : "Islet")} : SheetId shouldn't be empty");
                                }

                                businessResult.Merge(sheetBusinessResult);
                            }

                            // The static update writes into the per-islet result, which decides
                            // between the counter and the fallback.
                            IsletDalService.UpdateIslets(planIslets, mapObjectsColl, sheetId, businessResultIsletUpdate);

                            // Check if pl was updated
                            if (!businessResultIsletUpdate.HasViolations())
                            {
                                ++reallyUpdated;
                            }
                            else // error processing => replacement on errors
                            {
                                // GetErrors
                                BusinessViolationCollection btCol = businessResultIsletUpdate.AllErrors();

                                if (btCol.Any())
                                {
                                    // The error is found by comparing the message text with the
                                    // localized entity-not-exist string, so this depends on the
                                    // resource text matching exactly.
                                    var jsonViolation = btCol.FirstOrDefault(violation => violation.Message == Lanlavik.ApplicationResources.Instance.GetString("Common.Message.ErrorEntityNotExist"));
                                    if (jsonViolation != null) // il a la erreur de base de données
                                    {
                                        // The not-exist error is removed before the islet is
                                        // re-added, so a successful fallback add leaves no error
                                        // behind. For example, with 3 updates where one islet is
                                        // missing and the other two succeed, reallyUpdated ends at
                                        // 2 and reallyImported grows by 1.
                                        businessResultIsletUpdate.Clear(BusinessErrorKindsPV.EntityRef.NotExistError);

                                        BusinessResult businessResultAdd = isletService.AddIslets(planIslets, mapObjectsColl, sheetId);
                                        if (!businessResultAdd.HasViolations())
                                        {
                                            ++reallyImported;
                                        }

                                        // The fallback add reports to businessResult directly, not
                                        // to the per-islet result.
                                        businessResult.Merge(businessResultAdd);
                                    }
                                }
                            }
                        }
                    }

                    // Any remaining update violations are merged for every islet, whether it
                    // succeeded or not.
                    businessResult.Merge(businessResultIsletUpdate);
                }
            }
        }



        /// <summary>
        /// Methode d'iport et mise à jour de la liste des cultures du producteur à partir de la liste des
        /// cultures actives au niveau des référentiels
        /// </summary>
        public List<Crop> UpdateCrops(List<Crop> cropToAdds)
        {
            // Each crop is enriched in place, and the same instances are returned in input order.
            List<Crop> returnList = new List<Crop> ();


            foreach (var cropToAdd in cropToAdds)
            {
                var updatedCrop = UpdateCrop(cropToAdd);
                returnList.Add (updatedCrop);
            }

            return returnList;
        }

        /// <summary>
        /// Methode d'import et mise à jour de la culture à partir du référentiel
        /// </summary>
        private Crop UpdateCrop(Crop cropToAdd)
        {
            // Gathers the outcome of the referential lookups for this crop. Later steps test it: a
            // failed crop lookup skips the aspect step.
            BusinessResult businessResult = new();

            // Retrieve crop aspect
            AspectService service = new AspectService();
            // Both caches are local to this call, so they only hold entries for the current crop.
            Dictionary<Guid, Aspect> aspects = new Dictionary<Guid, Aspect>();
            Aspect theAspect;

            Dictionary<int, Guid> imageIds = new Dictionary<int, Guid>();
            Guid imageId; 

            LoadListService loadListService = new();

            // Load crop from referential
            LookupCropFilter filter = new LookupCropFilter(); filter.LoadingLevel = LoadingLevel.All; filter.DataKinds = DataKinds.Referential;
            // Loads the referential crop whose id is this crop's NationalId, with its usage info.
            filter.CropInfoLevels = LookupCropInfoLevels.CropUsage; filter.IdsToLoad = new HashSet<Guid>() { cropToAdd.CropDescription.NationalId };
            LookupCropCollection cropLookUpCol = loadListService.LoadCrops(filter, null, out var businessResultLookup); businessResult.Merge(businessResultLookup);

            // Enrichment from the referential happens only when the lookup succeeded and returned
            // at least one crop. Otherwise, only the image step below runs.
            if (businessResult.HasViolations() == false && cropLookUpCol != null && cropLookUpCol.Count() > 0)
            {
                if (aspects.TryGetValue(cropToAdd.CropDescription.NationalId, out theAspect) == false)
                {
                    // The aspect id comes from the first referential crop and is read through
                    // Value.
                    var aspectCol = service.LoadAspects(new List<Guid>() { cropLookUpCol.First().AspectId.Value }, out var businessResult2);
                    if (businessResult2.HasViolations() == false && aspectCol != null && aspectCol.Count > 0)
                    {
                        theAspect = aspectCol.First();
                        aspects.Add(cropToAdd.CropDescription.NationalId, theAspect);
                    }
                    businessResult.Merge(businessResult2);
                }



                cropToAdd.CropDescription.Aspect = new Aspect(theAspect);

                // The Ferti and PAC crop ids come from the first referential match.
                cropToAdd.CropDescription.FertiCropId = cropLookUpCol.First().FertiCropId;


                cropToAdd.CropDescription.PACCropId = cropLookUpCol.First().PACCropId;
                // A PAC specification id is looked up only when a PAC crop id exists.
                if(cropToAdd.CropDescription.PACCropId.HasValue)
                {
                    if (cropToAdd.CropDescription.PACCropId.HasValue)
                        cropToAdd.CropDescription.PACSpecificationId = new CropDalService().GetPACSpecificationId(null, cropToAdd.CropDescription.PACCropId, true, null, businessResult);
                }

                // The species id set here is also the key for the image lookup below.
                cropToAdd.CropDescription.BotanicalSpecies.Id = cropLookUpCol.First().BotanicalSpeciesId;

                // Export data is loaded from the national id, the yield units and the botanical
                // species of the referential crop.
                var businessCropExport = new CropDalService().LoadCropExport(cropToAdd.CropDescription.NationalId, cropLookUpCol.First().YieldUnitId, cropLookUpCol.First().ResidueYieldUnitId, cropLookUpCol.First().BotanicalSpeciesId, null, null);
                cropToAdd.CropExport = businessCropExport.Value;

                // The computed export replaces the one just loaded.
                cropToAdd.CropExport = RecognitionDalService.ComputeExportCrop(cropToAdd);
            }


            //get imageId for BotanicalSpeciesId
            if (imageIds.TryGetValue(cropToAdd.CropDescription.BotanicalSpecies.Id, out imageId) == false)
            {
                // The image id is looked up from the botanical species. It is cached only when
                // there were no violations and it is not empty.
                imageId = GetImageId(cropToAdd.CropDescription.BotanicalSpecies.Id, out var businessResult2);
                if (!businessResult2.HasViolations() && !imageId.IsNullOrEmpty())
                {
                    imageIds.Add(cropToAdd.CropDescription.BotanicalSpecies.Id, imageId);
                }
                businessResult.Merge(businessResult2);
            }
            // Assigned in every case, including when the species lookup above was skipped.
            cropToAdd.CropDescription.ImageId = imageId;

            return cropToAdd;
        }


        /// <summary>
        /// Methode d'ajout de culture
        /// </summary>
        public BusinessResult<List<Guid>> ImportCrops(List<Crop> added, out int reallyImported)
        {
            BusinessResult businessResult = new BusinessResult();
            var businessResultCheck = new BusinessResult<List<Guid>>();
            BusinessResult businessResultCropAdd;

            BusinessResult<Dictionary<Guid, Guid>> mapperCollectionResult = new BusinessResult<Dictionary<Guid, Guid>>();
            var cropService = new CropDalService();
            var cropRule = new CropRule();
            var cropRuleService = new CropRuleService();
            reallyImported = 0;
            CropCollection cropCollection;
            // These rights, loaded once, are passed to every required-field check. Any violation
            // from loading them lands in the returned result.
            Lanlavik.Rights.Function functionFarmWeek = ComputeRightDalService.GetFunctions(null, businessResultCheck).GetFunction("13");
            List<Guid> list = new List<Guid> ();

            if (added != null && added.Count > 0)
            {
                
                foreach (var child in added)
                {

                    
                    cropCollection = new CropCollection();
                    cropCollection.Add(child);

                    // Reset per crop; the previous crop's result is merged into businessResultCheck
                    // first, and the last crop's result after the loop.
                    businessResultCheck.Merge(businessResult);
                    businessResult = new BusinessResult();
                    mapperCollectionResult = new BusinessResult<Dictionary<Guid, Guid>>();

                    businessResultCropAdd = new BusinessResult();

                    // Check Required fields
                    cropRule.CheckRequiredCropFields(child, functionFarmWeek, businessResultCropAdd);
                    businessResult.Merge(businessResultCropAdd);

                    // Check Unicity
                    BusinessResult rustineros = new BusinessResult();
                    // Unicity is checked into its own result so its message can be reworded before
                    // it is merged.
                    cropRuleService.CheckCropUnicity(child, rustineros);
                    if (rustineros.HasViolations())
                    {
                        var businessError = rustineros.AllViolations();
                        if (businessError != null && businessError.Any())
                        {
                            //specifique ETL
                            var bv = businessError.FirstOrDefault(violation => violation.Message == Lanlavik.ApplicationResources.Instance.GetString("Core.List.Crop.%Activity%.Message.CropUnicity"));
                            if (bv != null)
                            {
                                bv.Message = Lanlavik.ApplicationResources.Instance.GetString("Core.Import.WizardImportForm.CropUnicity", bv.Arguments.FirstOrDefault());
                            }
                        }
                    }
                    businessResult.Merge(rustineros);

                    // Crop adding
                    if (!businessResult.HasViolations())
                    {
                        // Only a crop with a non-empty national id is sent for a ministry code. A
                        // crop without one skips the lookup and is still added.
                        businessResult.Merge(SetCropMinistryCode(cropCollection.Where(item => !item.CropDescription.NationalId.IsNullOrEmpty())));
                        if (businessResult.IsSuccess)
                        {
                            mapperCollectionResult = cropService.AddCrops(cropCollection, new CropFilter()
                            {
                                FilterInfoLevels = Common.BusinessFilter.FilterInfoLevels.All
                            });

                            // A national id is listed once, even if several imported crops share
                            // it. For example, two successful crops with the same id give one list
                            // entry while reallyImported reaches 2.
                            if(!mapperCollectionResult.HasViolations() && !list.Contains(child.CropDescription.NationalId))
                            {
                                list.Add(child.CropDescription.NationalId);
                            }

                            ++reallyImported;
                        }
                    }
                    // A crop that fails its checks merges an empty result here.
                    businessResult.Merge(mapperCollectionResult);
                }

                // Merges the last crop's result, which the loop only merges when the next crop
                // starts.
                businessResultCheck.Merge(businessResult);
                businessResultCheck.Value = list;
            }

            return businessResultCheck;
        }


        /// <summary>
        /// Copies each crop's ministry code from the referential crop whose id equals its national
        /// id, using one load for all the crops. Each national id must be among the loaded crops,
        /// because First throws when none matches.
        /// </summary>
        private static BusinessResult SetCropMinistryCode(IEnumerable<Crop> crops)
        {
            BusinessResult businessResult = new BusinessResult();
            // The set removes duplicate national ids before the load.
            var listIds = new HashSet<Guid>(crops.Select(item => item.CropDescription.NationalId));
            var loadedCrops = CropDalService.LoadCrops(new CropFilter()
            {
                Ids = listIds,
                LoadingLevel = LoadingLevel.All,
                LoadFromReferential = true
            }, null, businessResult);
            // When the load fails, no codes are copied, and the failure is returned to stop the
            // crop's add.
            if (businessResult.IsSuccess )
            {
                foreach (var crop in crops)
                {
                    var loadedCrop = loadedCrops.First(item => item.Id == crop.CropDescription.NationalId);
                    crop.CropDescription.MinistryCode = loadedCrop.CropDescription.MinistryCode;
                }
            }
            return businessResult;
        }

        /// <summary>
        /// Checks and adds burying delays one by one. reallyImported counts those with no
        /// violations after the add, and every item's result is merged into the one returned.
        /// </summary>
        public BusinessResult ImportBurryingDelays(List<BurryingDelay> added, out int reallyImported)
        {
            BusinessResult businessResult = new BusinessResult();
            var burryingDelayService = new BurryingDelayDalService();
            var burryingDelayRule = new BurryingDelayRuleService();
            BusinessResult businessResultBurrying;

            reallyImported = 0;

            if (added != null && added.Count > 0)
            {
                BurryingDelayCollection burryingDelays;
                foreach (var child in added)
                {
                    burryingDelays = new BurryingDelayCollection();
                    burryingDelays.Add(child);

                    businessResultBurrying = new BusinessResult();

                    // Rules run on a one-item collection, so violations apply to this delay alone.
                    burryingDelayRule.CheckBurryingDelays(burryingDelays, businessResultBurrying);

                    if (!businessResultBurrying.HasViolations())
                    {
                        // The add writes into the same per-item result that the counter test
                        // reads.
                        burryingDelayService.AddBurryingDelays(new BurryingDelayFilter() { FilterInfoLevels = Common.BusinessFilter.FilterInfoLevels.Specification }, burryingDelays, businessResultBurrying);

                        if (!businessResultBurrying.HasViolations())
                        {
                            ++reallyImported;
                        }
                    }

                    // Merged for every item, whether it succeeded or not.
                    businessResult.Merge(businessResultBurrying);
                }
            }

            return businessResult;
        }


        /// <summary>
        /// Same per-item check, add, count and merge pattern as for burying delays, here for
        /// burying modes.
        /// </summary>
        public BusinessResult ImportBurryingModes(List<BurryingMode> added, out int reallyImported)
        {
            BusinessResult businessResult = new BusinessResult();
            var burryingModeService = new BurryingModeDalService();
            var burryingModeRule = new BurryingModeRuleService();
            BusinessResult businessResultBurrying;

            reallyImported = 0;

            if (added != null && added.Count > 0)
            {
                BurryingModeCollection burryingModes;
                foreach (var child in added)
                {
                    burryingModes = new BurryingModeCollection();
                    burryingModes.Add(child);

                    businessResultBurrying = new BusinessResult();

                    // A one-item collection keeps each mode's violations separate.
                    burryingModeRule.CheckBurryingModes(burryingModes, businessResultBurrying);

                    if (!businessResultBurrying.HasViolations())
                    {
                        burryingModeService.AddBurryingModes(new BurryingModeFilter() { FilterInfoLevels = Common.BusinessFilter.FilterInfoLevels.Specification }, burryingModes, businessResultBurrying);

                        if (!businessResultBurrying.HasViolations())
                        {
                            ++reallyImported;
                        }
                    }

                    // Merged for every mode, so the caller sees all rejections.
                    businessResult.Merge(businessResultBurrying);
                }
            }

            return businessResult;
        }


        /// <summary>
        /// Checks and adds targets one at a time. A successful add increments reallyImported, and
        /// each target's result is merged into the result returned.
        /// </summary>
        public BusinessResult ImportTargets(List<Target> added, out int reallyImported)
        {
            BusinessResult businessResult = new BusinessResult();
            var targetRuleService = new TargetRuleService();
            var targetDalService = new TargetDalService();

            reallyImported = 0;

            if (added != null && added.Count > 0)
            {
                foreach (var child in added)
                {
                    TargetCollection targets;
                    targets = new TargetCollection();
                    targets.Add(child);
                    // The check creates the per-target result, and the add below writes into that
                    // same result.
                    var businessResultTarget = targetRuleService.CheckTargets(targets);
                    if (!businessResultTarget.HasViolations())
                    {
                        targetDalService.AddTargets(targets, new TargetFilter() { FilterInfoLevels = Common.BusinessFilter.FilterInfoLevels.Specification }, null, businessResultTarget);
                        if (!businessResultTarget.HasViolations())
                        {
                            ++reallyImported;
                        }
                    }
                    // Merged whatever the outcome, including when no target was added.
                    businessResult.Merge(businessResultTarget);
                }
            }
            return businessResult;
        }


    }
}
