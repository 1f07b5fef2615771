/*
 * Reacts to a created task event by running that task through the runner with the event's task id
 * and instance id. A failed result is logged with the task id and its errors, and the handler then
 * returns normally.
 */
using Lanlavik.PV.ParcelActivity.Activities.RecalculateTfiTasks.Abstractions;
using Lanlavik.PV.ParcelActivity.Activities.RecalculateTfiTasks.Domain.Events;
using Lanlavik.PV.Shared.DomainEvents;
using Lanlavik.PV.Shared.ErrorHandler;
using Microsoft.Extensions.Logging;

namespace Lanlavik.PV.ParcelActivity.Activities.RecalculateTfiTasks.DomainEventHandlers;

/// <summary>
/// Executes the RecalculateTfi task when a new task is created.
/// Errors are logged but not rethrown.
/// </summary>
internal sealed class RecalculateTfiTaskCreatedEventHandler(
    IRecalculateTfiTaskRunner            runner,
    ILogger<RecalculateTfiTaskCreatedEventHandler> logger)
    : IDomainEventHandler<RecalculateTfiTaskCreatedEvent>
{
    public async Task HandleAsync(
        RecalculateTfiTaskCreatedEvent domainEvent,
        CancellationToken              cancellationToken)
    {
        // Only errors returned inside the result are handled below; an exception thrown by the
        // runner is not caught in this method.
        var result = await runner.ExecuteAsync(
            domainEvent.TaskId,
            domainEvent.InstanceId,
            cancellationToken);

        if (result.IsError)
        {
            logger.LogError(
                "Error while executing RecalculateTfiTask. TaskId : {TaskId}, Errors: {Errors}",
                domainEvent.TaskId,
                string.Join(" | ", result.Errors.ConvertAll(e => $"{e.Code} - {e.Message}")));
        }
    }
}
