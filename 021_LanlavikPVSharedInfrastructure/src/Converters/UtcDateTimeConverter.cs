using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

namespace Lanlavik.PV.Shared.Infrastructure.Converters;

/// <summary>
/// EF value converter for a UTC date: written as it is, read back with its Kind set to Utc (the
/// store keeps no kind).
/// </summary>
public sealed class UtcDateTimeConverter() : ValueConverter<DateTime, DateTime>(
    value => value,
    value => DateTime.SpecifyKind(value, DateTimeKind.Utc));
