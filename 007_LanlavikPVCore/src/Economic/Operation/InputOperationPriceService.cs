/*
 * Exposes operation price loading, updating, deleting and retrieval, plus two operation-related
 * helpers, as a service over the data-access layer. Each price method passes its argument to
 * ParameterHelper.CheckNullParameter and then returns the matching OperationPriceDalService result
 * unchanged. CheckIsUsed turns an operation rule check into a yes-or-no answer, and
 * DeletePieceWorkQuantities hands a result object to the action data service to fill.
 */
#nullable disable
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
    public class InputOperationPriceService : ServiceBase, IInputOperationPriceService
    {
        #region Load
        public BusinessResult<Dictionary<OperationPriceKey, OperationPrice>> LoadOperationPrices(OperationPriceFilter operationPriceFilter)
        {
            ParameterHelper.CheckNullParameter(operationPriceFilter, "operationPriceFilter");
            return OperationPriceDalService.Load(operationPriceFilter, null);
        }
        #endregion

        #region Update
        public BusinessResult UpdateOperationPrices(OperationPriceCollection operationPrices)
        {
            ParameterHelper.CheckNullParameter(operationPrices, "operationPrices");
            return OperationPriceDalService.Update(operationPrices, null);
        }
        #endregion

        #region Delete
        public BusinessResult DeleteOperationPrices(List<Guid> operationPriceIds)
        {
            ParameterHelper.CheckNullParameter(operationPriceIds, "operationPriceIds");
            return OperationPriceDalService.Delete(operationPriceIds, null);
        }
        #endregion


        #region  Retrieve
        /// <summary>
        /// Draws on prices stored for the given previous harvest year, with the filter settings
        /// passed through unchanged.
        /// </summary>
        public BusinessResult RetrieveOperationPrice(DefaultFilterSettings filter, Guid previousHarvestYearId)
        {
            ParameterHelper.CheckNullParameter(filter, "defaultFilterSettings");
            ParameterHelper.CheckNullParameter(previousHarvestYearId, "previousHarvestYearId");
            return OperationPriceDalService.Retrieve(filter, previousHarvestYearId, null);
        }
        #endregion

        /// <summary>
        /// Reports true when the operation counts as used, read from the outcome of the rule check
        /// rather than from any returned value.
        /// </summary>
        public BusinessResult<bool> CheckIsUsed(Common.List.Operation.Operation operation)
        {
            BusinessResult<bool> result = new BusinessResult<bool>();
            OperationRuleService operationRuleService = new OperationRuleService();            
            operationRuleService.CheckOperationUsed(operation, out BusinessResult tempResult);
            // The value is inverted: a failed rule check means the operation is in use, so an
            // unsuccessful tempResult gives true and a successful one gives false.
            result.Value = !tempResult.IsSuccess;
            return result;
        }

        public  BusinessResult DeletePieceWorkQuantities(Guid operationId)
        {            
            // Errors come only from ActionDalService, which receives this same instance and writes
            // into it before it is returned.
            BusinessResult result = new BusinessResult();            
            ActionDalService.DeletePieceWorkQuantities(operationId, null, result);            
            return result;
        }
    }
}
