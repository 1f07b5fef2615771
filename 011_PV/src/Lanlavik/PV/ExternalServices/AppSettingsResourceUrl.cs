/*
 * Carries the base URLs of the resource endpoints, bound from the Urls:Resource configuration
 * section and injected as IOptions into the adapters. Adapters build request addresses from these
 * values by appending a segment such as "/filters" or "/{id}", or by passing them to a pagination
 * URL builder, so a trailing slash in a value would give a doubled separator.
 */
namespace Lanlavik.PV.ExternalServices;

public sealed class AppSettingsResourceUrl
{
    /// <summary>
    /// Configuration key path in which the colon separates nested sections, so the values sit under
    /// Urls, then Resource.
    /// </summary>
    public const string SectionName = "Urls:Resource";

    public required string PhytoV1 { get; init; }

    public required string Phyto { get; init; }

    public required string City { get; init; }

    public required string Crop { get; init; }

    public required string Farm { get; init; }

    public required string FarmLabor { get; init; }

    public required string Unit { get; init; }

    public required string HarvestYear { get; init; }

    public required string Operation { get; init; }

    public required string OperationSupportKinds { get; init; }

    public required string Motivation { get; init; }

    public required string Specification { get; init; }

    public required string Fertilizer { get; init; }

    public required string HarvestedProduct { get; init; }

    public required string OtherSupplyV2 { get; init; }

    public required string ExternalThird { get; init; }

    public required string Equipment { get; init; }

    public required string IncorporationMode { get; init; }

    public required string IncorporationDelay { get; init; }

    public required string SeedPlant { get; init; }

    public required string Variety { get; init; }
}
