/*
 * Mobility service that returns farm group baskets by delegating directly to FarmBasketDalService.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.Mobility.SmartSync;
using Lanlavik.PV.Common;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.Third.Farm;

namespace Lanlavik.PV.Core.Mobility;

/// <summary>
///     Classe de gestion de Synchro Mobility<br />
///     @Version:2.8.0.0
/// </summary>
public class WizardOrganismMobilityService : ServiceBase, IWizardOrganismMobilityService
{
    /// <summary>
    /// The id set is passed through unchanged; data and errors come back in the DAL's
    /// BusinessResult.
    /// </summary>
    public BusinessResult<List<FarmGroupBasket>> LoadData(HashSet<Guid> farmGroupIds)
    {
        return FarmBasketDalService.LoadData(farmGroupIds);
    }
}
