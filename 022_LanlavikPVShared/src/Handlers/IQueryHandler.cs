using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.Shared.Handlers;

/// <summary>
/// Handles a <see cref="Requests.IQuery{TResponse}"/>.
/// </summary>
public interface IQueryHandler<in TQuery, TResponse> : IRequestHandler<TQuery, Result<TResponse>>
{
}
