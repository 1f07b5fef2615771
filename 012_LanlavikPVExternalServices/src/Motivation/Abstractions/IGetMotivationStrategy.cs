using Lanlavik.PV.ExternalServices.Motivation.GetMotivation;
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared.Enums;

namespace Lanlavik.PV.ExternalServices.Motivation.Abstractions;

/// <summary>
/// Interface for a strategy that retrieves a motivation by its ID.
/// </summary>
public interface IGetMotivationStrategy : IStrategy<GetMotivationResponse>
{
    /// <summary>
    /// Gets the contract ID.
    /// </summary>
    Guid ContractId { get; }

    /// <summary>
    /// Gets the action to realize.
    /// </summary>
    ActionStrategy ActionToRealize { get; }

    /// <summary>
    /// Initializes the strategy with the query.
    /// </summary>
    /// <param name="query">The query object.</param>
    void Initialize(GetMotivationQuery query);

    /// <summary>
    /// Gets the concept associated with this strategy.
    /// </summary>
    static Concept Concept { get; }
}
