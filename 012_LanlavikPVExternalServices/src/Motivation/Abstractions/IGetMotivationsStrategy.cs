using Lanlavik.PV.ExternalServices.Motivation.GetMotivations;
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared.Enums;

namespace Lanlavik.PV.ExternalServices.Motivation.Abstractions;

/// <summary>
/// Interface for a strategy that retrieves motivations.
/// </summary>
public interface IGetMotivationsStrategy: IGetStrategy<List<GetMotivationResponse>>
{
    /// <summary>
    /// Gets the contract ID.
    /// </summary>
    public Guid ContractId { get; }

    /// <summary>
    /// Gets the action to realize.
    /// </summary>
    ActionStrategy ActionToRealize { get; }

    /// <summary>
    /// Initializes the strategy with the query.
    /// </summary>
    /// <param name="query">The query object.</param>
    void Initialize(GetMotivationsQuery query);

    /// <summary>
    /// Gets the concept associated with this strategy.
    /// </summary>
    static Concept Concept { get; }
}
