using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ExternalServices;

/// <summary>
/// Interface for harvest year services.
/// </summary>
public interface IHarvestYearService
{
    /// <summary>
    /// Retrieves a list of HarvestYears.
    /// </summary>
    /// <param name="harvestYearsParameters">The harvest year filtering parameters (date ranges, user ID, etc.).</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>
    /// The harvested years.
    /// </returns>
    Task<Result<List<HarvestYear>>> GetHarvestYearsAsync(HarvestYearsParameters harvestYearsParameters, CancellationToken cancellationToken);
}
