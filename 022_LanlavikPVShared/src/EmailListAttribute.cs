using System.ComponentModel.DataAnnotations;

namespace Lanlavik.PV.Shared;

/// <summary>
/// Every entry of a list of text, when given, must be an e-mail address.
/// </summary>
[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Field)]
public sealed class EmailListAttribute() : ValidationAttribute("The {0} field must hold e-mail addresses only.")
{
    private static readonly EmailAddressAttribute EmailAddress = new();

    public override bool IsValid(object? value) => value switch
    {
        null => true,
        IEnumerable<string> emails => emails.All(email => !string.IsNullOrWhiteSpace(email) && EmailAddress.IsValid(email)),
        _ => false
    };
}
