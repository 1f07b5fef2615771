/*
 * Dispatches an IRequest<TResponse> to the IRequestHandler registered in dependency injection for
 * its runtime request type. The closed handler interface and wrapper types are built by reflection
 * once per request type and kept in static dictionaries shared by all Sender instances. A handler
 * is resolved and a wrapper instance created on every call. The generic wrapper casts the request
 * back to its concrete type, so the handler is invoked through its typed interface rather than
 * through reflection.
 */
using System.Collections.Concurrent;
using Lanlavik.PV.Shared.Handlers;
using Lanlavik.PV.Shared.Requests;
using Microsoft.Extensions.DependencyInjection;

namespace Lanlavik.PV.Shared.Senders;

/// <summary>
///     Default sender implementation.
/// </summary>
internal sealed class Sender : ISender
{
    private static readonly ConcurrentDictionary<Type, Type> HandlerTypeDictionary = new();
    private static readonly ConcurrentDictionary<Type, Type> WrapperTypeDictionary = new();
    private readonly IServiceProvider serviceProvider;
    /// <summary>
    ///     Default constructor.
    /// </summary>
    /// <param name="serviceProvider">The service provider to use to create the handlers.</param>
    public Sender(IServiceProvider serviceProvider) => this.serviceProvider = serviceProvider;

    /// <inheritdoc />
    public Task<TResponse> SendAsync<TResponse>(IRequest<TResponse> request,
        CancellationToken cancellationToken = default)
    {
        var requestType = request.GetType();
        var responseType = typeof(TResponse);

        // The runtime type is used, not the static type, so a subclass request resolves its own
        // handler registration.
        var handlerType = HandlerTypeDictionary.GetOrAdd(requestType, rt =>
            typeof(IRequestHandler<,>).MakeGenericType(rt, responseType));

        // Throws if no handler is registered for this request/response pair.
        var handler = serviceProvider.GetRequiredService(handlerType);

        return HandlerWrapper<TResponse>.Create(handler, requestType).HandleAsync(request, cancellationToken);
    }


    private abstract class HandlerWrapper<TResponse>
    {
        public abstract Task<TResponse> HandleAsync(IRequest<TResponse> request,
            CancellationToken cancellationToken = default);

        public static HandlerWrapper<TResponse> Create(object handler, Type requestType)
        {
            var responseType = typeof(TResponse);
            var wrapperType = WrapperTypeDictionary.GetOrAdd(requestType, rt =>
                typeof(HandlerWrapper<,>).MakeGenericType(rt, responseType));
            // The wrapper type is cached, but a new wrapper instance is created per send, holding
            // the handler just resolved.
            return (HandlerWrapper<TResponse>)Activator.CreateInstance(wrapperType, handler)!;
        }
    }


    /// <summary>
    /// Closing over TRequest lets HandleAsync call the typed handler directly; the cast cannot fail
    /// because the wrapper was built from the request's own runtime type.
    /// </summary>
    private sealed class HandlerWrapper<TRequest, TResponse> : HandlerWrapper<TResponse> where TRequest : IRequest<TResponse>
    {
        private readonly IRequestHandler<TRequest, TResponse> _handler;

        public HandlerWrapper(object handler)
        {
            _handler = (IRequestHandler<TRequest, TResponse>)handler;
        }

        public override Task<TResponse> HandleAsync(IRequest<TResponse> request,
            CancellationToken cancellationToken = default)
        {
            return _handler.HandleAsync((TRequest)request, cancellationToken);
        }
    }
}
