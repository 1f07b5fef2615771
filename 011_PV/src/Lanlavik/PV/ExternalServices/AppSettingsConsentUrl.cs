/*
 * Holds four consent-related URL strings, bound from the Urls:Consent configuration section when
 * the external services are registered.
 */
namespace Lanlavik.PV.ExternalServices;

internal class AppSettingsConsentUrl
{
    public const string SectionName = "Urls:Consent";

    public required string PartnerContractsV2 { get; init; }

    public required string PartnerContracts { get; init; }

    public required string Consents { get; init; }

    public required string PartnerDomainOwnership { get; init; }
}
