/*
 * Runs supply-related diagnoses over a list of farm actions and writes their findings as warnings
 * into a BusinessResult passed in by the caller. ActionDiagnosis chooses the checks by
 * DiagnosisKind flags. One check compares each action's supplies against farm stock computed at
 * the action's start date. The other loads each action's supply links and flags actions with no
 * supply and supplies recorded with a zero quantity. Each warning is attached to a synthetic
 * action built by DiagnosisBusinessResultGeneratorBase from the ids involved, and nothing is
 * returned.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Engine.Economic;
using Lanlavik.PV.Engine.Economic.Stock;
using Lanlavik.PV.Engine.Economic.Utility;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Lanlavik.PV.Engine.Diagnosis.Supply
{
    public static class SupplyDiagnosisManagerService
    {
        public static void ActionDiagnosis(DiagnosisKind diagnoses, List<Common.Action.Action> actions, BusinessResult businessResult)
        {
            // The flags are tested independently, so both checks can run in one call, with the
            // stock check first.
            if (diagnoses.HasFlag(DiagnosisKind.NegativeSupplyStock))
            {
                CheckNegativeSupplyStock(actions, businessResult);
            }

            if (diagnoses.HasFlag(DiagnosisKind.SupplyOnActionConsistency))
            {
                CheckSupplyOnActionConsistency(actions, businessResult);
            }
        }

        private static void CheckSupplyOnActionConsistency(List<Common.Action.Action> actions, BusinessResult businessResult, ConnectBase connect = null)
        {
            // Loads, for each action id, its list of support-supply links; connect is null when
            // called from ActionDiagnosis.
            var supplyBr = SupplyDiagnosisDal.LoadActionSuppliesInfos(actions.Select(item => item.Id), connect);

            businessResult.Merge(supplyBr);

            // Tests the whole merged result, so an error already present before this call also
            // skips both consistency checks.
            if (!businessResult.IsSuccess) return;

            var actionSupplySupports = supplyBr.Value;

            AddNoSupplyWarningInBr(CheckActionWithoutSupply(actionSupplySupports), businessResult);

            AddSupplyDoseZeroWarningInBr(CheckActionWithSupplyDoseZero(actionSupplySupports), businessResult);
        }

        /// <summary>
        /// Retourne les action ids qui ne comportent pas d'intrant dans leurs relations
        /// </summary>
        /// <param name="actionSupplies"></param>
        /// <returns></returns>
        public static List<Guid> CheckActionWithoutSupply(Dictionary<Guid, List<ActionSupportSupply>> actionSupplies)
        {
            // An action whose list is empty has no supply at all, and actions missing from the
            // dictionary are not reported.
            return actionSupplies.Where(item => item.Value.Count == 0).Select(item => item.Key).ToList();
        }

        /// <summary>
        /// Retourne la liste des tuples composés : action id / supply id / support id pour lesquels pas de dose indiquée
        /// </summary>
        /// <param name="actionSupplies"></param>
        /// <returns></returns>
        public static List<Tuple<Guid, Guid, Guid>> CheckActionWithSupplyDoseZero(Dictionary<Guid, List<ActionSupportSupply>> actionSupplies)
        {
            var result = new List<Tuple<Guid, Guid, Guid>>();

            foreach (var actionSupply in actionSupplies.Where(item => item.Value.Count > 0))
            {
                // A link counts only when it names a supply and its quantity is exactly zero. For
                // example, an action with one support at 0 and another at 1.5 yields one tuple.
                foreach (var supplySupport in actionSupply.Value.Where(i=> !i.ProdFactId.IsNullOrEmpty() && i.Quantity == 0))
                {
                    // Tuple order is action id, supply id, support id, the order in which
                    // AddSupplyDoseZeroWarningInBr reads it back.
                    result.Add(Tuple.Create(actionSupply.Key, supplySupport.ProdFactId, supplySupport.SupportId));
                }
            }

            return result;
        }

        private static void AddNoSupplyWarningInBr(List<Guid> actionIds, BusinessResult businessResult)
        {
            const string message = "Engine.Diagnosis.Supply.Message.ActionWithoutSupplyWarning";

            var errorKind = BusinessErrorKindsPV.SupplyDiagnosis.ActionWithoutSupplyWarning;

            foreach (var actionId in actionIds)
            {
                var alertAction = DiagnosisBusinessResultGeneratorBase.CreateAction(actionId);

                // One warning is added per action id, and the expression points at the generated
                // action's operation id.
                _ = businessResult.AddWarning(() => alertAction.ActionDescription.OperationId, errorKind, message, null);
            }
        }

        private static void AddSupplyDoseZeroWarningInBr(List<Tuple<Guid, Guid, Guid>> actionSupplySupports, BusinessResult businessResult)
        {
            const string message = "Engine.Diagnosis.Supply.Message.ActionSupplyWithoutDoseWarning";

            var errorKind = BusinessErrorKindsPV.SupplyDiagnosis.ActionSupplyWithoutDoseWarning;

            foreach (var actionSupplySupport in actionSupplySupports)
            {
                var alertAction = DiagnosisBusinessResultGeneratorBase.CreateActionWithPhytoAndPlot(actionSupplySupport.Item1, actionSupplySupport.Item2, actionSupplySupport.Item3);

                // The warning points at the supply of the single-supply action generated from the
                // tuple.
                _ = businessResult.AddWarning(() => alertAction.ActionSupplies[0].ProdFactId, errorKind, message, null);
            }
        }

        private static void CheckNegativeSupplyStock(List<Common.Action.Action> actions, BusinessResult businessResult)
        {
            var br = new BusinessResult();

            var errorKind = BusinessErrorKindsPV.SupplyDiagnosis.NegativeSupplyStockWarning;

            const string message = "Engine.Diagnosis.Supply.Message.NegativeStockOnFarmWarning";

            var dictionaryDateStocks = new Dictionary<Guid, List<DateStock>>();

            foreach (var action in actions)
            {
                int indexActionSupport = 0;

                var farmInfos = new List<PurchaseFarmInfo>();

                foreach (var actionPlot in action.ActionPlots)
                {
                    _ = dictionaryDateStocks.TryGetValue(actionPlot.FarmId, out var stocks);

                    // Reuses a farm already looked up for this action, otherwise loads the
                    // purchase farm info at the action's start date. StartingDate must have a
                    // value, or .Value throws.
                    var farmInfo = farmInfos.FirstOrDefault(item => GuidHelper.IsEqual(item.FarmId, actionPlot.FarmId)) ??
                        EconomicDalService.GetPurchaseFarmInfo(actionPlot.FarmId, null, businessResult, action.ActionDescription.StartingDate.Value);

                    // Stock is computed for the purchase farm when one is set, otherwise for the
                    // plot's own farm. It covers only the single day of the action start and only
                    // the action's supplies.
                    stocks ??= StockEngine.GetDateStock(farmInfo != null && !farmInfo.PurchaseFarmId.IsNullOrEmpty() ? farmInfo.PurchaseFarmId.Value : actionPlot.FarmId, action.ActionDescription.StartingDate.Value, action.ActionDescription.StartingDate.Value, action.ActionSupplies.Select(item => item.ProdFactId), null, br, true);

                    businessResult.Merge(br);

                    foreach (var supplyId in action.ActionSupplies.Select(s => s.ProdFactId))
                    {
                        // Supplies with no stock row are skipped, and only a strictly negative
                        // ending stock raises a warning.
                        var stock = stocks.FirstOrDefault(s => s.SupplyId == supplyId);

                        if (stock is not null)
                        {
                            if (stock.EndingStock < 0)
                            {
                                // indexActionSupport follows the position in ActionPlots, so the
                                // warning names the current plot's support.
                                var alertAction = DiagnosisBusinessResultGeneratorBase.CreateActionWithPhytoAndPlot(action.Id, supplyId, action.ActionPlots[indexActionSupport].SupportId);
                                // The ending stock is divided by the unit conversion and shown
                                // with two decimals in the current culture. For example, -2500
                                // with a conversion of 1000 shows as -2.50.
                                businessResult.AddWarning(
                                    () => alertAction.ActionSupplies[0].ActionSupportSupplies[0].Quantity,
                                    errorKind,
                                    message,
                                    stock.SupplyName,
                                    (stock.EndingStock / stock.SupplyUnitConversion).ToString("0.00", CultureInfo.CurrentCulture),
                                    stock.SupplyUnitName,
                                    farmInfo?.FarmName);
                            }
                        }
                    }

                    indexActionSupport++;
                }
            }
        }
    }
}
