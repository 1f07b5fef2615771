using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.Shared.Handlers;

/// <summary>
/// Handles a <see cref="Requests.ICommand"/>.
/// </summary>
public interface ICommandHandler<in TCommand> : IRequestHandler<TCommand, Result>
{
}

/// <summary>
/// Handles a <see cref="Requests.ICommand{TResponse}"/>.
/// </summary>
public interface ICommandHandler<in TCommand, TResponse> : IRequestHandler<TCommand, Result<TResponse>>
{
}
