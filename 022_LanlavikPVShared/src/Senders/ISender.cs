/*
 * The request's generic type fixes the response type the caller awaits; the cancellation token is
 * optional.
 */
using Lanlavik.PV.Shared.Requests;

namespace Lanlavik.PV.Shared.Senders;

public interface ISender
{
    Task<TResponse> SendAsync<TResponse>(IRequest<TResponse> request, CancellationToken cancellationToken = default);
}
