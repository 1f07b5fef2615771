using Lanlavik.PV.ExternalServices.Crops.GetCrop;
using Lanlavik.PV.ExternalServices.Strategies;

namespace Lanlavik.PV.ExternalServices.Crops.Abstractions;

/// <summary>
/// Strategy to get a crop (filtered by consent).
/// </summary>
public interface IGetCropStrategy : IStrategy<GetCropResponse>
{
    /// <summary>
    /// Gets the contract code of the PV contract (The contract must be imported in the start app at the initialization).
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
    /// Initialize the retrieve crop strategy with contractCode query param.
    /// </summary>
    /// <param name="query">The query of the strategy.</param>
    void Initialize(GetCropQuery query);
}
