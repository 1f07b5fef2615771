/*
 * Holds the IDs a recalculate TFI task runs with and checks them when it is built. Create runs
 * every check before returning, so a caller sees all the failures at once rather than only the
 * first. The private constructor makes Create the only way to build a payload.
 */
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ParcelActivity.Activities.RecalculateTfiTasks.Domain.ValueObjects;

/// <summary>
/// Execution context attached to a recalculate TFI task.
/// </summary>
public sealed record RecalculateTfiTaskPayload
{
    public Guid HarvestYearId { get; }
    public Guid FarmId { get; }
    public int DomainId { get; }
    public Guid UserId { get; }

    private RecalculateTfiTaskPayload(
        Guid harvestYearId,
        Guid farmId,
        int domainId,
        Guid userId)
    {
        HarvestYearId = harvestYearId;
        FarmId = farmId;
        DomainId = domainId;
        UserId = userId;
    }

    public static Result<RecalculateTfiTaskPayload> Create(
        Guid harvestYearId,
        Guid farmId,
        int domainId,
        Guid userId)
    {
        List<Error> errors = new();

        if (harvestYearId == Guid.Empty)
        {
            errors.Add(Error.Validation(
                code: "INVALID_HARVEST_YEAR_ID",
                description: "The harvest year ID cannot be an empty GUID."));
        }

        // Zero and negative values fail, so domainId 0 gives INVALID_DOMAIN_ID.
        if (domainId <= 0)
        {
            errors.Add(Error.Validation(
                code: "INVALID_DOMAIN_ID",
                description: "The domain ID must be a positive integer."));
        }

        if (userId == Guid.Empty)
        {
            errors.Add(Error.Validation(
                code: "INVALID_USER_ID",
                description: "The user ID cannot be an empty GUID."));
        }

        // With both the harvest year ID and the user ID empty, two errors come back together.
        // farmId is stored without any check.
        if (errors.Count > 0)
        {
            return errors;
        }

        return new RecalculateTfiTaskPayload(harvestYearId, farmId, domainId, userId);
    }
}
