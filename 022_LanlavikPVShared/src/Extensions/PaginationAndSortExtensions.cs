/*
 * Turns request paging and sort parameters into bounded values and applies them to in-memory
 * sequences. Page and limit are clamped before being handed on as a PaginationParameter.
 * ToOffsetPageAsync counts and slices an IEnumerable into an IPaginationOffset. OrderByString and
 * OrderBySortDescriptors build an OrderBy/ThenBy chain by reading public properties through
 * reflection, matched case-insensitively. The two sort methods treat unknown properties
 * differently: the string form throws, while the descriptor form skips them.
 */
using System.Globalization;
using System.Linq.Expressions;
using System.Reflection;
using Lanlavik.Data;
using Lanlavik.PV.Shared.Exceptions;
using Lanlavik.PV.Shared.Pagination;
using Lanlavik.PV.Shared.Requests;
using Lanlavik.PV.Shared.Specifications;

namespace Lanlavik.PV.Shared.Extensions;

/// <summary>
/// Extensions pour appliquer pagination et tri en fonction des parametres de  requete
/// </summary>
public static class PaginationAndSortExtensions
{
    // Default pagination values
    private const int DefaultPage = 1;
    /// <summary>
    /// Used when a request asks for zero or a negative limit.
    /// </summary>
    private const int DefaultLimit = 50;
    /// <summary>
    /// Upper cap on requested limits; requests above it are cut down rather than rejected.
    /// </summary>
    private const int MaxLimit = 200;

    public static (int Page, int Limit) GetBoundedPagination<T>(
        this T request,
        int defaultPage = DefaultPage,
        int defaultLimit = DefaultLimit,
        int maxLimit = MaxLimit)
        where T : IPaginationRequest
    {
        // Limit 0 gives 50, limit 500 gives 200 and limit 30 stays 30, with the default arguments.
        var limit = request.Limit <= 0 ? defaultLimit : Math.Min(request.Limit, maxLimit);
        // Page 0 or a negative page falls back to 1; there is no upper bound because the page
        // count is unknown here.
        var page = request.Page < 1 ? defaultPage : request.Page;

        return (page, limit);
    }

    public static PaginationParameter ToPaginationParameter<T>(
        this T request)
        where T : IPaginationRequest, ISortRequest
    {
        var (page, limit) = request.GetBoundedPagination();

        // The sort string is passed through unvalidated; only page and limit are bounded.
        return new PaginationParameter(page, limit, request.Sort);
    }

    /// <summary>
    /// Transforme un IEnumerable en IPaginationOffset en calculant le nombre total d'éléments, puis page le résultat
    /// </summary>
    /// <param name="query"></param>
    /// <param name="pageNumber">Numéro de la page demandée</param>
    /// <param name="pageSize">Taille de la page demandée</param>
    /// <returns></returns>
    public static IPaginationOffset<T> ToOffsetPageAsync<T>(
        this IEnumerable<T> query, int pageNumber, int pageSize) where T : class
    {
        // Unlike GetBoundedPagination, only non-positive values are corrected here and pageSize
        // has no maximum.
        if (pageNumber <= 0) pageNumber = 1;
        if (pageSize <= 0) pageSize = 50;

        // Count() enumerates the source once, and Skip/Take/ToList below enumerates it a second
        // time, so the source must yield the same items on both passes.
        int resNumberTotal = query.Count();
        // Page 3 with size 20 skips 40 and takes 20 items; a page past the end yields an empty
        // list, but the total is still reported.
        return PaginationOffset<T>.Create(query.Skip((pageSize * (pageNumber - 1))).Take(pageSize).ToList().AsReadOnly(), resNumberTotal, pageSize, pageNumber);
    }

    /// <summary>
    /// Trie un IEnumerable en utilisant un paramètre de tri style OData ("Propriete1" ou "Propriete1.asc,Propriete2.desc").
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="source"></param>
    /// <param name="sortParameter"></param>
    /// <returns></returns>
    public static IEnumerable<T> OrderByString<T>(
    this IEnumerable<T> source,
    string? sortParameter)
    {
        if (string.IsNullOrWhiteSpace(sortParameter))
            return source;
        // "Name.desc,Age" splits into two fields, giving OrderByDescending(Name) followed by
        // ThenBy(Age); empty fields from ",," are dropped.
        string[] sortFields = sortParameter.Split(',', StringSplitOptions.RemoveEmptyEntries);

        IOrderedEnumerable<T>? orderedQuery = null;

        foreach (string field in sortFields)
        {
            // Only the first two dot-separated tokens are used, so in "Name.asc.x" the trailing
            // token is ignored.
            string[] tokens = field.Split('.', StringSplitOptions.None);

            string propertyName = tokens[0]?.Trim() ?? string.Empty;
            // Direction is case-insensitive ("DESC" works) and defaults to ascending when absent
            // or blank, as in "Name" or "Name.".
            string direction = tokens.Length > 1 && !string.IsNullOrWhiteSpace(tokens[1])
                ? tokens[1].ToLower(CultureInfo.InvariantCulture).Trim()
                : "asc"; // Default to ascending

            // Fields that are only whitespace are skipped instead of failing.
            if (string.IsNullOrWhiteSpace(propertyName))
                continue;

            // The direction is checked eagerly, but the property name is not checked until items
            // are compared.
            if (direction != "asc" && direction != "desc")
            {
                throw new ArgumentException($"Invalid sort direction '{direction}' for property '{propertyName}'. Use 'asc' or 'desc'.");
            }

            object GetPropertyValue(T item)
            {
                // The lookup runs for every item compared, when the ordered sequence is
                // enumerated, not when OrderByString is called.
                PropertyInfo? propertyInfo = typeof(T).GetProperty(
                    propertyName,
                    BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Public);

                // An unknown property therefore throws only on enumeration, and never when the
                // source is empty.
                if (propertyInfo == null)
                    throw new ArgumentException($"Property '{propertyName}' does not exist on type '{typeof(T).Name}'.");

                return propertyInfo.GetValue(item)!;
            }

            if (orderedQuery == null)
            {
                // Premier tri
                orderedQuery = direction == "desc"
                    ? source.OrderByDescending(GetPropertyValue)
                    : source.OrderBy(GetPropertyValue);
            }
            else
            {
                // Tris additionnels
                orderedQuery = direction == "desc"
                    ? orderedQuery.ThenByDescending(GetPropertyValue)
                    : orderedQuery.ThenBy(GetPropertyValue);
            }
        }
        // If every field was skipped, the source is returned unordered.
        return orderedQuery ?? source;
    }

    public static IEnumerable<T> OrderBySortDescriptors<T>(
    this IEnumerable<T> source,
    List<SortDescriptor> sortDescriptors)
    {
        // An empty descriptor list returns the source unchanged.
        if (sortDescriptors.IsNullOrEmpty())
            return source;
        IOrderedEnumerable<T>? orderedQuery = null;

        foreach (var sortDescriptor in sortDescriptors)
        {
            // The property is resolved once per descriptor, unlike OrderByString, which resolves
            // it for every item.
            var propertyInfo = typeof(T).GetProperty(
                sortDescriptor.PropertyName,
                BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Public);

            // Unknown property names are silently dropped, so the next valid descriptor becomes
            // the primary sort.
            if (propertyInfo == null)
                continue;

            object GetPropertyValue(T item) => propertyInfo.GetValue(item)!;

            if (orderedQuery == null)
            {
                // Premier tri
                orderedQuery = sortDescriptor.IsAscending
                    ? source.OrderBy(GetPropertyValue)
                    : source.OrderByDescending(GetPropertyValue);
            }
            else
            {
                // Tris additionnels
                orderedQuery = sortDescriptor.IsAscending
                    ? orderedQuery.ThenBy(GetPropertyValue)
                    : orderedQuery.ThenByDescending(GetPropertyValue);
            }
        }

        // If no descriptor matched a property, the source is returned unordered.
        return orderedQuery ?? source;
    }
    [Obsolete("utiliser la focntion de vérification de format sur le sort qui utilise FluentValidation")]
    public static bool IsValidSortParameter<TRequest, TEntity>(this TRequest request)
        where TRequest : ISortRequest
        where TEntity : class
    {
        // A missing or blank sort counts as valid because the sort methods then leave the order
        // untouched.
        if (string.IsNullOrWhiteSpace(request.Sort))
            return true;

        // Case-insensitive set, so "name" matches a property declared as Name.
        var allowedProperties = typeof(TEntity)
            .GetProperties(BindingFlags.Instance | BindingFlags.Public)
            .Select(p => p.Name)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

        // Sépare la chaîne de tris
        return request.Sort
            .Split(',', StringSplitOptions.RemoveEmptyEntries)
            .All(field =>
            {
                var parts = field.Split('.', StringSplitOptions.None);

                // Split always returns at least one element; the check that matters is the
                // property name, which is not trimmed here, so " Name" is rejected.
                if (parts.Length == 0 || !allowedProperties.Contains(parts[0]))
                    return false;

                // Si sens trié défini
                if (parts.Length == 2)
                {
                    var dir = parts[1].ToLower(CultureInfo.InvariantCulture);
                    // "Name.ASC" passes, while "Name.up" fails.
                    return dir == "asc" || dir == "desc";
                }

                // Si propriété sans sens → tri implicite
                return parts.Length == 1;
            });
    }
}
