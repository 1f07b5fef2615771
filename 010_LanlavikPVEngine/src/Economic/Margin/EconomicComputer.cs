/*
 * Computes per-support economic values (equipment, depreciation, labour, harvest, operation, other
 * credit and supply amounts) and rolls them up the item hierarchy. Compute first derives the
 * equipment costs, usages and prices for the harvest years of the requested supports and stores
 * them in EconomicData. It then runs each per-support step, which reads those results and adds to
 * items of one shared EconomicItemValues. Consolidate runs last for each support and propagates
 * the amounts to parent items.
 */
namespace Lanlavik.PV.Engine.Economic.Margin
{
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.Economic;
    using Lanlavik.PV.Common.Parcels.Plot;
    using Lanlavik.PV.Engine.Economic.Equipments;
    using Lanlavik.PV.Engine.Economic.Margin.Loader;
    using Lanlavik.PV.Engine.Economic.Utility;
    using Lanlavik.PV.Common.Rules.EquipmentPlanning;

    /// <summary>
    /// Fills one EconomicItemValues per Compute call from the data held in EconomicData, which must
    /// be assigned before Compute is called.
    /// </summary>
    internal class EconomicComputer
    {
        #region fields

        /// <summary>
        /// Set by Compute only when at least one support is given, and read by ComputeHarvest and
        /// ComputeSupplyCost to choose which price to apply.
        /// </summary>
        private EconomicParams _param;

        /// <summary> Les données calculées pour l'extraction des données économiques. </summary>
        private readonly EconomicItemHierarchy _economicItemHierarchy;

        /// <summary> Les coûts economiques calculés par les composants du dossier technique. </summary>
        private EconomicItemValues _economicItemValues;

        #endregion fields

        #region constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="EconomicComputer" /> class.
        /// </summary>
        public EconomicComputer(EconomicItemHierarchy economicItemHierarchy)
        {
            _economicItemHierarchy = economicItemHierarchy;
        }

        #endregion constructors

        #region properties

        /// <summary>
        /// Compute writes EquipmentCosts and EquipmentPrices back into this object, so those
        /// members reflect the harvest years of the latest call.
        /// </summary>
        public EconomicData EconomicData { get; internal set; }

        #endregion properties

        #region methods

        /// <summary>
        /// Calcul des valeurs pour les dossier techniques de supports particuliers.
        /// </summary>
        /// <param name="supportIds">Supports pour lesquels on calcule un budget.</param>
        /// <param name="param">Parametrage du calcul.</param>
        public EconomicItemValues Compute(IEnumerable<Guid> supportIds, EconomicParams param)
        {
            // A new container is built on every call, so values from an earlier call are never
            // carried over; with no supports it is returned empty.
            _economicItemValues = new EconomicItemValues(_economicItemHierarchy, EconomicData.Supports, param.SupplyCostKind, param.HarvestPriceKind);
            if (!supportIds.Any())
            {
                return _economicItemValues;
            }

            _param = param;

            // The set removes duplicates, so supports sharing a harvest year trigger one equipment
            // cost computation for that year.
            HashSet<Guid> harvestYearIds = new(supportIds.Select(id => EconomicData.Supports.Get(id).HarvestYearId));

            EconomicData.EquipmentCosts = EquipmentCostComputer.Compute(
                harvestYearIds,
                EconomicData.HarvestYears,
                EconomicData.EquipmentMaintenances,
                EconomicData.EquipmentRepartitions,
                EconomicData.SupplyPrices,
                EconomicData.ThirdPrices,
                _param.SupplyCostKind);

            // Usages copied here supply the totals that DispatchEquipmentDepreciation divides by,
            // so this must run before the per-support loop.
            EquipmentCostComputer.CopyEquipmentUsages(EconomicData.EquipmentCosts.Values, EconomicData.EquipmentUsages);
            // Prices computed here are read by ComputeEquipmentCost and
            // ComputeEquipmentMaintenanceDepreciation, so they must exist before the loop.
            EconomicData.EquipmentPrices = EquipmentCostComputer.ComputeEquipmentPrices(EconomicData.Equipments, EconomicData.EquipmentCosts);

            foreach (Guid id in supportIds)
            {
                Support support = EconomicData.Supports.Get(id);

                ComputeEquipmentCost(support);
                ComputeEquipmentDepreciation(support);
                ComputeFarmLaborCost(support);
                ComputeHarvest(support);
                ComputeOperationCost(support);
                ComputeOtherCreditCost(support);
                ComputeSupplyCost(support);
                // Runs after every amount for this support has been added, so the rollup sees
                // final leaf values.
                Consolidate(support);
            }

            return _economicItemValues;
        }

        /// <summary>
        /// Cacul des produits autres.
        /// </summary>
        private void ComputeOtherCreditCost(Support support)
        {
            // A missing list for the farm and harvest year means no other credit applies to this
            // support.
            List<OtherCreditCost> occ_collection = EconomicData.OtherCreditCosts.Get(support.FarmId, support.HarvestYearId);
            if (occ_collection == null)
            {
                return;
            }

            foreach (var occ in occ_collection)
            {
                EconomicItemValue item = _economicItemValues.GetEconomicItem(occ.EconomicItem.EconomicItemKind, support, true);
                if (occ.Supports.Any() == false || occ.Supports.ContainsKey(support.Id))
                {
                    // With no listed supports the amount is shared by surface among plots and
                    // sub-plots only; with listed supports only a listed support gets a share,
                    // using the surface recorded for it. For example, 1000 over a total surface of
                    // 10 gives a support of surface 2 a share of 1000 × 2 / 10 = 200.
                    if (occ.Supports.Any() == false)
                    {
                        // Répartition au prorata des surfaces
                        if (occ.TotalSurface != decimal.Zero && (support.PVPlotKind == PVPlotKinds.PLOT || support.PVPlotKind == PVPlotKinds.SUB_PLOT))
                        {
                            item.Value += occ.TotalAmount * support.Surface / occ.TotalSurface;
                        }
                    } else
                    {
                        OtherCreditCostSupport occs = occ.Supports[support.Id];
                        item.Value += occ.TotalAmount * occs.Surface / occ.TotalSurface;
                    }
                }
            }
        }

        private void ComputeHarvest(Support support)
        {

            // The collection itself may be absent, unlike the other action collections, which are
            // used without this check.
            if (EconomicData.ActionSupportHarvests == null)
            {
                return;
            }

            List<ActionSupportHarvest> ahs = EconomicData.ActionSupportHarvests.Get(support);
            if (ahs == null)
            {
                return;
            }

            foreach (var ash in ahs)
            {
                // The item is looked up for the support attached to the harvest action, while the
                // price uses the farm and harvest year of the support being computed.
                EconomicItemValue item = _economicItemValues.GetEconomicItem(ash.EconomicItem.EconomicItemKind, ash.Support, true);
                HarvestPrice hp = EconomicData.HarvestPrices.Get(support.FarmId, support.HarvestYearId, ash.HarvestId);
                if (hp != null)
                {
                    // For example, 50 units at 3 give 150; which price is used depends on the
                    // requested harvest price kind, and an action whose price is missing adds
                    // nothing.
                    item.Value += ash.Quantity * (_param.HarvestPriceKind == HarvestPriceKind.WEIGHTED_AVERAGE_CONTRACT ? hp.WeightedAveragePrice : hp.Price);
                }
            }
        }

        private void ComputeFarmLaborCost(Support support)
        {

            List<ActionSupportThird> asts = EconomicData.ActionSupportThirds.Get(support);
            if (asts == null)
            {
                return;
            }

            foreach (var ast in asts)
            {
                EconomicItemValue item = _economicItemValues.GetEconomicItem(ast.EconomicItem.EconomicItemKind, support, true);
                // The operation price is keyed by the operation plus the harvest year and farm
                // group of the action's support.
                OperationPrice operationPrice = EconomicData.OperationPrices.Get(ast.OperationId, ast.Support.HarvestYearId, ast.Support.FarmGroupId);
                // Piecework pricing applies only when a price exists and is flagged as piecework;
                // otherwise the time is priced at the third party's rate.
                if (operationPrice is { PieceWorkPayement: true })
                {
                    AddQuantityCost(item, ast, operationPrice);
                }
                else
                {
                    AddDurationCost(item, ast);
                }

            }

        }

        /// <summary> ajoute la quantité et le prix de l'operation a l'item </summary>
        private static void AddQuantityCost(EconomicItemValue item, ActionSupportThird ast, OperationPrice operationPrice)
        {
            // Zero or negative quantities add nothing; the piecework test is repeated so the
            // method holds its rule when called alone.
            if (ast.Quantity > decimal.Zero && operationPrice is { PieceWorkPayement: true })
            {
                //on multiplie la quantité de cette action par le prix a la pièce
                item.Value += ast.Quantity * operationPrice.PieceWorkPrice;
            }
        }

        /// <summary> ajoute la durée et le prix de l'operation a l'item </summary>
        private void AddDurationCost(EconomicItemValue item, ActionSupportThird ast)
        {
            // Adds nothing unless the duration is positive, the third party has prices and one of
            // its intervals matches the action date; for example, 4 h at 25 gives 100.
            if (ast.Duration > decimal.Zero)
            {
                ThirdPrice tp = EconomicData.ThirdPrices.Get(ast.ThirdId);
                if (tp != null)
                {
                    ThirdPriceInterval tpi = tp.Get(ast.ActionDate);

                    if (tpi != null)
                    {
                        item.Value += ast.Duration * tpi.Price;
                    }
                }
            }
        }

        /// <summary>
        /// Calcul des charges materiel.
        /// </summary>
        private void ComputeEquipmentCost(Support support)
        {

            List<ActionSupportEquipment> ases = EconomicData.ActionSupportEquipments.Get(support);
            if (ases == null)
            {
                return;
            }

            foreach (var ase in ases)
                {
                    EquipmentPrice ep = EconomicData.EquipmentPrices.Get(ase.EquipmentId, ase.Support.HarvestYearId);
                    if (ep != null)
                    {
                        EconomicItemValue item = _economicItemValues.GetEconomicItem(ase.EconomicItem.EconomicItemKind, support, true);
                        // Hour-priced equipment is charged on duration and the rest on worked
                        // surface, e.g. 3 h × 40 = 120.
                        if (ep.IsHourUnit)
                        {
                            item.Value += ase.Duration * ep.Price;
                        }
                        else
                        {
                            item.Value += ase.WorkedSurface * ep.Price;
                        }
                    }

                }
        }

        /// <summary>
        /// Shares the purchase depreciation of every equipment of the support's harvest year and
        /// farm group, not only the equipment used on this support, so unused equipment can still
        /// be charged through the surface fallback in DispatchEquipmentDepreciation.
        /// </summary>
        private decimal ComputeEquipmentPurchaseDepreciation(Support support)
        {

            // On repart le chargement du calcul du matériel sur la parcelle en cours
            List<ActionSupportEquipment> ases0 = EconomicData.ActionSupportEquipments.Get(support);
            if (ases0 == null)
                ases0 = new List<ActionSupportEquipment>();

            // On regroupe les équipements utilisés sur la parcelle par matériel
            var ases = ases0.GroupBy(item => item.EquipmentId)
                .ToDictionary(item => item.Key, item => item.ToList());

            HarvestYearIdFarmGroupId id = new(support.HarvestYearId, support.FarmGroupId);
            var equipments = EconomicData.Equipments.Get(id);

            decimal amortissement = 0;
            //chargement de la base amortissement
            foreach (var equipement in equipments.Values)
            {
                decimal equipmentDepreciation = equipement.PurchaseDepreciation;

                // Equipment with no depreciation is skipped before any lookup or division.
                if (equipmentDepreciation == 0)
                    continue;

                // équipement utilisé pour la parcelle 
                ases.TryGetValue(equipement.EquipmentId, out var aseList);

                // aseList is null when the equipment has no action on this support.
                amortissement += DispatchEquipmentDepreciation(equipement, support, aseList, equipmentDepreciation);

            }

            return amortissement;
        }

        /// <summary>
        /// Same sharing as the purchase depreciation, except the amount comes from the equipment
        /// price of the harvest year, and equipment without a price is skipped.
        /// </summary>
        private decimal ComputeEquipmentMaintenanceDepreciation(Support support)
        {
            // On repart le chargement du calcul du matériel sur la parcelle en cours
            List<ActionSupportEquipment> ases0 = EconomicData.ActionSupportEquipments.Get(support);
            if (ases0 == null)
                ases0 = new List<ActionSupportEquipment>();

            // On regroupe les équipements utilisés sur la parcelle par matériel
            var ases = ases0.GroupBy(item => item.EquipmentId)
                .ToDictionary(item => item.Key, item => item.ToList());

            HarvestYearIdFarmGroupId id = new(support.HarvestYearId, support.FarmGroupId);
            var equipments = EconomicData.Equipments.Get(id);
            decimal amortissement = 0;

            //chargement de la base amortissement
            foreach (var equipement in equipments.Values)
            {
                EquipmentPrice ep = EconomicData.EquipmentPrices.Get(equipement.EquipmentId, id.HarvestYearId);
                if (ep == null)
                    continue;
                decimal equipmentDepreciation = ep.MaintenanceDepreciation;

                if (equipmentDepreciation == 0)
                    continue;

                // équipement utilisé pour la parcelle 
                ases.TryGetValue(equipement.EquipmentId, out var aseList);

                amortissement += DispatchEquipmentDepreciation(equipement, support, aseList, equipmentDepreciation);

            }

            return amortissement;
        }

        /// <summary>
        /// Returns this support's share of an equipment depreciation amount, using the usage totals
        /// copied in Compute.
        /// </summary>
        private decimal DispatchEquipmentDepreciation(Equipment equipment, Support support, List<ActionSupportEquipment> ases, decimal depreciation)
        {
            decimal depreciationPart = 0;
            EquipmentActionUse totalSupportUse = EconomicData.EquipmentUsages.Get(support.HarvestYearId, equipment.EquipmentId);

            // On utilise les heures s'il y a lieu (matériel indépendant + calcul en heure)
            if (ases != null && totalSupportUse != null && ((equipment.IsHourUnit && totalSupportUse.TotalDuration != 0) || totalSupportUse.TotalSurface != 0))
            {

                // When the support used the equipment, the share follows its actions: by duration
                // for hour-priced equipment with a non-zero total duration, otherwise by worked
                // surface, which the outer test guarantees is non-zero. For example, 1200 with
                // actions of 3 h and 1 h out of 20 h gives 1200 × 4 / 20 = 240.
                if (equipment.IsHourUnit && totalSupportUse.TotalDuration != 0)
                {
                    foreach (var ase in ases)
                        depreciationPart += depreciation * ase.Duration / totalSupportUse.TotalDuration;
                }
                else
                {
                    foreach (var ase in ases)
                        depreciationPart += depreciation * ase.WorkedSurface / totalSupportUse.TotalSurface;
                }
            }
            else if (totalSupportUse == null || totalSupportUse.TotalSurface == 0)
            {
                // Without usage totals, or with a zero total surface, the share follows the
                // support surface over the farm group plot surface, e.g. 1200 × 5 / 50 = 120.
                FarmGroup fg = EconomicData.FarmGroups.Get(support.HarvestYearId, support.FarmGroupId);
                depreciationPart += depreciation * support.Surface / fg.PlotTotalSurface;
            }

            // Stays zero when the equipment has a non-zero usage surface but no action on this
            // support.
            return depreciationPart;
        }

        /// <summary>
        /// Calcul de l'amortissement.
        /// </summary>
        /// <param name="support">Support pour lequel on calcule l'amortissement.</param>
        private void ComputeEquipmentDepreciation(Support support)
        {
            decimal amortissementAchat = ComputeEquipmentPurchaseDepreciation(support);
            decimal amortissementMaintenance = ComputeEquipmentMaintenanceDepreciation(support);

            // Ajout du montant de l'amortissement
            EconomicItemValue item = _economicItemValues.GetEconomicItem(MainEconomicItemKind.EQUIPMENT_DEPRECIATION_GROUP, support, true);

            // Assigned rather than added, so this item holds only the purchase plus maintenance
            // share computed here.
            item.Value = amortissementAchat + amortissementMaintenance;
        }

        /// <summary>
        /// Calcul des charges opérations.
        /// </summary>
        private void ComputeOperationCost(Support support)
        {

            List<ActionSupport> ass = EconomicData.ActionSupports.Get(support);
            if (ass == null)
            {
                return;
            }

            foreach (var @as in ass)
            {
                // Looked up with the support's own harvest year and farm group; actions without a
                // price add nothing.
                OperationPrice op = EconomicData.OperationPrices.Get(@as.OperationId, support.HarvestYearId, support.FarmGroupId);
                if (op != null)
                {
                    EconomicItemValue item = _economicItemValues.GetEconomicItem(op.EconomicItem.EconomicItemKind, support, true);
                    // Hourly and surface prices both apply, e.g. 2 h × 30 + 4 × 10 = 100.
                    item.Value += @as.Duration * op.HourlyPrice + @as.WorkedSurface * op.SurfacePrice;
                }
            }

        }

        /// <summary>
        /// Calcul des achats.
        /// </summary>
        private void ComputeSupplyCost(Support support)
        {
            List<ActionSupportSupply> ass = EconomicData.ActionSupportSupplys.Get(support);
            if (ass == null)
            {
                return;
            }

            foreach (ActionSupportSupply ase in ass)
            {
                Farm f = EconomicData.Farms.Get(ase.Support.FarmId);
                // Supply prices are found through the purchase farm of the action's farm rather
                // than the farm itself.
                SupplyPrice sp = EconomicData.SupplyPrices.Get(ase.SupplyId, ase.Support.HarvestYearId, f.PurchaseFarmId);
                if (sp != null)
                {
                    EconomicItemValue item = _economicItemValues.GetEconomicItem(ase.EconomicItem.EconomicItemKind, support, true);
                    // WAC uses the computed price and any other kind uses the plain price, e.g. 10
                    // units × 2.5 = 25.
                    item.Value += ase.Quantity * (_param.SupplyCostKind == SupplyCostKind.WAC ? sp.ComputedPrice : sp.Price);
                }

            }

        }

        private void Consolidate(Support support)
        {
            Consolidate(_economicItemValues, support);
        }

        /// <summary>
        /// Public and static so a caller can roll up values it holds itself with the same rules.
        /// </summary>
        public static void Consolidate(EconomicItemValues values, Support support)
        {
            // Get all item values for this Support
            List<EconomicItemValue> ensembleEconomicItemValue = values.Get(support.Id);
            if (ensembleEconomicItemValue == null)
            {
                return;
            }

            // On veut pouvoir potentiellement modifier le dictionnaire pendant le traitement
            foreach (EconomicItemValue item in ensembleEconomicItemValue.ToList())
            {
                // The loop runs over a copy because fetching parent items may add entries to the
                // support's list; parents added this way are not walked in this pass.
                EconomicItemValue currentItem = item;
                decimal valueToAdd = currentItem.Value;
                // Each value climbs the whole parent chain, being added to every ancestor on the
                // way.
                while (currentItem.EconomicItem.Parent != null)
                {
                    EconomicItemValue tmp = values.GetEconomicItem(currentItem.EconomicItem.Parent.EconomicItemKind, support, true);

                    // The sign flips at each item not marked AddToParent, and flips compound: 100
                    // becomes -100 for the parent and +100 again for the grandparent if the parent
                    // is unmarked too.
                    if (currentItem.EconomicItem.AddToParent == false)
                    {
                        valueToAdd = -valueToAdd;
                    }

                    tmp.Value += valueToAdd;
                    currentItem = tmp;
                }
            }

            EconomicItemValue economicItem = values.GetEconomicItem(CalculatedEconomicKind.CALCULATED_ECONOMIC_KIND_16, support, true);
            EconomicItemValue economicItem1 = values.GetEconomicItem(CalculatedEconomicKind.OPERATING_CHARGE_HARVEST, support, true);
            EconomicItemValue economicItem2 = values.GetEconomicItem(CalculatedEconomicKind.HARVEST, support, true);
            // Set after the rollup so it holds the sum of the consolidated totals, e.g. 400 + 1000
            // = 1400.
            economicItem.Value = economicItem1.Value + economicItem2.Value;
        }

        #endregion methods
    }
}
