using System.ComponentModel.DataAnnotations;
using System.Reflection;

namespace Lanlavik.PV.Shared.Requests;

/// <summary>
/// The sort text ("name", "name.asc, id.desc") may only name public properties of
/// <see cref="SortedType"/> (ignoring case), each with an optional asc or desc.
/// </summary>
[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Field)]
public sealed class SortFieldAttribute(Type sortedType) : ValidationAttribute("The {0} field names a column that cannot be sorted on.")
{
    public Type SortedType { get; } = sortedType;

    public override bool IsValid(object? value) => value switch
    {
        null => true,
        string sort => IsValidSort(SortedType, sort),
        _ => false
    };

    /// <summary>
    /// Whether every field of <paramref name="sort"/> is a public property of <paramref name="sortedType"/>
    /// with no direction, asc or desc. Empty text is valid.
    /// </summary>
    public static bool IsValidSort(Type sortedType, string? sort)
    {
        if (string.IsNullOrWhiteSpace(sort))
            return true;

        return sort.Split(',').All(field =>
        {
            var parts = field.Trim().Split('.');
            if (parts.Length > 2 || sortedType.GetProperty(parts[0], BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Public) is null)
                return false;
            return parts.Length == 1
                || parts[1].Equals("asc", StringComparison.OrdinalIgnoreCase)
                || parts[1].Equals("desc", StringComparison.OrdinalIgnoreCase);
        });
    }
}
