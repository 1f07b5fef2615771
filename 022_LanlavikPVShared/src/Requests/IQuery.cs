using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.Shared.Requests;

/// <summary>
/// A read request answered by a <see cref="Handlers.IQueryHandler{TQuery, TResponse}"/> with a
/// <see cref="Result{TValue}"/>.
/// </summary>
public interface IQuery<TResponse> : IRequest<Result<TResponse>>
{
}
