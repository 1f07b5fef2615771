using System;
using System.Collections.Generic;
using Lanlavik.Data;

namespace Lanlavik.PV.Engine.Economic
{
    /// <summary>Recomputes and stores the margins and supply prices of farms for a harvest year (EconomicSAVService).</summary>
    public interface IEconomicSAVService
    {
        BusinessResult ComputeEconomicValues(List<Guid> farmIds, Guid harvestYearId);

        BusinessResult ComputeSuppliesPrices(List<Guid> farmIds, Guid harvestYearId);
    }
}
