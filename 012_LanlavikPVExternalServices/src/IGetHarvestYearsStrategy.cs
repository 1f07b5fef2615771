using Lanlavik.PV.ExternalServices.Strategies;

namespace Lanlavik.PV.ExternalServices;

/// <summary>
/// Defines a strategy for retrieving harvest years.
/// </summary>
public interface IGetHarvestYearsStrategy : IGetStrategy<List<HarvestYear>>
{
    /// <summary>
    /// Initializes the service with harvest year search parameters.
    /// </summary>
    /// <param name="harvestYearParameters">The search criteria (date ranges and user ID).</param>
    void Initialize(HarvestYearsParameters harvestYearParameters);
}
