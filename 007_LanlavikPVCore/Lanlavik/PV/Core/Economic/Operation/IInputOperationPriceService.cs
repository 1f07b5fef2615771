/*
 * Declares operation price operations: loading keyed by OperationPriceKey, bulk update and delete,
 * retrieval from a previous harvest year, a usage check for one operation, and deletion of
 * piece-work quantities for one operation id.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Economic.Operation;
using Lanlavik.PV.Common.List.Operation;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.List.Operation;
using Lanlavik.ServiceModel;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Economic.Operation
{
    /// <summary>Contract of InputOperationPriceService: its public methods.</summary>
    public interface IInputOperationPriceService
    {
        /// <summary>
        /// Prices come back as a dictionary, so each OperationPriceKey maps to at most one price.
        /// </summary>
        BusinessResult<Dictionary<OperationPriceKey, OperationPrice>> LoadOperationPrices(OperationPriceFilter operationPriceFilter);

        BusinessResult UpdateOperationPrices(OperationPriceCollection operationPrices);

        BusinessResult DeleteOperationPrices(List<Guid> operationPriceIds);

        BusinessResult RetrieveOperationPrice(DefaultFilterSettings filter, Guid previousHarvestYearId);

        BusinessResult<bool> CheckIsUsed(Common.List.Operation.Operation operation);

        BusinessResult DeletePieceWorkQuantities(Guid operationId);
    }
}
