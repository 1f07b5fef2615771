using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

namespace Lanlavik.PV.Shared.Infrastructure.Converters;

/// <summary>
/// As <see cref="UtcDateTimeConverter"/> for a date that may be null.
/// </summary>
public sealed class NullableUtcDateTimeConverter() : ValueConverter<DateTime?, DateTime?>(
    value => value,
    value => value.HasValue ? DateTime.SpecifyKind(value.Value, DateTimeKind.Utc) : value);
