namespace Lanlavik.PV.Shared;

/// <summary>
/// Shape of an answer with warnings whose value is not a JSON object:
/// { results, warnings } (see <see cref="PVServiceProviderController.Ok(object?, List{ErrorHandler.Warning}?)"/>).
/// </summary>
public sealed class ApiResultWrapper<T>
{
    public T? Results { get; init; }

    public List<ApiBusinessViolation> Warnings { get; init; } = [];
}
