/*
 * Converts between a partner's plain email strings and its email address entities, building one
 * entity per address, each carrying the partner's Id.
 */
using System.Collections.ObjectModel;

namespace Lanlavik.PV.Consent;

public static class EmailProjections
{
    public static string ToMail(this PartnerDomainComplementEmailAddressEntity mail)
    {
        return mail.Email;
    }

    public static ICollection<PartnerDomainComplementEmailAddressEntity> ToMailEntity(this Partner partner)
    {
        Collection<PartnerDomainComplementEmailAddressEntity> contractList = new Collection<PartnerDomainComplementEmailAddressEntity>();
        // A null address list gives an empty collection rather than null.
        partner.EmailAddresses?.ForEach(item =>
        {
            contractList.Add(new PartnerDomainComplementEmailAddressEntity() { PartnerId = partner.Id, Email = item });
        });

        return contractList;
    }
}
