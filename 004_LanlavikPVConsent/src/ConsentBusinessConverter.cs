/*
 * Copies each of the six fields of a stored ConsentEntity onto a new business Consent;
 * ConsentService uses it to map paged query results.
 */
namespace Lanlavik.PV.Consent
{
    public static class ConsentBusinessConverter
    {
        public static Consent ToConsent(ConsentEntity consentEntity)
        {
            return new Consent
            {
                ContractId = consentEntity.ContractId,
                ConceptInstanceId = consentEntity.ConceptInstanceId,
                DomainId = consentEntity.DomainId,
                ExpiryTime = consentEntity.ExpiryTime,
                ConceptId = consentEntity.ConceptId,
                StartingTime = consentEntity.StartingTime
            };
        }
    }
}
