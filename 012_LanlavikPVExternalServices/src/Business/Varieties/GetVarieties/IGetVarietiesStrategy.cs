using Lanlavik.PV.ExternalServices.Strategies;

namespace Lanlavik.PV.ExternalServices.Business.Varieties.GetVarieties;

/// <summary>
/// Interface for get varieties strategy.
/// </summary>
public interface IGetVarietiesStrategy : IGetStrategy<IPaginationOffset<Variety>>
{
    /// <summary>
    /// Gets the code of the PV contract (The contract need to be imported in the start app at the initialisation).
    /// </summary>
    Guid ContractId { get; }

    /// <summary>
    /// Gets the concept for filter with consent (The concept filter need to be specified).
    /// </summary>
    Concept Concept { get; }

    /// <summary>
    /// Gets the action of the strategy.
    /// </summary>
    ActionStrategy ActionToRealize { get; }

    /// <summary>
    /// Initialize the strategy.
    /// </summary>
    /// <param name="query">The query of the strategy.</param>
    void Initialize(GetVarietiesQuery query);
}
