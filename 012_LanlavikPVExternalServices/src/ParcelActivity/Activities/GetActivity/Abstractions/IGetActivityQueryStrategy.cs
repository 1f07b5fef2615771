/*
 * Strategy contract for fetching a single activity. Initialize takes the query, and the strategy
 * exposes a contract id, concept and action next to its single-item result.
 */
using Lanlavik.PV.ExternalServices.ParcelActivity.Activities.GetActivityShared;
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared.Enums;

namespace Lanlavik.PV.ExternalServices.ParcelActivity.Activities.GetActivity.Abstractions;

public interface IGetActivityQueryStrategy : IStrategy<GetActivityResponse>
{
    Guid ContractId { get; }

    Concept Concept { get; }

    ActionStrategy ActionToRealize { get; }

    void Initialize(GetActivityQuery query);
}
