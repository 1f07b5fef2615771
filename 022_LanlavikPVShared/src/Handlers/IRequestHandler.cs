namespace Lanlavik.PV.Shared.Handlers;

/// <summary>
/// Handles one request type; found by <see cref="ServiceCollectionExtensions.AddRequestHandlersFromAssembly"/>
/// and called by <see cref="Senders.ISender"/>. TRequest is not bound to
/// <see cref="Requests.IRequest{TResponse}"/> so that handlers of plain records register too.
/// </summary>
public interface IRequestHandler<in TRequest, TResponse>
{
    Task<TResponse> HandleAsync(TRequest request, CancellationToken cancellationToken = default);
}
