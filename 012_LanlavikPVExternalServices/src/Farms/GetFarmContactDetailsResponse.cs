/*
 * Carries a farm's mail address, phone and mobile numbers as settable strings.
 */
namespace Lanlavik.PV.ExternalServices.Farms;
public sealed class GetFarmContactDetailsResponse
{
	public string MailAddress { get; set; }
    public string PhoneNumber { get; set; }
    public string MobilePhoneNumber { get; set; }
}
