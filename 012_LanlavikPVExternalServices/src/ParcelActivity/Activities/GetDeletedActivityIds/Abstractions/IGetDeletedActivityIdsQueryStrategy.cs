/*
 * Strategy contract whose result is a set of deleted activity ids, so the set holds no duplicates.
 * Initialize takes the query, and the strategy exposes a contract id, concept and action.
 */
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared.Enums;

namespace Lanlavik.PV.ExternalServices.ParcelActivity.Activities.GetDeletedActivityIds.Abstractions;

public interface IGetDeletedActivityIdsQueryStrategy : IStrategy<IReadOnlySet<Guid>>
{
    Guid ContractId { get; }

    Concept Concept { get; }

    ActionStrategy ActionToRealize { get; }

    void Initialize(GetDeletedActivityIdsQuery query);
}
