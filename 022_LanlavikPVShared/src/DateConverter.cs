using System.Globalization;

namespace Lanlavik.PV.Shared;

/// <summary>
/// Provides methods to convert string representations of date and time to <see cref="DateTime"/> objects and format
/// date and time values as strings.
/// </summary>
/// <remarks>The <see cref="DateConverter"/> class offers standardized methods for parsing and formatting
/// date and time values, ensuring consistency across the application. It supports multiple date and time formats and
/// handles conversions in a culture-invariant manner. All conversions assume UTC time and normalize values to the
/// universal time zone.</remarks>
public static class DateConverter
{
    /// <summary>
    /// Seconds and the trailing Z are required; fractional seconds or a numeric offset make the
    /// parse fail.
    /// </summary>
    private static readonly string[] _dateTimeFormats = ["yyyy-MM-ddTHH:mm:ssZ"];
    private static readonly string[] _dateFormats = ["yyyy-MM-dd"];

    /// <summary>
    /// Convertit une date/heure en chaîne de caractères en un objet <see cref="DateTime"/>.
    /// </summary>
    /// <param name="fromDateTime">La chaîne de caractères à convertir</param>
    /// <param name="convertedFromDateTime">L'objet <see cref="DateTime"/> résultant de la conversion</param>
    /// <returns>
    /// true si la conversion a réussi, false sinon.
    /// </returns>
    public static bool TryConvertFromDateTime(string? fromDateTime, out DateTime? convertedFromDateTime)
    {
        // A null input counts as success with a null value, so callers treat an absent date as
        // valid; only present but malformed text returns false.
        convertedFromDateTime = null!;
        if (fromDateTime == null)
            return true;

        // AssumeUniversal with AdjustToUniversal gives a Kind of Utc with the clock unchanged,
        // e.g. "2024-03-01T10:00:00Z" becomes 10:00 UTC, not shifted by the server zone.
        bool isValid = DateTime.TryParseExact(fromDateTime.Trim(), _dateTimeFormats, CultureInfo.InvariantCulture,
            DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out DateTime dateTime);
        if (isValid)
        {
            convertedFromDateTime = dateTime;
        }
        return isValid;
    }

    /// <summary>
    /// Convertit une date en chaîne de caractères en un objet <see cref="DateTime"/>.
    /// </summary>
    /// <param name="fromDate">La chaîne de caractères à convertir</param>
    /// <param name="convertedFromDate">L'objet <see cref="DateTime"/> résultant de la conversion</param>
    /// <returns>
    /// true si la conversion a réussi, false sinon.
    /// </returns>
    public static bool TryConvertFromDate(string? fromDate, out DateTime? convertedFromDate)
    {
        convertedFromDate = null!;
        if (fromDate == null)
            return true;

        // A date-only string parses to midnight UTC, e.g. "2024-03-01" becomes 2024-03-01T00:00:00
        // UTC.
        bool isValid = DateTime.TryParseExact(fromDate.Trim(), _dateFormats, CultureInfo.InvariantCulture,
            DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out DateTime dateTime);
        if (isValid)
        {
            convertedFromDate = dateTime;
        }
        return isValid;
    }

    /// <summary>
    /// Convert DateTime to String
    /// </summary>
    public static string ToString(DateTime? dateTime)
    {
        // The output has no trailing Z, so it does not match the format TryConvertFromDateTime
        // accepts; null gives an empty string.
        return dateTime?.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture) ?? string.Empty;
    }
}
