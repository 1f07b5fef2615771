using Microsoft.Extensions.DependencyInjection;

namespace Lanlavik.PV.Shared.DomainEvents;

/// <summary>
/// Resolves the handlers of each event in a scope of its own, so a singleton (a background worker)
/// can dispatch to scoped handlers; the scope ends when the event's handlers are done.
/// </summary>
internal sealed class DomainEventsDispatcher(IServiceScopeFactory serviceScopeFactory) : IDomainEventsDispatcher
{
    public async Task DispatchAsync(IEnumerable<IDomainEvent> domainEvents, CancellationToken cancellationToken)
    {
        foreach (var domainEvent in domainEvents)
        {
            await using var scope = serviceScopeFactory.CreateAsyncScope();
            var handlerType = typeof(IDomainEventHandler<>).MakeGenericType(domainEvent.GetType());
            var handle = handlerType.GetMethod(nameof(IDomainEventHandler<IDomainEvent>.HandleAsync))!;

            foreach (var handler in scope.ServiceProvider.GetServices(handlerType))
            {
                await (Task)handle.Invoke(handler, [domainEvent, cancellationToken])!;
            }
        }
    }
}
