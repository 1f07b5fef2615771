using System.Text.Json;

namespace Lanlavik.PV.Shared;

/// <summary>
/// Calls another PV API and gives its answer as an <see cref="ApiBusinessResult{T}"/>.
/// </summary>
public interface IApiRequest
{
    Task<ApiBusinessResult<T>> GetAsync<T>(string url, JsonSerializerOptions? jsonSerializerOptions = null);

    Task<ApiBusinessResult<T>> PostAsync<T>(string url, object? body);

    Task<ApiBusinessResult<T>> PutAsync<T>(string url, object? body);

    /// <summary>
    /// Deletes; the answer carries the id of what was deleted.
    /// </summary>
    Task<ApiBusinessResult<Guid>> DeleteAsync(string url);
}
