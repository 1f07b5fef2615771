using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Economic.OtherCreditCost;
using Lanlavik.PV.Core.Economic.OtherCreditCost;

namespace Lanlavik.PV.Core.Economic.OtherCreditCost
{
    public class InputOtherCreditCostService : Lanlavik.ServiceModel.ServiceBase, IInputOtherCreditCostService
    {
        /// <summary>
        /// Adds the other credit costs
        /// </summary>
        /// <param name="otherCreditCostCollection">The other credit cost collectionn</param>
        /// <returns>The business result</returns>
        public BusinessResult AddOtherCreditCosts(OtherCreditCostCollection otherCreditCostCollection)
        {
            ParameterHelper.CheckNullParameter(otherCreditCostCollection, "otherCreditCostCollection");
            // Nothing is written when the rule check reports violations, and the rule result is
            // returned in place of the DAL result.
            BusinessResult result = new OtherCreditCostRuleService().CheckOtherCreditCost(otherCreditCostCollection);
            if (!result.HasViolations())
            {
                result = OtherCreditCostDalService.AddOtherCreditCosts(otherCreditCostCollection);
            }
            return result;
        }

        /// <summary>
        /// Deletes the other credit costs
        /// </summary>
        /// <param name="otherCreditCostIds">The other credit cost ids</param>
        /// <returns>The business result</returns>
        public BusinessResult DeleteOtherCreditCosts(List<Guid> otherCreditCostIds)
        {
            ParameterHelper.CheckNullParameter(otherCreditCostIds, "otherCreditCostIds");
            // No rule check runs before deletion; ids are handed straight to the DAL.
            return OtherCreditCostDalService.DeleteOtherCreditCosts(otherCreditCostIds);
        }

        /// <summary>
        /// Updates the other credit costs
        /// </summary>
        /// <param name="otherCreditCostCollection">The other credit cost collection</param>
        /// <returns>The business result</returns>
        public BusinessResult UpdateOtherCreditCosts(OtherCreditCostCollection otherCreditCostCollection)
        {
            ParameterHelper.CheckNullParameter(otherCreditCostCollection, "otherCreditCostCollection");
            BusinessResult result = new OtherCreditCostRuleService().CheckOtherCreditCost(otherCreditCostCollection);
            if (!result.HasViolations())
            {
                result = OtherCreditCostDalService.UpdateOtherCreditCosts(otherCreditCostCollection);
            }
            return result;
        }

        /// <summary>
        /// Loads the other credit costs
        /// </summary>
        /// <param name="otherCreditCostIds">The other credit cost ids</param>
        /// <param name="loadingLevel">The loading level</param>
        /// <param name="filter">The other credit cost filter for loaded by filter</param>
        /// <returns>The other credit costs</returns>
        public BusinessResult<OtherCreditCostCollection> LoadOtherCreditCosts(List<Guid> otherCreditCostIds, LoadingLevel loadingLevel, OtherCreditCostFilter filter)
        {
            // loadingLevel is checked for null although it is passed by value; otherCreditCostIds
            // is not checked and may be null depending on the loading level.
            ParameterHelper.CheckNullParameter(loadingLevel, "loadingLevel");
            ParameterHelper.CheckNullParameter(filter, "filter");
            return OtherCreditCostDalService.LoadOtherCreditCosts(otherCreditCostIds, loadingLevel, filter);
        }
    }
}
