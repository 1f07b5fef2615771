/*
 * Declares checks on a Supply, each returning a BusinessResult, some carrying a bool, plus a
 * completion step keyed by a referential id.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Sync;
using Lanlavik.Progiciel.Data;

namespace Lanlavik.PV.Core.Supply
{
    /// <summary>
    /// Contrat du service SupplyRuleService
    /// </summary>
    public interface ISupplyRuleService
    {
        BusinessResult CheckSupply(Lanlavik.PV.Common.Supply.Supply supply);

        BusinessResult CheckSupplyLockStatus(Lanlavik.PV.Common.Supply.Supply supply);

        BusinessResult<bool> CheckSupplyUsed(Guid supplyId);

        BusinessResult<bool> CheckUnitKindChanged(Lanlavik.PV.Common.Supply.Supply supply);

        BusinessResult CheckPurchaseUnitUsed(Lanlavik.PV.Common.Supply.Supply supply);

        /// <summary>
        /// This check and CompleteEntity both take a referential id besides the supply; the check
        /// returns a bool inside its result.
        /// </summary>
        BusinessResult<bool> CheckSupplyReferentialUnit(Lanlavik.PV.Common.Supply.Supply supply, Guid referentialId);

        BusinessResult CompleteEntity(Lanlavik.PV.Common.Supply.Supply supply, Guid referentialId);
    }
}
