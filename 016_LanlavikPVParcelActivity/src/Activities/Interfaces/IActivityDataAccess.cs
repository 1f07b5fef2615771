/*
 * Declares synchronous reads of activities: a filtered, paginated list wrapped in a Result,
 * existence checks, a load by id, the ids deleted since a date and a lookup of a target id by
 * code.
 */
using Lanlavik.PV.ParcelActivity.Activities.BusinessEntities;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ParcelActivity.Activities.Interfaces;

/// <summary>
/// Reads of activities through the legacy SQL readers.
/// </summary>
public interface IActivityDataAccess
{
    /// <summary>
    /// Field ids, harvest year, operation kinds and date may be null, but farm ids and status must
    /// be given.
    /// </summary>
    Result<ActivityResult> LoadActivities(List<Guid>? fieldIds, List<Guid> farmIds, int? harvestYear, List<int>? operationKindIds, int status, DateTime? fromDate, PaginationManager<Activity> paginationManager);

    bool Exist(Guid activityId);

    Activity GetById(Guid activityId);

    List<Guid> GetDeletedItemIds(DateTime? fromDateTime);

    Guid GetTargetIdFromTargetCode(string targetCode);

    bool DoTreatmentKindIdExist(Guid treatmentKindId);
}
