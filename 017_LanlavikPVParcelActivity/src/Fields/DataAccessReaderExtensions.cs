using Lanlavik.Data.SqlClient;

namespace Lanlavik.PV.ParcelActivity.Fields;

/// <summary>
/// Extensions class for <seealso cref="DataAccessReaderResult"/>
/// </summary>
public static class DataAccessReaderExtensions
{
    /// <summary>
    /// Gets the available columns.
    /// </summary>
    /// <param name="reader">The reader.</param>
    /// <returns>The column names, compared without regard to case.</returns>
    public static HashSet<string> GetAvailableColumns(this DataAccessReaderResult reader)
    {
        // Case-insensitive comparison lets callers test for a column without matching the casing
        // the reader reports.
        HashSet<string> availableColumns = new(StringComparer.OrdinalIgnoreCase);

        for (int i = 0; i < reader.FieldCount; i++)
        {
            // Add ignores a repeated name, so duplicate column names yield one entry.
            availableColumns.Add(reader.GetName(i));
        }

        return availableColumns;
    }
}
