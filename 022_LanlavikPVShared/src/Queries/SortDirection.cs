namespace Lanlavik.PV.Shared.Queries;

/// <summary>
/// Sort direction of a column. <see cref="PaginationManager{T}"/> parses it from "asc"/"desc"
/// ignoring case and writes the name into the ORDER BY clause, so the names are the SQL keywords.
/// </summary>
public enum SortDirection
{
    ASC,
    DESC
}
