/*
 * Declares persistence for recalculation tasks: it adds and updates a RecalculateTfiTask entity,
 * and reads a task's state back either by its id or by its payload.
 */
using Lanlavik.PV.ParcelActivity.Activities.RecalculateTfiTasks.Domain;
using Lanlavik.PV.ParcelActivity.Activities.RecalculateTfiTasks.Domain.States;
using Lanlavik.PV.ParcelActivity.Activities.RecalculateTfiTasks.Domain.ValueObjects;

namespace Lanlavik.PV.ParcelActivity.Activities.RecalculateTfiTasks.Abstractions;

public interface IRecalculateTfiTaskRepository
{
    Task AddRecalculateTfiTaskAsync(RecalculateTfiTask recalculateTfiTask, CancellationToken cancellationToken = default);
    Task UpdateRecalculateTfiTaskAsync(RecalculateTfiTask recalculateTfiTask, CancellationToken cancellationToken = default);
    /// <summary>
    /// Unlike the id lookup below, this one looks up by payload and also takes a lock reference
    /// time in UTC and an includeUserId flag that defaults to false.
    /// </summary>
    Task<RecalculateTfiTaskState> GetLockRecalculateTfiTaskByPayloadAsync(RecalculateTfiTaskPayload payload, DateTime lockReferenceOnUtc, bool includeUserId = false, CancellationToken cancellationToken = default);
    Task<RecalculateTfiTaskState> GetRecalculateTfiTaskByIdAsync(Guid taskId, CancellationToken cancellationToken = default);
}
