using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ExternalServices.ConsentTool;

/// <summary>
/// Represents a generic consent tool that interacts with adapters to perform an operation.
/// </summary>
/// <typeparam name="TEntity">The type of the entity to retrieve.</typeparam>
public interface IConsentTool<TEntity>
{
    /// <summary>
    /// Applies the consent strategy and executes the provided function to retrieve the required data.
    /// </summary>
    /// <returns>A task representing the asynchronous operation, containing the paginated list of entities.</returns>
    Task<Result<TEntity>> ExecuteAsync(ConsentToolsQueryParameters parameters, IStrategy<TEntity> strategy, CancellationToken cancellationToken);
}
