using System.ComponentModel.DataAnnotations;

namespace PV.ExternalServices.Api.DataAccess.ParcelActivity;

/// <summary>
/// Addresses of the ParcelActivity API, bound from the "Urls:ParcelActivity" section and checked at
/// start-up.
/// </summary>
public sealed class AppSettingsParcelActivityUrl
{
    /// <summary>
    /// Base address of the internal activities routes (v2).
    /// </summary>
    [Required]
    public string ActivityV2 { get; init; } = null!;

    /// <summary>
    /// Base address of the internal fields routes (v2).
    /// </summary>
    [Required]
    public string FieldV2 { get; init; } = null!;
}
