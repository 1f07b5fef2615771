/*
 * Declares the loading, adding, updating and deleting of active substances, plus a loader role
 * through ILoader over ActiveSubstance and ActiveSubstanceFilter; every member reports its status
 * in the BusinessResult it returns.
 */
using System;
using System.Collections.Generic;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Supply.ActiveSubstance;
using Lanlavik.Data;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Supply.ActiveSubstance
{
    /// <summary>Contract of InputActiveSubstanceService: its public methods (its loading, LoadData, is the loader's the
    /// screens hand to the loader manager).</summary>
    public interface IInputActiveSubstanceService : ILoader<Common.Supply.ActiveSubstance.ActiveSubstance, ActiveSubstanceFilter>
    {
        BusinessResult<ActiveSubstanceCollection> LoadActiveSubstances(ActiveSubstanceFilter filter);

        BusinessResult AddActiveSubstance(Common.Supply.ActiveSubstance.ActiveSubstance activeSubstance);

        BusinessResult UpdateActiveSubstance(Common.Supply.ActiveSubstance.ActiveSubstance activeSubstance);

        BusinessResult DeleteActiveSubstances(List<Guid> activeSubstanceIds);

        /// <summary>
        /// Returns one ActiveSubstance for a referential active substance id, inside a
        /// BusinessResult&lt;T&gt;.
        /// </summary>
        BusinessResult<Common.Supply.ActiveSubstance.ActiveSubstance> LoadActiveSubstanceFromReferentialActiveSubstance(Guid referentialActiveSubstanceId);

        /// <summary>
        /// Takes no input and returns a set, so each id appears at most once.
        /// </summary>
        BusinessResult<HashSet<Guid>> GetActiveSubstanceIdsToCreate();
    }
}
