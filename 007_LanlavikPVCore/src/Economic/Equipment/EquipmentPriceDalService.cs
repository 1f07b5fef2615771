/*
 * Reads and writes per-harvest-year equipment prices in PV.EquipmentPrice, always filtered on the
 * current domain. LoadEquipmentPrices lists the equipment of the selected farm groups, then fills
 * each entry with engine data, cost figures and a price converted to display units.
 * UpdateEquipmentPrices converts the prices back to stored units and updates each row, inserting
 * through AddEquipmentPrice when no single row matched. RetrieveEquipmentPrices copies a previous
 * year's prices into the current year through UpdateEquipmentPrices. Each write or delete also
 * invalidates the economic data of the affected farm group and harvest year pairs, and a session
 * is completed only when the shared result reports success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.IC.Common.Linq;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Economic;
using Lanlavik.PV.Common.Economic.Equipment;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Engine.Economic;
using Lanlavik.PV.Engine.Economic.Equipments;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;
using EquipmentPrice = Lanlavik.PV.Common.Economic.Equipment.EquipmentPrice;

namespace Lanlavik.PV.Core.Economic.Equipment
{
    /// <summary>
    /// Static data-access helpers. The caller passes in the connection and, for the delete methods,
    /// the BusinessResult that collects errors.
    /// </summary>
    public static class EquipmentPriceDalService
    {
        /// <summary>
        /// Ajout d'un prix d'un matériel
        /// </summary>
        /// <param name="equipmentPrice">prix du matériel</param>
        /// <param name="isEverInReferenceUnitPrices">Indique si le prix est déjà exprimé en unité de référence. Car le chargement est effectué sur une récolte de référence</param>
        /// <param name="unitConversions">conversions en unité de référence des unités utilisées</param>
        /// <param name="connect">connexion à la base de données</param>
        private static BusinessResult AddEquipmentPrice(EquipmentPrice equipmentPrice,bool isEverInReferenceUnitPrices, PlotKindSurfaceUnit plotUnit, Dictionary<Guid, decimal> unitConversions, ConnectBase connect)
        {
            // The price object is required, because every column value below is read from it.
            ParameterHelper.CheckNullParameter(equipmentPrice, nameof(equipmentPrice));

            BusinessResult result = new BusinessResult();
            using (DataAccessSession<SqlDataExceptionHandler<EquipmentPrice>> session = new DataAccessSession<SqlDataExceptionHandler<EquipmentPrice>>(connect, result))
            {
                // Insertion
                using (DataAccessCommand cmd = session.CreateSqlCommand("INSERT INTO PV.EquipmentPrice\r\n                                                               (Id\r\n                                                               ,EquipmentId\r\n                                                               ,HarvestYearId\r\n                                                               ,DomainId\r\n                                                               ,Price\r\n                                                               ,IsHourUnit)\r\n                                                         VALUES\r\n                                                               (@Id\r\n                                                               ,@EquipmentId\r\n                                                               ,@HarvestYearId\r\n                                                               ,@DomainId\r\n                                                               ,@Price\r\n                                                               ,@IsHourUnit);"))
                {
                    // Each insert gets a new Guid, so an Id already set on the item is ignored.
                    // Duplicates are not checked here; UpdateEquipmentPrices calls this method
                    // only after its UPDATE failed to match a row.
                    cmd.SetParam("@Id", Guid.NewGuid());
                    cmd.SetParam("@EquipmentId", equipmentPrice.EquipmentId);
                    cmd.SetParam("@HarvestYearId", equipmentPrice.HarvestYearId);
                    // The domain comes from the current session context, not from the price
                    // object.
                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    // Prices already in reference units are stored unchanged. Other prices pass
                    // through ConvertPrice in the stored direction, so an hourly price of 120 is
                    // stored as 2.
                    if (isEverInReferenceUnitPrices)
                    {
                        cmd.SetParam("@Price", equipmentPrice.Price);
                    }
                    else
                    {
                        cmd.SetParam("@Price", ConvertPrice(equipmentPrice.Price, equipmentPrice.IsHourUnit, plotUnit, unitConversions, false));
                    }

                    // The boolean flag is written as the integer 1 or 0.
                    cmd.SetParam("@IsHourUnit", equipmentPrice.IsHourUnit ? 1 : 0);
                    cmd.ExecuteNonQuery();
                }
                // Any error that the exception handler merged into result leaves the session
                // uncompleted, so the insert is not committed.
                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }
            return result;
        }
        /// <summary>
        /// Removes every price row of the given harvest years. The outcome is reported only through
        /// br.
        /// </summary>
        public static void DeleteEquipmentPricesFromHarvestYear(IEnumerable<Guid> harvestYearIds, ConnectBase conn, BusinessResult br)
        {
            using (DataAccessSession<SqlDataExceptionHandler<EquipmentPrice>> s = new DataAccessSession<SqlDataExceptionHandler<EquipmentPrice>>(conn, br))
            {
                // This lookup joins PV.EquipmentPrice, so it must run before the DELETE below; run
                // afterwards, it would find no farm group and harvest year pairs to invalidate.
                string query = @"
SELECT DISTINCT PV.Equipment.FarmGroupId, PV.EquipmentPrice.HarvestYearId
FROM PV.Equipment
    INNER JOIN PV.EquipmentPrice ON PV.Equipment.DomainId = PV.EquipmentPrice.DomainId AND PV.Equipment.Id = PV.EquipmentPrice.EquipmentId
WHERE PV.Equipment.DomainId = @DomainId AND PV.EquipmentPrice.HarvestYearId IN (SELECT Id FROM @HarvestYearIds)
";
                // The ids travel as a table-valued parameter, wrapped in a one-element list for
                // the invalidation call.
                List<SqlParameter> parameters = SqlQueryService.CreateGuidTableParameter("@HarvestYearIds", harvestYearIds).Yield<SqlParameter>().ToList();
                EconomicDalService.InvalidateEconomicFarmGroups(query, true, parameters, s.Connection, br);

                string str = @"
DELETE FROM PV.EquipmentPrice 
WHERE PV.EquipmentPrice.HarvestYearId in (SELECT Id FROM @Ids)
AND PV.EquipmentPrice.DomainId = @DomainId;";

                using (DataAccessCommand cmd = s.CreateSqlCommand(str))
                {
                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    // A second table parameter is built from the same ids for the DELETE command.
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", harvestYearIds));
                    cmd.ExecuteNonQuery();
                }
                // Both the invalidation and the delete report into br, so a failure in either
                // leaves the session uncompleted.
                if (br.IsSuccess)
                {
                    s.Complete();
                }
            }
        }
        /// <summary>
        /// Same steps as DeleteEquipmentPricesFromHarvestYear, but the rows are selected by
        /// equipment id across all harvest years.
        /// </summary>
        public static void DeleteEquipmentPricesFromEquipment(IEnumerable<Guid> equipmentIds, ConnectBase conn, BusinessResult br)
        {
            using (DataAccessSession<SqlDataExceptionHandler<EquipmentPrice>> s = new DataAccessSession<SqlDataExceptionHandler<EquipmentPrice>>(conn, br))
            {
                // As above, invalidation runs first, while the price rows it joins on still exist.
                string query = @"
SELECT DISTINCT PV.Equipment.FarmGroupId, PV.EquipmentPrice.HarvestYearId
FROM PV.Equipment
    INNER JOIN PV.EquipmentPrice ON PV.Equipment.DomainId = PV.EquipmentPrice.DomainId AND PV.Equipment.Id = PV.EquipmentPrice.EquipmentId
WHERE PV.Equipment.DomainId = @DomainId AND PV.Equipment.Id IN (SELECT Id FROM @EquipmentIds)
";
                List<SqlParameter> parameters = SqlQueryService.CreateGuidTableParameter("@EquipmentIds", equipmentIds).Yield<SqlParameter>().ToList();
                EconomicDalService.InvalidateEconomicFarmGroups(query, true, parameters, s.Connection, br);

                string str = @"
DELETE FROM PV.EquipmentPrice 
WHERE PV.EquipmentPrice.EquipmentId in (SELECT Id FROM @Ids)
AND PV.EquipmentPrice.DomainId = @DomainId;";

                using (DataAccessCommand cmd = s.CreateSqlCommand(str))
                {
                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", equipmentIds));
                    cmd.ExecuteNonQuery();
                }
                if (br.IsSuccess)
                {
                    s.Complete();
                }
            }
        }

        /// <summary>
        /// Chargement de la liste des prix d'un matériel
        /// </summary>
        /// <param name="filter">filtres sélectionnés</param>
        /// <param name="connect">connexion à la base de données</param>
        public static BusinessResult<EquipmentPriceCollection> LoadEquipmentPrices(FilterBase filter, ConnectBase connect)
        {
            // The collection is attached to the result before loading, so the caller receives
            // whatever was gathered even if a later step fails.
            EquipmentPriceCollection collection = new EquipmentPriceCollection();
            BusinessResult<EquipmentPriceCollection> result = new BusinessResult<EquipmentPriceCollection>();
            result.Value = collection;
            using (DataAccessSession<SqlDataExceptionHandler<EquipmentPrice>> session = new DataAccessSession<SqlDataExceptionHandler<EquipmentPrice>>(connect, result))
            {
                // Reads the reference surface unit setting. Its errors are merged into result, and
                // its Value is used later by ConvertPrice for non-hourly prices.
                BusinessResult<PlotKindSurfaceUnit> plotUnit = SettingsManager.GetPlotKindSurfaceUnitSettings(PlotKindSurfaceUnitType.ReferenceUnit, session.Connection);
                result.Merge(plotUnit);

                // Only equipment with no CompanyId, in the filter's farm groups, is listed. The
                // kind-to-economic-item mapping and the kind names come from the Lanlavik domain.
                // An equipment whose kind maps to several economic items yields one entry for each
                // item.
                string sql = @"   
SELECT
    PV.Equipment.Id as EquipmentId,
    PV.Equipment.Name as EquipmentName,
    PV.Equipment.FarmGroupId,
    PV.FarmGroup.Name as FarmGroupName,
    PV.EquipmentKind_EconomicItem.EconomicItemId,
    PV.EquipmentKind_EconomicItem.EquipmentKindId,
    PV.Equipment.FarmGroupId,
    " + SqlQueryService.GetResourceStringFromTarget("PV_System.EquipmentKind.NameResourceId ", "EquipmentKindName") + @"
FROM PV.Equipment
    INNER JOIN PV.FarmGroup ON PV.FarmGroup.Id = PV.Equipment.FarmGroupId AND PV.FarmGroup.DomainId = PV.Equipment.DomainId
        INNER JOIN PV.EquipmentKind_EconomicItem ON PV.EquipmentKind_EconomicItem.EquipmentKindId = PV.Equipment.EquipmentKindId AND PV.EquipmentKind_EconomicItem.DomainId = @LanlavikDomainId
            INNER JOIN PV_System.EquipmentKind ON PV.EquipmentKind_EconomicItem.EquipmentKindId = PV_System.EquipmentKind.Id AND PV_System.EquipmentKind.DomainId = @LanlavikDomainId
WHERE PV.Equipment.CompanyId IS NULL
    AND PV.Equipment.FarmGroupId IN (SELECT Id From @FarmGroupIds)
    AND PV.Equipment.DomainId = @DomainId; ";
                // Every entry belongs to the single harvest year chosen in the filter.
                Guid harvestYearId = filter.DefaultFilterSettings.HarvestYearId;
                using (DataAccessCommand cmd = session.CreateSqlCommand(sql))
                {

                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", filter.DefaultFilterSettings.FarmGroupIds));
                    cmd.SetParam("@LanlavikDomainId", SqlQueryService.GetLanlavikDomainId());

                    using (DataAccessReaderResult reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            EquipmentPrice equipmentPrice = new EquipmentPrice();
                            equipmentPrice.EquipmentId = reader.GetGuidValue("EquipmentId");
                            equipmentPrice.EquipmentName = reader.GetStringValue("EquipmentName");
                            equipmentPrice.FarmGroupName = reader.GetStringValue("FarmGroupName");
                            equipmentPrice.EquipmentKindName = reader.GetStringValue("EquipmentKindName");
                            equipmentPrice.EconomicItemId = reader.GetGuidValue("EconomicItemId");
                            // FarmGroupId is read as nullable, unlike the other ids.
                            equipmentPrice.FarmGroupId = reader.GetNullableValue<Guid>("FarmGroupId");
                            equipmentPrice.HarvestYearId = harvestYearId;
                            collection.Add(equipmentPrice);
                        }
                    }
                }

                // Both sets feed the engine loader and the cost computation. The HashSet removes
                // an equipment id repeated by several economic-item rows.
                HashSet<Guid> harvestYearIds = new HashSet<Guid> { harvestYearId };
                HashSet<Guid> equipmentIds = new HashSet<Guid>(collection.Select(item => item.EquipmentId));
                // J'ai besoin de ces informations pour calculer les coûts
                EquipmentLoader eloader = new EquipmentLoader(session.Connection, result);
                // Loads engine-side equipment data for the listed equipment in this harvest year.
                // It supplies depreciation, the unit kind and the user price.
                Lanlavik.PV.Engine.Economic.Equipments.Equipments equipments = eloader.Load(equipmentIds, harvestYearIds);

                // Conversions des unités
                Dictionary<Guid, decimal> unitConversions = CommonUnitRuleDalService.GetUnitConversions(UnitUsageKinds.EquipmentCostPrice, (Connect)session.Connection, result);

                foreach (EquipmentPrice price in collection)
                {
                    // Looks up the engine equipment by the same harvest year and equipment pair
                    // used for loading.
                    Lanlavik.PV.Engine.Economic.Equipments.Equipment equipment = equipments.Get(new HarvestYearIdEquipmentId(harvestYearId, price.EquipmentId));
                    price.PurchaseDepreciation = equipment.PurchaseDepreciation;
                    price.IsHourUnit = equipment.IsHourUnit;
                    // The engine's user price is in stored units. It is immediately replaced by
                    // its display value, so a stored hourly price of 2 shows as 120.
                    price.Price = equipment.UserPrice;
                    price.Price = ConvertPrice(price.Price, price.IsHourUnit, plotUnit.Value, unitConversions, true);
                }

                // The user settings supply SupplyCostKind, which drives the cost computation
                // below.
                EconomicParams economicParams = new EconomicParams(VelreTo.LoadUserSettings(session.Connection, result));
                //Compute equipment cost

                Dictionary<HarvestYearIdEquipmentId, EquipmentCost> equipmentCosts = VelreTo.ComputeEquipmentCost(equipmentIds, harvestYearIds, economicParams.SupplyCostKind, session.Connection, result);
                // Costs are keyed by harvest year and equipment. An entry with no computed cost
                // keeps the default values for surface, duration, depreciation and cost.
                foreach (EquipmentPrice price in collection)
                {
                    EquipmentCost cost;
                    if (equipmentCosts.TryGetValue(new HarvestYearIdEquipmentId(price.HarvestYearId, price.EquipmentId), out cost))
                    {
                        price.WorkedSurface = cost.WorkedSurface;
                        price.Duration = cost.Duration;
                        price.MaintenanceDepreciation = cost.TotalDepreciation;
                        price.MaintenanceCost = cost.TotalCost;
                    }
                }

                // Reading work is committed only when every merged step succeeded.
                if (result.IsSuccess)
                {
                    session.Complete();
                }
                return result;
            }
        }

        /// <summary>
        /// Effectue les modifications sur les prix des matériels
        /// </summary>
        /// <param name="updated">Les modifications </param>
        /// <param name="isEverInReferenceUnitPrices">Indique si le prix d'origine (update) est déjà exprimé en unité de référence. Car le chargement est effectué sur une récolte de référence</param>
        /// <param name="connect">connexion à la base de données</param>
        public static BusinessResult UpdateEquipmentPrices(EquipmentPriceCollection updated, bool isEverInReferenceUnitPrices, ConnectBase connect)
        {
            BusinessResult result = new BusinessResult();
            // A null or empty collection returns a successful result without opening a session.
            if (EnumerableHelper.IsNullOrEmpty(updated))
            {
                return result;
            }

            // The reference unit is resolved once before the loop, and the method stops early if
            // it fails.
            BusinessResult<PlotKindSurfaceUnit> plotUnit = SettingsManager.GetPlotKindSurfaceUnitSettings(PlotKindSurfaceUnitType.ReferenceUnit, connect);
            result.Merge(plotUnit);
            if (!result.IsSuccess)
            {
                return result;
            }

            // Already-converted prices never reach ConvertPrice, so an empty dictionary is enough
            // and no conversion factors are read.
            Dictionary<Guid, decimal> unitConversions = isEverInReferenceUnitPrices ? new Dictionary<Guid, decimal>() : CommonUnitRuleDalService.GetUnitConversions(UnitUsageKinds.EquipmentCostPrice, connect, result);
            if (!result.IsSuccess)
            {
                return result;
            }

            using (Lanlavik.PV.Common.DalTools.DataAccessSession<Lanlavik.PV.Common.DalTools.SqlDataExceptionHandler<EquipmentPrice>> s = new Lanlavik.PV.Common.DalTools.DataAccessSession<Lanlavik.PV.Common.DalTools.SqlDataExceptionHandler<EquipmentPrice>>(connect, result))
            {
                // Mise a jour en 1re tentative
                using (Lanlavik.Data.SqlClient.DataAccessCommand cmd = s.CreateSqlCommand("  UPDATE PV.EquipmentPrice\r\n                                   SET PV.EquipmentPrice.Price = @Price ,\r\n                                       PV.EquipmentPrice.IsHourUnit = @IsHourUnit\r\n                                  WHERE PV.EquipmentPrice.DomainId = @DomainId \r\n                                                AND PV.EquipmentPrice.HarvestYearId = @HarvestYearId\r\n                                                AND PV.EquipmentPrice.EquipmentId = @EquipmentId; "))
                {
                    // The one UPDATE command is reused for every item.
                    foreach (EquipmentPrice item in updated)
                    {
                        // Parameters are cleared so each item binds only its own values.
                        cmd.ClearParams();

                        cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                        cmd.SetParam("@EquipmentId", item.EquipmentId);
                        cmd.SetParam("@HarvestYearId", item.HarvestYearId);
                        if (isEverInReferenceUnitPrices)
                        {
                            cmd.SetParam("@Price", item.Price);
                        }
                        else
                        {
                            // Display prices are converted to stored units; an hourly price of 90
                            // is written as 1.5.
                            cmd.SetParam("@Price", ConvertPrice(item.Price, item.IsHourUnit, plotUnit.Value, unitConversions, false));
                        }

                        cmd.SetParam("@IsHourUnit", item.IsHourUnit ? 1 : 0);

                        // When the UPDATE does not affect exactly one row, the item is inserted
                        // instead. The insert runs in its own session on this session's
                        // connection.
                        if (cmd.ExecuteNonQuery().CommandResult != 1)
                        {
                            if (result.IsSuccess)
                            {
                                //Tentative d'insertion
                                result.Merge(EquipmentPriceDalService.AddEquipmentPrice(item, isEverInReferenceUnitPrices, plotUnit.Value, unitConversions, s.Connection as Connect));
                            }
                        }
                        // The first failure returns at once. The session is not completed and
                        // invalidation is skipped, so earlier items in the loop are not committed.
                        if (!result.IsSuccess)
                        {
                            return result;
                        }
                    }
                }
                // After all items are written, the economic data of their farm groups is
                // invalidated for the harvest years involved.
                InvalidateEconomic(updated, s.Connection, result);

                if (result.IsSuccess)
                {
                    s.Complete();
                }
                return result;
            }
        }

        /// <summary>
        /// Récupère les données de prix d'une récolte pour l'appliquer sur l'autre
        /// </summary>
        /// <param name="filter">filtres sélectionnés</param>
        /// <param name="previousHarvestYearId">Identifiant de la récolte précédente</param>
        /// <param name="connect">connexion à la BD</param>
        public static BusinessResult RetrieveEquipmentPrices(FilterBase filter, Guid previousHarvestYearId, ConnectBase connect)
        {
            ParameterHelper.CheckNullParameter(filter, nameof(filter));
            // The previous harvest year is the year the prices are copied from.
            ParameterHelper.CheckNullParameter(previousHarvestYearId, nameof(previousHarvestYearId));

            BusinessResult result = new BusinessResult();
            using (DataAccessSession<SqlDataExceptionHandler<EquipmentPrice>> session = new DataAccessSession<SqlDataExceptionHandler<EquipmentPrice>>(connect, result))
            {
                EquipmentPriceCollection collection = new EquipmentPriceCollection();
                // Selects previous-year prices that are not null where the current year has no
                // price, either because no row exists or because its Price is NULL. Id is the
                // existing current row's Id, or a fresh NEWID when that row is missing.
                using (DataAccessCommand cmd = session.CreateSqlCommand(@"   SELECT PreviousEquipmentPrice.EquipmentId,
                                           PV.EquipmentKind_EconomicItem.EconomicItemId,
                                           PreviousEquipmentPrice.Price,
                                           PreviousEquipmentPrice.IsHourUnit,
                                           ISNULL(CurrentEquipmentPrice.Id,NEWID()) as Id
                                    FROM PV.EquipmentPrice as PreviousEquipmentPrice
                                    INNER JOIN PV.Equipment ON PV.Equipment.Id = PreviousEquipmentPrice.EquipmentId
					                                   AND PV.Equipment.DomainId = PreviousEquipmentPrice.DomainId
                                    INNER JOIN PV.EquipmentKind_EconomicItem ON PV.EquipmentKind_EconomicItem.EquipmentKindId = PV.Equipment.EquipmentKindId
                                                                             AND PV.EquipmentKind_EconomicItem.DomainId = @LanlavikDomainId
                                    LEFT OUTER JOIN PV.EquipmentPrice as CurrentEquipmentPrice ON (CurrentEquipmentPrice.EquipmentId = PreviousEquipmentPrice.EquipmentId 
                                                                                                   AND CurrentEquipmentPrice.DomainId = PreviousEquipmentPrice.DomainId
                                                                                                   AND CurrentEquipmentPrice.HarvestYearId = @HarvestYearId)
                                    WHERE   PreviousEquipmentPrice.HarvestYearId = @PreviousHarvestYearId                                                                            
                                    AND PreviousEquipmentPrice.DomainId = @DomainId
                                    AND PV.Equipment.FarmGroupId IN (SELECT Id FROM @FarmGroupIds)
                                    AND (CurrentEquipmentPrice.Price IS NULL AND PreviousEquipmentPrice.Price IS NOT NULL)"))
                {
                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    cmd.SetParam("@HarvestYearId", filter.DefaultFilterSettings.HarvestYearId);
                    cmd.SetParam("@PreviousHarvestYearId", previousHarvestYearId);
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", filter.DefaultFilterSettings.FarmGroupIds));
                    cmd.SetParam("@LanlavikDomainId", SqlQueryService.GetLanlavikDomainId());

                    using (DataAccessReaderResult reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Each copied entry keeps the previous year's price and unit flag but
                            // is labelled with the filter's current harvest year.
                            collection.Add(new EquipmentPrice
                            {
                                Id = reader.GetGuidValue("Id"),
                                EquipmentId = reader.GetGuidValue("EquipmentId"),
                                Price = reader.GetNullableValue<decimal>("Price"),
                                IsHourUnit = reader.GetValue<short>("IsHourUnit") == 1,
                                HarvestYearId = filter.DefaultFilterSettings.HarvestYearId,
                                EconomicItemId = reader.GetGuidValue("EconomicItemId")
                            });
                        }
                    }
                }
                // Nothing is written when no price needs copying.
                if (!EnumerableHelper.IsNullOrEmpty(collection))
                {
                    // The copied values are already stored prices, so true skips conversion. Rows
                    // with a NULL price are updated, while missing rows are inserted by
                    // AddEquipmentPrice with a new Guid rather than the Id read above.
                    result.Merge(UpdateEquipmentPrices(collection, true, session.Connection as Connect));
                }
                // Unlike the other methods, commit here depends on the absence of violations
                // rather than on IsSuccess.
                if (!result.HasViolations())
                {
                    session.Complete();
                }
            }
            return result;
        }

        /// <summary>
        /// Converts between stored and displayed prices. true gives the display value and false
        /// gives the stored value, and a null price stays null.
        /// </summary>
        private static decimal? ConvertPrice(decimal? price, bool isHourUnit, PlotKindSurfaceUnit plotUnit, Dictionary<Guid, decimal> unitConversions, bool isConvertPriceDisplay)
        {
            const int minToHourRatio = 60;
            decimal? result = null;
            if (price.HasValue)
            {
                if (isHourUnit)
                {
                    // Hourly prices use only the fixed factor of 60: a stored 2 displays as 120,
                    // and a displayed 120 stores as 2.
                    result = isConvertPriceDisplay ? price * minToHourRatio : price / minToHourRatio;
                }
                else
                {
                    if (isConvertPriceDisplay)
                    {
                        // Surface-based prices are converted against the reference plot unit with
                        // the supplied factors, in opposite directions for display and storage.
                        result = UnitHelper.ConvertFromDenominatorReferenceUnit(plotUnit.UnitId, price, unitConversions);
                    }
                    else
                    {
                        result = UnitHelper.ConvertToDenominatorReferenceUnit(plotUnit.UnitId, price, unitConversions);
                    }
                }
            }

            return result;
        }
        /// <summary>
        /// Invalidates economic data for each distinct pair of equipment and harvest year in items,
        /// mapped to that equipment's farm group. It opens no session, so it runs inside the
        /// caller's transaction.
        /// </summary>
        public static void InvalidateEconomic(IEnumerable<EquipmentPrice> items, ConnectBase conn, BusinessResult br)
        {
            // Value1 and Value2 of the list parameter are the first and second tuple items, that
            // is the equipment id and the harvest year id.
            string sql = @"
SELECT DISTINCT PV.Equipment.FarmGroupId, EHYIds.Value2 AS HarvestYearId
FROM PV.Equipment
    INNER JOIN @EquipmentHarvestYearIds EHYIds ON PV.Equipment.Id = EHYIds.Value1
WHERE PV.Equipment.DomainId = @DomainId
";
            // Distinct on Tuple compares the values, so repeated pairs are sent only once.
            List<SqlParameter> parameters = new List<SqlParameter> {
                SqlQueryService.CreateNListParameter("@EquipmentHarvestYearIds", items.Select(item => Tuple.Create(item.EquipmentId, item.HarvestYearId)).Distinct().ToList())
            };
            EconomicDalService.InvalidateEconomicFarmGroups(sql, true, parameters, conn, br);
        }
    }
}
