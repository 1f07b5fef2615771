using System.Net;
using System.Net.Http.Json;
using Microsoft.Extensions.Caching.Hybrid;
using Microsoft.Extensions.Configuration;

namespace Lanlavik.PV.ParcelActivity.Adapters;

/// <summary>
/// Reads the referential items (operations, units, supplies, thirds...) the activities point at, from the
/// Resource API at <c>Urls:Resource:Referential</c>: <c>GET {url}/{kind}/{id}</c> answers the item, 404 when unknown.
/// The cached reads keep an item found per user (when given) for the expiration asked, 5 minutes by default.
/// </summary>
internal sealed class ReferentialApiClient(IHttpClientFactory httpClientFactory, IConfiguration configuration, HybridCache cache)
{
    public const string HttpClientName = "referentialApi";

    private static readonly TimeSpan DefaultCacheExpiration = TimeSpan.FromMinutes(5);

    public async Task<T?> GetAsync<T>(string kind, string? id, CancellationToken cancellationToken)
    {
        if (string.IsNullOrEmpty(id))
        {
            return default;
        }

        var baseUrl = configuration["Urls:Resource:Referential"]
            ?? throw new InvalidOperationException("Setting Urls:Resource:Referential is missing.");
        using var response = await httpClientFactory.CreateClient(HttpClientName)
            .GetAsync($"{baseUrl.TrimEnd('/')}/{kind}/{Uri.EscapeDataString(id)}", cancellationToken);
        if (response.StatusCode == HttpStatusCode.NotFound)
        {
            return default;
        }

        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<T>(cancellationToken);
    }

    public async Task<IReadOnlyList<T>> GetManyAsync<T>(string kind, IEnumerable<string> ids, CancellationToken cancellationToken)
    {
        var items = await Task.WhenAll(ids.Distinct().Select(id => GetAsync<T>(kind, id, cancellationToken)));
        return items.Where(item => item is not null).Select(item => item!).ToList();
    }

    public async ValueTask<T?> GetCachedAsync<T>(string kind, string? id, Guid? userId, TimeSpan? cacheExpiration, CancellationToken cancellationToken)
    {
        var expiration = cacheExpiration ?? DefaultCacheExpiration;
        var key = $"referential:{kind}:{userId}:{id}";
        var item = await cache.GetOrCreateAsync(
            key,
            token => new ValueTask<T?>(GetAsync<T>(kind, id, token)),
            new HybridCacheEntryOptions { Expiration = expiration, LocalCacheExpiration = expiration },
            cancellationToken: cancellationToken);
        if (item is null)
        {
            // An unknown item is asked again next time rather than kept as unknown.
            await cache.RemoveAsync(key, cancellationToken);
        }

        return item;
    }

    public async Task<IReadOnlyList<T>> GetManyCachedAsync<T>(string kind, IEnumerable<string> ids, Guid? userId, TimeSpan? cacheExpiration, CancellationToken cancellationToken)
    {
        var items = await Task.WhenAll(ids.Distinct().Select(id => GetCachedAsync<T>(kind, id, userId, cacheExpiration, cancellationToken).AsTask()));
        return items.Where(item => item is not null).Select(item => item!).ToList();
    }
}
