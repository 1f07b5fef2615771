/*
 * Immutable record of one recalculation task's identity, farm, harvest year, user, domain, status
 * and UTC timestamps; its init-only properties mean a changed state is a copy made with a
 * with-expression.
 */
using Lanlavik.PV.ParcelActivity.Activities.RecalculateTfiTasks.Domain.Enums;

namespace Lanlavik.PV.ParcelActivity.Activities.RecalculateTfiTasks.Domain.States;

public sealed record RecalculateTfiTaskState()
{
    public Guid Id { get; init; }
    public Guid HarvestYearId { get; init; }
    public Guid FarmId { get; init; }
    public DateTime CreatedOnUtc { get; init; }
    public DateTime? StartedOnUtc { get; init; }
    public DateTime? CompletedOnUtc { get; init; }
    /// <summary>
    /// Lock expiry and lock instance are both nullable, so a task can exist with no lock recorded.
    /// </summary>
    public DateTime? LockUntilOnUtc { get; init; }
    public Guid? LockInstanceId { get; init; }
    public RecalculateTfiTaskStatus Status { get; init; }
    public Guid UserId { get; init; }
    public int DomainId { get; init; }
}
