/*
 * Keeps a farm's linked data consistent when the farm changes or is deleted. When a farm's
 * purchase farm changes, it invalidates stock, economic results and supply prices for the old and
 * new targets, and works out the timestamp to store for the change. Small helpers wrap id sets
 * into table-valued parameters to invalidate economic data, update farm group customer ids under
 * sync locks, and load farm-to-group and farm-to-support mappings. The delete path threads one
 * BusinessResult through a fixed sequence of deletions. Most helpers first look up child ids by
 * farm id through GetFarmConceptIds and return early once a violation is recorded.
 */
using IW;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.IC.Common.Linq;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Characteristic;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Farm;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Parcels.Plot.OAD;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Contracts;
using Lanlavik.PV.Core.Characteristic;
using Lanlavik.PV.Core.Economic.Harvest;
using Lanlavik.PV.Core.Economic.Supply;
using Lanlavik.PV.Core.Equipment;
using Lanlavik.PV.Core.Export;
using Lanlavik.PV.Core.Farmtrack;
using Lanlavik.PV.Core.Fertilizing;
using Lanlavik.PV.Core.Fertilizing.EffluentStock;
using Lanlavik.PV.Core.Fertilizing.FertilizerDelivery;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Parcels.Plot.OAD;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.Third;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.PV.Core.Wanaka;
using Lanlavik.PV.Engine.Economic;
using Lanlavik.PV.Engine.Economic.Stock;
using Lanlavik.PV.Engine.Fertilizing;
using Lanlavik.PV.Engine.Printing;
using PrintingSettingsService = Lanlavik.PV.Engine.Printing.PrintingSettingsService;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Linq;

namespace Lanlavik.PV.Core.Third.Farm
{
/// <summary>
/// Service d'accès à la base de données pour les exploitations.
/// </summary>
public partial class FarmDalService : ThirdDalService, IFarmDataAccess
{
    /// <summary>
    /// Works out the value to store as the purchase farm change timestamp and invalidates economic
    /// data when the link moved. An entry of farms with the same id is treated as the former state.
    /// Example: a farm previously pointing at P1 and now at P2 invalidates {P2, P1} and keeps
    /// DateTime.Now. If the same farm then clears P2, it invalidates {farm itself, P2} and the
    /// timestamp becomes null.
    /// </summary>
    private static void GetPurchaseFarmIdLastChangeAndInvalidate(Common.Third.Farm.Farm farm, Dictionary<Guid, Common.Third.Farm.Farm> farms, Connect connect, BusinessResult businessResult, out DateTime? purchaseFarmIdLastChange)
    {
        // This default is what the caller gets when farm has no entry in farms, so a farm with no
        // former state is stamped with the current time.
        purchaseFarmIdLastChange = DateTime.Now;
        if (!farms.ContainsKey(farm.Id)) return;

        var formerFarm = farms[farm.Id];
        // An unchanged purchase farm keeps the former timestamp and triggers no invalidation.
        if (farm.Description.PurchaseFarmId.IsEqual(formerFarm.Description.PurchaseFarmId))
        {
            purchaseFarmIdLastChange = formerFarm.Description.PurchaseFarmIdLastChange;
            return;
        }

        // A HashSet is used so that the same id reached from both the new and the former side is
        // invalidated only once.
        var farmsIdToInvalidateEconomic = new HashSet<Guid>();
        if (!farm.Description.PurchaseFarmId.IsNullOrEmpty())
        {
            farmsIdToInvalidateEconomic.Add(farm.Description.PurchaseFarmId.Value);
        }
        else
        {
            // With no purchase farm, the farm's economic data is its own, so the farm id itself is
            // invalidated and the stored timestamp is cleared.
            farmsIdToInvalidateEconomic.Add((farm.Id));
            purchaseFarmIdLastChange = null;
        }

        if (!formerFarm.Description.PurchaseFarmId.IsNullOrEmpty())
        {
            farmsIdToInvalidateEconomic.Add(formerFarm.Description.PurchaseFarmId.Value);
        }
        else
        {
            // Same rule for the former state: with no former purchase farm, the farm itself held
            // the affected economic data.
            farmsIdToInvalidateEconomic.Add(formerFarm.Id);
        }

        // Invalidation runs in this order: stock for the affected farms first, then the farms'
        // economic results, then supply prices. All three calls use the caller's connection and
        // merge into the same businessResult.
        StockEngine .InvalidateStock(null, (IReadOnlyCollection<Guid>)farmsIdToInvalidateEconomic, null, null, connect,businessResult);
        FarmDalService.InvalidateEconomicFarms(farmsIdToInvalidateEconomic, connect, businessResult);
        // Supply price invalidation takes a single farm id per call, so it is repeated for each id
        // in the set.
        foreach (Guid farmIdToInvalidateEconomic in farmsIdToInvalidateEconomic)
        {
            EconomicDalService.InvalidateSuppliesPrice(null, farmIdToInvalidateEconomic, connect, businessResult);
        }
    }

        public static void InvalidateEconomicFarms(IEnumerable<Guid> ids, ConnectBase conn, BusinessResult br)
        {
            string query = @"
SELECT Id AS FarmId FROM @Ids
";
            List<SqlParameter> prms = SqlQueryService.CreateGuidTableParameter("@Ids", ids).Yield().ToList();
            EconomicDalService.InvalidateEconomicFarms(query, false, prms, conn, br);
        }

        /// <summary>
        /// Same shape as InvalidateEconomicFarms, but the ids are exposed as a FarmGroupId column
        /// and handed to the farm group invalidation.
        /// </summary>
        public static void InvalidateEconomicFarmGroups(IEnumerable<Guid> ids, ConnectBase conn, BusinessResult br)
        {
            string query = @"
SELECT Id AS FarmGroupId FROM @Ids
";
            List<SqlParameter> prms = SqlQueryService.CreateGuidTableParameter("@Ids", ids).Yield().ToList();
            EconomicDalService.InvalidateEconomicFarmGroups(query, false, prms, conn, br);
        }

        /// <summary>
        /// Update farmGroupCustomerId for these farmGroups.
        /// </summary>
        /// <param name="farmGroupsId">Farm group ids</param>
        /// <param name="farmGroupCustomerId">New farmGroupCustomerId</param>
        /// <param name="connect">Connection</param>
        /// <returns>Update result</returns>
        public static BusinessResult UpdateFarmGroupCustomerId(List<Guid> farmGroupsId, string farmGroupCustomerId, ConnectBase connect)
        {
            // When the id list is empty or the customer id is null or empty, nothing is written
            // and this fresh result is returned as is.
            BusinessResult br = new BusinessResult();

            if (farmGroupsId.Count > 0 && !string.IsNullOrEmpty(farmGroupCustomerId))
            {
                string updateQuery = @"Update PV.FarmGroup 
                            SET 
                                PV.FarmGroup.CustomerId = @farmGroupCustomerId
                            Where PV.FarmGroup.Id IN (Select Id FROM @FarmGroupIds);";

                using (var session = new DataAccessSession<SqlDataExceptionHandler<FarmGroup>>(connect, br))
                {
                    using (var command = session.CreateSqlCommand(updateQuery))
                    {
                        // Only the customer id and the table of group ids are bound. The customer
                        // id is passed under a name without the @ prefix, unlike the table
                        // parameter.
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateStringParameter("farmGroupCustomerId"
                            , farmGroupCustomerId
                            , false));
                        // All group ids go in one table-valued parameter, so a single UPDATE
                        // covers every group through the IN subquery.
                        var guidIdsParam = SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", farmGroupsId);
                        command.Parameters.Add(guidIdsParam);

                        // Each group id takes a sync lock on "PV.Farm" keyed by the column
                        // FarmGroupId before the update runs. Each lock result is merged into br,
                        // so one failed lock makes br unsuccessful.
                        for (int i = 0; i < farmGroupsId.Count; i++)
                        {
                            List<TableKeyColumn> tableKeys = new List<TableKeyColumn>();
                            TableKeyColumn tableKeycolumm = new TableKeyColumn();
                            tableKeycolumm.Name = "FarmGroupId";
                            tableKeycolumm.Value = farmGroupsId[i].ToString();
                            tableKeys.Add(tableKeycolumm);
                            br.Merge(SyncSqlQueryService.LockRecordWithSyncContext(SyncConcept, "PV.Farm", tableKeys, connect));
                        }

                        // The UPDATE runs whatever the lock results were; what happens to it
                        // afterwards depends on the check below.
                        command.ExecuteNonQuery();
                    }

                    // The session is completed only when every lock merge and the update left br
                    // successful.
                    if (br.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }

            return br;
        }

        /// <summary>
        /// Récupérer les id des groupes d'exploitations à partir des ids des exploitations
        /// </summary>
        /// <param name="farmIds"></param>
        /// <param name="connect"></param>
        public static BusinessResult<Dictionary<Guid, Guid>> LoadFarmGroupIdsFromFarmIds(IEnumerable<Guid> farmIds, ConnectBase connect = null)
        {
            // Builds a farm id to farm group id map from the query rows. Dictionary.Add throws if
            // the query returns two rows for the same farm. Farms with no row are simply absent
            // from the map.
            var br = new BusinessResult<Dictionary<Guid, Guid>>();
            br.Value = new Dictionary<Guid, Guid>();
            using (var session = new DataAccessSession<SqlDataExceptionHandlerFarm>(connect, br))
            {
                using (var command = session.CreateSqlCommand(LoadFarmGroupIdsFromFarmIdsQuery))
                {
                    // The query receives the current domain id alongside the farm id table
                    // @FarmIds.
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", farmIds));
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var farmIdFromQuery = SqlQueryService.GetGuidFromDataReader(reader, "FarmId");
                            var farmGroupId = SqlQueryService.GetGuidFromDataReader(reader, "FarmGroupId");
                            br.Value.Add(farmIdFromQuery, farmGroupId);
                        }
                    }
                }

                // Even though this only reads data, the session is completed only when br stayed
                // successful.
                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }

            return br;
        }

        /// <summary>
        /// Permet de récupérer les supportsIds à partir des Farms Ids
        /// </summary>
        /// <param name="farmIds"></param>
        /// <param name="connect"></param>
        public static BusinessResult<Dictionary<Guid, Guid>> LoadSupportIdsFromFarmIds(IEnumerable<Guid> farmIds, ConnectBase connect = null)
        {
            // Same pattern as LoadFarmGroupIdsFromFarmIds, but each row maps a farm id to a
            // SupportId. A repeated farm id in the results makes Dictionary.Add throw.
            var br = new BusinessResult<Dictionary<Guid, Guid>>();
            br.Value = new Dictionary<Guid, Guid>();
            using (var session = new DataAccessSession<SqlDataExceptionHandlerFarm>(connect, br))
            {
                using (var command = session.CreateSqlCommand(LoadSupportIdsFromFarmIdsQuery))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", farmIds));
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var farmIdFromQuery = SqlQueryService.GetGuidFromDataReader(reader, "FarmId");
                            var supportId = SqlQueryService.GetGuidFromDataReader(reader, "SupportId");
                            br.Value.Add(farmIdFromQuery, supportId);
                        }
                    }
                }

                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }

            return br;
        }

        /// <summary>
        /// Load les FarmGroupIds des exploitations lors d'us upsert valeurs culturales et supprimer les farmGroupIds si besoin afin d'avoir le bilan N/P/K spem correct.
        /// </summary>
        /// <param name="farmIds">farmids qui contienne les concernées</param>
        /// <param name="farmGroupIds">farmGroupids qui contienne les concernées</param>
        /// <param name="connect"></param>
        public static BusinessResult<List<Guid>> LoadRemainingFarmGroupIds(IEnumerable<Guid> farmIds, IEnumerable<Guid> farmGroupIds, ConnectBase connect = null)
        {
            // Returns the FarmGroupId column of every row in read order. Unlike the map loaders,
            // duplicates are kept as they come.
            var br = new BusinessResult<List<Guid>>();
            br.Value = new List<Guid>();
            using (var session = new DataAccessSession<SqlDataExceptionHandlerFarm>(connect, br))
            {
                using (var command = session.CreateSqlCommand(LoadRemainingFarmGroupIdsQuery))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", farmIds));
                    // The query reads two separate tables: @FarmIds and @farmGroupIds, whose name
                    // is lower-case.
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@farmGroupIds", farmGroupIds));
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            br.Value.Add(SqlQueryService.GetGuidFromDataReader(reader, "FarmGroupId"));
                        }
                    }
                }
                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }

            return br;
        }

    /// <summary>
    /// Supprime les objets liés aux ids des exploitations passées en paramètre.
    /// </summary>
    /// <param name="farmIds">Liste des ids des exploitations.</param>
    /// <param name="filter">Filtre</param>
    /// <param name="farmDeleteKind">Type de suppression d'exploitation</param>
    /// <returns>Résultat de la suppression avec les données sur les contraintes.</returns>
    private static BusinessResult DeleteFarmLinkedConcepts(List<Guid> farmIds, FarmFilter filter, FarmDeleteKind farmDeleteKind)
    {
        // Every step shares this br. Most deletions are skipped once a violation is recorded,
        // either through the local HasViolations checks or through the same check at the top of
        // each helper. Plots, islets and cadastral plots go first, then economic, fertilizing,
        // zoning, invoicing and settings data, and the farm OAD records last. The result carries
        // any violations for the caller.
        BusinessResult br = new BusinessResult();

        DeletePlotsFromFarmIds(farmIds, filter.FilterInfoLevels, filter.SyncFilter, br);
        DeleteIsletsFromFarmIds(farmIds, filter.FilterInfoLevels, br);
        DeleteCadatralPlotsFromFarmIds(farmIds, filter.FilterInfoLevels, br);

        if (!br.HasViolations())
        {
            // Farmers are deleted with null for the two optional arguments, and only while no
            // violation is recorded.
            new FarmLabor.FarmLaborDalService().DeleteFarmers(farmIds, null, null, br);
        }

        // The SupId delete kind keeps the farm's entries in the default filter settings; they are
        // removed for any other kind.
        if (!br.HasViolations() && farmDeleteKind != FarmDeleteKind.SupId)
        {
            new DefaultFilterSettingsDalService().DeleteItemsInSettings(farmIds, DeleteDefaultFilterLevel.Farm, br);
        }

        // Like the other FromFarmIds helpers here, this one checks br itself. So it needs no guard
        // at this call site.
        DeleteSupplyEntriesFromFarmIds(farmIds, br);

        if (!br.HasViolations())
        {
            br.Merge(StockPriceSupplyDalService.DeleteStockSuppliesFromFarm(null, farmIds));
        }

        DeleteStockPriceHarvestsFromFarmIds(farmIds, br);
        DeleteOtherCreditCostsFromFarmIds(farmIds, br);
        DeleteAverageLivestocksFromFarmIds(farmIds, filter.FilterInfoLevels, br);
        DeleteEffluentStocksFromFarmIds(farmIds, filter.FilterInfoLevels, br);
        DeleteAdvicesFromFarmIds(farmIds, filter.FilterInfoLevels, br);

        if (!br.HasViolations())
        {
            EffluentStockSynthesisDalService.DeleteFromFarmIds(farmIds, null, br);
        }

        DeleteFreeGuidancesFromFarmIds(farmIds, filter.FilterInfoLevels, filter.SyncFilter, br);

        if (!br.HasViolations())
        {
            br.Merge(StockPriceSupplyDalService.DeleteSupplyPricesFromConcept(farmIds, "FarmId"));
        }

        if (!br.HasViolations())
        {
            br.Merge(FertilizerDeliveryNoteDalService.DeleteFertilizerDeliveryNotesFromThirdIds(farmIds));
        }

        DeleteOADValidatingsFromFarmIds(farmIds, br);

        if (!br.HasViolations())
        {
            IntraPlotRasterDalService.DeleteIntraPLotRasterFromFarmIds(farmIds, br);
        }

        DeleteFoddersFromFarmIds(farmIds, br);

        // The SupId kind also keeps the farm's IE unsubscription elements. There is no violation
        // check here because the helper does it.
        if (farmDeleteKind != FarmDeleteKind.SupId)
        {
            DeleteIEUnsubscriptionElementsFromFarmIds(farmIds, br);
        }

        DeleteOADPhytoValidatingsFromFarmIds(farmIds, br);

        if (!br.HasViolations())
        {
            OADPhytoValidatingDalService.DeleteOADPhytoKindFarm(farmIds, null, br);
        }

        // These zone, SNA, spreading unit, SPE settings and printing zone deletions are called
        // without a local violation check. All but DeleteExclusionZntZone and DeleteSna receive
        // br; the exclusion zone calls also take the filter.
        DeleteExclusionZone(br, farmIds, filter);
        DeleteExclusionSPZone(br, farmIds, filter);
        DeleteExclusionZntZone(br, farmIds);
        DeleteSna(br, farmIds);
        DeleteSpreadingUnits(br, farmIds);
        DeleteSpeSettings(br, farmIds);
        DeletePrintingZones(farmIds, br);

        if (!br.HasViolations())
        {
            // SIE rows are removed through the shared map-object routine, with the table name
            // passed as text.
            br.Merge(DeleteLinkedConceptWithMapObject(farmIds, "PV.SIE"));
        }

        DeleteZDH(farmIds, filter.FilterInfoLevels, br);
        DeleteHarvestInvoicesFromFarmIds(farmIds, br);

        // Harvest invoice lines are deleted without a local violation check, right after the
        // invoices themselves.
        HarvestInvoiceLineDalService.DeleteFromFarm(farmIds, null, br);

        DeleteFarmPERsFromFarmIds(farmIds, br);
        DeleteFarmPLVHsFromFarmIds(farmIds, br);

        if (!br.HasViolations())
        {
            br.Merge(PERMethanationDalService.DeletePERMethanationsFromFarmIds(farmIds));
        }

        if (!br.HasViolations())
        {
            br.Merge(FarmBenefitDalService.DeleteFarmBenefitsFromFarm(farmIds));
        }

        // The farm ids are copied into a HashSet, so a farm listed twice is handled once. No local
        // violation check guards this step.
        DataCharacteristicDalHelper.DeleteDataCharacteristics(Concept.Farm, new HashSet<Guid>(farmIds), null, br);

        if (!br.HasViolations())
        {
            br.Merge(ExportService.DeleteInforeport(farmIds));
        }

        if (!br.HasViolations())
        {
            new EquipmentRepartitionDAL { Connect = null, BR = br }.DeleteFromFarmIdsWithUpdateOnLinkedConcepts(farmIds);
        }

        if (!br.HasViolations())
        {
            br.Merge(FarmtrackDal.DeleteSettingsFromFarm(farmIds));
        }

        // This step is gated on IsSuccess rather than HasViolations, so any unsuccessful state
        // recorded earlier skips it.
        if (br.IsSuccess)
        {
            new Economic.Supply.TransferInvoice.TransferInvoiceDAL() { BR = br }.DeleteFromFarmIds(farmIds);
        }

        if (!br.HasViolations())
        {
            br.Merge(FertiParcelsToUpdateDalService.DeleteFromFarms(farmIds));
        }

        // Economic validation and stock supply validation are removed without a local violation
        // check.
        EconomicDalService.DeleteEconomicValidationFromFarms(farmIds, null, br);
        StockEngine.DeleteStockSupplyValidationFromFarms(farmIds, null, br);

        br.ContinueIfSuccess(() => WanakaOrderDalService.DeleteOrdersFromFarmIds(farmIds));

        br.ContinueIfSuccess(() => PrintingSettingsService.SoilAdvancesPrintingSettingsDalService.DeleteSettingsFromFarm(farmIds));
        DeleteSpecifications(farmIds, null, null, br);


        // The farm OAD records are deleted last through an object that shares br and has no
        // connection. No local check guards this step either.
        var farmOADDal = new FarmOADDal { Connect = null, Br = br };
        farmOADDal.Delete(new DeleteFarmOADParameters
        {
            FarmIds = farmIds,
        });

        return br;
    }

        /// <summary>
        /// Shared pattern: stop if br already has violations, collect the ids of the table's rows
        /// for these farms through GetFarmConceptIds, then call the concept's own delete only when
        /// at least one id was found. An empty list makes no delete call.
        /// </summary>
        private static void DeleteFarmPERsFromFarmIds(List<Guid> farmIds, BusinessResult br)
        {
            if (br.HasViolations())
                return;


            List<Guid> farmPerIds = GetFarmConceptIds("PV.FarmPER", "Id", farmIds, null, br);
            if (farmPerIds.Count > 0)
                DeleteFarmPERs(null, farmPerIds, br);
        }

        private static void DeleteFarmPLVHsFromFarmIds(List<Guid> farmIds, BusinessResult br)
        {
            if (br.HasViolations())
                return;


            // Unlike its neighbours, this helper does not look up child ids. It passes the farm
            // ids straight to DeleteFarmPLVHs and skips a null or empty list.
            if (farmIds != null && farmIds.Count > 0)
                DeleteFarmPLVHs(null, farmIds, br);
        }

        private static void DeleteOADPhytoValidatingsFromFarmIds(List<Guid> farmIds, BusinessResult br)
        {
            if (br.HasViolations())
                return;


            List<Guid> oadPhytoValidatingIds = GetFarmConceptIds("PV.OADPhytoValidating", "Id", farmIds, null, br);
            if (oadPhytoValidatingIds.Count > 0)
                OADPhytoValidatingDalService.Delete(oadPhytoValidatingIds, null, br);
        }

        private static void DeleteIEUnsubscriptionElementsFromFarmIds(List<Guid> farmIds, BusinessResult br)
        {
            if (br.HasViolations())
                return;


            // IdElement is passed as the column instead of Id, and the resulting ids go to the
            // unsubscription element table delete.
            List<Guid> ieUnsubscriptionElementIds = GetFarmConceptIds("PV.IEUnsubscriptionElement", "IdElement", farmIds, null, br);
            if (ieUnsubscriptionElementIds.Count > 0)
                br.Merge(Import.IEUnsubscriptionElementDalService.DeleteIdsInUnsubscriptionElementTable(ieUnsubscriptionElementIds));
        }

        private static void DeleteFoddersFromFarmIds(List<Guid> farmIds, BusinessResult br)
        {
            if (br.HasViolations())
                return;


            List<Guid> fodderIds = GetFarmConceptIds("PV.Fodder", "Id", farmIds, null, br);
            if (fodderIds.Count > 0)
                br.Merge(Fertilizing.Fodder.FodderDalService.DeleteFodders(fodderIds));
        }

        private static void DeleteOADValidatingsFromFarmIds(List<Guid> farmIds, BusinessResult br)
        {
            if (br.HasViolations())
                return;


            List<Guid> oadValidatingIds = GetFarmConceptIds("PV.OADValidating", "Id", farmIds, null, br);
            if (oadValidatingIds.Count > 0)
                br.Merge(Fertilizing.OADValidatingDalService.DeleteOADValidatings(oadValidatingIds));
        }

        private static void DeleteFreeGuidancesFromFarmIds(List<Guid> farmIds, FilterInfoLevels infoLevels, SyncFilter syncFilter, BusinessResult br)
        {
            if (br.HasViolations())
                return;

            // FreeGuideId is passed as the column. The guidance delete receives both the sync
            // filter and the info levels from the farm filter.
            List<Guid> freeGuidanceIds = GetFarmConceptIds("PV.FreeGuidance", "FreeGuideId", farmIds, null, br);
            if (freeGuidanceIds.Count > 0)
                br.Merge(new Guidance.GuidanceDalService().DeleteGuidances(new Common.Guidance.GuidanceFilter { SyncFilter = syncFilter, FilterInfoLevels = infoLevels }, freeGuidanceIds));
        }

        private static void DeleteAdvicesFromFarmIds(List<Guid> farmIds, FilterInfoLevels infoLevels, BusinessResult br)
        {
            if (br.HasViolations())
                return;


            List<Guid> adviceIds = GetFarmConceptIds("PV.Advice", "Id", farmIds, null, br);
            if (adviceIds.Count > 0)
                br.Merge(Advice.AdviceDalService.DeleteAdvices(new Common.Advice.AdviceFilter { FilterInfoLevels = infoLevels }, adviceIds));
        }

        private static void DeleteEffluentStocksFromFarmIds(List<Guid> farmIds, FilterInfoLevels infoLevels, BusinessResult br)
        {
            if (br.HasViolations())
                return;


            List<Guid> effluentStockIds = GetFarmConceptIds("PV.EffluentStock", "Id", farmIds, null, br);
            // The effluent stock delete receives a filter holding only the info levels, a null
            // argument, and the shared br.
            if (effluentStockIds.Count > 0)
                new Fertilizing.EffluentStock.EffluentStockDalService().DeleteEffluentStocks(new Common.Fertilizing.EffluentStock.EffluentStockFilter { FilterInfoLevels = infoLevels }, effluentStockIds, null, br);
        }

        private static void DeleteAverageLivestocksFromFarmIds(List<Guid> farmIds, FilterInfoLevels infoLevels, BusinessResult br)
        {
            if (br.HasViolations())
                return;


            List<Guid> averageLivestockIds = GetFarmConceptIds("PV.AverageLivestock", "Id", farmIds, null, br);
            if (averageLivestockIds.Count > 0)
                new Fertilizing.AverageLivestock.AverageLivestockDalService().DeleteAverageLivestocks(new Common.Fertilizing.AverageLivestock.AverageLivestockFilter { FilterInfoLevels = infoLevels }, averageLivestockIds, br);
        }

        private static void DeleteOtherCreditCostsFromFarmIds(List<Guid> farmIds, BusinessResult br)
        {
            if (br.HasViolations())
                return;


            List<Guid> otherCreditCostIds = GetFarmConceptIds("PV.OtherCreditCost", "Id", farmIds, null, br);
            if (otherCreditCostIds.Count > 0)
                br.Merge(Economic.OtherCreditCost.OtherCreditCostDalService.DeleteOtherCreditCosts(otherCreditCostIds));
        }

        private static void DeleteHarvestInvoicesFromFarmIds(List<Guid> farmIds, BusinessResult br)
        {
            if (br.HasViolations())
                return;


            List<Guid> harvestInvoiceIds = GetFarmConceptIds("PV.HarvestInvoice", "Id", farmIds, null, br);
            if (harvestInvoiceIds.Count > 0)
                HarvestInvoiceDalService.Delete(harvestInvoiceIds, null, br);
        }

        private static void DeleteStockPriceHarvestsFromFarmIds(List<Guid> farmIds, BusinessResult br)
        {
            if (br.HasViolations())
                return;

            List<Guid> priceHarvestIds = GetFarmConceptIds("PV.HarvestPrice", "Id", farmIds, null, br);
            if (priceHarvestIds.Count > 0)
                br.Merge(StockPriceHarvestDalService.DeletePriceHarvests(priceHarvestIds));
        }

        private static void DeleteSupplyEntriesFromFarmIds(List<Guid> farmIds, BusinessResult br)
        {
            if (br.HasViolations())
                return;

            List<Guid> supplyHistoryIds = GetFarmConceptIds("PV.SupplyEntry", "Id", farmIds, null, br);
            if (supplyHistoryIds.Count > 0)
                Economic.Supply.SupplyEntryDalService.Delete(supplyHistoryIds, br);
        }

        /// <summary>
        /// Links between plots and cadastral plots are removed before the cadastral plots
        /// themselves. Both steps share one session connection.
        /// </summary>
        private static void DeleteCadatralPlotsFromFarmIds(List<Guid> farmIds, FilterInfoLevels infoLevels, BusinessResult br)
        {
            if (br.HasViolations())
                return;


            List<Guid> cadastralPlotIds = GetFarmConceptIds("PV.CadastralPlot", "Id", farmIds, null, br);
            if (cadastralPlotIds.Count > 0)
            {
                using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
                {
                    br.Merge(Parcels.Plot.PlotCadastralPlotDalService.DeletePlotCadastralPlotsFromCadastralPlotId(cadastralPlotIds, session.Connection));
                    // A failed link removal returns without completing the session, so the
                    // cadastral plots are not deleted.
                    if (!br.IsSuccess)
                        return;

                    // The session connection is cast to Connect because this delete takes that
                    // type. The session is completed only if both steps succeeded.
                    br.Merge(new Parcels.CadastralPlot.CadastralPlotDalService().DeleteCadastralPlots(new Common.Parcels.CadastralPlot.CadastralPlotFilter { FilterInfoLevels = infoLevels }, cadastralPlotIds, (Connect)session.Connection));
                    if (br.IsSuccess)
                        session.Complete();
                }
            }
        }

        private static void DeleteIsletsFromFarmIds(List<Guid> farmIds, FilterInfoLevels infoLevels, BusinessResult br)
        {
            if (br.HasViolations())
                return;

            // The ids found in PV.Islet are passed to DeleteIslets with a filter holding only the
            // info levels.
            List<Guid> hierarchyIds = GetFarmConceptIds("PV.Islet", "Id", farmIds, null, br);
            if (hierarchyIds.Count > 0)
                br.Merge(new Parcels.Islet.IsletDalService().DeleteIslets(hierarchyIds, new Common.Parcels.Islet.IsletFilter { FilterInfoLevels = infoLevels }));
        }

        private static void DeletePlotsFromFarmIds(List<Guid> farmIds, FilterInfoLevels infoLevels, SyncFilter syncFilter, BusinessResult br)
        {
            if (br.HasViolations())
                return;


            List<Guid> plotIds = GetFarmConceptIds("PV.Plot", "Id", farmIds, null, br);
            // Plot ids are deduplicated through a HashSet and deleted with
            // DeleteKinds.DeleteWithoutChecking. The sync filter and info levels come from the
            // farm filter. As the first step of DeleteFarmLinkedConcepts, this runs before islets
            // and cadastral plots.
            if (plotIds.Count > 0)
                PlotDalService.DeletePlots(new Common.Parcels.Plot.PlotFilter { FilterInfoLevels = infoLevels, SyncFilter = syncFilter }, new HashSet<Guid>(plotIds), DeleteKinds.DeleteWithoutChecking, null, br);
        }
}
}
