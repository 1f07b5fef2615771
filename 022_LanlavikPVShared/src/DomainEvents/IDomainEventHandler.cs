namespace Lanlavik.PV.Shared.DomainEvents;

/// <summary>
/// Reacts to one kind of domain event.
/// </summary>
public interface IDomainEventHandler<in TEvent> where TEvent : IDomainEvent
{
    Task HandleAsync(TEvent domainEvent, CancellationToken cancellationToken);
}
