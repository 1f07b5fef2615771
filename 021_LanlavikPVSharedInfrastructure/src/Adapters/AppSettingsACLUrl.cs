/*
 * URL settings bound from the "Urls:ACL" configuration section; ACLAdapter appends "/partner" to
 * AuthenticatedUser.
 */
namespace Lanlavik.PV.Shared.Infrastructure.Adapters;

public class AppSettingsACLUrl
{
    public static readonly string SectionName = "Urls:ACL";

    public string AuthenticatedUser { get; init; }
    public string Partners { get; init; }
    public string PartnersV3 { get; init; }
    public string PartnerUsers { get; init; }
}
