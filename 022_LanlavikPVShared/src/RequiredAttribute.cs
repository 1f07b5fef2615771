using System.ComponentModel.DataAnnotations;

namespace Lanlavik.PV.Shared;

/// <summary>
/// Marks a parameter or property as required (<c>true</c>) or optional (<c>false</c>). A required
/// value may not be null, blank text or an empty Guid.
/// </summary>
[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Field)]
public sealed class RequiredAttribute(bool isRequired) : ValidationAttribute("The {0} field is required.")
{
    public bool IsRequired { get; } = isRequired;

    public override bool IsValid(object? value)
    {
        if (!IsRequired)
            return true;

        return value switch
        {
            null => false,
            string text => !string.IsNullOrWhiteSpace(text),
            Guid guid => guid != Guid.Empty,
            _ => true
        };
    }
}
