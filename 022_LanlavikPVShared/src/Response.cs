using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.Shared;

/// <summary>
/// Body { results, warnings } of an answer that carries warnings beside its value.
/// </summary>
public sealed class Response<T>
{
    public T Results { get; init; } = default!;

    public List<Warning> Warnings { get; init; } = [];

    /// <summary>
    /// Joins a value and its warnings (none when null) into one body.
    /// </summary>
    public static Response<T> Fusion(T results, List<Warning>? warnings)
        => new() { Results = results, Warnings = warnings ?? [] };
}
