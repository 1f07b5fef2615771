using System.Globalization;
using System.Linq.Expressions;
using System.Reflection;
using Lanlavik.PV.Shared.Exceptions;
using Lanlavik.PV.Shared.Pagination;
using Microsoft.EntityFrameworkCore;

namespace Lanlavik.PV.Shared.Extensions;

/// <summary>
/// Sort and page an <see cref="IQueryable{T}"/> in the store, with the sort text of
/// <see cref="PaginationAndSortExtensions.OrderByString{T}"/> ("Name" or "Name.asc,Date.desc").
/// </summary>
public static class QueryablePaginationAndSortExtensions
{
    /// <summary>
    /// Sorts by each field of <paramref name="sort"/> in turn, the key of each field given by
    /// <paramref name="getSortProperty"/>. Null or blank sort text leaves the query as it is.
    /// </summary>
    /// <exception cref="ArgumentException">A direction other than asc or desc.</exception>
    public static IQueryable<T> OrderByMultiple<T>(
        this IQueryable<T> query,
        string? sort,
        Func<string?, Expression<Func<T, object>>> getSortProperty)
    {
        if (string.IsNullOrWhiteSpace(sort))
            return query;

        IOrderedQueryable<T>? ordered = null;
        foreach (var (field, descending) in ParseSort(sort))
        {
            var key = getSortProperty(field);
            ordered = ordered is null
                ? (descending ? query.OrderByDescending(key) : query.OrderBy(key))
                : (descending ? ordered.ThenByDescending(key) : ordered.ThenBy(key));
        }

        return ordered ?? query;
    }

    /// <summary>
    /// Sorts by the public properties of <typeparamref name="T"/> named in <paramref name="sort"/>
    /// (names matched ignoring case).
    /// </summary>
    /// <exception cref="UnsupportedSortFieldException">A name that is no property of T.</exception>
    public static IQueryable<T> OrderByMultiple<T>(this IQueryable<T> query, string? sort)
        => query.OrderByMultiple(sort, field =>
        {
            var property = typeof(T).GetProperty(field!, BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Public)
                ?? throw new UnsupportedSortFieldException(field!);
            var parameter = Expression.Parameter(typeof(T), "e");
            var body = Expression.Convert(Expression.Property(parameter, property), typeof(object));
            return Expression.Lambda<Func<T, object>>(body, parameter);
        });

    /// <summary>
    /// Counts the matches, then reads one page of them. Page below 1 reads page 1; a limit of 0 or
    /// less reads 50, as the in-memory <see cref="PaginationAndSortExtensions.ToOffsetPageAsync{T}"/>.
    /// </summary>
    public static async Task<IPaginationOffset<T>> ToOffsetPageAsync<T>(
        this IQueryable<T> query, int pageNumber, int pageSize, CancellationToken cancellationToken)
    {
        if (pageNumber <= 0) pageNumber = 1;
        if (pageSize <= 0) pageSize = 50;

        var total = await query.CountAsync(cancellationToken);
        var items = await query.Skip(pageSize * (pageNumber - 1)).Take(pageSize).ToListAsync(cancellationToken);
        return PaginationOffset<T>.Create(items.AsReadOnly(), total, pageSize, pageNumber);
    }

    private static IEnumerable<(string Field, bool Descending)> ParseSort(string sort)
    {
        foreach (var part in sort.Split(',', StringSplitOptions.RemoveEmptyEntries))
        {
            var tokens = part.Split('.');
            var field = tokens[0].Trim();
            if (field.Length == 0)
                continue;

            var direction = tokens.Length > 1 && !string.IsNullOrWhiteSpace(tokens[1])
                ? tokens[1].Trim().ToLower(CultureInfo.InvariantCulture)
                : "asc";
            if (direction != "asc" && direction != "desc")
                throw new ArgumentException($"Invalid sort direction '{direction}' for property '{field}'. Use 'asc' or 'desc'.");

            yield return (field, direction == "desc");
        }
    }
}
