/*
 * Holds the consent resource URLs bound from the "Urls:Consent" configuration section, which
 * ServiceCollectionExtensions validates at startup. PartnerAdapter reads PartnersV2 from it.
 */
using System.ComponentModel.DataAnnotations;

namespace PV.GeofoliaConsent.Api.DataAccess;
internal sealed class AppSettingsResourceUrl
{
    /// <summary>
    /// The colon is the configuration path separator, so values come from a Consent section nested
    /// under Urls.
    /// </summary>
    internal const string SectionName = "Urls:Consent";

    /// <summary>
    /// The required modifier forces object initializers to set each property, while [Required] lets
    /// the startup validation reject a null, empty or whitespace value coming from configuration.
    /// </summary>
    [Required]
    public required string Partners { get; init; }
    [Required]
    public required string PartnersV2 { get; init; }
    [Required]
    public required string PartnerContractsV1 { get; init; }
    [Required]
    public required string PartnerContracts { get; init; }
    [Required]
    public required string Consents { get; init; }
    [Required]
    public required string FieldsV2 { get; init; }
    [Required]
    public required string PartnerContractsV2 { get; init; }
    [Required]
    public required string ConsentsV3 { get; init; }
    [Required]
    public required string GetConsentsV3 { get; init; }
    [Required]
    public required string PartnerDomainOwnership { get; init; }
    [Required]
    public required string DeleteBatchConsents { get; init; }
    [Required]
    public required string HarvestYears { get; init; }
}
