/*
 * Carries a farm labor's phone, mobile phone and mail address as init-only strings.
 */
namespace Lanlavik.PV.ExternalServices.FarmLabors;

public sealed record GetFarmLaborCommonContactDetailsResponse
{
    public string PhoneNumber { get; init; }

    public string MobilePhoneNumber { get; init; }

    public string MailAddress { get; init; }
}
