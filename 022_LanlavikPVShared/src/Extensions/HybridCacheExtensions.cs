/*
 * Adds HybridCache helpers for a lookup that only reads, and for GetOrCreate calls whose factory
 * runs with the caller's ExecutionContext. The factory may run away from the caller's flow, so
 * AsyncLocal values could otherwise be missing inside it. Both GetOrCreate overloads capture the
 * context before the call and restore it as the first step of the factory they pass on.
 */
using Microsoft.Extensions.Caching.Hybrid;

namespace Lanlavik.PV.Shared.Extensions;

public static class HybridCacheExtensions
{
    public static ValueTask<T?> GetAsync<T>(this HybridCache cache, string key,
        CancellationToken cancellationToken = default)
    {
        // These flags stop the call from writing to either cache layer or invoking a factory, so
        // it only reads an existing entry.
        var options = new HybridCacheEntryOptions
        {
            Flags =
                HybridCacheEntryFlags.DisableLocalCacheWrite | HybridCacheEntryFlags.DisableDistributedCacheWrite |
                HybridCacheEntryFlags.DisableUnderlyingData
        };

        return cache.GetOrCreateAsync<T?>(key,
            factory: null!, options, cancellationToken: cancellationToken);
    }

    public static ValueTask<T> GetOrCreateInExecutionContextAsync<T>(
        this HybridCache cache,
        string key,
        Func<CancellationToken, ValueTask<T>> factory,
        HybridCacheEntryOptions? options = null,
        IEnumerable<string>? tags = null,
        CancellationToken cancellationToken = default)
    {
        // Captured here, on the caller's flow, because the factory below may run on a different
        // thread or continuation.
        var context = ExecutionContext.Capture()!;
        return cache.GetOrCreateAsync(
            key,
            context,
            (ctx, token) =>
            {
                // Restoring before invoking the user factory makes the caller's AsyncLocal state
                // visible to it.
                ExecutionContext.Restore(ctx);
                return factory(token);
            },
            options,
            tags,
            cancellationToken);
    }

    public static ValueTask<T> GetOrCreateInExecutionContextAsync<T, TState>(
        this HybridCache cache,
        string key,
        TState state,
        Func<TState, CancellationToken, ValueTask<T>> factory,
        HybridCacheEntryOptions? options = null,
        IEnumerable<string>? tags = null,
        CancellationToken cancellationToken = default)
    {
        var context = ExecutionContext.Capture()!;
        // Context and caller state travel together in one value tuple through HybridCache's state
        // parameter, so the lambda needs no closure over locals.
        return cache.GetOrCreateAsync(
            key,
            (context, state),
            ((ExecutionContext context, TState state) data, CancellationToken token) =>
            {
                ExecutionContext.Restore(data.context);
                return factory(data.state, token);
            },
            options,
            tags,
            cancellationToken);
    }

}
