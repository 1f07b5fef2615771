namespace Lanlavik.PV.Shared.DomainEvents;

/// <summary>
/// Hands domain events to their handlers.
/// </summary>
public interface IDomainEventsDispatcher
{
    /// <summary>
    /// Calls, one after the other, every handler registered for the run-time type of each event.
    /// </summary>
    Task DispatchAsync(IEnumerable<IDomainEvent> domainEvents, CancellationToken cancellationToken);
}
