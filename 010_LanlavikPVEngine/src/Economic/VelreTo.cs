/*
 * Runs the economic computations: support profitability, supply cost prices, action costs and
 * equipment costs. ComputeEconomicValues can compute everything in memory in one session. When
 * stored values are allowed, it instead recomputes only the (harvest year, farm) pairs flagged
 * invalid, saves and validates them, then loads stored results for the requested supports. Each
 * instance holds one PriceLoader, which is reset and reconfigured on every supply-price call
 * before PriceSaver writes its prices. The static supply-price overloads group supplies by farm
 * and harvest year and feed each group to one shared instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Economic;
using Lanlavik.PV.Common.Economic.Action;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Engine.Economic.Action;
using Lanlavik.PV.Engine.Economic.Equipments;
using Lanlavik.PV.Engine.Economic.Margin;
using Lanlavik.PV.Engine.Economic.Margin.Loader;
using Lanlavik.PV.Engine.Economic.Price;
using Lanlavik.PV.Engine.Economic.Utility;
using Lanlavik.Progiciel.Data;

namespace Lanlavik.PV.Engine.Economic
{

    /// <summary>
    /// Le moteur est le point d'entrée du calcul économique.
    /// </summary>

    public class VelreTo
    {
        /// <summary>
        /// Created on first access through PriceLoader and reused by every ComputeSupplyPrices call
        /// on the same instance.
        /// </summary>
        private PriceLoader _priceLoader;

        /// <summary>
        /// Calcul la rentabilité des supports.
        /// </summary>
        /// <returns>Resultats des calculs sous forme d'<code>EconomicItemValues</code>.</returns>
        /// <see cref="EconomicItemValues"/>
        public static BusinessResult<EconomicItemValues> ComputeEconomicValues(EconomicParams param, List<Guid> supportIds, ConnectBase connect = null)
        {
            var businessResult = new BusinessResult<EconomicItemValues>();

            // With stored values, only stale pairs are recomputed and saved, and the returned
            // values are read back from storage. Otherwise all requested supports are computed in
            // memory and nothing is saved here.
            if (param.UseStoredValues)
            {
                // Recomputation, saving, validation and the final load share this one session,
                // which commits only if the result is still successful.
                using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
                {
                    // Recherche les couples (campagne, exploitation) nécessitant un calcul de rentabilité.
                    var invalidFarmHarvestYear =
                        EconomicDalService.GetInvalidHarvestYearFarmIds(supportIds, param.SupplyCostKind,
                            param.HarvestPriceKind, session.Connection, businessResult);

                    // Grouping example: pairs (Y1,F1), (Y1,F2) and (Y2,F3) give two groups, Y1
                    // with [F1,F2] and Y2 with [F3]. Each harvest year is therefore recomputed
                    // once with all of its invalid farms.
                    if (invalidFarmHarvestYear.Count != 0)
                    {
                        
                        // grouper les exploitations par campagne
                        var invalidFarmsByHarvestYear = from kv in invalidFarmHarvestYear
                                                        group kv.Item2 by kv.Item1
                                                        into g
                                                        select new { HarvestYearId = g.Key, FarmIds = g.ToList() };

                        foreach (var g in invalidFarmsByHarvestYear)
                        {
                            var harvestYearId = g.HarvestYearId;

                            // Attention la store procedure remplis EconomicValue pour toutes les actions des supports.
                            // C'est donc l'ensemble des supports des exploitations de la campagne que l'on passe en parametre
                            var invalidSupportIds = EconomicDalService.GetSupportIds(g.FarmIds, harvestYearId, session.Connection, businessResult);
                            var econValuesByAction = ComputeEconomicValues(invalidSupportIds, param, session.Connection as Progiciel.Data.Connect, businessResult);

                            // save the results
                            EconomicDalService.Save(econValuesByAction, session.Connection, businessResult);

                            // Validation is keyed by the same SupplyCostKind and HarvestPriceKind
                            // used in the lookup. A later call with those kinds therefore reads
                            // these pairs from storage instead of recomputing them.
                            EconomicDalService.ValidateEconomic(harvestYearId, g.FarmIds, param.SupplyCostKind, param.HarvestPriceKind, session.Connection, businessResult);
                        }
                    }

                    // Load supports
                    var supportLoader = new SupportLoader(businessResult, session.Connection as Progiciel.Data.Connect);
                    // Only the requested supports are loaded here, even when the recomputation
                    // above covered more supports.
                    var supporHierarchy = supportLoader.Load(supportIds);

                    businessResult.Value = EconomicDalService.Load(supporHierarchy, param.SupplyCostKind,
                        param.HarvestPriceKind, session.Connection, businessResult);

                    if (businessResult.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }
            else
            {
                using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
                {
                    businessResult.Value = ComputeEconomicValues(supportIds, param, session.Connection as Progiciel.Data.Connect, businessResult);

                    if (businessResult.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }

            return businessResult;
        }



        /// <summary>
        /// Fills a fresh EconomicItemHierarchy through EconomicDataLoader and passes the same
        /// hierarchy to EconomicComputer. Data loading runs in the object initializer, so it
        /// finishes before Compute runs.
        /// </summary>
        private static EconomicItemValues ComputeEconomicValues(IList<Guid> supportIds, EconomicParams param, Progiciel.Data.Connect conn, BusinessResult br)
        {
            var economicItemHierarchy = new EconomicItemHierarchy();

            var loader = new Margin.Loader.EconomicDataLoader(economicItemHierarchy, br, conn);

            var computer = new Margin.EconomicComputer(economicItemHierarchy)
            {
                EconomicData = loader.LoadData(supportIds, param)
            };

            var resultAsTree = computer.Compute(supportIds, param);

            return resultAsTree;
        }

        public PriceLoader PriceLoader
        {
            get
            {
                if (_priceLoader == null)
                {
                    _priceLoader = new PriceLoader();
                }

                return _priceLoader;
            }
        }
        /// <summary>
        /// Calcul les prix de revient des intrants pour l'exploitation, la campagne
        /// </summary>
        /// <param name="businessResult">Résultat du calcul</param>
        public void ComputeSupplyPrices(IReadOnlyCollection<Guid> supplyIds, Guid farmId, Guid harvestYearId,
            ConnectBase connect, BusinessResult businessResult)
        {
            // A null or empty supply set returns at once, leaving the PriceLoader and the result
            // untouched.
            if (supplyIds.IsNullOrEmpty()) { return; }

            // The HashSet drops duplicate supply ids before loading.
            var suppliesToUpdate = new HashSet<Guid>(supplyIds);

            // Init runs before the new connection, farm, year and supplies are assigned, because
            // the same loader serves earlier calls on this instance.
            PriceLoader.Init();
            PriceLoader.Connect = connect;
            PriceLoader.BR = businessResult;
            PriceLoader.FarmId = farmId;
            PriceLoader.HarvestYearId = harvestYearId;
            PriceLoader.SupplyIds = suppliesToUpdate;

            PriceLoader.Execute();

            // Prices are saved only when loading left the result successful; PriceSaver is
            // disposed right after saving.
            if (!businessResult.IsSuccess) { return; }

            using (var priceSaver = new PriceSaver(businessResult, connect))
            {
                priceSaver.Save(PriceLoader.Prices);
            }
        }

        /// <summary>
        /// Finds the supplies used on the supports, keyed by farm and harvest year, and computes
        /// prices for each key with one shared engine. All errors accumulate in one result, and the
        /// loop goes on after a failure.
        /// </summary>
        public static BusinessResult ComputeSupplyPrices(IReadOnlyCollection<Guid> supportIds, ConnectBase connect = null)
        {
            var businessResult = new BusinessResult();

            var suppliesOneSupport = EconomicDalService.SuppliesOnSupport(supportIds, connect, businessResult);
        
            var computeEngine = new VelreTo();

            foreach (var kv in suppliesOneSupport)
            {
                computeEngine.ComputeSupplyPrices(kv.Value, kv.Key.FarmId, kv.Key.HarvestYearId, connect, businessResult);
            }

            return businessResult;
        }

        /// <summary>
        /// Same as the support-based overload, but the supplies come from a single action.
        /// </summary>
        public static BusinessResult ComputeSupplyPrices(Guid actionId, ConnectBase connect)
        {
            var businessResult = new BusinessResult();

            var suppliesIdOneSupport = EconomicDalService.SuppliesOnAction(actionId, connect, businessResult);

            var computeEngine = new VelreTo();

            foreach (var kv in suppliesIdOneSupport)
            {
                computeEngine.ComputeSupplyPrices(kv.Value, kv.Key.FarmId, kv.Key.HarvestYearId, connect, businessResult);
            }

            return businessResult;
        }

        /// <summary>
        /// The result returned by ActionCostComputer.Execute replaces the one created here, and
        /// that returned result decides whether the session commits.
        /// </summary>
        public static BusinessResult<ActionCostItemValue> ComputeActionCostEconomicValues(Lanlavik.PV.Common.Action.Action action,
            Guid? supportId, ConnectBase connect)
        {
            var businessResult = new BusinessResult<ActionCostItemValue>();
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
            {
                var computer =
                    new ActionCostComputer(businessResult, (Progiciel.Data.Connect)session.Connection);

                businessResult = computer.Execute(action, supportId);

                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Same pattern for several stored actions plus advice actions on one support. Here too the
        /// commit depends on the result returned by Execute.
        /// </summary>
        public static BusinessResult<ActionCostColumnValue> ComputeActionCostEconomicValues(
            HashSet<Guid> actionIds, List<Lanlavik.PV.Common.Action.Action> adviceActions, Guid supportId, ConnectBase connect)
        {
            var businessResult = new BusinessResult<ActionCostColumnValue>();
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
            {
                var computer =
                    new ActionCostComputer(businessResult, (Progiciel.Data.Connect)session.Connection);

                businessResult = computer.Execute(actionIds, adviceActions, supportId);

                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            return businessResult;
        }

        public static Dictionary<HarvestYearIdEquipmentId, EquipmentCost> ComputeEquipmentCost(
            HashSet<Guid> equipmentIds, HashSet<Guid> harvestYearIds, SupplyCostKind supplyCostKind,
            ConnectBase connect, BusinessResult br)
        {
            // A null or empty equipment set, or no realized maintenance, returns an empty
            // dictionary without running the later loaders.
            if (equipmentIds == null || !equipmentIds.Any())
            {
                return new Dictionary<HarvestYearIdEquipmentId, EquipmentCost>();
            }

            var maintenanceIds =
                new EquipmentMaintenanceLoader(br, connect)
                    .LoadRealizedEquipmentMaintenanceIds(equipmentIds, harvestYearIds);

            if (maintenanceIds.Count == 0)
            {
                return new Dictionary<HarvestYearIdEquipmentId, EquipmentCost>();
            }

            var equipmentUsages = new EquipmentUsageLoader(connect, br).Load(harvestYearIds, equipmentIds);

            var loader = new MaintenanceCostLoader(connect, br);
            loader.Load(maintenanceIds);
            HarvestYears harvestYears = null;
            // Harvest years are loaded only when some maintenance has a
            // DepreciationHarvestYearCount; otherwise null is passed to the computer.
            if (loader.Maintenances.Any(item => item.DepreciationHarvestYearCount != null))
            {
                var harvestYearLoader = new HarvestYearLoader(br, connect);
                harvestYears = harvestYearLoader.GetHarvestYears();
            }

            var equipmentCosts = EquipmentCostComputer.Compute(harvestYearIds, harvestYears, loader.Maintenances,
                loader.Repartitions, loader.SupplyPrices, loader.ThirdPrices, supplyCostKind);

            // Usages are copied onto the computed costs after the computation, so they do not
            // enter the cost calculation itself.
            EquipmentCostComputer.CopyEquipmentUsages(equipmentCosts.Values, equipmentUsages);

            return equipmentCosts;
        }

        /// <summary>
        /// Loads the domain-level economic settings on the given connection. Errors from loading
        /// are merged into br, and the settings are returned either way.
        /// </summary>
        public static EconomicUserSettings LoadUserSettings(ConnectBase conn, Lanlavik.Data.BusinessResult br)
        {

            var userSettingsDal = new EconomicUserSettingsDalService();
            var userSettings = (EconomicUserSettings)userSettingsDal.LoadSettings(PVContextLevel.Domain, (Lanlavik.Progiciel.Data.Connect)conn, out Lanlavik.Data.BusinessResult businessResult);
            br.Merge(businessResult);

            return userSettings;
        }
    }
}
