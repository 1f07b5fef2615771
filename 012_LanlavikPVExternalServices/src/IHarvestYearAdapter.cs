using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ExternalServices;

/// <summary>
/// Interface for harvestYear adapter methods.
/// </summary>
public interface IHarvestYearAdapter
{
    /// <summary>
    /// Retrieves a list of HarvestYears.
    /// </summary>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>
    /// The harvested years.
    /// </returns>
    Task<Result<List<HarvestYear>>> GetHarvestYearsAsync(CancellationToken cancellationToken);
}
