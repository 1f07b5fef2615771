/*
 * Declares upkeep of other supplies on top of ILoader and IMerger over OtherSupplyEntity, an alias
 * that keeps the entity name from resolving to this namespace of the same name.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Supply.OtherSupply;
using OtherSupplyEntity = Lanlavik.PV.Common.Supply.OtherSupply.OtherSupply;

namespace Lanlavik.PV.Core.Supply.OtherSupply
{
    /// <summary>Contract of InputOtherSupplyService: its public methods.</summary>
    public interface IInputOtherSupplyService : ILoader<OtherSupplyEntity, OtherSupplyFilter>, IMerger<OtherSupplyEntity, OtherSupplyFilter>
    {
        /// <summary>
        /// isWarningTestNeeded defaults to false on both add and update, so omitting it passes
        /// false.
        /// </summary>
        BusinessResult AddOtherSupply(OtherSupplyEntity otherSupply, bool isWarningTestNeeded = false);

        BusinessResult<OtherSupplyCollection> LoadOtherSupplies(OtherSupplyFilter otherSupplyFilter);

        BusinessResult UpdateOtherSupply(OtherSupplyEntity otherSupply, OtherSupplyInfoLevels otherSupplyInfoLevel, bool isWarningTestNeeded = false);

        BusinessResult DeleteOtherSupplies(List<Guid> otherSupplyIds);
    }
}
