/*
 * Declares add, update and delete of other credit costs, and a load that combines an id list, a
 * LoadingLevel and a filter.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Economic.OtherCreditCost;
using Lanlavik.PV.Core.Economic.OtherCreditCost;

namespace Lanlavik.PV.Core.Economic.OtherCreditCost
{
    /// <summary>Contract of InputOtherCreditCostService: its public methods.</summary>
    public interface IInputOtherCreditCostService
    {
        BusinessResult AddOtherCreditCosts(OtherCreditCostCollection otherCreditCostCollection);

        BusinessResult DeleteOtherCreditCosts(List<Guid> otherCreditCostIds);

        BusinessResult UpdateOtherCreditCosts(OtherCreditCostCollection otherCreditCostCollection);

        /// <summary>
        /// All three arguments are passed together, and the returned BusinessResult carries the
        /// collection along with the outcome.
        /// </summary>
        BusinessResult<OtherCreditCostCollection> LoadOtherCreditCosts(List<Guid> otherCreditCostIds, LoadingLevel loadingLevel, OtherCreditCostFilter filter);
    }
}
