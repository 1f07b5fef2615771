using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.Shared.Requests;

/// <summary>
/// A request that changes state and answers only success or errors.
/// </summary>
public interface ICommand : IRequest<Result>
{
}

/// <summary>
/// A request that changes state and answers a value.
/// </summary>
public interface ICommand<TResponse> : IRequest<Result<TResponse>>
{
}
