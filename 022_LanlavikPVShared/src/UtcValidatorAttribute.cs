using System.ComponentModel.DataAnnotations;

namespace Lanlavik.PV.Shared;

/// <summary>
/// A date, when given, must be in UTC (sent with a trailing Z).
/// </summary>
[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Field)]
public sealed class UtcValidatorAttribute() : ValidationAttribute("The {0} field must be a UTC date.")
{
    public override bool IsValid(object? value) => value switch
    {
        null => true,
        DateTime dateTime => dateTime.Kind == DateTimeKind.Utc,
        DateTimeOffset dateTimeOffset => dateTimeOffset.Offset == TimeSpan.Zero,
        _ => false
    };
}
