/*
 * Strategy contract for fetching one page of activities. Initialize takes the list query, and the
 * strategy exposes the contract id, concept and action it carries.
 */
using Lanlavik.PV.ExternalServices.ParcelActivity.Activities.GetActivityShared;
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared.Enums;
using Lanlavik.PV.Shared.Pagination;

namespace Lanlavik.PV.ExternalServices.ParcelActivity.Activities.GetActivities.Abstractions;

public interface IGetActivitiesQueryStrategy : IGetStrategy<IPaginationOffset<GetActivityResponse>>
{
    Guid ContractId { get; }

    Concept Concept { get; }

    ActionStrategy ActionToRealize { get; }

    void Initialize(GetActivitiesQuery query);
}
