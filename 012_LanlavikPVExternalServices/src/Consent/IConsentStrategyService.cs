using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ExternalServices.Consent;

/// <summary>
/// Interface for ConsentStrategyService, allowing to retrieve a list of strategy
/// to fill it with consent condition.
/// </summary>
public interface IConsentStrategyService
{
    /// <summary>
    /// Gets the consent strategies asynchronous.
    /// </summary>
    /// <param name="concept">The concept.</param>
    /// <param name="actionToRealize">The action to realize.</param>
    /// <param name="paginationParameter">The pagination parameter.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>A task representing the asynchronous operation, containing paginated consent strategies.</returns>
    Task<Result<IPaginationOffset<ConsentStrategy>>> GetConsentStrategiesAsync(Concept concept, ActionStrategy actionToRealize, PaginationParameter paginationParameter, CancellationToken cancellationToken = default);
}
