using System;
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.ExternalServices.Units.GetUnit;

namespace Lanlavik.PV.ExternalServices.Units.Abstractions;

/// <summary>
/// Represents a strategy for retrieving a unit.
/// </summary>
public interface IGetUnitStrategy : IStrategy<GetUnitResponse>
{
    /// <summary>
    /// Gets the contract ID associated with the strategy.
    /// </summary>
    public Guid ContractId { get; }

    /// <summary>
    /// Gets the concept of the strategy, which is set to <see cref="Shared.Enums.Concept.Unit" />.
    /// </summary>
    public static Shared.Enums.Concept Concept => Shared.Enums.Concept.Unit;

    /// <summary>
    /// Gets the action to be realized in the strategy.
    /// </summary>
    public ActionStrategy ActionToRealize { get; }

    /// <summary>
    /// Initializes the strategy with the given query.
    /// </summary>
    /// <param name="query">The query to initialize the strategy with.</param>
    public void Initialize(GetUnitQuery query);
}
