/*
 * Declares an immutable record holding Page, Limit and Sort, compared by value.
 */
namespace Lanlavik.PV.Shared;

/// <summary>
/// No validation here, so zero, negative or null values are stored unchanged.
/// </summary>
public sealed record PaginationParameter(int Page, int Limit, string Sort);
