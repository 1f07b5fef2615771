/*
 * Database row for a recalculation task, with the payload's fields flattened into columns and lock
 * fields read by the repository's lock lookup.
 */
using Lanlavik.PV.ParcelActivity.Activities.RecalculateTfiTasks.Domain.Enums;
using Lanlavik.PV.Shared.Entities;

namespace Lanlavik.PV.ParcelActivity.RecalculateTfiTasks;

internal sealed class RecalculateTfiTaskEntity : IEntity
{
    public Guid Id { get; set; }
    public Guid HarvestYearId { get; set; }
    public Guid FarmId { get; set; }
    public DateTime CreatedOnUtc { get; set; }
    public DateTime? StartedOnUtc { get; set; }
    public DateTime? CompletedOnUtc { get; set; }
    /// <summary>
    /// A null lock time never satisfies the repository's later-than filter, so such rows are
    /// treated as unlocked.
    /// </summary>
    public DateTime? LockUntilOnUtc { get; set; }
    public Guid? LockInstanceId { get; set; }
    public RecalculateTfiTaskStatus Status { get; set; }
    public Guid UserId { get; set; }
    public int DomainId { get; set; }
}
