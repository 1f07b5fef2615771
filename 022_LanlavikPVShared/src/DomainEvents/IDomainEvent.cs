namespace Lanlavik.PV.Shared.DomainEvents;

/// <summary>
/// Something that happened in the domain, handed to every
/// <see cref="IDomainEventHandler{TEvent}"/> of its type by <see cref="IDomainEventsDispatcher"/>.
/// </summary>
public interface IDomainEvent
{
}
