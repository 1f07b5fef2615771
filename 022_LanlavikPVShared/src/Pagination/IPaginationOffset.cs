using System.Text.Json.Serialization;

namespace Lanlavik.PV.Shared.Pagination;

/// <summary>
/// Interface de base pour la pagination offset (sans logique de pagination)
/// Sert de contrat pour les classes de résultats paginés
/// </summary>
/// <typeparam name="T"></typeparam>
public interface IPaginationOffset<out T>
{
    /// <summary>
    /// nombre total de résultats
    /// </summary>
    int Total { get; }

    /// <summary>
    /// nombre maximum de résultats attendus dans le résultat de la requete
    /// </summary>
    int Limit { get; }

    /// <summary>
    /// Page Sélectionnée
    /// </summary>
    int Page { get; }

    /// <summary>
    /// resultats
    /// </summary>
    public IReadOnlyCollection<T> Results { get; }

    /// <summary>
    /// calcule le nombre de pages total dans le résultat
    /// </summary>
    [JsonIgnore]
    public int TotalPagesCount => Limit == 0
        ? 0
        : (int)Math.Ceiling(Total / (double)Limit);


    /// <summary>
    /// Transforms the source type T to the new type TOut that T is mappable to.
    /// </summary>
    /// <typeparam name="TOut">The result type</typeparam>
    /// <param name="businessToDTOConverter">A function to convert T to TOut</param>
    /// <returns>A paginated set of the new type.</returns>
    public IPaginationOffset<TOut> Map<TOut>(Func<T, TOut> businessToDTOConverter) where TOut : class
    {
        // Results are copied into a new list, so the mapped page never depends on the source
        // enumerable being re-enumerated; Total, Limit and Page carry over unchanged.
        return new PaginationOffset<TOut>
        {
            Results = new List<TOut>(this.Results.Select(businessToDTOConverter)),
            Total = Total,
            Limit = Limit,
            Page = Page
        };
    }

    /// <summary>
    /// Same as Map: the converter runs once per item, in source order, and the result is
    /// materialized into a list.
    /// </summary>
    public IPaginationOffset<TOut> MapSelect<TOut>(Func<T, TOut> convert) where TOut : class
        => new PaginationOffset<TOut>
        {
            Results = Results.Select(convert).ToList(),
            Total = Total,
            Limit = Limit,
            Page = Page
        };

    /// <summary>
    /// All conversions are started before any is awaited, so they may run concurrently; use
    /// MapSelectSequentialAsync when the converter shares state that cannot be used in parallel.
    /// </summary>
    public async Task<IPaginationOffset<TOut>> MapSelectAsync<TOut>(Func<T, Task<TOut>> convert) where TOut : class
        => new PaginationOffset<TOut>
        {
            // Task.WhenAll keeps the source order in its result array, whatever order the tasks
            // finish in.
            Results = await Task.WhenAll(Results.Select(convert)),
            Total = Total,
            Limit = Limit,
            Page = Page
        };


    /// <summary>
    /// Each conversion is awaited before the next one starts, so at most one runs at a time and
    /// results keep source order.
    /// </summary>
    public async Task<IPaginationOffset<TOut>> MapSelectSequentialAsync<TOut>(Func<T, Task<TOut>> convert) where TOut : class
    {
        var mapped = new List<TOut>();
        foreach (T item in Results)
        {
            // ConfigureAwait(false) resumes off the caller's synchronization context between
            // items.
            mapped.Add(await convert(item).ConfigureAwait(false));
        }

        return new PaginationOffset<TOut>
        {
            Results = mapped.ToArray(),
            Total = Total,
            Limit = Limit,
            Page = Page
        };
    }
}
