/*
 * Handles adding, loading, updating and deleting operations by running rule checks before handing
 * work to the data access service, with each method reporting its outcome through a
 * BusinessResult. Add and update wrap the single operation in a collection, since the rule and
 * data services work on collections. UpdateOperation runs the general checks, then one usage check
 * chosen by what changed, then InternalUpdate, which writes only if no violation was recorded.
 * UpdateOperations calls UpdateOperation once per item and merges the results.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.List.Operation;
using Lanlavik.PV.Core.Harvest;
using Lanlavik.PV.Core.Action;

namespace Lanlavik.PV.Core.List.Operation
{
    using Operation = Lanlavik.PV.Common.List.Operation.Operation;

    public class InputOperationService : ServiceBase, IInputOperationService
    {
        /// <summary>
        /// Checks then inserts one operation; the insert is skipped when the rule checks record any
        /// violation, and an empty OperationFilter is passed to the data service.
        /// </summary>
        public void AddOperation(Operation operation, out BusinessResult businessResult)
        {
            OperationCollection operations = new OperationCollection();
            OperationDalService operationDalService = new OperationDalService();
            OperationRuleService operationRuleService = new OperationRuleService();
            businessResult = new BusinessResult();

            operations.Add(operation);

            operationRuleService.CheckOperations(operations, businessResult);

            OperationFilter filter = new OperationFilter();

            if (!businessResult.HasViolations())
                operationDalService.AddOperations(filter, operations, businessResult);
        }

        /// <summary>
        /// Creates a fresh result and hands it to the static loader, which records any problems in
        /// it.
        /// </summary>
        public OperationCollection LoadOperations(OperationFilter operationFilter, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();

            return OperationDalService.LoadOperations(operationFilter, businessResult);
        }

        /// <summary>
        /// Met à jour une opération.
        /// </summary>
        public void UpdateOperation(OperationFilter filter, Operation operation, out BusinessResult br)
        {
            OperationCollection operations = new OperationCollection();
            HarvestRuleService harvestRuleService = new HarvestRuleService();
            ActionRuleService actionRuleService = new ActionRuleService();

            br = new BusinessResult();
            OperationRuleService operationRuleService = new OperationRuleService();

            operations.Add(operation);

            operationRuleService.CheckOperations(operations, br);
            OperationRuleService.CheckOperationSupportKindPlotAndEquipmentConsistency(new List<Operation>() { operation }, br);

            if (!br.HasViolations())
            {
                // Only one usage branch runs: a kind change takes priority over a harvest
                // visibility change, which takes priority over a seed treatment id change; in the
                // kind branch br is reassigned through the out parameter of CheckOperationUsed, so
                // InternalUpdate checks the result of that call.
                if (operationRuleService.CheckOperationKindIdChanged(operation, br)) //Changement d'opération
                {
                    //Contrôler qu'elle n'est pas utilisé dans un itinéraire
                    operationRuleService.CheckOperationUsed(operation,out br);
                }
                else if (operationRuleService.CheckOperationIsHarvestVisible(operation, br)) //On ne peut pas passer à non visible en recolte si l opération est utiliée dans des recoltes
                {
                    // A value of 0 is checked against harvests using the operation and 1 against
                    // multi-species actions; any other value triggers neither check.
                    if (operation.IsHarvestVisible == 0)
                    {
                        harvestRuleService.CheckHarvestUsed(operation, br);
                    }

                    // On ne peut pas passer à visible en recolte si l opération est utiliée dans des actions pluri-espèces
                    if (operation.IsHarvestVisible == 1)
                    {
                        actionRuleService.CheckActionMultiBotanicalSpeciesUsed(operation, br);
                    }
                }
                else if (OperationRuleService.CheckNationalIdTratamientosEnSemillasChanged(operation, br))
                {
                    OperationRuleService.CheckTratamientosEnSemillasIsNotUsed(operation, br);
                }

                // Runs whether or not the branch checks above added violations, because
                // InternalUpdate itself stops when br has any.
                InternalUpdate(filter, operation, operations, br);
            }
        }

        /// <summary>
        /// Update des opérations
        /// </summary>
        /// <param name="operations">La collection d'opérations à mettre à jour.</param>
        /// <param name="br">Le résultat métier.</param>
        private static void InternalUpdate(OperationFilter filter, Operation operation, OperationCollection operations, BusinessResult br)
        {
            //Si pas d'erreur, on fait les contrôles suivants        
            if (!br.HasViolations())
            {
                OperationRuleService operationRuleService = new OperationRuleService();

                // Evaluated before UpdateOperations writes, then used after the write to decide
                // whether operation order is recomputed.
                bool isOperationIdVisibleChanged = operationRuleService.CheckOperationIsVisibleChanged(operation, br);

                //Si pas d'erreur, autorisations, on peut faire le update
                OperationDalService operationDalService = new OperationDalService();
                operationDalService.UpdateOperations(filter,operations, br);

                // The reorder runs only after a write with no violations and only when the
                // visibility flag changed.
                if (!br.HasViolations()
                    && isOperationIdVisibleChanged)
                {
                    operationDalService.UpdateOperationsOrder(br);
                }
            }
        }

        /// <summary>
        /// Each operation is checked and saved separately with its own result, so a failure in one
        /// does not stop the later ones; every violation ends up merged into businessResult.
        /// </summary>
        public void UpdateOperations(OperationFilter operationFilter, OperationCollection operations, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();

            foreach (var operation in operations)
            {
                this.UpdateOperation(operationFilter, operation, out BusinessResult operationResult);
                businessResult.Merge(operationResult);
            }
        }

        /// <summary>
        /// Deletes by id with no rule check in this service; only the data service reports
        /// problems.
        /// </summary>
        public void DeleteOperations(OperationFilter operationFilter, List<Guid> operationIds, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();

            OperationDalService operationDalService = new OperationDalService();

            operationDalService.DeleteOperations(operationFilter, operationIds, businessResult);
        }

        public BusinessResult<bool> HaveAnyGrazingOperations()
        {
            return OperationDalService.HaveAnyGrazingOperations();
        }
    }
}
