/*
 * Declares adding, filtered loading, single and batch updating and deleting of operations, plus a
 * yes-or-no query about grazing operations. The Operation alias binds that name to the common
 * entity type, because the enclosing namespace is also named Operation. Updates and deletes take
 * an OperationFilter along with the data, so a filter must be supplied on every write, not only on
 * load.
 */
namespace Lanlavik.PV.Core.List.Operation
{
    using Lanlavik.Data;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.BusinessFilter;
    using Lanlavik.PV.Common.List.Operation;
    using Lanlavik.PV.Core.Action;
    using Lanlavik.PV.Core.Harvest;
    using Lanlavik.ServiceModel;
    using Operation = Lanlavik.PV.Common.List.Operation.Operation;
    using System;
    using System.Collections.Generic;

    /// <summary>Contract of the service InputOperationService.</summary>
    public interface IInputOperationService
    {
        void AddOperation(Operation operation, out BusinessResult businessResult);

        OperationCollection LoadOperations(OperationFilter operationFilter, out BusinessResult businessResult);

        void UpdateOperation(OperationFilter filter, Operation operation, out BusinessResult br);

        void UpdateOperations(OperationFilter operationFilter, OperationCollection operations, out BusinessResult businessResult);

        void DeleteOperations(OperationFilter operationFilter, List<Guid> operationIds, out BusinessResult businessResult);

        /// <summary>
        /// Returns its answer inside BusinessResult&lt;bool&gt; instead of through an out
        /// parameter.
        /// </summary>
        BusinessResult<bool> HaveAnyGrazingOperations();
    }
}
