/*
 * Resolves resource ids to texts through the referential's "translations" resource, singly or in
 * batch, with or without the client's cached calls. Single lookups hand back the text as it is, so
 * an unknown id or a null text yields null at runtime despite the non-nullable return type. Batch
 * lookups go through ToDictionary, which keeps only the entries that carry a text.
 */
namespace Lanlavik.PV.ParcelActivity.Adapters;

/// <summary>
/// Texts of resource ids (<c>{"resourceId": "...", "text": "..."}</c> in the referential; null when unknown).
/// </summary>
internal sealed class TranslationAdapter(ReferentialApiClient client) : ITranslationAdapter
{
    private sealed record Translation(string ResourceId, string? Text);

    public async Task<string> GetTranslationAsync(string resourceId, CancellationToken cancellationToken = default)
        => (await client.GetAsync<Translation>("translations", resourceId, cancellationToken))?.Text!;

    public async ValueTask<string> GetTranslationCachedAsync(string resourceId, Guid userId, TimeSpan? cacheExpiration = null, CancellationToken cancellationToken = default)
        => (await client.GetCachedAsync<Translation>("translations", resourceId, userId, cacheExpiration, cancellationToken))?.Text!;

    public async Task<IReadOnlyDictionary<string, string>> GetTranslationsAsync(IReadOnlySet<string> resourceIds, CancellationToken cancellationToken = default)
        => ToDictionary(await client.GetManyAsync<Translation>("translations", resourceIds, cancellationToken));

    public async Task<IReadOnlyDictionary<string, string>> GetTranslationsCachedAsync(IReadOnlySet<string> resourceIds, Guid userId, TimeSpan? cacheExpiration = null, CancellationToken cancellationToken = default)
        => ToDictionary(await client.GetManyCachedAsync<Translation>("translations", resourceIds, userId, cacheExpiration, cancellationToken));

    /// <summary>
    /// Example: entries (a, "Yes") and (b, null) give { a: "Yes" }. Two entries with the same
    /// ResourceId would make the LINQ ToDictionary throw.
    /// </summary>
    private static Dictionary<string, string> ToDictionary(IEnumerable<Translation> translations)
        => translations.Where(t => t.Text is not null).ToDictionary(t => t.ResourceId, t => t.Text!);
}
