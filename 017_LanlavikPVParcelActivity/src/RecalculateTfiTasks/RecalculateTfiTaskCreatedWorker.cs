/*
 * Runs as a hosted background service that drains the queue filled by the publisher and passes
 * events one at a time to the domain events dispatcher. A failure on one event is logged and
 * skipped, so the loop keeps reading. Only host shutdown, through the stopping token, ends the
 * loop. Start and stop only add logging around the base lifecycle.
 */
using Lanlavik.PV.Shared.DomainEvents;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Lanlavik.PV.ParcelActivity.RecalculateTfiTasks;

internal sealed class RecalculateTfiTaskCreatedWorker : BackgroundService
{
    private ILogger<RecalculateTfiTaskCreatedWorker> _logger;
    private IDomainEventsDispatcher _dispatcher;
    private RecalculateTfiTaskCreatedQueue _queue;

    public RecalculateTfiTaskCreatedWorker(ILogger<RecalculateTfiTaskCreatedWorker> logger,
        IDomainEventsDispatcher dispatcher,
        RecalculateTfiTaskCreatedQueue queue)
    {
        _logger = logger;
        _dispatcher = dispatcher;
        _queue = queue;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        // The loop waits here while the queue is empty. Once the stopping token is cancelled, the
        // read throws out of ExecuteAsync, outside the try below.
        await foreach (var taskCreatedEvent in _queue.Reader.ReadAllAsync(stoppingToken))
        {
            var eventName = taskCreatedEvent.GetType().FullName;
            try
            {
                _logger.LogInformation("{EventName} execution started. EventId: {EventId}", eventName, taskCreatedEvent.EventId);

                // Each event is dispatched alone, in a one-element array.
                await _dispatcher.DispatchAsync(new[] { taskCreatedEvent }, stoppingToken);

                _logger.LogInformation("{EventName} completed sucessfully. EventId: {EventId}", eventName, taskCreatedEvent.EventId);

            }
            catch (OperationCanceledException ex)
            {
                _logger.LogWarning(ex, "{EventName} was canceled. EventId: {EventId}", eventName, taskCreatedEvent.EventId);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "{EventName} failed. EventId: {EventId}", eventName, taskCreatedEvent.EventId);
            }
        }
    }

    public override async Task StartAsync(CancellationToken cancellationToken)
    {
        _logger.LogInformation("{WorkerName} worker starting requested.", nameof(RecalculateTfiTaskCreatedWorker));
        // The base returns once ExecuteAsync reaches its first await, so "started" is logged while
        // the loop is already waiting for events.
        await base.StartAsync(cancellationToken);
        _logger.LogInformation("{WorkerName} worker started.", nameof(RecalculateTfiTaskCreatedWorker));
    }

    public override async Task StopAsync(CancellationToken cancellationToken)
    {
        _logger.LogInformation("{WorkerName} worker stopping requested.", nameof(RecalculateTfiTaskCreatedWorker));
        // The base cancels the stopping token, then waits for ExecuteAsync to end or for this
        // token to be cancelled.
        await base.StopAsync(cancellationToken);
        _logger.LogInformation("{WorkerName} worker stopped.", nameof(RecalculateTfiTaskCreatedWorker));
    }
}
