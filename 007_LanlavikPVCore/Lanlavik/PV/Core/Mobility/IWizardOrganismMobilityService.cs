/*
 * Declares one call that takes a set of farm group ids and returns their FarmGroupBasket list
 * wrapped in a BusinessResult.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.Third.Farm;

namespace Lanlavik.PV.Core.Mobility
{
    /// <summary>
    /// Contrat du service WizardOrganismMobilityService
    /// </summary>
    public interface IWizardOrganismMobilityService
    {
        BusinessResult<List<FarmGroupBasket>> LoadData(HashSet<Guid> farmGroupIds);
    }
}
