/*
 * Seeds economic test data through the application services and times the economic computation.
 * ComputeEconomicItemValuesTest runs the economic computation one farm at a time between
 * StartWatch and StopWatch, which share the stopwatch field. The other tests load existing records
 * for the current harvest year and, in most of them, for up to three entries of the harvest year
 * list. They fill missing values with random numbers and write the records back. AddSupplyEntries
 * passes a shared supply list to CreateOneSupplyEntry, which removes each supply it uses, so the
 * list shrinks from one farm to the next.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Lanlavik;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Economic.Equipment;
using Lanlavik.PV.Common.Economic.FarmLabor;
using Lanlavik.PV.Common.Economic.Operation;
using Lanlavik.PV.Common.Economic.OtherCreditCost;
using Lanlavik.PV.Common.Economic.Supply;
using Lanlavik.PV.Common.List;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Common.UITestUtils;
using Lanlavik.PV.Core.Economic.Equipment;
using Lanlavik.PV.Core.Economic.FarmLabor;
using Lanlavik.PV.Core.Contracts.List.HarvestYear;
using Lanlavik.PV.Core.Economic.Operation;
using Lanlavik.PV.Core.Economic.Supply.InputSupplyInvoice;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Core.Settings.InputDefaultFilterSettings;
using Lanlavik.PV.Core.Supply;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.PV.Core.UITestUtils;
using Lanlavik.PV.Engine.Economic;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace Lanlavik.PV.Core.Economic
{
    /// <summary>
    /// Tests module EconomicEngine
    /// </summary>
    [TestClass]
    public class EconomicEngineModuleTest : UnitTestPVBase
    {
        /// <summary>
        /// Created by StartWatch and read by StopWatch. StopWatch must follow a StartWatch call, or
        /// it dereferences a null field.
        /// </summary>
        private Stopwatch stopwatch;

        /// <summary>
        /// Test du calcul des postes économiques
        /// </summary>
        [TestMethod]
        public void ComputeEconomicItemValuesTest()
        {
            // The module's current entity supplies the harvest year for every computation call
            // below.
            var inputDefaultFilterSettingsModule = new UpdateSAVModule();
            UILoadTestHelper.WriteTraceInUnitTestCode(this, "[Debut] - ComputeEconomicItemValuesTest");
            // Timing starts before the loop, so the reported duration covers every per-farm
            // computation and the two trace writes that follow.
            StartWatch();
            // Each farm is computed in its own call, with a one-element list, rather than all
            // farms in one batch.
            foreach (Guid item in PVContextManager.DefaultFilterSettings.FarmIds)
            {
                ServiceProviderHelper<IEconomicSAVService>.Instance.ComputeEconomicValues(new List<Guid> { item }, inputDefaultFilterSettingsModule.CurrentEntity.HarvestYearId);
            }
            // These traces report the module entity's farm ids, while the loop above iterates the
            // default filter settings' farm ids.
            UILoadTestHelper.WriteTraceInUnitTestCode(this, string.Format("FarmIds : {0} element(s) - {1}", inputDefaultFilterSettingsModule.CurrentEntity.FarmIds.Count, string.Join(",", inputDefaultFilterSettingsModule.CurrentEntity.FarmIds.ToArray())));
            UILoadTestHelper.WriteTraceInUnitTestCode(this, string.Format("HarvestYearId : {0}", inputDefaultFilterSettingsModule.CurrentEntity.HarvestYearId.ToString()));
            // StopWatch already formats its value as "(Nms)", so the trace shows that text
            // followed by " ms".
            UILoadTestHelper.WriteTraceInUnitTestCode(this, string.Format("[Fin] - ComputeEconomicValues[LoadData] : Calcul des postes économiques, {0} ms", StopWatch()));
        }

        /// <summary>
        /// Test d'insertion de données pour la main d'oeuvre
        /// </summary>
        [TestMethod]
        public void AddFarmLaborPrices()
        {
            // Each loaded collection carries a FarmLaborPrices list of dated price periods, which
            // the loops below split or extend in memory. Nothing is saved until the final update
            // call.
            var farmLabors = ServiceProviderHelper<IInputFarmLaborPriceService>.Instance.LoadFarmLaborPrices(PVContextManager.DefaultFilterSettings).Value;
            DateTime quarterDate;
            DateTime? endingDate;
            DateTime? startigDate;
            var random = new Random();
            bool needTocreateNewItem;
            foreach (FarmLaborPrice farmLabors_ in farmLabors)
            {
                // Five years times four quarters gives twenty passes over each collection's period
                // list.
                for (var year = 2015; year < 2020; year++)
                {
                    for (var quarterCounter = 1; quarterCounter < 5; quarterCounter++)
                    {
                        needTocreateNewItem = false;

                        // calcul de la date du trimestre en cours
                        endingDate = null;
                        startigDate = null;
                        // The quarter date is the first day of the quarter's last month. For
                        // example, year 2015 and quarterCounter 2 give 2015-06-01, and
                        // quarterCounter 4 gives 2015-12-01.
                        quarterDate = new DateTime(year, quarterCounter * 3, 1);
                        // Find returns the first match in list order. Periods without an ending
                        // date can never match, so an open-ended last period always sends this
                        // quarter to the else branch.
                        var itemMatching =
                         farmLabors_.FarmLaborPrices
                         .Find(item => item.EndingDate.HasValue && item.EndingDate.Value.IsGreaterThanOrEqualTo(quarterDate));
                        if (itemMatching != null)
                        {
                            // recherche de l'element concerne par la date du trimestre
                            // ex pour le trimestre 2015-08-31
                            // element 1 2015-09-05 -> 2015-09-10
                            // element 2 2016-09-11 -> 2015-09-15
                            // element 3 2016-09-16 -> 2015-09-20
                            // l'element concerne est element 3
                            if (itemMatching.EndingDate.HasValue)
                            // si date fin renseignée alors on la compare a la date du trimestre
                            {
                                // When a period is found but its ending date differs from the
                                // quarter date, needTocreateNewItem stays false and the list is
                                // left unchanged for this quarter.
                                if (itemMatching.EndingDate.Value.IsEqualTo(quarterDate))
                                {
                                    // si la date de fin de l'element trouve est egale a la date du trimestre alors on ajoute le cout pour le nouvel element
                                    needTocreateNewItem = true;
                                }
                            }

                            // These values are used only when a new item is created. The new
                            // period would end on the quarter date and start where the matched
                            // period started.
                            endingDate = quarterDate;
                            startigDate = itemMatching.StartingDate;

                            if (needTocreateNewItem)
                            // si nouvel item alors
                            {
                                // on met a jour la date de debut pour la mettre egale a la date du trimestre + 1
                                if (startigDate.HasValue)
                                {
                                    // The matched period keeps its place and now starts one day
                                    // later than its old start. The new period, inserted before
                                    // it, takes the old start.
                                    itemMatching.StartingDate = startigDate.Value.AddDays(1);
                                }
                                else
                                {
                                    itemMatching.StartingDate = quarterDate.AddDays(1);
                                }
                            }
                        }
                        else
                        {
                            // Worked case from an empty list: in 2015 quarter 1, item A is
                            // appended with no dates. In quarter 2 no period has an ending date,
                            // so A is closed at 2015-06-01 and item B is appended, starting
                            // 2015-06-02 with no ending date.
                            needTocreateNewItem = true;
                            // si pas d'element concerne par la date du trimestre alors
                            // si collection non vide
                            if (!farmLabors_.FarmLaborPrices.IsNullOrEmpty())
                            {
                                // on ajoute l'element en fin de collection avec une date de fin egale a la fin du trimestre
                                farmLabors_.FarmLaborPrices.Last().EndingDate = quarterDate;
                                // on calcule la date de debut pour le nouvel element comme date du trimestre + 1
                                startigDate = quarterDate.AddDays(1);
                            }
                        }

                        if (needTocreateNewItem)
                        {
                            var newItem =
                                new ItemFarmLaborPrice
                                    {
                                        Id = Guid.NewGuid(),
                                        Price = (decimal?)(random.NextDouble() * random.Next(800, 2000) / 10000D),
                                        StartingDate = startigDate,
                                        EndingDate = endingDate
                                    };
                            if (itemMatching != null)
                            {
                                // Inserting at the matched period's index puts the new,
                                // earlier-ending period directly before it.
                                farmLabors_.FarmLaborPrices.Insert(farmLabors_.FarmLaborPrices.IndexOf(itemMatching), newItem);
                            }
                            else
                            {
                                // With no match, the new period is appended after the last one,
                                // which was just closed on the quarter date.
                                farmLabors_.FarmLaborPrices.Add(newItem);
                            }
                        }
                    }
                }
            }

            // All collections, with all their added periods, are sent in a single update once
            // every quarter has been processed.
            ServiceProviderHelper<IInputFarmLaborPriceService>.Instance.UpdateFarmLaborPrice(farmLabors);
        }

        /// <summary>
        /// Ajoute des prix aux materiels
        /// </summary>
        [TestMethod]
        public void AddEquipmentPrices()
        {
            var inputEquipmentPriceService = ServiceProviderHelper<IInputEquipmentPriceService>.Instance;
            var getPricesFilter = new EquipmentPriceFilter { DefaultFilterSettings = PVContextManager.DefaultFilterSettings };
            // A failed load ends the test early, and so does every later failed result in this
            // method. No assertion is made.
            var businessResult = inputEquipmentPriceService.LoadEquipmentPrices(getPricesFilter);
            if (!businessResult.IsSuccess)
            {
                return;
            }

            var economicEquipments = businessResult.Value;
            var random = new Random();

            foreach (var item in economicEquipments)
            {
                // Only equipment without a price gets one. The random price lies in [0, 19.99),
                // because Next(800, 2000) is at most 1999 and it is divided by 100.
                if (!item.Price.HasValue)
                {
                    item.Price = (decimal?)(random.NextDouble() * random.Next(800, 2000) / 100D);
                }
            }

            // The update is sent with false as its second argument, both here and in the loop
            // below.
            if (
                !ServiceProviderHelper<IInputEquipmentPriceService>.Instance.UpdateEquipmentPrices(economicEquipments, false)
                    .IsSuccess)
            {
                return;
            }

            var harvestYearsResult = new BusinessResult();
            var harvestYears = ServiceProviderHelper<IInputHarvestYearService>.Instance.LoadHarvestYears(
                PVContextManager.DefaultFilterSettings,
                out harvestYearsResult);
            if (!harvestYearsResult.IsSuccess)
            {
                return;
            }

            // The position of the current harvest year in the loaded list anchors the loop below.
            // If the current year is not in the list, nothing more is done.
            var index = harvestYears.FindIndex(item => item.Id == PVContextManager.DefaultFilterSettings.HarvestYearId);
            if (index == -1)
            {
                return;
            }

            // The filter is rebuilt around the same default filter settings object, whose
            // HarvestYearId the loop then overwrites on each pass.
            getPricesFilter = new EquipmentPriceFilter
            {
                DefaultFilterSettings = PVContextManager.DefaultFilterSettings
            };

            // The loop visits up to three list entries before the current one and stops at index
            // 0. For example, index 5 gives i = 4, 3, 2, index 1 gives only i = 0, and index 0
            // gives none.
            for (int i = index - 1; i > index - 4 && i >= 0; i--)
            {
                // Each earlier harvest year is loaded, filled and updated in turn, so a failure
                // partway leaves the earlier years already saved.
                getPricesFilter.DefaultFilterSettings.HarvestYearId = harvestYears[i].Id;
                businessResult = inputEquipmentPriceService.LoadEquipmentPrices(getPricesFilter);
                if (!businessResult.IsSuccess)
                {
                    return;
                }

                economicEquipments = businessResult.Value;
                foreach (var item in economicEquipments)
                {
                    if (!item.Price.HasValue)
                    {
                        item.Price = (decimal?)(random.NextDouble() * random.Next(800, 2000) / 100D);
                    }
                }

                if (
                    !ServiceProviderHelper<IInputEquipmentPriceService>.Instance.UpdateEquipmentPrices(
                        economicEquipments,
                        false).IsSuccess)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Ajoute des entrées en stock
        /// </summary>
        [TestMethod]
        public void AddSupplyEntries()
        {
            // The module resolves the lookup data providers, holds the new entries in CurrentItems
            // and saves them through its Manager.
            var inputSupplyInvoiceModule = new InputSupplyInvoiceModule();
            var businessResult = new BusinessResult();
            SupplyEntry supplyEntry;
            List<LookupSupply> lookupSupplies;

            // on boucles sur les 3 derniers millésimes
            var businessResult2 = new BusinessResult();
            // Harvest years are resolved once, and their list index bounds the three-year loop for
            // every farm group.
            var harvestYears = ServiceProviderHelper<IInputHarvestYearService>.Instance.LoadHarvestYears(PVContextManager.DefaultFilterSettings, out businessResult2);
            if (!businessResult2.IsSuccess)
            {
                return;
            }
            var indexHarvestYear = harvestYears.FindIndex(item => item.Id == PVContextManager.DefaultFilterSettings.HarvestYearId);
            if (indexHarvestYear == -1)
            {
                return;
            }

            // Farms and supplies are looked up separately for each farm group in the default
            // filter settings.
            foreach (var farmGroupId in PVContextManager.DefaultFilterSettings.FarmGroupIds)
            {
                
                var farms =
                inputSupplyInvoiceModule.InstanceFor<LookupFarmDataProvider>(
                    LookupFarmDataProvider.Description.AsGeneric()).GetEntities(
                    new LookupFarmFilter
                    {
                        LoadingLevel = LoadingLevel.Columns,
                        FarmGroupIds = new List<Guid> { farmGroupId }
                    },
                    out businessResult).ToList();

                if (!businessResult.IsSuccess)
                {
                    return;
                }

                // A farm group with no farms is skipped, and the loop moves on to the next group.
                if (1 > farms.Count)
                {
                    continue;
                }
                // The loop runs from the current harvest year down through the two list entries
                // before it, and stops at index 0. For example, index 4 gives 4, 3, 2, and index 1
                // gives 1, 0.
                for (var indexYear = indexHarvestYear; indexYear >= 0 && indexYear >= (indexHarvestYear - 2); indexYear--)
                {
                    // SupplyCategories de 1 à 8
                    for (var indexSupplyCategory = 1; indexSupplyCategory < 16; indexSupplyCategory += indexSupplyCategory)
                    {
                        #region load des supplies

                        // The category counter doubles itself (1, 2, 4, 8), so four categories are
                        // loaded per year. Each counter value is passed as a string to
                        // EnumHelperPV to build the SupplyCategories value. Only supplies
                        // belonging to this farm group, or having no farm group, are kept.
                        lookupSupplies =
                                                    inputSupplyInvoiceModule.InstanceFor<LookupSupplyDataProvider>(
                                                        LookupSupplyDataProvider.Description.AsGeneric()).GetEntities(
                                                            new LookupSupplyFilter
                                                                {
                                                                    LoadingLevel = LoadingLevel.Columns,
                                                                    DataKinds = DataKinds.All,
                                                                    SupplyCategories =
                                                                        (SupplyCategories)
                                                                        EnumHelperPV.GetValueOfEnum(
                                                                            typeof(SupplyCategories),
                                                                            indexSupplyCategory.ToString()),
                                                                    CurrentHarvestYearId = harvestYears[indexYear].Id,
                                                                    FarmGroupIds = new List<Guid>() { farmGroupId }
                                                                },
                                                            out businessResult).Where(
                                                                lookupSupply =>
                                                                    lookupSupply.FarmGroupId == farmGroupId || lookupSupply.FarmGroupId.IsNullOrEmpty()).ToList();
                        if (!businessResult.IsSuccess)
                        {
                            return;
                        }

                        #endregion

                        // Only farms with an empty PurchaseFarmId get entries. Every farm here
                        // shares the same lookupSupplies list, which CreateOneSupplyEntry shrinks,
                        // so later farms draw from fewer supplies.
                        foreach (LookupFarm farm in farms.Where(item => item.PurchaseFarmId.IsNullOrEmpty()))
                        {
                            supplyEntry = CreateOneSupplyEntry(harvestYears[indexYear], farm.Id, lookupSupplies);
                            inputSupplyInvoiceModule.CurrentItems.AddEntity(supplyEntry);
                            // Each entry is saved as soon as it is added, giving one save per
                            // farm, category and year.
                            inputSupplyInvoiceModule.Manager.SaveExecutedDefault(inputSupplyInvoiceModule);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Ajoute des prix aux operations
        /// </summary>
        [TestMethod]
        public void AddOperationPrices()
        {
            // reccuperation des liste d'operations
            var operationPriceFilter = new OperationPriceFilter
                                           {
                                               DefaultFilterSettings = PVContextManager.DefaultFilterSettings.Clone(),
                                               OperationPriceSettings = new OperationPriceSettings { IsFilteredOnUsedOperations = true }
                                           };

            // Declared outside the loop and reassigned for each harvest year.
            BusinessResult<Dictionary<OperationPriceKey, OperationPrice>> serviceResult = null;
            OperationPriceCollection operationPriceCollection = null;
            var inputOperationPriceModule = new InputOperationPriceModule();
            var random = new Random();
            var index = 0;
            var businessResult = new BusinessResult();

            var harvestYears = ServiceProviderHelper<IInputHarvestYearService>.Instance.LoadHarvestYears(PVContextManager.DefaultFilterSettings, out businessResult);
            if (!businessResult.IsSuccess)
            {
                return;
            }

            var indexHarvestYear = harvestYears.FindIndex(item => item.Id == PVContextManager.DefaultFilterSettings.HarvestYearId);
            if (indexHarvestYear == -1)
            {
                return;
            }

            // The cost kinds are loaded once and reused as a random pool for EconomicItemId in
            // every year processed below.
            LookupOperationCostKindDataProvider lookupOperationCostKindDataProvider =
                inputOperationPriceModule.InstanceFor<LookupOperationCostKindDataProvider>(
                    LookupOperationCostKindDataProvider.ContextDescription.AsGeneric());
            var operationCostKindFilter = new LookupOperationCostKindFilter
                                              {
                                                  LoadingLevel = LoadingLevel.Columns
                                              };
            List<LookupOperationCostKind> lookupOperationCostKinds =
               lookupOperationCostKindDataProvider.GetEntities(
                  operationCostKindFilter,
                  out businessResult).ToList();
            if (!businessResult.IsSuccess)
            {
                return;
            }

            // This covers the same three-year window as AddSupplyEntries: the current list entry
            // and up to two before it.
            for (var indexYear = indexHarvestYear;
                 indexYear >= 0 && indexYear >= (indexHarvestYear - 2);
                 indexYear--)
            {
                // The filter holds a clone of the default settings, so changing its HarvestYearId
                // here leaves PVContextManager's settings as they were.
                operationPriceFilter.DefaultFilterSettings.HarvestYearId = harvestYears[indexYear].Id;
                serviceResult = ServiceProviderHelper<IInputOperationPriceService>.Instance.LoadOperationPrices(operationPriceFilter);
                if (!serviceResult.IsSuccess)
                {
                    return;
                }

                // The dictionary values are wrapped in a collection, which is the shape the update
                // call below takes.
                operationPriceCollection =
                    new OperationPriceCollection(serviceResult.Value.Values.ToList());

                foreach (var item in operationPriceCollection)
                {
                    // Operations that already have both prices keep everything, including their
                    // EconomicItemId.
                    if (item.HourlyPrice.HasValue
                        && item.SurfacePrice.HasValue)
                    {
                        continue;
                    }
                    // If any price is missing, at least one cost kind is needed. With an empty
                    // list, Next(0) returns 0 and indexing the list throws.
                    index = random.Next(lookupOperationCostKinds.Count);
                    item.EconomicItemId = lookupOperationCostKinds[index].Id;

                    if (!item.HourlyPrice.HasValue)
                    {
                        // Next(15) is at most 14, so a filled hourly price lies in [0, 14).
                        item.HourlyPrice = (decimal?)(random.NextDouble() * random.Next(15));
                    }

                    if (!item.SurfacePrice.HasValue)
                    {
                        // Next(25) is at most 24, so a filled surface price lies in [0, 24).
                        item.SurfacePrice = (decimal?)(random.NextDouble() * random.Next(25));
                    }
                }

                // Each year's collection is saved before the next year is loaded, so a failure
                // stops the loop with the earlier years already saved.
                businessResult = ServiceProviderHelper<IInputOperationPriceService>.Instance.UpdateOperationPrices(operationPriceCollection);
                if (!businessResult.IsSuccess)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Creation d'entrée en stock utilisé par la methode <see cref="AddSupplyEntries"/>
        /// </summary>
        /// <param name="harvestYear">Millesime</param>
        /// <param name="farmId">Identifiant de l'exploitation</param>
        /// <param name="lookupSupplies">Liste de produits/services</param>
        /// <returns>entrée en stock</returns>
        private static SupplyEntry CreateOneSupplyEntry(
            HarvestYear harvestYear,
            Guid farmId,
            List<LookupSupply> lookupSupplies)
        {
            // A new Random is created on every call, independent of the Random instances in the
            // test methods.
            var random = new Random();
            int month = random.Next(12) + 1;
            // Next(29) gives 0 to 28, and 0 is raised to 1. Days therefore range from 1 to 28,
            // which is valid in every month, including February.
            int day = random.Next(29);
            if (day == 0)
            {
                day = day + 1;
            }

            // The entry date falls in the calendar year given by the harvest year's YearId.
            var entryDate = new DateTime(harvestYear.YearId, month, day);
            var supplyEntry = new SupplyEntry();
            supplyEntry.Id = Guid.NewGuid();
            supplyEntry.SupplyEntryDescription = new SupplyEntryDescription();
            supplyEntry.SupplyEntryDescription.Comment = "Comment facture";
            // The description is a random number between 0 and 999999 written as text.
            supplyEntry.SupplyEntryDescription.Description = random.Next(1000000).ToString();
            supplyEntry.SupplyEntryDescription.EntryDate = entryDate;
            supplyEntry.SupplyEntryDescription.FarmId = farmId;
            supplyEntry.SupplyEntryDescription.HarvestYearId = harvestYear.Id;
            supplyEntry.SupplyEntryDescription.SupplyEntryKind = (int)SupplyEntryKind.Invoice;
            supplyEntry.ItemSupplyEntries = new ItemSupplyEntryCollection();
            // Next(Count) is at most Count − 1, capped at 50. The loop therefore always leaves at
            // least one supply in the list and never indexes an empty one. An empty list gives
            // Next(0) = 0, and the entry has no lines.
            var count = random.Next(lookupSupplies.Count);
            if (count > 50)
            {
                count = 50;
            }

            for (int i = 0; i < count; i++)
            {
                var itemSupplyEntry = new ItemSupplyEntry();
                itemSupplyEntry.SupplyEntryId = supplyEntry.Id;
                itemSupplyEntry.IsUpdatedStock = false;
                itemSupplyEntry.PurchaseUnit = false;
                // The quantity lies in [0, 99), because Next(100) is at most 99.
                itemSupplyEntry.Quantity = (decimal)((double)random.NextDouble() * (double)random.Next(100));
                // Lines are numbered 0, 1, 2… in the order they are created.
                itemSupplyEntry.SupplyOrder = i;

                // The index is drawn from the supplies still remaining. Because each chosen supply
                // is removed below, no supply appears twice in one entry.
                var itemIndex = random.Next(lookupSupplies.Count());
                itemSupplyEntry.SupplyId = lookupSupplies[itemIndex].Id;
                itemSupplyEntry.UnitId = lookupSupplies[itemIndex].UnitId;
                // The price lies in [0, 49), because Next(50) is at most 49.
                itemSupplyEntry.Price = (decimal?)(random.NextDouble() * random.Next(50));
                itemSupplyEntry.StockBeforeEntry = 0;
                // Removing the supply mutates the caller's list, so the supply is also unavailable
                // to entries created later from the same list.
                lookupSupplies.RemoveAt(itemIndex);
                supplyEntry.ItemSupplyEntries.Add(itemSupplyEntry);
            }

            return supplyEntry;
        }

        #region Timer

        private void StartWatch()
        {
            // Each call replaces any earlier stopwatch, so timing always restarts from zero.
            stopwatch = new Stopwatch();
            stopwatch.Start();
        }

        private string StopWatch()
        {
            stopwatch.Stop();
            // Returns the elapsed milliseconds already wrapped as "(Nms)".
            return string.Format("({0}ms)", stopwatch.ElapsedMilliseconds);
        }
        #endregion
    }
}
