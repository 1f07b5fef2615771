/*
 * Holds the fertilizing decision-tool URL, named under the Urls:Fertilizing section.
 */
namespace PV.ExternalServices.Api.DataAccess;

public sealed class AppSettingsFertilizingUrl
{
    public static readonly string SectionName = "Urls:Fertilizing";

    public required string FertilizingPlotsDecisionToolDataV2 { get; init; }
}
