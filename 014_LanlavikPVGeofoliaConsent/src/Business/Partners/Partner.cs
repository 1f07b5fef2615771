/*
 * Partner record with an id, a required name and a list of secret email addresses checked by
 * EmailList.
 */
using Lanlavik.PV.Shared;

namespace Lanlavik.PV.GeofoliaConsent.Business.Partners;

public class Partner
{

    public Guid Id { get; set; }

    public required string Name { get; set; }

    [EmailList]
    public List<string> SecretEmailAddresses { get; set; } = new List<string>();
}
