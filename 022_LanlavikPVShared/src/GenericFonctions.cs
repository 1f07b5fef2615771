/*
 * Builds an empty instance of a generic type through reflection and reports what was built as
 * (isCollection, isPagination). The checks run in order: string, then IPaginationOffset<T>, then
 * arrays, then a fixed set of generic collection definitions mapped to concrete types. Any other
 * type is left at its default value with (false, false). An exception along the way is caught and
 * returned as a failure, with emptyEntity reset to default.
 */
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Pagination;
using System.Collections.ObjectModel;

namespace Lanlavik.PV.Shared;

/// <summary>
/// Class to hold generic class for analysis
/// </summary>
public static class GenericFonctions
{
    /// <summary>
    /// Try to create an empty entity of type TEntity.
    /// it also returns whether an empty collection was created and whether it's a pagination
    /// </summary>
    /// <typeparam name="TEntity"></typeparam>
    /// <param name="emptyEntity"></param>
    /// <returns>
    /// (isCollection, isPagination) or a failure
    /// </returns>
    public static Result<(bool, bool)> TryCreateEmptyEntity<TEntity>(out TEntity? emptyEntity)
    {
        try
        {
            emptyEntity = default;
            var typeOfTEntity = typeof(TEntity);

            if (typeOfTEntity == typeof(string))
            {
                // A string is enumerable but is not treated as a collection here, and emptyEntity
                // stays null.
                return (false, false);
            }

            // A false first value means the helper already settled the outcome: either the
            // pagination success (false, true) or a failure. Both are returned as they are.
            var (resultPagination, resultPaginationOut) = TryCreatePaginationOffset(ref emptyEntity, typeOfTEntity);
            if (!resultPagination)
            {
                return resultPaginationOut!;
            }
            else if (typeOfTEntity.IsArray)
            {
                // For example, int[] yields an int[0].
                var emptyArray = Array.CreateInstance(typeOfTEntity.GetElementType()!, 0);
                emptyEntity = (TEntity)(object)emptyArray;
                return (true, false);
            }
            else if (typeOfTEntity.IsGenericType)
            {
                Type? typeToCreate;
                var typeGeneric = typeOfTEntity.GetGenericTypeDefinition();

                // Interfaces cannot be instantiated, so each one is mapped to a concrete type:
                // IDictionary to Dictionary, IList and IEnumerable to List, ICollection to
                // Collection. Unlisted generics such as IReadOnlyList<T> fall through to null.
                if (typeGeneric == typeof(HashSet<>))
                    typeToCreate = (typeof(HashSet<>)).MakeGenericType(typeOfTEntity.GetGenericArguments());
                else if (typeGeneric == typeof(IDictionary<,>) || typeGeneric == typeof(Dictionary<,>))
                    typeToCreate = (typeof(Dictionary<,>)).MakeGenericType(typeOfTEntity.GetGenericArguments());
                else if (typeGeneric == typeof(IList<>) || typeGeneric == typeof(List<>))
                    typeToCreate = (typeof(List<>)).MakeGenericType(typeOfTEntity.GetGenericArguments());
                else if (typeGeneric == typeof(IEnumerable<>))
                    typeToCreate = (typeof(List<>)).MakeGenericType(typeOfTEntity.GetGenericArguments());
                else if (typeGeneric == typeof(ICollection<>) || typeGeneric == typeof(Collection<>))
                    typeToCreate = (typeof(Collection<>)).MakeGenericType(typeOfTEntity.GetGenericArguments());
                else
                    typeToCreate = null;

                if (typeToCreate != null)
                {
                    // Uses the parameterless constructor of the chosen concrete type.
                    emptyEntity = (TEntity)Activator.CreateInstance(typeToCreate)!;
                    return (true, false);
                }
            }

            // Plain classes and value types get default, for example null for a class or 0 for
            // int.
            return (false, false);
        }
        catch (Exception ex)
        {
            emptyEntity = default;
            return Result.Failure<(bool, bool)>(ErrorHandler.Error.Failure("Error.Failure", $"Error while trying to create empty entity of type {typeof(TEntity).FullName}: {ex.Message}"));
        }
    }

    /// <summary>
    /// Returns (continue, result). Continue is true with a null result only when TEntity is not
    /// IPaginationOffset&lt;&gt;.
    /// </summary>
    private static (bool, Result<(bool, bool)>?) TryCreatePaginationOffset<TEntity>(ref TEntity? emptyEntity, Type typeOfTEntity)
    {
        // Only the IPaginationOffset<> interface itself matches, not PaginationOffset<T> or other
        // implementations.
        if (typeOfTEntity.IsGenericType && typeOfTEntity.GetGenericTypeDefinition() == typeof(IPaginationOffset<>))
        {
            var typeElement = typeOfTEntity.GetGenericArguments()[0];
            var method = typeof(PaginationOffset<>)
                .MakeGenericType(typeElement)
                .GetMethod("CreateEmptyResults", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);

            if (method != null)
            {
                // Calls the static CreateEmptyResults on the closed PaginationOffset<T> type,
                // passing 0 and 0 as its two arguments.
                var returnPagination = method.Invoke(null, [0, 0]);
                if (returnPagination != null)
                {
                    emptyEntity = (TEntity)returnPagination!;
                    return (false, (false, true));
                }
            }

            // Reached if CreateEmptyResults is not found as a public static method, or if it
            // returns null.
            return (false, Result.Failure<(bool, bool)>(ErrorHandler.Error.Failure("Error.Failure", $"Error while trying to create empty entity of type {typeof(TEntity).FullName}")));
        }

        return (true, null);
    }
}
