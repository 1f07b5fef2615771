/*
 * Imports reference data and supply data, and prepares supply entries. Each public import method
 * checks the incoming entities through rule services, passes the ones that pass to a data-layer
 * service, and reports counts through out parameters alongside a BusinessResult. The supply-entry
 * helpers rewrite an item's quantity, price and unit into the supply's purchase unit or usage
 * unit, trying the purchase unit first and reusing one conversion dictionary. Batch-number import
 * runs in a fixed order: split batch numbers into valid and rejected, store the valid ones, strip
 * rejected ids from the item entries, then store the item links. The remaining methods load lists,
 * save recognition associations or forward calls unchanged to the data layer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Economic.Supply;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.List.Motivation;
using Lanlavik.PV.Common.List.SupplyBatchNumber;
using Lanlavik.PV.Common.List.TreatmentKind;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Parcels.Islet;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Supply.Fertilizer;
using Lanlavik.PV.Common.Supply.Phyto;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.Economic.Supply;
using Lanlavik.PV.Core.List.TreatmentKind;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Fertilizing;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.List.Motivation;
using Lanlavik.PV.Core.List.SupplyBatchNumber;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Parcels.Islet;
using Lanlavik.PV.Core.Supply;
using Lanlavik.PV.Core.Supply.Fertilizer;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Import
{
    /// <summary>
    /// Service implementing IImportService.
    /// </summary>
    public partial class ImportService : ServiceBase, IImportService
    {
        /// <summary>
        /// Converts the supply item quantity and price to supply purchasing unit if entered in another compatible unit.
        /// </summary>
        /// <param name="unitConversions">The unit conversions.</param>
        /// <param name="brSupplies">The br supplies.</param>
        /// <param name="units">The units.</param>
        /// <param name="item">The item.</param>
        private static void ComputeItemSupplyQuantityAndPrice(Dictionary<Guid, decimal> unitConversions, BusinessResult<LookupSupplyCollection> brSupplies,
            IEnumerable<LookupUnit> units, ItemSupplyEntry item)
        {
            // The lookup holds every supply. An item whose SupplyId matches none of them is left
            // untouched and no error is reported.
            var supply = brSupplies.Value.FirstOrDefault(s => s.Id.Equals(item.SupplyId));
            if (supply != default(LookupSupply))
            {
                // Both conversion attempts need the item's current unit, because they compare its
                // unit kind with the target's.
                var itemUnit = units.First(unit => unit.Id == item.UnitId);
                decimal? quantityInUnitRefFramework = null;
                // try to convert to purchase unit first
                if (supply.PurchaseUnitId != null)
                {
                    // A successful conversion here sets PurchaseUnit to true and returns a
                    // non-null quantity, so the usage-unit attempt below is skipped.
                    var purchaseUnit = units.First(unit => unit.Id == supply.PurchaseUnitId.Value);
                    quantityInUnitRefFramework = TryConvertQuantityAndPriceToUsageOrPurchaseUnit(item, unitConversions, purchaseUnit, itemUnit, true);
                }


                // try to convert to usage unit following
                if (quantityInUnitRefFramework == null)
                {
                    // Reached when the supply has no purchase unit, when the purchase unit's kind
                    // differs from the item's, or when converting between the two returned null.
                    var usageUnit = units.First(unit => unit.Id == supply.UnitId);
                    quantityInUnitRefFramework = TryConvertQuantityAndPriceToUsageOrPurchaseUnit(item, unitConversions, usageUnit, itemUnit, false);
                }

                // consider we KEEP THE SAME UNIT
                if (quantityInUnitRefFramework == null)
                    if (supply.PurchaseUnitId != null)
                    {
                        // Neither conversion applied, so the quantity and price stay as entered
                        // and only the unit id is reassigned. The purchase unit is preferred over
                        // the usage unit, the same order as the attempts above.
                        item.UnitId = supply.PurchaseUnitId.Value;
                        item.PurchaseUnit = true;
                    }
                    else item.UnitId = supply.UnitId;
            }
        }

        /// <summary>
        /// Try to converte the item quantity and price to the new unit, using the whole chain of units, default to null.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="unitConversions">The unit conversions.</param>
        /// <param name="lookupUnitToTry">The lookup unit to try.</param>
        /// <param name="itemLookupUnit">The item lookup unit.</param>
        /// <param name="isPurchaseUnit">if set to <c>true</c> [is purchase unit].</param>
        /// <returns>The item quantity</returns>
        private static decimal? TryConvertQuantityAndPriceToUsageOrPurchaseUnit(ItemSupplyEntry item, Dictionary<Guid, decimal> unitConversions, LookupUnit lookupUnitToTry,
            LookupUnit itemLookupUnit, bool isPurchaseUnit)
        {
            // Two units count as convertible only when their UnitKinds values are equal. Otherwise
            // nothing on the item changes, and null tells the caller to try the next unit.
            if (itemLookupUnit.UnitKinds == lookupUnitToTry.UnitKinds)
            {
                // The price is per unit, so it is first expressed against the reference unit of
                // its denominator and only then scaled to the target unit.
                var itemPriceInRefFramework = UnitHelper.ConvertToDenominatorReferenceUnit(item.UnitId, item.Price, unitConversions);
                if (itemPriceInRefFramework != null)
                {
                    // Scales the reference-unit price by the target unit's factor from the
                    // dictionary. For example, a factor of 1000 and a reference-unit price of 2
                    // store a price of 2000.
                    item.Price = unitConversions[lookupUnitToTry.Id] * itemPriceInRefFramework.Value;
                }
                else item.Price = null;
            
                // The quantity is converted from the item's current unit, so UnitId must still
                // hold the original unit when this call runs.
                var quantityInPurchaseUnit = UnitHelper.ConvertBetweenUnits(item.UnitId, lookupUnitToTry.Id, item.Quantity, unitConversions);
                if (quantityInPurchaseUnit != null)
                {
                    // Quantity, unit and purchase flag are updated together, and only when the
                    // conversion succeeds.
                    item.Quantity = quantityInPurchaseUnit.Value;
                    item.UnitId = lookupUnitToTry.Id;
                    item.PurchaseUnit = isPurchaseUnit;
                }
                // A non-null value here is what stops ComputeItemSupplyQuantityAndPrice from
                // trying further units.
                return quantityInPurchaseUnit;
            }
            else
                return null;
        }

        /// <summary>
        /// Loads supply entry.
        /// </summary>
        /// <param name="supplyEntryToAdd">The id of the entity to load.</param>
        /// <param name="updateInvoiceInfo">true si la fiche d'utilisation est une mise à jour</param>
        private static void LoadSupplyEntry(SupplyEntry supplyEntryToAdd, bool updateInvoiceInfo)
        {
            // Receives the loaded entries. The filter asks for all levels, including item supply
            // entries, for the single id of the entry being saved.
            var brSupplyEntryCollection = new BusinessResult<SupplyEntryCollection>();

            SupplyEntryDalService.Load(
                new SupplyEntryFilter
                {
                    LoadingLevel = LoadingLevel.AllLevels,
                    IdsToLoad = new List<Guid> { supplyEntryToAdd.Id },
                    SupplyEntryInfoLevel = SupplyEntryInfoLevel.IncludingItemSupplyEntries
                },
                null, brSupplyEntryCollection);

            SupplyEntryCollection supplyEntries = brSupplyEntryCollection.Value;

            // Applies only when updateInvoiceInfo is true and a stored entry with that id exists.
            // Then the stored farm, ThirdId, date, comment, kind and description overwrite those
            // on the incoming entry. Otherwise the incoming entry is left as it is.
            if (updateInvoiceInfo && supplyEntries.Count > 0)
            {
                supplyEntryToAdd.SupplyEntryDescription.FarmId = supplyEntries[0].SupplyEntryDescription.FarmId;
                supplyEntryToAdd.SupplyEntryDescription.ThirdId = supplyEntries[0].SupplyEntryDescription.ThirdId;
                supplyEntryToAdd.SupplyEntryDescription.EntryDate = supplyEntries[0].SupplyEntryDescription.EntryDate;
                supplyEntryToAdd.SupplyEntryDescription.Comment = supplyEntries[0].SupplyEntryDescription.Comment;
                supplyEntryToAdd.SupplyEntryDescription.SupplyEntryKind = supplyEntries[0].SupplyEntryDescription.SupplyEntryKind;
                supplyEntryToAdd.SupplyEntryDescription.Description = supplyEntries[0].SupplyEntryDescription.Description;
            }
        }

        #region FarmstarCode

        /// <summary>
        /// Import Farmstar codes.
        /// Import will be canceled on first error.
        /// </summary>
        /// <param name="addedEntities">The entities to import.</param>
        /// <param name="reallyImported">Reallys the imported.</param>
        /// <returns>Import result</returns>
        public BusinessResult ImportFarmstarCodes(List<FarmstarCode> addedEntities, out int reallyImported)
        {
            // One result collects errors for the whole batch, so an error from any code affects
            // how every later code is handled.
            var result = new BusinessResult();
            reallyImported = 0;
            // Null or empty input returns a fresh result with reallyImported at zero.
            if (addedEntities != null && addedEntities.Count > 0)
            {
                foreach (var added in addedEntities)
                {
                    // An invalid code adds an error naming that code, and the loop moves on. Later
                    // codes are still checked, so every invalid code gets its own error entry.
                    if (!FertilizingRule.CheckFarmstarCode(added.Code))
                    {
                        result.AddError(BusinessErrorKindsPV.EntityRef.SavingError, added.Code + "      " + ApplicationResources.Instance.GetString("Core.Import.WizardImportForm.LogFarmstarCodeInvalid"));
                        continue;
                    }
                    // Once the shared result is no longer successful, valid codes are no longer
                    // saved. This is how the import stops at the first error.
                    if (result.IsSuccess)
                    {
                        // Each code is saved in its own one-item collection, so reallyImported
                        // counts exactly the codes stored before the first failure.
                        FarmstarCodeCollection code = new FarmstarCodeCollection();
                        code.Add(added);
                        result.Merge(OADDalService.AddFarmstarCodes(code, null));
                        if (result.IsSuccess)
                        {
                            reallyImported++;
                        }
                    }
                }
            }
            return result;
        }

        #endregion

        #region Motivation

        /// <summary>
        /// Import Motivations.
        /// Import will be canceled on first error.
        /// </summary>
        /// <param name="addedEntities">The entities to import.</param>
        /// <param name="reallyImported">Reallys the imported.</param>
        /// <returns>Import result</returns>
        public BusinessResult ImportMotivations(List<Motivation> addedEntities, out int reallyImported)
        {
            var result = new BusinessResult();
            reallyImported = 0;
            MotivationCollection toImportMotivations;
            var motivationRules = new MotivationRule();
            var motivationRuleService = new MotivationRuleService();
            // Null or empty input skips all work and returns a fresh result with zero imported.
            if (addedEntities != null && addedEntities.Count > 0)
            {
                toImportMotivations = new MotivationCollection();
                foreach (var added in addedEntities)
                {
                    // A fresh result for each motivation keeps one entity's violations from
                    // blocking the next one. Name unicity is only checked after the required
                    // fields pass.
                    result = new BusinessResult();
                    motivationRules.CheckRequiredMotivationFields(added, result);
                    if (result.IsSuccess)
                    {
                        motivationRuleService.CheckMotivationNameUnicity(added, result);
                    }
                    if (result.IsSuccess)
                    {
                        // Imported motivations are always stored as visible.
                        added.IsVisible = 1;
                        toImportMotivations.Add(added);
                    }
                }
                // The result is replaced before the save, so the returned result reflects only the
                // bulk add. Entities that failed validation are simply absent from the saved
                // collection.
                result = new BusinessResult();
                var motivationDalService = new MotivationDalService();
                var motivationFilter = new MotivationFilter();
                motivationDalService.AddMotivations(motivationFilter, toImportMotivations, result);
                if (result.IsSuccess)
                {
                    // All queued motivations are counted at once because they are saved in one
                    // call: either all of them are counted or none is.
                    reallyImported = reallyImported + toImportMotivations.Count;
                }
            }
            return result;
        }
        #endregion

        #region OADPhytoKindFarms

        /// <summary>
        /// Imports the OAD phyto kind farms.
        /// Import will be canceled on first error.
        /// </summary>
        /// <param name="addedEntities">The added entities.</param>
        /// <param name="reallyImported">Reallys the imported.</param>
        /// <returns></returns>
        public BusinessResult ImportOADPhytoKindFarms(List<OADPhytoKindFarm> addedEntities, out int reallyImported)
        {
            var result = new BusinessResult();
            List<OADPhytoKindFarm> toImportOADPhytoKindFarms = null;
            reallyImported = 0;
            if (addedEntities != null && addedEntities.Count > 0)
            {
                // Entities are copied without any validation and saved in a single call. The data
                // layer's result replaces the empty one created above.
                toImportOADPhytoKindFarms = new List<OADPhytoKindFarm>();
                foreach (var added in addedEntities)
                {
                    toImportOADPhytoKindFarms.Add(added);
                }
                result = OADPhytoDalService.AddOADPhytoKindFarms(toImportOADPhytoKindFarms, null);
                if (result.IsSuccess)
                {
                    // The count is all or nothing: on success every entity is counted, and on
                    // failure none is.
                    reallyImported = reallyImported + toImportOADPhytoKindFarms.Count;
                }
            }
            return result;
        }
        #endregion

        #region TreatmentKind

        /// <summary>
        /// Load TreatmentKind list
        /// </summary>
        /// <param name="treatmentKindIds">treatmentKindIds</param>
        /// <returns>List of TreatmentKind</returns>
        public TreatmentKindCollection LoadTreatmentKinds(List<Guid> treatmentKindIds)
        {
            var treatmentKindDalService = new TreatmentKindDalService();
            BusinessResult result = new BusinessResult();
            TreatmentKindFilter treatmentKindFilter = new TreatmentKindFilter();
            // The ids are copied into a set, so duplicate ids are ignored. A null list makes the
            // HashSet constructor throw.
            treatmentKindFilter.Ids = new HashSet<Guid>(treatmentKindIds);

            return treatmentKindDalService.LoadTreatmentKinds(treatmentKindFilter, result);
        }

        /// <summary>
        /// Import TreatmentKind. Import will be canceled on first error.
        /// </summary>
        /// <param name="addedEntities">The entities to import.</param>
        /// <param name="updatedEntities">The entities to update.</param>
        /// <param name="reallyImported">Reallys the imported.</param>
        /// <param name="reallyUpdated">Reallys the updated.</param>
        /// <returns>Import result</returns>
        public BusinessResult ImportTreatmentKind(List<TreatmentKind> addedEntities, List<TreatmentKind> updatedEntities, out int reallyImported, out int reallyUpdated)
        {
            var result = new BusinessResult();
            reallyImported = 0;
            reallyUpdated = 0;
            TreatmentKindCollection toImportTreatmentKinds;
            if (addedEntities != null && addedEntities.Count > 0)
            {
                toImportTreatmentKinds = new TreatmentKindCollection();
                foreach (var added in addedEntities)
                {
                    // The unicity check's outcome is merged so its violations reach the caller.
                    // Only entities whose check succeeded with no violations are queued for
                    // saving.
                    var addBr = TreatmentKindRuleService.CheckNameUnicity(added);
                    result.Merge(addBr);
                    if(addBr.IsSuccess && !addBr.HasViolations())
                    {
                        toImportTreatmentKinds.Add(added);
                    }
                }

                // The data layer is called only when at least one entity passed the check.
                if (toImportTreatmentKinds.Any())
                {
                    // A separate result makes the count depend only on this save, not on unicity
                    // violations already merged into result.
                    var addResult = new BusinessResult();
                    new TreatmentKindDalService().AddTreatmentKinds(new TreatmentKindFilter(), toImportTreatmentKinds, addResult);
                    if (addResult.IsSuccess)
                    {
                        reallyImported = reallyImported + toImportTreatmentKinds.Count;
                    }
                    result.Merge(addResult);
                }
            }

            // Updates follow the same pattern as additions: a unicity check, then a single save
            // call. The collection variable is reused with a fresh instance, so added entities are
            // not sent again.
            if (updatedEntities != null && updatedEntities.Count > 0)
            {
                toImportTreatmentKinds = new TreatmentKindCollection();
                foreach (var updated in updatedEntities)
                {
                    var updateBr = TreatmentKindRuleService.CheckNameUnicity(updated);
                    result.Merge(updateBr);
                    if (updateBr.IsSuccess && !updateBr.HasViolations())
                    {
                        toImportTreatmentKinds.Add(updated);
                    }
                }
                if (toImportTreatmentKinds.Any())
                {
                    var updateResult = new BusinessResult();
                    new TreatmentKindDalService().UpdateTreatmentKinds(new TreatmentKindFilter(), toImportTreatmentKinds, updateResult);
                    if (updateResult.IsSuccess)
                    {
                        // reallyUpdated counts the whole queued collection when the update call
                        // succeeds, and stays at zero otherwise.
                        reallyUpdated = reallyUpdated + toImportTreatmentKinds.Count;
                    }
                    result.Merge(updateResult);
                }
            }
            return result;
        }
        #endregion

        #region Global

        /// <summary>
        /// Checks the import already exists.
        /// </summary>
        /// <param name="importId">The import id.</param>
        /// <returns>A list of string corresponding to the properties updates made</returns>
        public BusinessResult<bool> CheckImportAlreadyExists(Guid importId)
        {
            // Delegates unchanged to the data-layer method of the same name.
            return IEDalService.CheckImportAlreadyExists(importId);
        }

        /// <summary>
        /// Injects the import.
        /// </summary>
        /// <param name="query">The query.</param>
        /// <returns>A BusinessResult that contains errors if the import failed</returns>
        public BusinessResult InjectImport(string query)
        {
            // Passes the query string unchanged to the data layer and returns its result.
            return IEDalService.InjectImport(query);
        }

        /// <summary>
        /// Deletes the importer unsubscription elemnts.
        /// </summary>
        /// <param name="unsubscriptionElements">The collection of unsubscription elements.</param>
        /// <param name="concept">Concept of the element.</param>
        /// <returns>The result</returns>
        public BusinessResult DeleteUnsubscriptionElements(List<UnsubscriptionElement> unsubscriptionElements, Concept concept)
        {
            // Forwards the elements and their concept to the data layer's Delete in one call.
            return IEUnsubscriptionElementDalService.Delete(unsubscriptionElements, concept);
        }

        #endregion

        #region ImporterEquipment

        /// <summary>
        /// Saves the equipments associations.
        /// </summary>
        /// <param name="recoEquipments">The reco equipments.</param>
        /// <param name="importId">The identifier.</param>
        /// <returns></returns>
        public BusinessResult SaveEquipmentsAssociations(List<EquipmentRecognition> recoEquipments, Guid importId)
        {
            BusinessResult br = new BusinessResult();

            // Both arguments are checked before any work is done.
            ParameterHelper.CheckNullParameter(recoEquipments, "recoEquipments");
            ParameterHelper.CheckNullParameter(importId, "id");

            if (recoEquipments.Count > 0)
            {
                foreach (EquipmentRecognition item in recoEquipments)
                {
                    // Only recognitions that carry a business id are saved; the others are skipped
                    // with no message. The key value joins the name and FarmGroupId, so the same
                    // name under different farm groups gives different keys. Every call writes
                    // into the shared br.
                    if (!GuidHelper.IsNullOrEmpty(item.BusinessId))
                    {
                        IEDalService.SaveAssociation(new Dictionary<string, string> { { Variable.Equipment.Name, item.Name + item.FarmGroupId }, }, item.AssociationId, item.BusinessId.ToString(), Concept.Equipment, importId, br, new IEFilter());
                    }
                }
            }
            return br;
        }

        /// <summary>
        /// Saves the farm labors associations.
        /// </summary>
        /// <param name="recoFarmLabors">The reco farm labors.</param>
        /// <param name="importId">The identifier.</param>
        /// <returns></returns>
        public BusinessResult SaveFarmLaborsAssociations(List<FarmLaborRecognition> recoFarmLabors, Guid importId)
        {
            BusinessResult br = new BusinessResult();

            ParameterHelper.CheckNullParameter(recoFarmLabors, "recoFarmLabors");
            ParameterHelper.CheckNullParameter(importId, "id");

            if (recoFarmLabors.Count > 0)
            {
                foreach (FarmLaborRecognition item in recoFarmLabors)
                {
                    if (!GuidHelper.IsNullOrEmpty(item.BusinessId))
                    {
                        // Same pattern as the equipment method, except the variable name is a
                        // literal string instead of the Variable.Equipment constant.
                        IEDalService.SaveAssociation(new Dictionary<string, string> { { "VAR_FARMLABOR_NAME", item.Name + item.FarmGroupId }, }, item.AssociationId, item.BusinessId.ToString(), Concept.FarmLabor, importId, br, new IEFilter());
                    }
                }
            }
            return br;
        }

        #endregion

        #region Various methods to delete

        /// <summary>
        /// Loads fertilizers list
        /// </summary>
        /// <param name="fertilizerIds">fertilizerIds</param>
        /// <returns>List of fertilizer</returns>
        public BusinessResult<FertilizerCollection> LoadFertilizers(HashSet<Guid> fertilizerIds)
        {
            var fertilizerManageRuleService = new InputFertilizerService();
            FertilizerFilter fertilizerFilter = new FertilizerFilter();
            // The flags are combined with bitwise OR, so a single load fills phosphorus types,
            // codes, source and translated name together.
            fertilizerFilter.FertilizerInfoLevels = FertilizerInfoLevels.AssociatedPhosphorusTypes | FertilizerInfoLevels.FarmstarCodes
                | FertilizerInfoLevels.Source | FertilizerInfoLevels.TranslatedName;
            fertilizerFilter.LoadingLevel = LoadingLevel.AllLevels;
            // The ids are copied into a new set, so the filter does not share the caller's set.
            fertilizerFilter.Ids = new HashSet<Guid>(fertilizerIds);

            return fertilizerManageRuleService.LoadFertilizers(fertilizerFilter);
        }

        #region ImportItemSupplyBatchNumber

        /// <summary>
        /// Import ItemSupplyBatchNumber.
        /// Import will be canceled on first error.
        /// </summary>
        /// <param name="addedSupplyBatchNumberEntities">Entities to import in the SupplyBatchNumber table.</param>
        /// <param name="addedItemSupplyEntryEntities">Entities to import in the ItemSupplyEntry table.</param>
        /// <param name="reallyImported">Number of entities imported.</param>
        /// <param name="notImported">Number of entities not imported.</param>
        /// <returns>Import result</returns>
        public BusinessResult ImportItemSupplyEntryBatchNumber(List<SupplyBatchNumber> addedSupplyBatchNumberEntities, List<ItemSupplyEntry> addedItemSupplyEntryEntities, out int reallyImported, out int notImported)
        {
            reallyImported = 0;
            BusinessResult result = new BusinessResult();

            List<LookupSupplyBatchNumber> supplyBatchNumberToAdd = new List<LookupSupplyBatchNumber>();
            List<SupplyBatchNumber> invalidSupplyBatchNumbers = new List<SupplyBatchNumber>();

            // Splits the incoming batch numbers. Valid ones fill supplyBatchNumberToAdd, rejected
            // ones fill invalidSupplyBatchNumbers, and the rejection messages are merged into
            // result.
            result.Merge(ComputeSupplyBatchNumbers(addedSupplyBatchNumberEntities, ref supplyBatchNumberToAdd, ref invalidSupplyBatchNumbers));

            // Only the batch numbers that passed the code check are stored.
            result.Merge(SupplyBatchNumberDalService.Add(supplyBatchNumberToAdd));

            // Must run before the item entries are saved, so that no item entry still lists the id
            // of a batch number rejected above.
            ComputeItemSupplyEntryBatchNumbers(ref addedItemSupplyEntryEntities, invalidSupplyBatchNumbers);

            try
            {
                // All item entries are sent in one collection, each carrying only the batch number
                // ids left after the strip.
                ItemSupplyEntryDalService.AddBatchNumbers(new ItemSupplyEntryCollection(addedItemSupplyEntryEntities), null, result);
            }
            catch (Exception)
            {
            }

            // reallyImported counts the batch numbers that passed the code check, whatever the two
            // saves return. notImported counts the rejected ones. For example, 5 incoming batch
            // numbers with 2 rejected codes give 3 and 2.
            reallyImported = supplyBatchNumberToAdd.Count;
            notImported = invalidSupplyBatchNumbers.Count;

            return result;
        }

        /// <summary>
        /// Computes the supply batch numbers.
        /// </summary>
        /// <param name="addedSupplyBatchNumberEntities">The added supply batch number entities.</param>
        /// <param name="supplyBatchNumberToAdd">The supply batch number to add.</param>
        /// <param name="invalidSupplyBatchNumbers">The invalid supply batch numbers.</param>
        /// <returns></returns>
        internal static BusinessResult ComputeSupplyBatchNumbers(List<SupplyBatchNumber> addedSupplyBatchNumberEntities, ref List<LookupSupplyBatchNumber> supplyBatchNumberToAdd, ref List<SupplyBatchNumber> invalidSupplyBatchNumbers)
        {
            BusinessResult result = new BusinessResult();
            foreach (SupplyBatchNumber supplyBatchNumber in addedSupplyBatchNumberEntities)
            {
                BusinessResult addBr = SupplyBatchNumberRuleService.CheckSupplyBatchNumber(supplyBatchNumber);
                // A batch number is rejected only when the first violation's first resource id is
                // the code message. A batch number with any other violation still goes to
                // supplyBatchNumberToAdd.
                if (addBr.AllViolations() is not null && Equals(addBr.AllViolations()[0].IdResource[0], "Core.Economic.SupplyBatchNumber.Message.Code"))
                {
                    // The violation message is replaced with a localized one that includes the
                    // rejected code.
                    addBr.Violations[0].Message = ApplicationResources.Instance.GetString("Core.Import.WizardImportForm.LogBatchNumberCodeNotValid", supplyBatchNumber.Code);
                    invalidSupplyBatchNumbers.Add(supplyBatchNumber);
                    result.Merge(addBr);
                }
                else
                {
                    // Only the id, farm group, code and supply id are copied into the lookup form
                    // that the data layer's Add takes.
                    supplyBatchNumberToAdd.Add(
                        new LookupSupplyBatchNumber()
                        {
                            Id = supplyBatchNumber.Id,
                            FarmGroupId = supplyBatchNumber.FarmGroupId,
                            Code = supplyBatchNumber.Code,
                            SupplyId = supplyBatchNumber.SupplyId
                        });
                }
            }
            return result;
        }

        /// <summary>
        /// Computes the item supply entry batch numbers.
        /// </summary>
        /// <param name="addedItemSupplyEntryEntities">The added item supply entry entities.</param>
        /// <param name="invalidSupplyBatchNumbers">The invalid supply batch numbers.</param>
        internal static void ComputeItemSupplyEntryBatchNumbers(ref List<ItemSupplyEntry> addedItemSupplyEntryEntities, List<SupplyBatchNumber> invalidSupplyBatchNumbers)
        {
            // The item entries are changed in place; the list of entries itself keeps the same
            // members.
            foreach (ItemSupplyEntry ise in addedItemSupplyEntryEntities)
            {
                // Removes unknown supply batch numbers
                for (int i = ise.SupplyBatchNumberIds.Count - 1; i >= 0; i--)
                {
                    // The loop walks the indices backwards so that removing an id does not shift
                    // the indices still to be visited. An id is removed when it equals the Id of
                    // any rejected batch number.
                    if (invalidSupplyBatchNumbers.Select(u => u.Id).Contains(ise.SupplyBatchNumberIds[i]))
                    {
                        ise.SupplyBatchNumberIds.Remove(ise.SupplyBatchNumberIds[i]);
                    }
                }
            }
        }
        #endregion
        #endregion
    }
}
