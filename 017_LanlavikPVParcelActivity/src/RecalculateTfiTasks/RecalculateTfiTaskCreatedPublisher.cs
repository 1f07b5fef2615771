/*
 * Logs and writes each recalculate-TFI-task-created event into the in-memory queue that the
 * background worker later drains. Publishing returns once the event is queued, not once it is
 * handled.
 */
using Lanlavik.PV.ParcelActivity.Activities.RecalculateTfiTasks.Abstractions;
using Lanlavik.PV.ParcelActivity.Activities.RecalculateTfiTasks.Domain.Events;
using Microsoft.Extensions.Logging;

namespace Lanlavik.PV.ParcelActivity.RecalculateTfiTasks;

internal sealed class RecalculateTfiTaskCreatedPublisher : IRecalculateTfiTaskCreatedPublisher
{
    private RecalculateTfiTaskCreatedQueue _queue;
    private ILogger<RecalculateTfiTaskCreatedPublisher> _logger;

    public RecalculateTfiTaskCreatedPublisher(RecalculateTfiTaskCreatedQueue queue,
       ILogger<RecalculateTfiTaskCreatedPublisher> logger)
    {
        _queue = queue;
        _logger = logger;
    }

    public async Task PublishAsync(RecalculateTfiTaskCreatedEvent recalculateTfiTaskCreatedEvent, CancellationToken cancellationToken)
    {
        _logger.LogInformation("Publishing {EventName}. EventId : {EventId}", nameof(RecalculateTfiTaskCreatedEvent), recalculateTfiTaskCreatedEvent.EventId);

        // When a bounded queue is full, this await waits until the worker frees a slot or the
        // token is cancelled.
        await _queue.Writer.WriteAsync(recalculateTfiTaskCreatedEvent, cancellationToken);

        _logger.LogInformation("{EventName} published. EventId : {EventId}", nameof(RecalculateTfiTaskCreatedEvent), recalculateTfiTaskCreatedEvent.EventId);
    }
}
