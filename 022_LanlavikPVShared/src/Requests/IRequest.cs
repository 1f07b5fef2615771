namespace Lanlavik.PV.Shared.Requests;

/// <summary>
/// A request that <see cref="Senders.ISender"/> hands to the one
/// <see cref="Handlers.IRequestHandler{TRequest, TResponse}"/> registered for its type.
/// </summary>
/// <typeparam name="TResponse">What the handler answers.</typeparam>
public interface IRequest<out TResponse>
{
}
