/*
 * Models a recalculate TFI task as a lease-guarded state machine. Create builds a task that is
 * Pending and already leased to the creating instance, Start moves it from Pending to Running, and
 * Complete or Fail end it and clear the lease. The lease is the pair LockUntilOnUtc and
 * LockInstanceId: while LockUntilOnUtc lies in the future, only the instance in LockInstanceId may
 * start the task. Reconstitute rebuilds a task from stored state, checking the payload again but
 * taking timestamps, lease and status as stored. State changes report refusal through a Result
 * rather than an exception.
 */
using Lanlavik.PV.ParcelActivity.Activities.RecalculateTfiTasks.Domain.Enums;
using Lanlavik.PV.ParcelActivity.Activities.RecalculateTfiTasks.Domain.Events;
using Lanlavik.PV.ParcelActivity.Activities.RecalculateTfiTasks.Domain.States;
using Lanlavik.PV.ParcelActivity.Activities.RecalculateTfiTasks.Domain.ValueObjects;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ParcelActivity.Activities.RecalculateTfiTasks.Domain;

public sealed record RecalculateTfiTask
{
    /// <summary>
    /// Used by Create and Start when no lockDuration is given; a task created at 10:00 UTC stays
    /// leased until 10:15.
    /// </summary>
    internal static readonly TimeSpan DefaultLockDuration = TimeSpan.FromMinutes(15);

    public Guid Id { get; }
    public RecalculateTfiTaskPayload Payload { get; }
    public DateTime CreatedOnUtc { get; private set; }
    public DateTime? StartedOnUtc { get; private set; }
    public DateTime? CompletedOnUtc { get; private set; }
    public DateTime? LockUntilOnUtc { get; private set; }
    public Guid? LockInstanceId { get; private set; }
    public RecalculateTfiTaskStatus Status { get; private set; }

    private RecalculateTfiTask(
        Guid id,
        RecalculateTfiTaskPayload payload,
        DateTime createdOnUtc,
        DateTime? startedOnUtc,
        DateTime? completedOnUtc,
        DateTime? lockUntilOnUtc,
        Guid? lockInstanceId,
        RecalculateTfiTaskStatus status)
    {
        Id = id;
        Payload = payload;
        CreatedOnUtc = createdOnUtc;
        StartedOnUtc = startedOnUtc;
        CompletedOnUtc = completedOnUtc;
        LockUntilOnUtc = lockUntilOnUtc;
        LockInstanceId = lockInstanceId;
        Status = status;
    }

    /// <summary>
    /// Determines if the lease on this task has not yet expired.
    /// </summary>
    public bool IsLocked() => LockUntilOnUtc.HasValue && LockUntilOnUtc.Value > DateTime.UtcNow;

    /// <summary>
    /// True only while Pending, and then only if the lease has lapsed, was never set, or belongs to
    /// the caller. A task created by instance A can be started by A at once, but by B only after
    /// the lease runs out.
    /// </summary>
    public bool IsStartable(Guid lockInstanceId) =>
        Status == RecalculateTfiTaskStatus.Pending &&
        (!IsLocked() || LockInstanceId == lockInstanceId);

    public Result Start(
        Guid lockInstanceId,
        TimeSpan? lockDuration = null)
    {
        if (!IsStartable(lockInstanceId))
        {
            return Error.Business(
                code: "RECALCULATE_IFT_TASK_NOT_STARTABLE",
                description: "The task can be started only if it is in the Pending status.");
        }

        // Start renews LockUntilOnUtc from the current time; LockInstanceId is left as it was.
        Status = RecalculateTfiTaskStatus.Running;
        StartedOnUtc = DateTime.UtcNow;
        LockUntilOnUtc = DateTime.UtcNow.Add(lockDuration ?? DefaultLockDuration);

        return Result.Success();
    }

    public Result Complete()
    {
        // A Pending or already finished task gets a business error here and is not changed.
        if (Status != RecalculateTfiTaskStatus.Running)
        {
            return Error.Business(
                code: "RECALCULATE_IFT_TASK_NOT_COMPLETABLE",
                description: "The task can be completed only if it is in the Running status.");
        }

        Status = RecalculateTfiTaskStatus.Completed;
        CompletedOnUtc = DateTime.UtcNow;
        // Clearing both lease fields makes IsLocked false for the finished task.
        LockUntilOnUtc = null;
        LockInstanceId = null;

        return Result.Success();
    }

    public Result Fail()
    {
        // Fail sets Failed from any status and returns success in every case, clearing the lease
        // the same way Complete does.
        Status = RecalculateTfiTaskStatus.Failed;
        CompletedOnUtc = DateTime.UtcNow;
        LockUntilOnUtc = null;
        LockInstanceId = null;

        return Result.Success();
    }

    public static RecalculateTfiTask Create(
        RecalculateTfiTaskPayload payload,
        Guid lockInstanceId,
        TimeSpan? lockDuration = null)
    {
        // The new task is leased to lockInstanceId from the start, so that instance passes
        // IsStartable at once while others are refused until the lease expires.
        return new RecalculateTfiTask(
            id: Guid.NewGuid(),
            payload: payload,
            createdOnUtc: DateTime.UtcNow,
            startedOnUtc: null,
            completedOnUtc: null,
            lockUntilOnUtc: DateTime.UtcNow.Add(lockDuration ?? DefaultLockDuration),
            lockInstanceId: lockInstanceId,
            status: RecalculateTfiTaskStatus.Pending);
    }

    internal static Result<RecalculateTfiTask> Reconstitute(RecalculateTfiTaskState state)
    {
        List<Error> errors = new();

        // The payload is checked again on load, so a stored row with DomainId 0 fails to load with
        // INVALID_DOMAIN_ID.
        Result<RecalculateTfiTaskPayload> payloadResult = RecalculateTfiTaskPayload.Create(
            state.HarvestYearId,
            state.FarmId,
            state.DomainId,
            state.UserId);

        if (payloadResult.IsError)
        {
            errors.AddRange(payloadResult.Errors);
        }

        if (errors.Count > 0)
        {
            // The error list converts to a failed Result, and no task is built.
            return errors;
        }

        return new RecalculateTfiTask(
            id: state.Id,
            payload: payloadResult.Value,
            createdOnUtc: state.CreatedOnUtc,
            startedOnUtc: state.StartedOnUtc,
            completedOnUtc: state.CompletedOnUtc,
            lockUntilOnUtc: state.LockUntilOnUtc,
            lockInstanceId: state.LockInstanceId,
            status: state.Status);
    }
}
